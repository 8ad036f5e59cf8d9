/*
 * One bit per weekday, from Monday at 1 to Sunday at 64, so Monday | Friday combines to 17.
 */
using System;

namespace JaltaLin.Contracts
{
    [Flags]
    public enum WeekDaysInterval
    {
        Monday = 0b_0000000001,
        Tuesday = 0b_0000000010,
        Wednesday = 0b_0000000100,
        Thursday = 0b_0000001000,
        Friday = 0b_0000010000,
        Saturday = 0b_0000100000,
        Sunday = 0b_0001000000
    };
}
