/*
 * Plain holder pairing a device-wide screen brightness with the application's own brightness
 * value.
 */
namespace DorveRex.Core
{
    public class DeviceBrightnessSettings
    {
        public float DeviceScreenBrightness { get; set; }
        public float ApplicationScreenBrightness { get; set; }
        public DeviceBrightnessSettings()
        {
        }
    }
}
