/*
 * Carries a profile's display screen settings: which screen and clock to show, dimming times,
 * button and modules bar visibility, weather options, and device readings such as volume,
 * brightness, battery and permissions. Screen gives several names to its four values, and Clock
 * starts at 1, so neither enum has a member for 0.
 */
using System;

namespace JaltaLin.Contracts
{
    public class ProfileViewContract
    {
        /// <summary>
        /// Because the aliases share numbers, a switch cannot list both ClockAndList and Today as
        /// cases, and turning a value into text yields one of its names without saying which.
        /// </summary>
        public enum Screen : int
        {
            ClockAndList = 1,
            Clock = 2,
            Week = 3,
            Month = 4,

            /// <summary>
            /// Other names used by callers for the same values; App is the app's default screen.
            /// </summary>
            App = ClockAndList,
            Today = ClockAndList,
            DateClock = Clock,
            ClockDate = Clock,
            Weekly = Week,
            Monthly = Month
        }

        /// <summary>
        /// An unassigned Clock property holds 0, which is no member; None is 1.
        /// </summary>
        public enum Clock : int
        {
            None = 1,
            Analog = 2,
            Digital = 3,
            DigitalWithSeconds = 4
        }

        public Guid Id { get; set; }
        public string Name { get; set; }
        public Screen ProfileScreen { get; set; }
        public bool KeepOn { get; set; }
        public bool DimTheScreen { get; set; }
        /// <summary>
        /// Two TimeSpan values; nothing here orders them or limits them to one day.
        /// </summary>
        public TimeSpan DimFromTime { get; set; }
        public TimeSpan DimToTime { get; set; }
        public bool TomorrowButtonVisible { get; set; }
        public bool WeekButtonVisible { get; set; }
        public bool VideoButtonVisible { get; set; }
        public bool ShowPhoto { get; set; }
        public bool ShowShortName { get; set; }
        public bool ShowOnlineStatus { get; set; }
        public bool AddMessageButtonVisible { get; set; }
        public bool AddEventButtonVisible { get; set; }
        public bool GalleryButtonVisible { get; set; }
        public bool QuickAddButtonVisible { get; set; }
        public bool GuestBookButtonVisible { get; set; }
        public bool ModulesBarVideoButtonVisible { get; set; }
        public bool ModulesBarGamesButtonVisible { get; set; }
        public bool ModulesBarAVStreamsButtonVisible { get; set; }
        public bool ModulesBarVisible { get; set; }

        /// <summary>
        /// A free string; nothing here checks its format.
        /// </summary>
        public string Language { get; set; }
        public bool ModulesBarMenuButtonVisible { get; set; }
        public bool ModulesBarInfoCardsButtonVisible { get; set; }

        public Clock ClockType { get; set; }

        public bool ModulesBarWeatherButtonVisible { get; set; }

        public bool WeatherUseDeviceLocation { get; set; }
        /// <summary>
        /// Nullable, so no chosen city stays distinct from any id; WeatherUseDeviceLocation is a
        /// separate flag.
        /// </summary>
        public int? WeatherCityGeonamesID { get; set; }
        public string WeatherCountryCode { get; set; }
        public int WeatherForDays { get; set; }
        public string WeatherTemperatureUnits { get; set; }
        public WindUnits WeatherWindUnits { get; set; }
        public bool WeatherShowWindDirection { get; set; }
        public string WeatherDataPath { get; set; }
        public string WeatherForecastUrl { get; set; }
        public string WeatherCountryName { get; set; }
        public string WeatherCityName { get; set; }
        public bool ShowWeatherInfoOnMainScreen { get; set; }

        public string DisplayVersion { get; set; }
        public string DeviceSerialNumber { get; set; }
        public DateTime? DeviceSerialNumberLastChecked { get; set; }

        /// <summary>
        /// Volumes are plain ints while the brightness, battery and check-time fields below are
        /// nullable, so an unset value there stays null rather than zero.
        /// </summary>
        public int DeviceRingVolume { get; set; }
        public int DeviceVoiceVolume { get; set; }
        public int? ApplicationScreenBrightness { get; set; }
        public int? DeviceScreenBrightness { get; set; }
        public DateTime? BrightnessLastCheckedUtc { get; set; }
        public int? DeviceBatteryChargeLevel { get; set; }
        public BatteryState? DeviceBatteryState { get; set; }
        public BatteryPowerSource? DeviceBatterySource { get; set; }
        public DateTime? BatteryStatusLastCheckedUtc { get; set; }

        /// <summary>
        /// Each status is nullable, so unset stays distinct from every MediaAvailability member.
        /// </summary>
        public MediaAvailability? CameraPermissionStatus { get; set; }
        public MediaAvailability? MicrophonePermissionStatus { get; set; }
        public MediaAvailability? LocationPermissionStatus { get; set; }
        public bool? DeviceLocationTurnedOn { get; set; }

        public bool NoteBannerInteractive { get; set; }
        public bool ShowNightTimeText { get; set; }
        public bool ShowNightTimeClock { get; set; }
        public bool ShowNightTimeIcon { get; set; }

        /// <summary>
        /// One nullable int per weekday; null is distinct from any colour number, and nothing here
        /// checks the range.
        /// </summary>
        public int? WeekdayColour_Monday { get; set; }
        public int? WeekdayColour_Tuesday { get; set; }
        public int? WeekdayColour_Wednesday { get; set; }
        public int? WeekdayColour_Thursday { get; set; }
        public int? WeekdayColour_Friday { get; set; }
        public int? WeekdayColour_Saturday { get; set; }
        public int? WeekdayColour_Sunday { get; set; }
    }
}
