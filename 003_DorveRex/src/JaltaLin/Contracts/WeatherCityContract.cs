/*
 * Describes a weather city by its numeric GeonamesId, country code and name, with a data path, a
 * forecast URL, and optional coordinates and altitude.
 */
namespace JaltaLin.Contracts
{
    public class WeatherCityContract
    {
        public int GeonamesId { get; set; }
        public string CountryCode { get; set; }
        public string Name { get; set; }
        public string DataPath { get; set; }
        public string ForecastUrl { get; set; }
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
        public double? Altitude { get; set; }
    }
}
