/*
 * Describes one task attached to an event schedule, with an optional info card and a SortOrder for
 * ordering tasks.
 */
using System;

namespace JaltaLin.Contracts
{
    public class EventScheduleTaskContract
    {
        public Guid Id { get; set; }

        public Guid? InfoCardId { get; set; }
        public string Title { get; set; }
        public int SortOrder { get; set; }
    }
}
