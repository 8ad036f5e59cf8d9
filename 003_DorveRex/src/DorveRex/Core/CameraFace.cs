namespace DorveRex.Core
{
    /// <summary>
    /// A face found in the camera picture: the camera's id for it and where it is.
    /// </summary>
    public class CameraFace
    {
        public int FaceId { get; set; }
        public FaceRectangle FaceRectangle { get; set; }
    }
}
