using System;

namespace JaltaLin.Contracts
{
    /// <summary>
    /// Names one occurrence: its schedule and date.
    /// </summary>
    public class EventInfoBaseContract
    {
        public Guid EventScheduleId { get; set; }
        public DateTime EventDate { get; set; }
    }
}
