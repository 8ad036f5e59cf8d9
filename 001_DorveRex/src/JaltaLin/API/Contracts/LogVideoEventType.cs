/*
 * Kinds of event recorded in the video call log: call, answer, connect and end, rejections, busy,
 * no answer, provider problems, authentication outcomes, verification, and missing permission.
 * VideoSignalContract has a string property with the same name.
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
        UserRejectMissingPermission
    }
}
