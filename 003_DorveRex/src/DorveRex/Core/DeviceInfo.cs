/*
 * Builds a one-line description of the device's maker, model, platform and OS version, and writes
 * it to trace output.
 */
using System.Diagnostics;

namespace DorveRex.Core
{
    public class DeviceInfo
    {
        public static string GetDeviceDescription()
        {
            string result = Xamarin.Essentials.DeviceInfo.Manufacturer + " " + Xamarin.Essentials.DeviceInfo.Model + ", " +
                "OS: " + Xamarin.Essentials.DeviceInfo.Platform.ToString() + " " + Xamarin.Essentials.DeviceInfo.VersionString;
            Trace.WriteLine("DeviceDescription: " + result);
            return result;
        }
    }
}
