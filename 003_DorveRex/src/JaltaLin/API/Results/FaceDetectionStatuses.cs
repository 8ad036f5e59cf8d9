/*
 * Eight face detection outcomes. Success is zero and every failure is nonzero.
 */
using JaltaLin.Contracts;

namespace JaltaLin.API.Results
{
    public enum FaceDetectionStatuses
    {
        Success,
        ProfileNotFound,
        ImageNotFound,
        ErrorUploadingFace,
        ErrorDetectingFace,
        NoFacesDetected,
        MultipleFacesDetected,
        LivenessTestFailed
    }
}
