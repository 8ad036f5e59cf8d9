/*
 * Models one forecast time step read from snake_case JSON and turns it into a TimeForecast for
 * either the following hour or the following six hours. Both conversions first copy the instant
 * readings (temperature and wind), then set the end time and the weather symbol from the matching
 * period block.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;

namespace DorveRex.Core
{
    public class Timeseries
    {
        /// <summary>
        /// Maps PascalCase properties to snake_case keys, so AirTemperature reads
        /// "air_temperature"; the explicit JsonProperty names on Data override this for the period
        /// keys.
        /// </summary>
        public static readonly JsonSerializer JSON_SERIALIZER = new JsonSerializer
        {
            ContractResolver = new DefaultContractResolver
            {
                NamingStrategy = new SnakeCaseNamingStrategy()
            },
            Formatting = Formatting.Indented
        };

        public DateTime Time { get; set; }

        public Data Data { get; set; }

        /// <summary>
        /// Splits the day into four six-hour periods numbered 0 to 3; for example, 14:00 gives 14 /
        /// 6 = 2.
        /// </summary>
        private int GetPeriodNumber() => Time.Hour / 6;

        public TimeForecast To1HourContract()
        {
            var timeForecast = ToInstantContract();
            timeForecast.uTCTo = Time.AddHours(1);
            var symbolCode = Data.Next1Hour?.Summary?.SymbolCode;
            // The symbol stays null when the one-hour block or its summary is absent.
            timeForecast.symbol = symbolCode == null
                ? null
                : symbolCode;
            return timeForecast;
        }

        public TimeForecast To6HoursContract()
        {
            var timeForecast = ToInstantContract();
            timeForecast.uTCTo = Time.AddHours(6);
            var symbolCode = Data.Next6Hours?.Summary?.SymbolCode;
            timeForecast.symbol = symbolCode == null
                ? null
                : symbolCode;
            return timeForecast;
        }

        private TimeForecast ToInstantContract()
        {
            // Instant details must be present, because the fields below are read without a null
            // check.
            var details = Data?.Instant?.Details;
            return new TimeForecast
            {
                fromDate = Time.Date,
                uTCFrom = Time,
                period = GetPeriodNumber(),
                temperature = details.AirTemperature,
                windSpeed = details.WindSpeed,
                windDirection = details.WindFromDirection
            };
        }
    }

    public class Data
    {
        public WeatherTimePeriod Instant { get; set; }

        [JsonProperty("next_1_hours")]
        public WeatherTimePeriod Next1Hour { get; set; }

        [JsonProperty("next_6_hours")]
        public WeatherTimePeriod Next6Hours { get; set; }
    }

    public class WeatherTimePeriod
    {
        public Summary Summary { get; set; }
        public Details Details { get; set; }
    }

    public class Summary
    {
        public string SymbolCode { get; set; }
    }

    public class Details
    {
        public float AirTemperature { get; set; }
        public float WindFromDirection { get; set; }
        public float WindSpeed { get; set; }
    }
}
