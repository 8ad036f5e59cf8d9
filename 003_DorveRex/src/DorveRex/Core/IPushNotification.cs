/*
 * A notification made of a PushNotificationPayload kind plus its string contents.
 */
namespace DorveRex.Core
{
    public interface IPushNotification
    {
        PushNotificationPayload Payload { get; }
        string Contents { get; }
    }
}
