/*
 * Signal message passed between call parties. It carries its type, conference, sender name, video
 * account and profile, recipient id, UTC time, an optional reject reason, the offered video
 * providers, whether the sender is authenticating, the caller and callee authentication levels, a
 * log event type, and a flag for a missing required auth image.
 */
using System;

namespace JaltaLin.Contracts
{
    public class VideoSignalContract
    {
        public const string VidyoProviderName = "Vidyo";
        public const string OpenTokProviderName = "OpenTok";

        public string ConferenceId { get; set; }

        public SignalType Type { get; set; }

        public string FromUserName { get; set; }
        public string FromUserVideoAccount { get; set; }
        public Guid ToUserId { get; set; }
        public DateTime UTCTime { get; set; }

        public string RejectReason { get; set; }

        public Guid? FromProfileId { get; set; }

        /// <summary>
        /// Defaults to Vidyo alone, so a message built without setting this offers only that
        /// provider.
        /// </summary>
        public string[] VideoProviders { get; set; } = new[] { VidyoProviderName };        

        [Obsolete("Replaced by more detailed VideoAuthenticationLevelCaller/Callee")]
        public bool? AuthenticationRequired { get; set; }

        public bool? Authenticating { get; set; }
        /// <summary>
        /// Levels travel as strings here, unlike the enum-typed levels in
        /// VideoConferenceStartCallContract.
        /// </summary>
        public string VideoAuthenticationLevelCallee { get; set; }
        public string VideoAuthenticationLevelCaller { get; set; }
        public string LogVideoEventType { get; set; }

        public enum SignalType
        {
            VideoCall,
            VideoRejected,
            VideoAnswered,
            AliveStatus,
            RemoteAuthenticated,
            FallbackAuthRequested,
            AutoAnswer
        }

        public bool RequiredAuthImageIsMissing { get; set; }

        public string VideoAuthExternalLoginCallee { get; set; }
        /// <summary>
        /// A plain int, so it is 0 when never set.
        /// </summary>
        public int IgnoreCallSignalAfterSeconds { get; set; }
    }
}
