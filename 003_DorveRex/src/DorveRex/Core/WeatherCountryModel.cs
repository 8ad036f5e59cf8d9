/*
 * Reuses WeatherCountryContract unchanged under a local model name, adding no members.
 */
using JaltaLin.Contracts;

namespace DorveRex.Core
{
    public class WeatherCountryModel : WeatherCountryContract
    {
    }
}
