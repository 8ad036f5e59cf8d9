/*
 * Tracks whether the device has internet access and whether the last HTTP request succeeded, and
 * raises both change notifications whenever that combined state may have changed.
 */
using Xamarin.Essentials;
using System;

namespace DorveRex.Core.Utility
{
    public class NetworkControl : INetworkControl
	{
        bool lastHttpRequestSucceeded;

        public NetworkControl()
        {
            Connectivity.ConnectivityChanged += OnConnectivityChanged;
        }

        void OnConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            // A connectivity change overwrites the request flag, so regaining internet counts as
            // reachable until a request reports failure.
            lastHttpRequestSucceeded = e.NetworkAccess == NetworkAccess.Internet;
            ConnectedChanged?.Invoke(this, EventArgs.Empty);
            ConnectedChangedSingle?.Invoke();
        }

        public Action ConnectedChangedSingle { get; set; }

        public event EventHandler ConnectedChanged;

		public bool Connected() => Connectivity.NetworkAccess == NetworkAccess.Internet;

        public bool ConnectedReachable() => lastHttpRequestSucceeded && Connected();

        public void SetHttpRequestOnlineStatus(bool requestSucceeded)
        {
            // Events fire only when the flag actually flips, so repeated reports of the same
            // outcome are silent.
            if (lastHttpRequestSucceeded == requestSucceeded)
                return;

            lastHttpRequestSucceeded = requestSucceeded;
            ConnectedChanged?.Invoke(this, EventArgs.Empty);
            ConnectedChangedSingle?.Invoke();
        }
    }
}
