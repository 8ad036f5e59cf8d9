/*
 * Reads charge, state and power source. Registering for system battery events takes a user
 * database service.
 */
using JaltaLin.Contracts;

namespace DorveRex.Core.Interfaces
{
    public interface IDeviceBatteryStatus
    {
        int GetChargeLevel();
        BatteryState GetState();
        BatteryPowerSource GetPowerSource();
        void RegisterForSystemBatteryEvents(IDBUserService dbService);
        void UnregisterFromSystemBatteryEvents();
    }
}
