// Stand-in for ExifLib.JpegInfo: what was read from a JPEG (only the orientation is asked for).
namespace ExifLib
{
    /// <summary>
    /// Exif orientation values: where row 0 and column 0 of the stored image are shown.
    /// </summary>
    public enum ExifOrientation
    {
        Undefined = 0,
        TopLeft = 1,
        TopRight = 2,
        BottomRight = 3,
        BottomLeft = 4,
        LeftTop = 5,
        RightTop = 6,
        RightBottom = 7,
        LeftBottom = 8
    }

    public class JpegInfo
    {
        public ExifOrientation Orientation { get; set; }
    }
}
