/*
 * Describes one visit for an event schedule and its profile schedule: its time, an optional leave
 * time, a confirmation flag, remarks, the users as strings and the event title.
 */
using System;
using System.Collections.Generic;

namespace JaltaLin.Contracts
{
    public class VisitContract
    {
        public Guid EventScheduleId { get; set; }
        public Guid ProfileEventScheduleId { get; set; }
        public DateTime Time { get; set; }
        public DateTime? LeaveTime { get; set; }
        public bool Confirmed { get; set; }
        public string Remarks { get; set; }
        public List<string> Users { get; set; }
        public string EventTitle { get; set; }
    }
}
