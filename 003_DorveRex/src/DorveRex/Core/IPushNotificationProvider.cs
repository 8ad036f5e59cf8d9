using System;

namespace DorveRex.Core
{
    /// <summary>
    /// Providers feed received notifications into the app through Receive, which raises
    /// OnPushNotification.
    /// </summary>
    public interface IPushNotificationProvider
    {
        /// <summary>
        /// Passes received push notification for further notification channel distribution
        /// </summary>
        event Action<IPushNotification> OnPushNotification;

        /// <summary>
        /// Needs to be called by inheritants when a notification is received.
        /// It serves the notification to all services that requested it.
        /// </summary>
        void Receive(IPushNotification push);
    }
}
