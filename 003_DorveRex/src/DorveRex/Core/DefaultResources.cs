/*
 * Supplies fallback culture wording. Day and month names are delegated to CultureSettings, and
 * interval types map to resource strings. CultureResources selects it for cultures other than
 * Polish and Icelandic, and IcelandicResources derives from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JaltaLin.Contracts;

namespace DorveRex.Core
{
    class DefaultResources : CultureSpecificResources
    {
        /// <summary>
        /// The rule is ignored; every rule gets the current culture's full day name, with its first
        /// letter lower-cased unless firstUpperCase is set.
        /// </summary>
        public override string GetDayOfWeekForRule(ModificationRule rule, DayOfWeek day, bool firstUpperCase = false)
        {
            return CultureSettings.GetCultureFullDayName(day, firstUpperCase);
        }

        public override string GetMonthForRule(ModificationRule rule, int monthNumber, bool firstUpperCase = false)
        {
            // Both rule and firstUpperCase are ignored; the month name comes back exactly as the
            // current culture formats it.
            return CultureSettings.GetCultureMonthName(monthNumber);
        }

        public override IEnumerable<string> GetWeekOfMonthCountersForDay(DayOfWeek day)
        {
            // Five counters in order, the fifth standing for the last occurrence in the month; the
            // day argument is not used.
            return new List<string>()
            {
                AppResources.First, 
                AppResources.Second,
                AppResources.Third,
                AppResources.Fourth,
                AppResources.Last,
            };
        }

        public override string GetIntervalTypeForNumber(IntervalTypes interval, uint number)
        {
            // The number is ignored here; only the interval type chooses the text.
            string translation = string.Empty;
            switch(interval)
            {
                case IntervalTypes.Daily:
                    translation = AppResources.days_braces;
                    break;
                case IntervalTypes.Weekly:
                    translation = AppResources.weeks_braces;
                    break;
                case IntervalTypes.Monthly:
                    translation = AppResources.monthsOn;
                    break;
                case IntervalTypes.Yearly:
                    translation = AppResources.yearsOn;
                    break;
                // Single, WeekDays and any unlisted value yield an empty string.
                case IntervalTypes.Single:
                case IntervalTypes.WeekDays:
                default:
                    translation = string.Empty;
                    break;
            }
            return translation;
        }
        
    }
}
