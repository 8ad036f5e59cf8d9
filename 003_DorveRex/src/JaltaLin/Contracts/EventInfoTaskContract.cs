using System;

namespace JaltaLin.Contracts
{
    /// <summary>
    /// State of one schedule task for one occurrence.
    /// </summary>
    public class EventInfoTaskContract
    {
        public Guid EventInfoId { get; set; }
        public Guid EventScheduleTaskId { get; set; }
        public string Title { get; set; }
        public int SortOrder { get; set; }
        public Guid? InfoCardId { get; set; }
        public bool Done { get; set; }
        public bool Checked { get; set; }
    }
}
