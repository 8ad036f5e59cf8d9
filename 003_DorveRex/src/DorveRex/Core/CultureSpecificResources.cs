using System;
using System.Collections.Generic;
using JaltaLin.Contracts;

namespace DorveRex.Core
{
    /// <summary>
    /// Base for per-culture wording of days, months, week-of-month counters and intervals. The rule
    /// tells which grammatical context the word appears in.
    /// </summary>
    public abstract class CultureSpecificResources
    {
        public enum ModificationRule {WeekDayValidTo, MonthOf, WeekOfMonth, WeekDayForToday, WeekDayForTomorrow, WeekDayForYesterday, WeekDayExceptYesterdayTodayTomorrow, AfterNounAccusativeSingular };

        /// <summary>
        /// Filled only by subclasses that need special forms. Here it may stay null.
        /// </summary>
        protected Dictionary<DayOfWeek, string> weekDays;
        protected Dictionary<int, string> months;

        /// <summary>
        /// Get the Day of Week as in the given rule context in current culture
        /// Default is culture specific representation of the specific day of week
        /// English culture gives the same representation as GetCultureFullDayName
        /// </summary>
        /// <param name="rule"></param>
        /// <param name="day"></param>
        /// <returns></returns>
        public abstract string GetDayOfWeekForRule(ModificationRule rule, DayOfWeek day, bool firstUpperCase = false);


        /// <summary>
        /// Get the month of the year as in the given rule context in current culture
        /// Default is culture specific representation of the specific month
        /// English culture gives the same representation as GetCultureMonthName
        /// </summary>
        /// <param name="rule"></param>
        /// <param name="monthNumber">1 for January, 12 for December, etc.</param>
        /// <returns></returns>
        public abstract string GetMonthForRule(ModificationRule rule, int monthNumber, bool firstUpperCase = false);

        /// <summary>
        /// Gets the culture specific , ordered week-of-month descriptors for the given day
        /// Default English culture is First Monday, Second Monday, etc.
        /// </summary>
        /// <param name="day"></param>
        /// <returns>Collection of string values will leaving the day name empty - means a combined CustomDay object will give day descriptions that fit the week-of-month wording</returns>
        public abstract IEnumerable<string> GetWeekOfMonthCountersForDay(DayOfWeek day);

        /// <summary>
        /// Get the culture specific version of number * interval
        /// For instance, in icelandic, 1 day has a single word representation notAsInNumber * days, while 2 days has 2 * days
        /// </summary>
        /// <param name="interval"></param>
        /// <param name="number"></param>
        /// <returns></returns>
        public abstract string GetIntervalTypeForNumber(IntervalTypes interval, uint number);

    }

}
