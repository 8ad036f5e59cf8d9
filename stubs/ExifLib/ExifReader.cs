// Stand-in for ExifLib.ExifReader: walks the JPEG markers to the APP1 Exif block and reads the
// orientation tag of its first IFD, in either byte order.
using System.IO;
using System.Text;

namespace ExifLib
{
    public static class ExifReader
    {
        const int OrientationTag = 0x0112;

        /// <summary>
        /// Reads from the stream's current position; null when it is not a JPEG. Orientation stays
        /// Undefined when there is no Exif block or no orientation tag.
        /// </summary>
        public static JpegInfo ReadJpeg(Stream stream)
        {
            if (stream.ReadByte() != 0xFF || stream.ReadByte() != 0xD8)
                return null;
            var info = new JpegInfo();
            while (true)
            {
                int b = stream.ReadByte();
                if (b != 0xFF)
                    return info;
                int marker;
                while ((marker = stream.ReadByte()) == 0xFF) { }
                // Start of scan, end of image or end of stream: the metadata is over.
                if (marker < 0 || marker == 0xDA || marker == 0xD9)
                    return info;
                int hi = stream.ReadByte(), lo = stream.ReadByte();
                int length = (hi << 8 | lo) - 2;
                if (lo < 0 || length < 0)
                    return info;
                var segment = new byte[length];
                if (Read(stream, segment) < length)
                    return info;
                if (marker == 0xE1 && segment.Length > 14 && Encoding.ASCII.GetString(segment, 0, 6) == "Exif\0\0")
                {
                    info.Orientation = (ExifOrientation)ReadOrientation(segment, 6);
                    return info;
                }
            }
        }

        static int Read(Stream stream, byte[] buffer)
        {
            int total = 0, n;
            while (total < buffer.Length && (n = stream.Read(buffer, total, buffer.Length - total)) > 0)
                total += n;
            return total;
        }

        // tiff is where the TIFF header ("II" little-endian or "MM" big-endian) starts; offsets in
        // the block count from there.
        static int ReadOrientation(byte[] data, int tiff)
        {
            bool little = data[tiff] == (byte)'I' && data[tiff + 1] == (byte)'I';
            if (!little && !(data[tiff] == (byte)'M' && data[tiff + 1] == (byte)'M'))
                return 0;
            int U16(int at) => little ? data[at] | data[at + 1] << 8 : data[at] << 8 | data[at + 1];
            int U32(int at) => little ? U16(at) | U16(at + 2) << 16 : U16(at) << 16 | U16(at + 2);
            if (U16(tiff + 2) != 42)
                return 0;
            int ifd = tiff + U32(tiff + 4);
            if (ifd < tiff || ifd + 2 > data.Length)
                return 0;
            int count = U16(ifd);
            for (int i = 0; i < count; i++)
            {
                int entry = ifd + 2 + i * 12;
                if (entry + 12 > data.Length)
                    break;
                // A SHORT value sits in the first two bytes of the entry's value field.
                if (U16(entry) == OrientationTag && U16(entry + 2) == 3)
                    return U16(entry + 8);
            }
            return 0;
        }
    }
}
