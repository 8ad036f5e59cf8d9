/*
 * Sends log messages as analytics events through a static ILogger, Current. The event name is the
 * logger's EventLogName. A sub-logger made by CreateSubLogger carries a conference id and a remote
 * video account. The user id, video account and installation id come from static fields that are
 * read each time an entry is logged, so values set after a logger is created still apply.
 */
using DorveRex.Core.Interfaces;
using Microsoft.AppCenter.Analytics;
using System;
using System.Runtime.CompilerServices;

namespace DorveRex.Core.Utility
{
    public class Logger
    {
        public static string CurrentUserId;
        public static string CurrentVideoAccount;
        public static string AppInstallationId;
        public static ILogger Current { get; private set; } = new Log();

        class Log : ILogger
        {  
			/// <summary>
			/// Starts as the enum value 0 until a sub-logger sets a name.
			/// </summary>
			EventLogName eventName = 0;

            string conferenceId;
			string remoteVideoAccount;
			
			/// <summary>
			/// A null eventName or conferenceId keeps the parent's value, but remoteVideoAccount is
			/// always replaced by the argument, so omitting it gives the child no remote account.
			/// </summary>
			public ILogger CreateSubLogger(EventLogName? eventName = null, string conferenceId = null, string remoteVideoAccount = null)
			{
                var result = new Log
                {
                    conferenceId = conferenceId ?? this.conferenceId,
                    eventName = eventName ?? this.eventName,
					remoteVideoAccount = remoteVideoAccount
                };

				return result;
			}
            /// <summary>
            /// The caller attributes fill in the calling member, file and line at compile time, so
            /// callers pass only the message.
            /// </summary>
            public void LogError(string message, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
            {
                LogData(message, LogLevel.Error, memberName, sourceFilePath, sourceLineNumber);
            }

            public void LogInfo(string message, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
            {
                LogData(message, LogLevel.Info, memberName, sourceFilePath, sourceLineNumber);
            }

            public void LogWarning(string message, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
            {
                LogData(message, LogLevel.Warning, memberName, sourceFilePath, sourceLineNumber);
            }

            private void LogData(string message, LogLevel level, string memberName, string sourceFilePath, int sourceLineNumber)
            {
                Analytics.TrackEvent(eventName.ToString(), new LoggedData()
                {
                    ConferenceId = conferenceId,
                    LogLevel = level,
                    Message = message,
                    VideoAccount = CurrentVideoAccount,
                    Code = $"{GetProjectRelativePath(sourceFilePath)}:{sourceLineNumber}:{memberName}",
                    RemoteVideoAccount = remoteVideoAccount,
                    AppInstallationId = AppInstallationId,
                    CurrentUserId = CurrentUserId,

                }.ToCustomProperties());

            }

            private const string projectRoot = "DorveRex";
            string GetProjectRelativePath(string sourceFilePath)
            {
                // Trims the build machine's path down to the part that starts at the first
                // "DorveRex"; paths without it are kept whole.
                var index = sourceFilePath.IndexOf(projectRoot);
                return 0 <= index ? sourceFilePath.Substring(index) : sourceFilePath;
            }
        }
    }
}
