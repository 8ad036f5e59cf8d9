using System;
using System.Collections.Generic;

namespace JaltaLin.Contracts
{
    /// <summary>
    /// Status of one occurrence for the whole event, with the per-profile records of an
    /// organisation event.
    /// </summary>
    public class EventInfoContract : EventInfoBaseContract
    {
        public Guid Id { get; set; }
        public DateTime? ConfirmedAt { get; set; }
        public DateTime? CancelledAt { get; set; }
        public string ConfirmedBy { get; set; }
        public string CancelledBy { get; set; }
        public Guid? ConfirmedByUserId { get; set; }
        public string Remarks { get; set; }
        public bool OrganizationEvent { get; set; }
        public bool JournalEntryRequiredOnDone { get; set; }
        public CalendarJournalBaseContract CalendarJournalEntry { get; set; }
        public List<ProfileEventInfoContract> EventInfoProfiles { get; set; }
        public IEnumerable<EventInfoTaskContract> Tasks { get; set; }
    }
}
