/*
 * NoAuthentication is zero, so the default mode is NoAuthentication.
 */
namespace JaltaLin.Contracts
{
    public enum VideoCallAuthenticationModes
    {
        NoAuthentication,
        CallsWithHealthCareUsers,
        AllCalls
    }
}
