/*
 * Pairs a face's floating-point rectangle with an optional frame colour.
 */
using System.Drawing;

namespace DorveRex.Core
{
    public class FaceRectangle
    {
        public RectangleF Rectangle { get; set; }
        public int? FrameColor { get; set; }
    }
}
