/*
 * Holds the details of an incoming video call and converts them to and from a VideoSignalContract.
 * FromVideoSignalContract builds an instance from a received signal plus two flags supplied by the
 * receiving side. It turns the string authentication levels back into enum values through
 * ParseAuthLevel. ToVideoSignalContract goes the other way and writes each level as its enum name.
 * In both directions the callee level maps to the local level and the caller level to the remote
 * one, so the levels survive a round trip.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using JaltaLin.Contracts;

namespace DorveRex.Core
{
    public class IncomingCallParams
    {
        public string FromVideoAccount { get; set; }
        public string FromUserName { get; set; } = null;
        public string ConferenceId { get; set; }
        public string InternalCallId { get; set; }
        public Guid ToUserId { get; set; }
        public bool IsNotification { get; set; } = false;
        public bool IsRemoteAuthenticating { get; set; } = false;
        public IEnumerable<string> VideoProviders { get; set; } = Enumerable.Empty<string>();

        /// <summary>
        /// Decided by the local (callee) required level alone; the remote level plays no part here.
        /// </summary>
        public bool RequiresAuthentication =>
            RequiredAuthenticationLevelLocal.ShouldPerformAuthentication();

        private Guid? fromProfileId;
        public Guid? FromProfileId
        {
            get => fromProfileId;
            set => fromProfileId = value;
        }

        private bool? wasAppActive = null;
        public bool? WasAppActive
        {
            get => wasAppActive;
            set => wasAppActive = value;
        }

        public VideoAuthenticationLevels? RequiredAuthenticationLevelLocal { get; set; }        
        public VideoAuthenticationLevels? RequiredAuthenticationLevelRemote { get; set; }        
        public bool RequiredAuthImageIsMissing { get; set; }
        public string VideoAuthExternalLoginCallee { get; set; }

        /// <summary>
        /// Builds the outgoing signal. InternalCallId, IsNotification and WasAppActive are not
        /// written, so they are lost in a round trip through the contract.
        /// </summary>
        public VideoSignalContract ToVideoSignalContract()
        {
            // Providers are copied into an array. A null level becomes an empty string, which
            // ParseAuthLevel turns back into null on the receiving end.
            VideoSignalContract retVal = new VideoSignalContract
            {
                Type = VideoSignalContract.SignalType.VideoCall,
                ToUserId = ToUserId,
                FromUserName = FromUserName,
                FromUserVideoAccount = FromVideoAccount,
                ConferenceId = ConferenceId,
                FromProfileId = this.FromProfileId,
                Authenticating = IsRemoteAuthenticating,
                VideoProviders = VideoProviders.ToArray(),
                VideoAuthenticationLevelCallee = RequiredAuthenticationLevelLocal.ToString(),
                VideoAuthenticationLevelCaller = RequiredAuthenticationLevelRemote.ToString(),
                RequiredAuthImageIsMissing = RequiredAuthImageIsMissing,
                VideoAuthExternalLoginCallee = VideoAuthExternalLoginCallee
            };
            return retVal;
        }

        /// <summary>
        /// Both flags describe the receiving side, so they come from the caller of this method
        /// rather than from the signal.
        /// </summary>
        public static IncomingCallParams FromVideoSignalContract(VideoSignalContract signal, bool isNotification, bool wasAppActive)
        {
            // A missing Authenticating value counts as false.
            return new IncomingCallParams
            {
                FromVideoAccount = signal.FromUserVideoAccount,
                ConferenceId = signal.ConferenceId,
                FromUserName = signal.FromUserName,
                IsNotification = isNotification,
                FromProfileId = signal.FromProfileId,
                ToUserId = signal.ToUserId,
                WasAppActive = wasAppActive,
                IsRemoteAuthenticating = signal.Authenticating.GetValueOrDefault(),
                VideoProviders = signal.VideoProviders,
                RequiredAuthenticationLevelLocal = ParseAuthLevel(signal.VideoAuthenticationLevelCallee),
                RequiredAuthenticationLevelRemote = ParseAuthLevel(signal.VideoAuthenticationLevelCaller),
                RequiredAuthImageIsMissing = signal.RequiredAuthImageIsMissing,
                VideoAuthExternalLoginCallee = signal.VideoAuthExternalLoginCallee
            };
        }

        public static VideoAuthenticationLevels? ParseAuthLevel(string authLevel)
        {
            // Null or empty means no level was given; for example, a signal with no callee level
            // yields a null local level.
            if (string.IsNullOrEmpty(authLevel))
                return null;

            // Enum.Parse is case-sensitive and throws ArgumentException for a name that is not a
            // member of VideoAuthenticationLevels.
            VideoAuthenticationLevels parsedLevel = (VideoAuthenticationLevels)Enum.Parse(typeof(VideoAuthenticationLevels), authLevel);
            return parsedLevel;
        }
    }
}
