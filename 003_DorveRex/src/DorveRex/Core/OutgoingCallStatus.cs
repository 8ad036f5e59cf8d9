/*
 * Eight outgoing call states. NotStarted is zero and so is the default.
 */
namespace DorveRex.Core
{
    public enum OutgoingCallStatus
    {
        NotStarted,
        Connecting,
        Connected,
        Unanswered,
        Declined,
        Ended,
        AnsweredElsewere,
        Error
    };
}
