/*
 * Day counts from zero to seven, where each member's value equals its number of days.
 */
namespace DorveRex.Core
{
    public enum Preceding
    {
        None = 0,
        OneDay = 1,
        TwoDays = 2,
        ThreeDays = 3,
        FourDays = 4,
        FiveDays = 5,
        SixDays = 6,
        SevenDays = 7,
    }
}
