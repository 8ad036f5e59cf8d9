/*
 * Registry contract that adds and removes notification providers and callbacks, either one at a
 * time or in batches.
 */
using System.Collections.Generic;

namespace DorveRex.Core
{
    public interface IPushNotificationRegister
    {
        void RegisterNotificationProvider(IPushNotificationProvider provider);
        void UnregisterNotificationProvider(IPushNotificationProvider provider);
        void RegisterCallback(IPushNotificationCallback callback);
        /// <summary>
        /// Batch counterpart of RegisterCallback, taking any enumerable of callbacks.
        /// </summary>
        void RegisterCallbacks(IEnumerable<IPushNotificationCallback> callbacks);
        void UnregisterCallback(IPushNotificationCallback callback);
        void UnregisterCallbacks(IEnumerable<IPushNotificationCallback> callbacks);
    }
}
