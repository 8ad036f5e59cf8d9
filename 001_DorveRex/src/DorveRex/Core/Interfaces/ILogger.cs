/*
 * Logging contract whose caller-info attributes let the compiler fill in the calling member, file
 * and line, so callers pass only the message. CreateSubLogger derives a logger scoped to an event
 * log name, conference and remote video account; any of these may be left null.
 */
using DorveRex.Core.Utility;
using System.Runtime.CompilerServices;

namespace DorveRex.Core.Interfaces
{
    public interface ILogger
    {
        void LogError(string message, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0);
        void LogInfo(string message, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0);
        void LogWarning(string message, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0);

        ILogger CreateSubLogger(
                EventLogName? eventName = null,
                string conferenceId = null,
                string remoteVideoAccount = null);
    }
}
