/*
 * Wraps an external account auth result with an optional error code and an error message text.
 */
using JaltaLin.Contracts;

namespace JaltaLin.API.Results
{
    public class VideoCallExternalUserAccountAuthResult
    {
        public ExternalAuthResult AuthResult { get; set; }

        public ResponseErrorUserData? ErrorCode { get; set; }

        public string ErrorMessage { get; set; }
    }
}
