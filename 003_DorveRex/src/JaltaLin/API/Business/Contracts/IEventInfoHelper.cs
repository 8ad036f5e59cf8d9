/*
 * Event journal rules. It picks the journal entry type for an event or a status change, decides
 * whether a journal entry is required or provided, and decides whether an event can be saved
 * locally. Several checks take either a whole EventInfoContract or its separate date and status
 * flags.
 */
using System;
using JaltaLin.Contracts;

namespace JaltaLin.API.Business.Contracts
{
    public interface IEventInfoHelper
    {
        CalendarJournalEntryTypes GetCalendarJournalEntryType(EventInfoContract eventInfo, CalendarJournalEntryTypes? givenType = null);
        bool IsJournalEntryRequired(DateTime eventDate, bool confirmed, bool cancelled, bool flagSet, bool isOrganizationEvent);
        bool IsJournalEntryRequired(EventInfoContract eventInfo);
        bool IsJournalEntryProvided(CalendarJournalBaseContract journalEntry);
        /// <summary>
        /// Takes both the status flags and the journal entry, so both feed into the save decision.
        /// </summary>
        bool CanEventBeSavedLocally(DateTime eventDate, bool confirmed, bool cancelled, bool flagSet, CalendarJournalBaseContract journalEntry, bool isOrganizationEvent);
        CalendarJournalEntryTypes GetCalendarJournalEntryTypeForEventStatusChange(bool done, bool cancelled);
        CalendarJournalEntryTypes GetCalendarJournalEntryTypeForEventStatusChange(EventStatuses status);
    }
}
