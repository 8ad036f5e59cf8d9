/*
 * Two call decisions. Accepted is zero and so is the default value.
 */
namespace DorveRex.Core.Utility
{
    public enum IncomingCallDecision
    {
        Accepted,
        Rejected
    }
}
