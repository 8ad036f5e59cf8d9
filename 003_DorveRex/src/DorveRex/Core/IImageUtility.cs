using System;
using System.IO;
using System.Threading.Tasks;

namespace DorveRex.Core
{
    /// <summary>
    /// The returned streams are new streams that the caller owns.
    /// </summary>
    public interface IImageUtility
    {
        /// <summary>
        /// With rotateIfNeeded set, the image may be rotated as well as resized.
        /// </summary>
        Task<Stream> ResizeImageAsStream(Stream imageStream, int width, int height, bool rotateIfNeeded = false);
        /// <summary>
        /// Crops the x, y, width, height region and scales it to destWidth.
        /// </summary>
        Task<Stream> GetImageFragment(Stream imageStream, int x, int y, int width, int height, int destWidth);

        Task<Size> GetImageSize(Stream imageStream);

        /// <summary>
        /// Creates an image from a function returning an image stream
        /// </summary>
        Object ImageSourceFromStream(Func<Stream> stream);

        /// <summary>
        /// Creates an image from a resource file contained inside the Platform / App module.
        /// Must be in a platform specific format. Result image will not be resized.
        /// </summary>
        Object ImageSourceFromResourceFile(string file);

        /// <summary>
        /// Unlike ImageSourceFromResourceFile, this takes a resource name rather than a file.
        /// </summary>
        Object ImageSourceFromResource(string resource);

        Task<Stream> NativeImageResourceAsStream(string resName);
    }
}
