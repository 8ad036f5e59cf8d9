using SQLite;
using System;
using System.Linq;
using JaltaLin.Contracts;

namespace DorveRex.Core.LocalModel
{
    /// <summary>
    /// A schedule row read together with the id of its link to one profile. Query result only,
    /// not a table.
    /// </summary>
    public class EventScheduleModelEx : EventScheduleModel
    {
        public Guid ProfileEventScheduleId { get; set; }

        /// <summary>
        /// Local midnight of the first occurrence's day, as UTC.
        /// </summary>
        [Ignore]
        public DateTime FirstOccurrenceUTC => FirstOccurrence.Date.ToUniversalTime();

        /// <summary>
        /// Local midnight of the last day that can hold an occurrence, as UTC: the first day for a
        /// single event, else the day of ValidTo, or the last representable day when open-ended.
        /// </summary>
        [Ignore]
        public DateTime LastOccurrenceUTC => (IntervalType == IntervalTypes.Single ? FirstOccurrence.Date : (ValidTo?.Date ?? DateTime.MaxValue.Date)).ToUniversalTime();

        /// <summary>
        /// The occurrence within the 24 hours from midnight of the given day, or DateTime.MinValue
        /// when the schedule has none there.
        /// </summary>
        public DateTime TimeIn24H(DateTime day) => DBUtils.GenerateOccurrences(this, day.Date, day.Date.AddDays(1)).FirstOrDefault();
    }
}
