/*
 * Reports whether GPS is on; Register and Unregister control the subscription to
 * OnGpsProviderEnablementChanged.
 */
using System;

namespace DorveRex.Core
{
    public interface ILocation
    {
        bool IsGpsTurnedOn();

        void RegisterForGpsProviderChange();

        void UnregisterFromGpsProviderChange();

        event EventHandler OnGpsProviderEnablementChanged;

    }
}
