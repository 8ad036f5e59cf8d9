/*
 * Kinds of video call log events: 22 members with implicit values 0 to 21 in declaration order.
 */
namespace JaltaLin.API.Contracts
{
    public enum LogVideoEventType
    {
        VideoCall,
        VideoRejected,
        VideoAnswered,
        VideoEnded,
        VideoConnected,
        VideoServiceError,
        UserHangUp,
        UserReject,
        UserCancel,
        VideoSignalBusy,
        VideoNoAnswer,
        AuthenticationFailed,
        VideoProviderUnknown,
        VideoProviderDeprecated,
        PassiveLivenessDetectionPassed,
        AuthenticationSucceeded,
        ParticipantVerified,
        FallBackVerification,
        CallEndedAuthenticationFailed,
        CallEndedAuthenticationFailedTimeout,
        RequiredAuthImageMissing,
        /// <summary>
        /// The last member, with value 21. Members appended after it leave earlier values
        /// unchanged.
        /// </summary>
        UserRejectMissingPermission
    };
}
