/*
 * Holds a captured picture's bytes, size, orientation and any error text.
 */
using System.Drawing;

namespace DorveRex.Core
{
    public class CameraPicture
    {
        public byte[] PictureData { get; set; }
        public Size Size { get; set; }
        public string Error { get; set; }
        public int Orientation { get; set; }
    }
}
