/*
 * Errors a start-call contract can carry: an unsupported video provider, or a missing
 * face-recognition image.
 */
namespace JaltaLin.Contracts
{
    public enum VideoConferenceAuthContractError
    {
        VideoProviderNotSupported,
        FaceRecognitionAuthImageMissing
    }
}
