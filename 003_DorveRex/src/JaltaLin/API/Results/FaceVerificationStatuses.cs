/*
 * NotVerified is zero, so the default is unverified rather than Success or Error.
 */
namespace JaltaLin.API.Results
{
    public enum FaceVerificationStatuses
    {
        NotVerified,
        Success,
        Error
    }
}
