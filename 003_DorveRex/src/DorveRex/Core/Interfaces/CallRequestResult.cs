/*
 * Four outcomes of a call request, numbered 0 to 3 in declaration order.
 */
namespace DorveRex.Core.Interfaces
{
    public enum CallRequestResult
    {
        CallHandled,
        CallAnswered,
        CallRejected,
        CallWaitingForUSerAction
    }
}
