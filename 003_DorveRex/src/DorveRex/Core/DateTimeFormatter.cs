/*
 * Static .NET custom format strings for showing a time in 24-hour or 12-hour form, usable with
 * DateTime.ToString.
 */
namespace DorveRex.Core
{
    public static class DateTimeFormatter
    {
        public static readonly string Get24hTime = "HH:mm";
        public static readonly string Get24hTimeWithSeconds = "HH:mm:ss";
        public static readonly string Get12hTime = "hh:mm";
        public static readonly string Get12hTimeAMPM = "hh:mmtt";
        public static readonly string Get12hTimeAMPMWithSeconds = "hh:mm:sstt";
        public static readonly string Get12hTimeAMPMWithSpace = "hh:mm tt";
        public static readonly string Get12hTimeAMPMWithSpaceAndSeconds = "hh:mm:ss tt";
        /// <summary>
        /// A single t keeps only the designator's first letter, so 14:05 in en-US gives 02:05P.
        /// </summary>
        public static readonly string Get12hTimeAP = "hh:mmt";
        public static readonly string Get12hTimeAPWithSpace = "hh:mm t";
    }
}
