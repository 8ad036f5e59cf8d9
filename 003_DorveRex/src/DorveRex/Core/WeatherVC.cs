/*
 * Builds the weather page for a profile. It wires close requests to page dismissal and configures
 * the model with the profile's weather settings or as an empty page. It then creates, binds and
 * navigates to the page. Weather is set up when location access is available or not yet asked, or
 * when the profile has a positive geonames id. Setup is started without waiting, so the page can
 * appear before weather data arrives. CloseWeatherPage uses the page stored by InitializeScreen.
 */
using Cyvimex;
using DorveRex.Core.LocalModel;
using JaltaLin.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorveRex.Core
{
    public class WeatherVC
    {

        private IViewLoader viewLoader;
        private INotifyPageStateChanged screen;
        private IDBSingleProfileService dbService;



        public WeatherVC(IViewLoader viewLoader, IDBSingleProfileService dbService)
        {
            this.viewLoader = viewLoader;
            this.dbService = dbService;
        }

        public object InitializeScreen(ProfileViewModel profileView, ProfileScreenModulesBarVM modulesBarSettings)
        {
            var model = new WeatherVM(dbService);

            model.ReturnToCalendarScreen += Model_CloseClicked;


            // set the modules config
            model.ModulesBarSettings = modulesBarSettings;
            model.ModulesBarSettings.BackToCalendarCommand = new Command((p) => { Model_CloseClicked(model, EventArgs.Empty); });

            if (IsWeatherDownloadPossible(profileView.WeatherCityGeonamesID))
            {
                // The setup task is not awaited, and page creation and navigation below go ahead
                // at once.
                model.SetupWeather(profileView.WeatherUseDeviceLocation, profileView.WeatherCityGeonamesID, profileView.WeatherTemperatureUnits, profileView.WeatherWindUnits, profileView.WeatherForDays, profileView.WeatherShowWindDirection, profileView.WeatherCityName).ContinueWith(t =>
                {
                });
            }
            else
            {
                model.SetupEmptyPage();
            }

            screen = viewLoader.CreateWeatherPage();

            viewLoader.BindModel(screen, model);
            viewLoader.NavigateTo(screen);

            return screen;

        }

        /// <summary>
        /// Either condition is enough. A location status outside the two listed values with
        /// geonamesId 5 returns true, and the same status with geonamesId 0 returns false.
        /// </summary>
        private bool IsWeatherDownloadPossible(int geonamesId)
        {
            List<MediaAvailability> available = new List<MediaAvailability>()
            {
                MediaAvailability.Available,
                MediaAvailability.AvailablePermissionNotAsked,
            };
            return (available.Contains(MediaUtility.CheckLocationAccessibility(Configuration.Current.LockTheDisplay)) || geonamesId > 0);
        }

        private void Model_CloseClicked(object sender, EventArgs e)
        {
            // ignore close clicks while navigating . close clicks can come from any placecs
            if (viewLoader.Navigating)
                return;

            // go back
            this.viewLoader.DissmisCurrentPage();
        }

        /// <summary>
        /// Pops back to the weather page stored in screen, which stays null until InitializeScreen
        /// has run.
        /// </summary>
        internal void CloseWeatherPage()
        {
            viewLoader.PopToPage(screen, true);
        }
    }
}
