// Stand-in for Xamarin.Essentials Battery: reads the machine's battery from /sys/class/power_supply; a machine
// without one reports a full, not present battery on mains power. Changes are not watched.
using System;
using System.IO;

namespace Xamarin.Essentials
{
    public enum BatteryState
    {
        Unknown,
        Charging,
        Discharging,
        Full,
        NotCharging,
        NotPresent
    }

    public enum BatteryPowerSource
    {
        Unknown,
        Battery,
        AC,
        Usb,
        Wireless
    }

    public class BatteryInfoChangedEventArgs : EventArgs
    {
        public BatteryInfoChangedEventArgs(double level, BatteryState state, BatteryPowerSource source)
        {
            ChargeLevel = level;
            State = state;
            PowerSource = source;
        }

        public double ChargeLevel { get; }

        public BatteryState State { get; }

        public BatteryPowerSource PowerSource { get; }
    }

    public static class Battery
    {
        /// <summary>
        /// Never raised in this stub, unlike Xamarin.Essentials, which raises it when level, state
        /// or power source change.
        /// </summary>
        public static event EventHandler<BatteryInfoChangedEventArgs> BatteryInfoChanged;

        public static double ChargeLevel => double.TryParse(ReadBattery("capacity"), out var percent) ? percent / 100 : 1.0;

        public static BatteryState State
        {
            get
            {
                switch (ReadBattery("status"))
                {
                    case null: return BatteryState.NotPresent;
                    case "Charging": return BatteryState.Charging;
                    case "Discharging": return BatteryState.Discharging;
                    case "Full": return BatteryState.Full;
                    case "Not charging": return BatteryState.NotCharging;
                    default: return BatteryState.Unknown;
                }
            }
        }

        /// <summary>
        /// Only Battery or AC ever comes back here, while Xamarin.Essentials can also report Usb
        /// and Wireless.
        /// </summary>
        public static BatteryPowerSource PowerSource => State == BatteryState.Discharging ? BatteryPowerSource.Battery : BatteryPowerSource.AC;

        static string ReadBattery(string file)
        {
            const string root = "/sys/class/power_supply";
            try
            {
                if (!Directory.Exists(root))
                    return null;
                foreach (var dir in Directory.GetDirectories(root))
                {
                    var type = Path.Combine(dir, "type");
                    var value = Path.Combine(dir, file);
                    if (File.Exists(type) && File.ReadAllText(type).Trim() == "Battery" && File.Exists(value))
                        return File.ReadAllText(value).Trim();
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            return null;
        }
    }
}
