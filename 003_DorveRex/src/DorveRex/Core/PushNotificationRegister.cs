/*
 * Routes incoming push notifications to callbacks grouped by payload. PushNotificationProvider is
 * the event source: whoever calls Receive raises OnPushNotification. PushNotificationRegister
 * subscribes its private handler to a provider. On each notification it invokes every callback
 * registered under an equal payload, in registration order. Callbacks can be registered before or
 * after a provider is attached, because the lookup happens only when a notification arrives.
 */
using System;
using System.Collections.Generic;

namespace DorveRex.Core
{
    public class PushNotificationProvider : IPushNotificationProvider
    {
        #region IPushNotificationProvider implementation

        public event Action<IPushNotification> OnPushNotification;

        public void Receive(IPushNotification push)
        {
            // With no subscribers, the null-conditional call makes Receive do nothing.
            OnPushNotification?.Invoke(push);
        }

        #endregion
    }

    public class PushNotificationRegister : IPushNotificationRegister
    {
        //list of callbacks with the same payload
        private Dictionary<PushNotificationPayload, IList<IPushNotificationCallback>> _payloadCallbacks;

        //client connection
        private IPushNotificationProvider _provider;

        public PushNotificationRegister()
        {
            _payloadCallbacks = new Dictionary<PushNotificationPayload, IList<IPushNotificationCallback>>();
        }

        #region IPushNotificationRegister implementation

        public void RegisterNotificationProvider(IPushNotificationProvider provider)
        {
            // The handler is attached to this provider, and the reference is stored for the
            // matching check in UnregisterNotificationProvider.
            _provider = provider;
            _provider.OnPushNotification += ReceiveNotification;
        }

        public void UnregisterNotificationProvider(IPushNotificationProvider provider)
        {
            // A provider other than the stored one is ignored; the match is by reference, not by
            // equality.
            if (ReferenceEquals(provider, _provider))
            {
                _provider.OnPushNotification -= ReceiveNotification;
                _provider = null;
            }
        }

        public void RegisterCallback(IPushNotificationCallback callback)
        {
            // The payload is the dictionary key, so callbacks whose payloads compare equal share
            // one list. Registering the same callback twice stores it twice, and it then runs
            // twice per notification.
            if (!_payloadCallbacks.ContainsKey(callback.Payload))
            {
                var callbackCollection = new List<IPushNotificationCallback> { callback };
                _payloadCallbacks.Add(callback.Payload, callbackCollection);
            }
            else
            {
                var callbackCollection = _payloadCallbacks[callback.Payload];
                callbackCollection.Add(callback);
            }
        }

        public void RegisterCallbacks(IEnumerable<IPushNotificationCallback> callbacks)
        {
            foreach (var item in callbacks)
            {
                RegisterCallback(item);
            }
        }

        public void UnregisterCallback(IPushNotificationCallback callback)
        {
            if (_payloadCallbacks.TryGetValue(callback.Payload, out IList<IPushNotificationCallback> callbackCollection))
            {
                // List.Remove drops only the first matching entry, and an emptied list stays in
                // the dictionary.
                callbackCollection.Remove(callback);
            }
        }

        public void UnregisterCallbacks(IEnumerable<IPushNotificationCallback> callbacks)
        {
            foreach (var item in callbacks)
            {
                UnregisterCallback(item);
            }
        }

        #endregion

        #region private methods

        private void ReceiveNotification(IPushNotification push)
        {
            //find callbacks that have the same payload and invoke them
            if (_payloadCallbacks.ContainsKey(push.Payload))
            {
                var callbacks = _payloadCallbacks[push.Payload];

                if (callbacks != null)
                {
                    foreach (var callback in callbacks)
                        callback.Callback(push);
                }
            }
        }

        #endregion
    }
}
