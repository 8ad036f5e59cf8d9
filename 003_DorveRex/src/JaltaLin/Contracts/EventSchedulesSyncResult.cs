/*
 * A sync result over schedule segments that also carries a collection of series contracts in
 * masterItems.
 */
using System.Collections.Generic;

namespace JaltaLin.Contracts
{
    public class EventSchedulesSyncResult : SyncResult<EventScheduleSegmentContract>
    {
        public IEnumerable<EventScheduleSeriesContract> masterItems { get; set; }
    }
}
