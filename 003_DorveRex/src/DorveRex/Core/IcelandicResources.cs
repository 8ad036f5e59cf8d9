/*
 * Supplies Icelandic weekday wording for rule-based day names, using fixed stems from a table
 * filled in the constructor. Rules that have no Icelandic case fall back to the default culture
 * wording.
 */
using System;
using System.Collections.Generic;
using JaltaLin.Contracts;

namespace DorveRex.Core
{
    class IcelandicResources : DefaultResources
    {
        
        public IcelandicResources()
        {
            // Fills the inherited weekDays field with stems for all seven days; one rule appends a
            // suffix to them below.
            weekDays = new Dictionary<DayOfWeek, string>()
            {
                { DayOfWeek.Monday, "mánudag" },
                { DayOfWeek.Tuesday, "þriðjudag" },
                { DayOfWeek.Wednesday, "miðvikudag" },
                { DayOfWeek.Thursday, "fimmtudag" },
                { DayOfWeek.Friday, "föstudag" },
                { DayOfWeek.Saturday, "laugardag" },
                { DayOfWeek.Sunday, "sunnudag" },
            };
        }

        public override string GetDayOfWeekForRule(ModificationRule rule, DayOfWeek day, bool firstUpperCase = false) 
        {
            string result = string.Empty;
            switch (rule)
            {
                case ModificationRule.WeekDayForToday:
                case ModificationRule.WeekDayForTomorrow:
                case ModificationRule.WeekDayForYesterday:
                case ModificationRule.AfterNounAccusativeSingular:
                    weekDays.TryGetValue(day, out result);
                    break;
                case ModificationRule.WeekDayExceptYesterdayTodayTomorrow:
                    weekDays.TryGetValue(day, out result);
                    // The table holds all seven days, so the lookup finds a stem and the suffix is
                    // appended to it.
                    result = result + "inn";
                    break;
                default:
                    // Every other rule, such as WeekDayValidTo, returns the default full day name
                    // directly; the base call already applies firstUpperCase.
                    return base.GetDayOfWeekForRule(rule, day, firstUpperCase);
            }
            // Only the table-based cases reach here; without firstUpperCase the stem is returned
            // exactly as stored.
            return firstUpperCase ? CultureSettings.GetFirstCharUpperCase(result) : result;
        }


    }
}
