/*
 * Outcome of a local authentication attempt, telling a plain failure apart from a timeout.
 */
namespace DorveRex.Core
{
    public enum AuthenticationResult
    {
        Success,
        Failed,
        FailedTimeout
    }
}
