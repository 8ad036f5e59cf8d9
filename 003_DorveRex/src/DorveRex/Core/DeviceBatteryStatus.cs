/*
 * Reads battery charge, power source and state through Xamarin.Essentials, maps them to contract
 * enums, and pushes them to the default profile's device settings. CreateInstance hands out one
 * shared instance. RegisterForSystemBatteryEvents stores the database service, subscribes to
 * change events once and sends an initial snapshot. Each change event then builds and sends a
 * fresh snapshot. UnregisterFromSystemBatteryEvents removes the handler and drops the service,
 * after which sends are skipped.
 */
using System;
using System.Diagnostics.Contracts;
using DorveRex.Core.Interfaces;
using JaltaLin.Contracts;

namespace DorveRex.Core
{
    public class DeviceBatteryStatus : IDeviceBatteryStatus
    {
        /// <summary>
        /// Created on the first CreateInstance call; the private constructor routes all
        /// construction through it.
        /// </summary>
        private static IDeviceBatteryStatus instance;
        /// <summary>
        /// Prevents subscribing the handler twice, which would send each change twice.
        /// </summary>
        private bool isRegistered = false;
        /// <summary>
        /// Read by every send; while null, the type test in SendBatteryStatusUpdateInfo fails and
        /// nothing is sent.
        /// </summary>
        private IDBUserService dbService = null;

        private DeviceBatteryStatus() { } 

        public static IDeviceBatteryStatus CreateInstance()
        {
            if (instance == null)
            {
                instance = new DeviceBatteryStatus();
            }

            return instance;
        }

        public int GetChargeLevel()
        {
            // ChargeLevel is a fraction of full charge, so it is scaled to a percentage and
            // truncated by the cast; e.g. 0.579 gives 57.
            return (int)(Xamarin.Essentials.Battery.ChargeLevel * 100);
        }

        public BatteryPowerSource GetPowerSource()
        {
            return ParserBatteryPowerSource(Xamarin.Essentials.Battery.PowerSource);
        }

        public BatteryState GetState()
        {
            return ParseBatteryState(Xamarin.Essentials.Battery.State);
        }

        public void RegisterForSystemBatteryEvents(IDBUserService dbService)
        {
            // The service is replaced on every call, even when already registered, so a repeat
            // call redirects updates without adding a second subscription.
            this.dbService = dbService;
            if (!isRegistered)
            {
                Xamarin.Essentials.Battery.BatteryInfoChanged += BatteryInfoChanged;
                isRegistered = true;
                DeviceCurrentSettingsContract settings = new DeviceCurrentSettingsContract()
                {
                    DeviceBatteryChargeLevel = GetChargeLevel(),
                    DeviceBatteryState = GetState(),
                    DeviceBatterySource = GetPowerSource()
                };
                // Sends the current readings at once, so the profile gets values before any change
                // event fires.
                SendBatteryStatusUpdateInfo(settings);
            }
        }
        
        public void UnregisterFromSystemBatteryEvents()
        {
            // Removing a handler that was never added has no effect, so this can be called in any
            // state.
            Xamarin.Essentials.Battery.BatteryInfoChanged -= BatteryInfoChanged;
            isRegistered = false;
            dbService = null;
        }

        private BatteryState ParseBatteryState(Xamarin.Essentials.BatteryState devicestate)
        {
            BatteryState state = BatteryState.Unknown;
            switch (devicestate)
            {
                case Xamarin.Essentials.BatteryState.Charging:
                    state = BatteryState.Charging;
                    break;
                case Xamarin.Essentials.BatteryState.Full:
                    state = BatteryState.Full;
                    break;
                case Xamarin.Essentials.BatteryState.Discharging:
                // Discharging and NotCharging both map to NotCharging; any platform value without
                // a case stays Unknown.
                case Xamarin.Essentials.BatteryState.NotCharging:
                    state = BatteryState.NotCharging;
                    break;
            }
            return state;
        }


        private BatteryPowerSource ParserBatteryPowerSource(Xamarin.Essentials.BatteryPowerSource powerSource)
        {
            // Any platform value without a case stays Unknown.
            BatteryPowerSource source = BatteryPowerSource.Unknown;
            switch (powerSource)
            {
                case Xamarin.Essentials.BatteryPowerSource.Battery:
                    source = BatteryPowerSource.Battery;
                    break;
                case Xamarin.Essentials.BatteryPowerSource.AC:
                    source = BatteryPowerSource.AC;
                    break;
                case Xamarin.Essentials.BatteryPowerSource.Usb:
                    source = BatteryPowerSource.Usb;
                    break;
                case Xamarin.Essentials.BatteryPowerSource.Wireless:
                    source = BatteryPowerSource.Wireless;
                    break;
            }
            return source;
        }

        private void BatteryInfoChanged(object sender, Xamarin.Essentials.BatteryInfoChangedEventArgs e)
        {
            DeviceCurrentSettingsContract settings = new DeviceCurrentSettingsContract()
            {
                DeviceBatteryChargeLevel = (int)(e.ChargeLevel * 100),
                DeviceBatteryState = ParseBatteryState(e.State),
                DeviceBatterySource = ParserBatteryPowerSource(e.PowerSource)
            };
            SendBatteryStatusUpdateInfo(settings);
        }

        private void SendBatteryStatusUpdateInfo(DeviceCurrentSettingsContract settings)
        {
            IDBMultiProfileService multiProfileService = dbService as IDBMultiProfileService;
            // Sends only when the service also implements IDBMultiProfileService, has a profile id
            // and is logged in; a null service fails the type test.
            if (multiProfileService != null && multiProfileService.ProfileID != null && dbService.IsLoggedIn())
            {
                IDBSingleProfileService singleProfileService = multiProfileService.SelectDefaultSingleProfile();
                if (singleProfileService != null)
                {
                    // The update is not awaited; the continuation reads the task's exception, so a
                    // failed update does not surface as an unobserved task exception.
                    singleProfileService.UpdateDeviceSettings(settings).ContinueWith(t => { var exc = t.Exception; }).ConfigureAwait(continueOnCapturedContext: false);
                }
            }
        }
    }

}
