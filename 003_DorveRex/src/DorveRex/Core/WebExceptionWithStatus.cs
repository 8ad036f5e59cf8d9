using System.Net;
using JaltaLin.Contracts;

namespace DorveRex.Core
{
    /// <summary>
    /// A failed web API request: the HTTP status and, when the server named one, the reason.
    /// </summary>
    public class WebExceptionWithStatus : WebException
    {
        public HttpStatusCode StatusCode { get; }

        public ResponseErrorUserData ErrorData { get; set; }

        public WebExceptionWithStatus(HttpStatusCode statusCode)
            : base("Request failed: " + (int)statusCode + " " + statusCode)
        {
            StatusCode = statusCode;
        }
    }
}
