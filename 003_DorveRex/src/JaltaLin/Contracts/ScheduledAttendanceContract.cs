using System.Collections.Generic;

namespace JaltaLin.Contracts
{
    /// <summary>
    /// Attendance counts per tab and the records of the tab asked for.
    /// </summary>
    public class ScheduledAttendanceContract
    {
        public int ArrivingCount { get; set; }
        public int ArrivedCount { get; set; }
        public int NotComingCount { get; set; }
        public int LeavingCount { get; set; }
        public int LeftCount { get; set; }
        public IEnumerable<InOutOccurenceContract> RecordGroups { get; set; }
    }
}
