/*
 * Result of a face detection call: the faces found, each with an id and a rectangle, plus a
 * status, an HTTP error code, an error message and a message key for failures.
 */
using System.Collections.Generic;
using System.Net;

namespace JaltaLin.API.Results
{
    public class FaceRecognitionDetectionResult
    {
        public IEnumerable<DetectedFace> Faces { get; set; }

        public FaceDetectionStatuses Status { get; set; }

        public HttpStatusCode ErrorCode { get; set; }

        public string ErrorMessage { get; set; }

        public string ErrorMessageKey { get; set; }

        public class DetectedFace
        {
            public string FaceId { get; set; }

            public FaceRectangle FaceRectangle { get; set; }
        }

        /// <summary>
        /// The rectangle is given by its top-left corner and its size, all as integers.
        /// </summary>
        public class FaceRectangle
        {
            public int Top { get; set; }

            public int Left { get; set; }

            public int Height { get; set; }

            public int Width { get; set; }
        }
    }
}
