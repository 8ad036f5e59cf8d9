/*
 * Reasons a call can end: hang-ups, declines, cancellations and timeouts, authentication and
 * verification failures, video-provider mismatches, missing auth images, permission refusals, and
 * transport faults from WebRTC, signalling or ICE. Local and remote variants are kept apart where
 * the cause can sit on either side.
 */
namespace DorveRex.Core
{
    public enum EndCallReason
    {
        CallUnanswered,
        CallDeclined,
        CallEnded,
        CallAnsweredElsewhere,
        AuthenticationFailed,
        AuthenticationFailedTimeout,
        RemoteVideoProviderDeprecated,
        LocalVideoProviderDeprecated,
        CallCancelled,
        IncomingCallTimeout,
        RemoteHangUp,
        RemoteBusy,
        RemoteError,
        MediaAccessDenied,
        RemoteRequiredAuthImageIsMissing,
        LocalRequiredAuthImageIsMissing,
        RejectNoPermission,
        RemoteRejectNoPermission,
        IncompatibleVideoProvider,
        RemoteVideoProviderUnavailable,
        EmployeeVerificationFailed,
        EmployeeVerificationTimeout,
        WebRtcError,
        SignallingError,
        ConnectionLost,
        IceConnectionFail,
    }
}
