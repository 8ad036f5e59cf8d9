/*
 * Extends an event schedule with the id, start and optional end of the series that the segment
 * belongs to.
 */
using System;

namespace JaltaLin.Contracts
{
    public class EventScheduleSegmentContract : EventScheduleContract
    {
        public Guid? SeriesId { get; set; }
        public DateTime SeriesStart { get; set; }
        public DateTime? SeriesValidTo { get; set; }
    }
}
