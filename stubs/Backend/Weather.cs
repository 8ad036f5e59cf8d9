// Plain stand-in for the weather data source that the web API names for a city (no weather service
// can be reached from here). It answers in the forecast format WeatherVM reads (properties.timeseries
// with instant details and the next 1 and 6 hours' symbol), with values worked out from the place
// (its geonames id) and the time asked: a season and a day curve around a mean of the place.
using System.Text.Json.Nodes;

namespace Backend
{
    static class Weather
    {
        static int Mix(params int[] values) => values.Aggregate(17, (h, v) => unchecked((h ^ v) * 0x5bd1e995 ^ (h >> 13))) & int.MaxValue;

        static double Temperature(int place, DateTime utc) =>
            Math.Round(12 + place % 17 - 8 - 9 * Math.Cos(2 * Math.PI * (utc.DayOfYear - 20) / 365.0)
                - 4 * Math.Cos(2 * Math.PI * (utc.Hour - 3) / 24.0) + Mix(place, utc.DayOfYear, utc.Hour) % 10 / 10.0, 1);

        static string Symbol(int place, DateTime utc, double temperature)
        {
            var sky = Mix(place, utc.DayOfYear, utc.Hour / 6) % 5;
            var part = utc.Hour >= 6 && utc.Hour < 18 ? "_day" : "_night";
            return sky switch { 0 => "clearsky" + part, 1 => "fair" + part, 2 => "partlycloudy" + part, 3 => "cloudy", _ => temperature > 1 ? "rain" : "snow" };
        }

        static JsonObject Period(int place, DateTime utc) => new JsonObject
        {
            ["summary"] = new JsonObject { ["symbol_code"] = Symbol(place, utc, Temperature(place, utc)) }
        };

        /// <summary>
        /// Hourly points for the next 60 hours, then six-hourly points up to ten days ahead.
        /// </summary>
        public static JsonObject Forecast(int place, DateTime utcNow)
        {
            var series = new JsonArray();
            var start = new DateTime(utcNow.Year, utcNow.Month, utcNow.Day, utcNow.Hour, 0, 0, DateTimeKind.Utc);
            for (var t = start; t < start.AddDays(10); t = t.AddHours(t < start.AddHours(60) ? 1 : 6))
            {
                var data = new JsonObject
                {
                    ["instant"] = new JsonObject
                    {
                        ["details"] = new JsonObject
                        {
                            ["air_temperature"] = Temperature(place, t), ["wind_speed"] = 1 + Mix(place, t.DayOfYear) % 90 / 10.0,
                            ["wind_from_direction"] = Mix(place, t.DayOfYear, 1) % 360
                        }
                    },
                    ["next_6_hours"] = Period(place, t)
                };
                if (t < start.AddHours(60))
                    data["next_1_hours"] = Period(place, t);
                series.Add(new JsonObject { ["time"] = t.ToString("yyyy-MM-ddTHH:mm:ssZ"), ["data"] = data });
            }
            return new JsonObject
            {
                ["type"] = "Feature", ["properties"] = new JsonObject { ["meta"] = new JsonObject { ["updated_at"] = start.ToString("yyyy-MM-ddTHH:mm:ssZ") }, ["timeseries"] = series }
            };
        }
    }
}
