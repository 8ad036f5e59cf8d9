/*
 * FullDay is zero and the default. PartDay is one.
 */
namespace JaltaLin.Contracts
{
    public enum HolidayDuration
    {
        FullDay,
        PartDay
    }
}
