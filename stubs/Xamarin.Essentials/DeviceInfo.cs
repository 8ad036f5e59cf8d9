// Stand-in for Xamarin.Essentials DeviceInfo: describes the machine this runs on; the platform is the one
// Xamarin.Forms was initialised for, Unknown before that.
using System;
using System.IO;

namespace Xamarin.Essentials
{
    public static class DeviceInfo
    {
        public static DevicePlatform Platform
        {
            get
            {
                try
                {
                    return DevicePlatform.Create(Xamarin.Forms.Device.RuntimePlatform);
                }
                catch (InvalidOperationException)
                {
                    return DevicePlatform.Unknown;
                }
            }
        }

        public static string Manufacturer => ReadDmi("sys_vendor");

        public static string Model => ReadDmi("product_name");

        public static string VersionString => Environment.OSVersion.Version.ToString();

        static string ReadDmi(string name)
        {
            var path = Path.Combine("/sys/class/dmi/id", name);
            try
            {
                return File.Exists(path) ? File.ReadAllText(path).Trim() : "Unknown";
            }
            catch (IOException)
            {
                return "Unknown";
            }
            catch (UnauthorizedAccessException)
            {
                return "Unknown";
            }
        }
    }
}
