/*
 * Implements ILocation on top of Android's LocationManager by registering itself as a listener on
 * the best medium-accuracy provider, mainly to receive provider enable and disable callbacks. When
 * a provider is enabled, it raises OnGpsProviderEnablementChanged. On both enable and disable, it
 * sends the current GPS on/off state to the server through the default single-profile service.
 * Location fixes and status changes are ignored, and the Java peer members have empty bodies.
 */
using System;
using Android.Content;
using Android.Locations;
using Android.OS;
using Java.Interop;
using Java.Lang;
using DorveRex.Core;
using JaltaLin.Contracts;

namespace DorveRex.Droid
{
    public class LocationController : Java.Lang.Object, ILocation, ILocationListener
    {
        public event EventHandler OnGpsProviderEnablementChanged;

        private LocationManager locationManager;

        public LocationController(Context context)
        {
            locationManager = (LocationManager)context.GetSystemService(Context.LocationService);
        }
        
        public void RegisterForGpsProviderChange()
        {
            try
            {
                var locCriteria = new Criteria()
                {
                    Accuracy = Accuracy.Medium
                };

                // Passing false lets GetBestProvider return a provider even while it is disabled.
                var provider = locationManager?.GetBestProvider(locCriteria, false);

                // The minimum interval is 12 × 60 × 1000 = 720000 ms (12 minutes) and the minimum
                // distance is 2 metres. Any failure is swallowed here, and in that case no
                // provider callbacks arrive.
                locationManager?.RequestLocationUpdates(provider, 12 * 60 * 1000, 2, this);
            }
            catch (System.Exception)
            {
            }
        }

        public void UnregisterFromGpsProviderChange()
        {
            locationManager?.RemoveUpdates(this);
        }

        public void Disposed()
        {
        }

        public void DisposeUnlessReferenced()
        {
        }

        public void Finalized()
        {
        }

        public bool IsGpsTurnedOn()
        {
            // Checks the GPS provider specifically, whichever provider was registered, and returns
            // false when there is no LocationManager.
            return locationManager?.IsProviderEnabled(LocationManager.GpsProvider) ?? false;
        }

        public void OnLocationChanged(Location location)
        {
           
        }

        /// <summary>
        /// Disabling a provider sends the new state but does not raise
        /// OnGpsProviderEnablementChanged.
        /// </summary>
        public void OnProviderDisabled(string provider)
        {
            SendLocationUpdate();
        }

        public void OnProviderEnabled(string provider)
        {
            OnGpsProviderEnablementChanged?.Invoke(this, System.EventArgs.Empty);

            SendLocationUpdate();
        }

        public void OnStatusChanged(string provider, Availability status, Bundle extras)
        {
            
        }

        public void SetJniIdentityHashCode(int value)
        {
        }

        public void SetJniManagedPeerState(JniManagedPeerStates value)
        {
        }

        public void SetPeerReference(JniObjectReference reference)
        {
        }

        /// <summary>
        /// Falls back to ApplicationController's DBService. Only a multi-profile service with a
        /// ProfileID sends anything. The update is fire-and-forget, and the continuation reads
        /// t.Exception, so a failed update is not rethrown here.
        /// </summary>
        private void SendLocationUpdate(IDBUserService dbService = null)
        {
            if (dbService == null)
            {
                dbService = ApplicationController.Instance.DBService;
            }

            if (dbService is IDBMultiProfileService multiProfileDBService && multiProfileDBService.ProfileID != null)
            {
                var singleProfileService = multiProfileDBService.SelectDefaultSingleProfile();

                if (singleProfileService != null)
                {
                    _ = singleProfileService.UpdateDeviceSettings(new DeviceCurrentSettingsContract
                    {
                        DeviceLocationTurnedOn = this.IsGpsTurnedOn()
                    })
                      .ContinueWith(t => t.Exception)
                      .ConfigureAwait(false);
                }
            }
        }
    }
}
