/*
 * Result of comparing faces: whether they match and with what confidence, the detection and
 * verification statuses, and an error code, message and message key.
 */
using System.Net;

namespace JaltaLin.API.Results
{
    public class FaceRecognitionVerificationResult
    {
        public bool IsIdentical { get; set; }
        
        public float Confidence { get; set; } 

        public FaceDetectionStatuses DetectionStatus { get; set; }

        public FaceVerificationStatuses VerificationStatus { get; set; }

        public HttpStatusCode ErrorCode { get; set; }

        public string ErrorMessage { get; set; }

        public string ErrorMessageKey { get; set; }
    }
}
