/*
 * Power sources. Unknown is zero, so an unset value reads as Unknown.
 */
namespace JaltaLin.Contracts
{
    public enum BatteryPowerSource {
        Unknown,
        Battery,
        AC,
        Wireless,
        Usb
    }
}
