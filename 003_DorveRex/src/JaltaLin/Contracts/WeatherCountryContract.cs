/*
 * Pairs a country code with a country name.
 */
namespace JaltaLin.Contracts
{
    public class WeatherCountryContract
    {
        public string CountryCode { get; set; }
        public string Name { get; set; }
    }
}
