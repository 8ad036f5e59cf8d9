/*
 * Holds one profile's occurrence of a scheduled event on a given date, with confirmation and
 * cancellation details, an optional journal entry and the event's tasks.
 */
using System;
using System.Collections.Generic;

namespace JaltaLin.Contracts
{
    public class ProfileEventInfoContract
    {
        public Guid Id { get; set; }
        public Guid EventInfoId { get; set; }
        public Guid ProfileId { get; set; }
        public Guid EventScheduleId { get; set; }
        public DateTime EventDate { get; set; }
        /// <summary>
        /// Each nullable timestamp pairs with the ConfirmedBy or CancelledBy string; nothing here
        /// keeps a pair in step.
        /// </summary>
        public DateTime? ConfirmedAt { get; set; }
        public DateTime? CancelledAt { get; set; }
        public List<Guid> Users { get; set; }
        public string Remarks { get; set; }
        public bool Deleted { get; set; }
        public string ConfirmedBy { get; set; }
        public string CancelledBy { get; set; }

        public CalendarJournalBaseContract CalendarJournalEntry { get; set; }
        public bool HasNoTasksOrAllDone { get; set; }
        public bool? JournalEntryRequiredOnDone { get; set; }
        public IEnumerable<EventInfoTaskContract> EventInfoTasks { get; set; }
    }
}
