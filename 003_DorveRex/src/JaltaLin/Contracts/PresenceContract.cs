/*
 * Describes a recurring presence: start and end times, repetition end, interval settings that use
 * the same enums as event schedules, optional location and program with names, billing and
 * read-only flags, and exception periods.
 */
using System;
using System.Collections.Generic;

namespace JaltaLin.Contracts
{
    public class PresenceContract
    {
        public Guid Id { get; set; }
        public Guid? LocationId { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public DateTime RepetitionEnd { get; set; }
        public string Remarks { get; set; }
        public Guid? ProgramId { get; set; }

        public string LocationName { get; set; }
        public string ProgramName { get; set; }

        public int Interval { get; set; }
        /// <summary>
        /// Unlike EventScheduleContract, these enums are plain properties, so setting Type leaves
        /// WeekOfMonth and WeekDays untouched.
        /// </summary>
        public IntervalTypes Type { get; set; }
        public WeekOfMonth? WeekOfMonth { get; set; }
        public WeekDaysInterval? WeekDays { get; set; }

        public bool Billable { get; set; }

        public IEnumerable<PresenceExceptionContract> Exceptions { get; set; }

        public bool ReadOnly { get; set; }
    }
}
