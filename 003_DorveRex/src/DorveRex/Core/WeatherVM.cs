using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using JaltaLin.Contracts;
using Newtonsoft.Json.Linq;

namespace DorveRex.Core
{
    /// <summary>
    /// Weather page of the display profile: today and the coming days for the profile's city,
    /// read from the forecast source the server names for that city.
    /// </summary>
    public class WeatherVM : ProfileModuleVM<SingleProfile, IDBSingleProfileService>
    {
        /// <summary>
        /// Today plus five following days. forDays counts days after today, so WeatherForDays is
        /// capped at MaxDays - 1.
        /// </summary>
        public const int MaxDays = 6;

        /// <summary>
        /// The forecast of one day.
        /// </summary>
        public class WeatherDayVM
        {
            public string DayName { get; set; }
            public string SymbolCode { get; set; }
            public string TemperatureValue { get; set; }
            public double WindDirection { get; set; }
            public string WindSpeedValue { get; set; }
            public string WindSpeedUnit { get; set; }
            public string WindSpeedText { get; set; }
            public bool ShowWindDirection { get; set; }
            public bool Visible { get; set; }
        }

        /// <summary>
        /// Beaufort number = how many of these limits the speed in metres per second reaches, from
        /// 0 to 12. For example, 5.0 m/s reaches 0.3, 1.6 and 3.4, which gives 3.
        /// </summary>
        static readonly double[] BeaufortLimits = { 0.3, 1.6, 3.4, 5.5, 8.0, 10.8, 13.9, 17.2, 20.8, 24.5, 28.5, 32.7 };

        /// <summary>
        /// Repeats the last SetupWeather call with the same arguments, so RefreshModel can reload
        /// without the caller passing them again.
        /// </summary>
        Func<Task> lastSetup;

        public WeatherVM(IDBSingleProfileService dbService) : base(dbService)
        {
            Days = Enumerable.Range(0, MaxDays).Select(i => new WeatherDayVM()).ToList();
        }

        public IList<WeatherDayVM> Days { get; private set; }

        public int WeatherForDays { get; private set; }

        public string CityName { get; private set; }

        public string Status { get; private set; }

        public override void RefreshModel()
        {
            // The returned task is not awaited. The empty continuation only lets the refresh run
            // on its own.
            lastSetup?.Invoke().ContinueWith(t => { });
        }

        /// <summary>
        /// Loads the forecast of the chosen city. The device location gives no city id, so
        /// without one the page stays empty.
        /// </summary>
        public async Task SetupWeather(bool useDeviceLocation, int geonamesId, string temperatureUnits, WindUnits windUnits, int forDays, bool showWindDirection, string cityName)
        {
            // Stored before the id check, so a refresh also repeats a call that ended on the empty
            // page.
            lastSetup = () => SetupWeather(useDeviceLocation, geonamesId, temperatureUnits, windUnits, forDays, showWindDirection, cityName);
            CityName = cityName;
            // Zero or a negative id means no city has been chosen.
            if (geonamesId <= 0)
            {
                SetupEmptyPage();
                return;
            }
            try
            {
                var url = await dbService.GetWeatherDataSourceUrl(geonamesId);
                List<Timeseries> series;
                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.UserAgent.ParseAdd("DorveRex/1.0");
                    var json = JObject.Parse(await client.GetStringAsync(url));
                    // If properties or timeseries is missing, the list is empty and every day ends
                    // up blank and hidden.
                    series = json["properties"]?["timeseries"]?.ToObject<List<Timeseries>>(Timeseries.JSON_SERIALIZER) ?? new List<Timeseries>();
                }
                var days = new List<WeatherDayVM>();
                for (int i = 0; i < MaxDays; i++)
                {
                    var date = DateTime.Today.AddDays(i);
                    // Today takes the entry nearest to now. Later days take the entry nearest to
                    // local noon. Entries without instant details never count.
                    var aim = i == 0 ? DateTime.Now : date.AddHours(12);
                    var entry = series.Where(s => s.Time.ToLocalTime().Date == date && s.Data?.Instant?.Details != null)
                        .OrderBy(s => Math.Abs((s.Time.ToLocalTime() - aim).TotalMinutes)).FirstOrDefault();
                    // A day with no entry keeps a default WeatherDayVM, with null texts and
                    // Visible false.
                    days.Add(entry == null ? new WeatherDayVM() : CreateDay(i, date, entry, temperatureUnits, windUnits, showWindDirection, forDays));
                }
                // Bound properties are swapped on the main thread, and the empty name makes every
                // bound property be read again.
                Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                {
                    Days = days;
                    // For example, forDays 10 gives 5. With forDays 0 only today is visible, since
                    // Visible is index <= forDays.
                    WeatherForDays = Math.Min(forDays, MaxDays - 1);
                    Status = null;
                    NotifyPropertyChanged(string.Empty);
                });
            }
            catch (Exception e)
            {
                // Any failure leaves the page empty with the error status, whether in the source
                // lookup, the download or the parse.
                Dependentor.Log("WeatherVM: reading the forecast failed, error: " + e.Message, true);
                SetupEmptyPage(AppResourcesDisplay.ErrorReadingData);
            }
        }

        public void SetupEmptyPage()
        {
            SetupEmptyPage(WeatherResources.PleaseSelectBothCountryAndCityWeather);
        }

        void SetupEmptyPage(string status)
        {
            Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
            {
                // Fresh blank days, all hidden.
                Days = Enumerable.Range(0, MaxDays).Select(i => new WeatherDayVM()).ToList();
                WeatherForDays = 0;
                Status = status;
                NotifyPropertyChanged(string.Empty);
            });
        }

        static WeatherDayVM CreateDay(int index, DateTime date, Timeseries entry, string temperatureUnits, WindUnits windUnits, bool showWindDirection, int forDays)
        {
            // Uses the next-hour block when there is one, and falls back to the six-hour block
            // otherwise.
            var forecast = entry.Data.Next1Hour != null ? entry.To1HourContract() : entry.To6HoursContract();
            var fahrenheit = string.Equals(temperatureUnits, "F", StringComparison.OrdinalIgnoreCase);
            // For example, 20 °C gives 20 * 9 / 5 + 32 = 68 °F.
            var temperature = fahrenheit ? forecast.temperature * 9 / 5 + 32 : forecast.temperature;
            var beaufort = BeaufortLimits.Count(l => forecast.windSpeed >= l);
            // Day names from the day after tomorrow on are looked up as "Weather_" plus the
            // English day name, such as "Weather_Monday". Wind texts are looked up as
            // "Weather_Beaufort0" to "Weather_Beaufort12".
            return new WeatherDayVM
            {
                DayName = index == 0 ? WeatherResources.Weather_Today : index == 1 ? WeatherResources.Weather_Tomorrow
                    : WeatherResources.ResourceManager.GetString("Weather_" + date.DayOfWeek, WeatherResources.Culture),
                SymbolCode = forecast.symbol,
                TemperatureValue = string.Format("{0:0}°", temperature),
                WindDirection = forecast.windDirection,
                WindSpeedValue = windUnits == WindUnits.DontDisplay ? null : string.Format("{0:0}", ConvertWindSpeed(forecast.windSpeed, windUnits)),
                WindSpeedUnit = WindUnitText(windUnits),
                WindSpeedText = windUnits == WindUnits.DontDisplay ? null : WeatherResources.ResourceManager.GetString("Weather_Beaufort" + beaufort, WeatherResources.Culture),
                ShowWindDirection = showWindDirection && windUnits != WindUnits.DontDisplay,
                Visible = index <= forDays
            };
        }

        /// <summary>
        /// The forecast gives metres per second.
        /// </summary>
        static double ConvertWindSpeed(double metresPerSecond, WindUnits units)
        {
            // 1 m/s is 3.6 km/h, 1.943844 knots or 2.236936 mph. Mps and any other unit return the
            // value unchanged.
            switch (units)
            {
                case WindUnits.Kmph: return metresPerSecond * 3.6;
                case WindUnits.Kts: return metresPerSecond * 1.943844;
                case WindUnits.Mph: return metresPerSecond * 2.236936;
                default: return metresPerSecond;
            }
        }

        /// <summary>
        /// DontDisplay and any unlisted unit give no unit text.
        /// </summary>
        static string WindUnitText(WindUnits units)
        {
            switch (units)
            {
                case WindUnits.Kmph: return WeatherResources.Weather_kmph;
                case WindUnits.Mps: return WeatherResources.Weather_mps;
                case WindUnits.Kts: return WeatherResources.Weather_kts;
                case WindUnits.Mph: return WeatherResources.Weather_mph;
                default: return null;
            }
        }
    }
}
