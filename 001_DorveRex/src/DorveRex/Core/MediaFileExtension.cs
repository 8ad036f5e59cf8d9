/*
 * Supplies the MP3 file extension, including its leading dot.
 */
namespace DorveRex.Core
{
    public class MediaFileExtension
    {
        public static string Mp3 => ".mp3";
    }
}
