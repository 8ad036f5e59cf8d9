/*
 * Records why a call ended and the app and authentication state at that time.
 */
namespace DorveRex.Core
{
    public class EndCallResult
    {
        public EndCallReason Reason { get; set; }

        public bool? WasAppActive { get; set; }

        public bool WasAuthenticating { get; set; }
    }
}
