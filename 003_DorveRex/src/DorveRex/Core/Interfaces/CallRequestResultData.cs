/*
 * Holds a call request's outcome: call id, result and error text.
 */
namespace DorveRex.Core.Interfaces
{
    public class CallRequestResultData
    {
        public string CallId { get; set; }
        public CallRequestResult RequestResult { get; set; }

        public string Error { get; set; }
    }
}
