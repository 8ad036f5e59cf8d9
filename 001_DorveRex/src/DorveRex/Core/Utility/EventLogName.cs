/*
 * Names of the log channels a sub-logger can be scoped to through ILogger.CreateSubLogger.
 */
namespace DorveRex.Core.Utility
{
    public enum EventLogName
    {
        Generic, VideoCall, InAppPurchase,
        VideoCalling, VideoCallRoot, VideoSession, VideoLog, Video, VIDEO, OpenTok, VOIPService,
        Licences, LicencePage, EventsNotStored
    }
}
