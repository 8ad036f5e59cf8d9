/*
 * Selects the settings area passed to IPlatform.NavigateToDeviceSettings. Main is zero.
 */
namespace DorveRex.Core.Types
{
    public enum DeviceSettingsType
    {
        Main,
        Security
    }
}
