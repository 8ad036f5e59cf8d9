/*
 * Groups the schedule segments of one series with their profile event infos and the series' start
 * and optional end; Id is nullable, so a series may arrive without one.
 */
using System;
using System.Collections.Generic;

namespace JaltaLin.Contracts
{
    public class EventScheduleSeriesContract
    {
        public IEnumerable<EventScheduleContract> Segments { get; set; }
        public IEnumerable<ProfileEventInfoContract> EventInfos { get; set; }
        public Guid? Id { get; set; }
        public DateTime SeriesStart { get; set; }
        public DateTime? SeriesValidTo { get; set; }
    }
}
