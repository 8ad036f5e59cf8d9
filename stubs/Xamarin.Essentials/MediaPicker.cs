// Stand-in for Xamarin.Essentials MediaPicker: capture is supported only where a camera device is present.
using System.IO;

namespace Xamarin.Essentials
{
    public static class MediaPicker
    {
        public static bool IsCaptureSupported => Directory.Exists("/dev") && Directory.GetFiles("/dev", "video*").Length > 0;
    }
}
