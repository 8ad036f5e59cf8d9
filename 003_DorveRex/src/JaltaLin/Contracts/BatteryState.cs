/*
 * Unknown is zero, so a default battery state reads as Unknown.
 */
namespace JaltaLin.Contracts
{
    public enum BatteryState
    {
        Unknown,
        Charging,
        NotCharging,
        Full
    }

}
