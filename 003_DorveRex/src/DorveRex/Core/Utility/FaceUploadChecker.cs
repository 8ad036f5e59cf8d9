using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace DorveRex.Core.Utility
{
    public class FaceUploadChecker : Interfaces.IFaceChecker
    {
        public IEnumerable<CameraFace> FilterFaces(IEnumerable<CameraFace> faces)
        {
            // With more than one face all of them are marked red and returned, so callers must
            // check the colour, not just whether the list is empty.
            if (faces.Count() > 1) // too many faces, => Mark and return all
            {
                foreach (var f in faces)
                {
                    f.FaceRectangle.FrameColor = Color.Red.ToArgb();
                }

                return faces.ToList();
            }


            // at most 1 face => Check size
            var goodFace = faces.SingleOrDefault(f => f.FaceRectangle.Rectangle.Width >= VideoFaceAuthVM.MinFaceSizePixels && f.FaceRectangle.Rectangle.Height >= VideoFaceAuthVM.MinFaceSizePixels);

            if (goodFace != null) // good face => Mark and return
            {
                goodFace.FaceRectangle.FrameColor = Color.Green.ToArgb();
                return faces.ToList();
            }

            // bad face => return none
            return new List<CameraFace>();

        }
    }
}
