/*
 * How an incoming call relates to any call already running.
 */
namespace DorveRex.Core
{
    public enum IncomingCallResult
    {
        NewIncomingCall,
        SameCallOngoing,
        AnotherCallOngoing
    }
}
