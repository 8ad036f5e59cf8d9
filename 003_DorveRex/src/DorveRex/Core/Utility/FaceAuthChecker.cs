/*
 * Keeps only faces whose rectangle reaches the minimum size in both width and height, marking each
 * kept face with a yellow frame.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace DorveRex.Core.Utility
{
    public class FaceAuthChecker : Interfaces.IFaceChecker
    {
        protected static readonly int MinFaceSizePixels = 300;

        public IEnumerable<CameraFace> FilterFaces(IEnumerable<CameraFace> faces)
        {
            // The threshold comes from VideoFaceAuthVM.MinFaceSizePixels.
            var goodFaces = from f in faces
                            where f.FaceRectangle.Rectangle.Width >= VideoFaceAuthVM.MinFaceSizePixels && f.FaceRectangle.Rectangle.Height >= VideoFaceAuthVM.MinFaceSizePixels
                            select f;

            foreach (var f in goodFaces)
            {
                f.FaceRectangle.FrameColor = Color.Yellow.ToArgb();
            }

            return goodFaces;
        }
    }
}
