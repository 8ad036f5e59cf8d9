/*
 * Six payload kinds numbered 0 to 5. unspecified is 4, not the default zero.
 */
namespace DorveRex.Core
{
    public enum PushNotificationPayload { videoSignal, refresh, notify, videoSignalAlive, unspecified, command };
}
