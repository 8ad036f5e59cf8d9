/*
 * Reports connectivity, announces changes through an event or a write-only callback, and accepts
 * the outcome of HTTP requests.
 */
using System;

namespace DorveRex.Core
{
    public interface INetworkControl
    {
        event EventHandler ConnectedChanged;
        Action ConnectedChangedSingle { set; }
        bool Connected();
        bool ConnectedReachable();
        void SetHttpRequestOnlineStatus(bool requestSucceeded);
    }
}
