/*
 * Pairs a PushNotificationPayload kind with an Action that takes an IPushNotification.
 */
using System;

namespace DorveRex.Core
{
    public interface IPushNotificationCallback
    {
        PushNotificationPayload Payload { get; }
        Action<IPushNotification> Callback { get; }
    }
}
