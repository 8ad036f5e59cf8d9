/*
 * Stores one profile's screen and display settings as a local SQLite row and converts them to and
 * from ProfileViewContract. CreateDefault builds a starting set of settings for a newly created
 * profile, FromContract and FillFromContract load contract data into the row, and ToContract
 * builds a contract from it. Both directions copy matching properties through
 * ModelHelper.CopySimpleProperties and then set the weather city id by hand, mapping between the
 * contract's nullable id and a plain int in which 0 means no city.
 */
using System;
using JaltaLin.Contracts;
using SQLite;

namespace DorveRex.Core.LocalModel
{
    public class ProfileViewModel : IDeletableSynchronizable
    {
        /// <summary>
        /// Each instance gets a fresh random Guid as its primary key, and CreateDefault and
        /// FromContract both start from this constructor.
        /// </summary>
        public ProfileViewModel()
        {
            Id = System.Guid.NewGuid();
        }

        /// <summary>
        /// Builds the settings for a new profile. Dimming is off but has a 00:00–06:00 window
        /// ready, and the device is kept on. Most buttons and the modules bar are shown, while the
        /// week button and the night-time extras are hidden. Weather shows no forecast days, uses
        /// Celsius and hides wind units. A null ScreenType falls back to Screen.App.
        /// </summary>
        public static ProfileViewModel CreateDefault(Guid createdProfileId, ProfileViewContract.Screen? ScreenType, string lang)
        {
            // Language takes the first prefix of lang that matches, so "de-AT" becomes "de-DE",
            // "da" becomes "da-DK" and an unlisted code such as "fr-FR" becomes "en-GB". lang must
            // not be null, because StartsWith is called on it.
            return new ProfileViewModel()
            {
                ProfileId = createdProfileId,
                DimTheScreen = false,
                DimFromTime = TimeSpan.FromHours(0),
                DimToTime = TimeSpan.FromHours(6),
                ShowNightTimeIcon = false,
                ShowNightTimeText = false,
                ShowNightTimeClock = false,
                KeepOn = true,
                Name = "This device",
                WeekButtonVisible = false,
                ProfileScreen = ScreenType ?? ProfileViewContract.Screen.App,
                ShowPhoto = true,
                ShowShortName = true,
                ShowOnlineStatus = true,
                TomorrowButtonVisible = true,
                VideoButtonVisible = true,
                ModulesBarVideoButtonVisible = true,
                ModulesBarVisible = true,
                QuickAddButtonVisible = true,
                ModulesBarMenuButtonVisible = true,
                GalleryButtonVisible = true,
                Language = lang.StartsWith("pl") ? "pl-PL" : lang.StartsWith("is") ? "is-IS" : lang.StartsWith("de") ? "de-DE" : lang.StartsWith("da") ? "da-DK" : "en-GB",
                ClockType = ProfileViewContract.Clock.Analog,
                WeatherForDays = 0,
                WeatherShowWindDirection = false,
                WeatherTemperatureUnits = "C",
                WeatherWindUnits = WindUnits.DontDisplay,
                NoteBannerInteractive = true
            };
        }

        public static ProfileViewModel FromContract(ProfileViewContract contract)
        {
            var model = new ProfileViewModel();
            model.FillFromContract(contract);
            return model;
        }

        public void FillFromContract(ProfileViewContract contract)
        {
            // Copies the matching properties first, and the two assignments below then set wind
            // units and the city id explicitly.
            ModelHelper.CopySimpleProperties(contract, this);
            this.WeatherWindUnits = contract.WeatherWindUnits;
            // A null city id from the contract is stored as 0, because the column is a plain int.
            this.WeatherCityGeonamesID = contract.WeatherCityGeonamesID.HasValue ? contract.WeatherCityGeonamesID.Value : 0;
        }

        public ProfileViewContract ToContract()
        {
            var contract = new ProfileViewContract();

            ModelHelper.CopySimpleProperties(this, contract);
            // Reverses the mapping in FillFromContract: 0 goes out as null, so a null id survives
            // a round trip and a stored 0 is never sent as an actual id.
            contract.WeatherCityGeonamesID = WeatherCityGeonamesID != default(int) ? (int?)WeatherCityGeonamesID : null;

            return contract;
        }

        public bool Modified { get; set; }
        public bool Deleted { get; set; }

        [PrimaryKey]
        public Guid Id { get; set; }
        public Guid ProfileId { get; set; }
        public string Name { get; set; }
        public ProfileViewContract.Screen ProfileScreen { get; set; }
        public bool KeepOn { get; set; }
        public bool DimTheScreen { get; set; }
        public TimeSpan DimFromTime { get; set; }
        public TimeSpan DimToTime { get; set; }
        public bool ShowNightTimeText { get; set; }
        public bool ShowNightTimeClock { get; set; }
        public bool ShowNightTimeIcon { get; set; }
        public bool TomorrowButtonVisible { get; set; }
        public bool WeekButtonVisible { get; set; }
        public bool VideoButtonVisible { get; set; }
        public bool ShowPhoto { get; set; }
        public bool ShowShortName { get; set; }
        public bool ShowOnlineStatus { get; set; }
        public bool GalleryButtonVisible { get; set; }
        public bool QuickAddButtonVisible { get; set; }
        public bool GuestBookButtonVisible { get; set; }
        public bool ModulesBarVideoButtonVisible { get; set; }
        public bool ModulesBarGamesButtonVisible { get; set; }
        public bool ModulesBarAVStreamsButtonVisible { get; set; }
        public bool ModulesBarInfoCardsButtonVisible { get; set; }
        public bool ShowWeatherInfoOnMainScreen { get; set; }
        public bool WeatherUseDeviceLocation { get; set; }
        public bool ModulesBarWeatherButtonVisible { get; set; }
        public bool ModulesBarVisible { get; set; }
        public string Language { get; set; }
        public bool ModulesBarMenuButtonVisible { get; set; }
        public ProfileViewContract.Clock ClockType { get; set; }
        /// <summary>
        /// 0 stands for no city chosen; see the mapping in FillFromContract and ToContract.
        /// </summary>
        public int WeatherCityGeonamesID { get; set; }
        public string WeatherCountryCode { get; set; }
        public int WeatherForDays { get; set; }
        public string WeatherTemperatureUnits { get; set; }
        public WindUnits WeatherWindUnits { get; set; }
        public bool WeatherShowWindDirection { get; set; }
        public string WeatherForecastUrl { get; set; }
        public string WeatherCountryName { get; set; }
        public string WeatherCityName { get; set; }
        public bool NoteBannerInteractive { get; set; }

        /// <summary>
        /// Nullable per-weekday colour values, which CreateDefault leaves null.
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
