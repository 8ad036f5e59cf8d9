/*
 * Repetition intervals from 0 to 5. Single is zero, and WeekDays, the last member, is 5.
 */
using System;

namespace JaltaLin.Contracts
{
    public enum IntervalTypes
    {
        Single,
        Daily,
        Weekly,
        Monthly,
        Yearly,
        WeekDays
    }
}
