/*
 * Maps event statuses to calendar journal entry types and decides whether an event needs a journal
 * entry. The boolean overloads build a throwaway EventInfoContract from their flags. They feed it
 * to the same rules a real contract goes through, so both paths share IsJournalEntryRequired.
 */
using JaltaLin.API.Business.Contracts;
using JaltaLin.Contracts;
using System;
using System.Linq;

namespace JaltaLin.API.Business
{
    public class EventInfoHelper : IEventInfoHelper
    {
        public CalendarJournalEntryTypes GetCalendarJournalEntryType(EventInfoContract eventInfo, CalendarJournalEntryTypes? givenType = null)
        {
            // An explicit type wins. Otherwise a confirmed event counts as done even if it is also
            // cancelled, and an event with neither timestamp is not done.
            return givenType.HasValue ?
                givenType.Value :
                eventInfo.ConfirmedAt.HasValue ?
                    CalendarJournalEntryTypes.EventDone :
                    eventInfo.CancelledAt.HasValue ?
                        CalendarJournalEntryTypes.EventCancelled :
                        CalendarJournalEntryTypes.EventNotDone;
        }

        public bool CanEventBeSavedLocally(
            DateTime eventDate,
            bool confirmed,
            bool cancelled,
            bool flagSet,
            CalendarJournalBaseContract journalEntry,
            bool isOrganizationEvent)
        {
            var eventInfo = GenerateEventInfoContract(eventDate, confirmed, cancelled, flagSet, isOrganizationEvent);
            // Returns true only when a journal entry is required and no entry with visible text is
            // given. An event that needs no entry returns false.
            return IsJournalEntryRequired(eventInfo) && !IsJournalEntryProvided(journalEntry);
        }

        private EventInfoContract GenerateEventInfoContract(
            DateTime eventDate,
            bool confirmed,
            bool cancelled,
            bool flagSet,
            bool isOrganizationEvent)
        {
            // Each flag becomes the current UTC timestamp. EventInfoProfiles is left unset, so
            // profile-level cancellations never count for contracts built here.
            return new EventInfoContract
            {
                EventDate = eventDate,
                ConfirmedAt = confirmed ? DateTime.UtcNow : (DateTime?)null,
                CancelledAt = cancelled ? DateTime.UtcNow : (DateTime?)null,
                JournalEntryRequiredOnDone = flagSet,
                OrganizationEvent = isOrganizationEvent
            };
        }

        public bool IsJournalEntryRequired(
            DateTime eventDate,
            bool confirmed,
            bool cancelled,
            bool flagSet,
            bool isOrganizationEvent)
        {
            var eventInfo = GenerateEventInfoContract(eventDate, confirmed, cancelled, flagSet, isOrganizationEvent);
            return IsJournalEntryRequired(eventInfo);
        }

        public bool IsJournalEntryRequired(EventInfoContract eventInfo)
        {
            // Only organization events can need an entry, and for them any one condition suffices:
            // dated before today in UTC, cancelled, or flagged. Example: an organization event
            // dated yesterday that is neither cancelled nor flagged needs an entry; the same event
            // without the organization mark does not.
            return eventInfo.OrganizationEvent && ((IsPastEvent(eventInfo) || IsCancelledEvent(eventInfo)) || IsFlagSet(eventInfo));
        }

        private bool IsPastEvent(EventInfoContract eventInfo)
        {
            // Only calendar days are compared, so an event earlier today is not yet past.
            return eventInfo.EventDate.Date < DateTime.UtcNow.Date;
        }

        private bool IsCancelledEvent(EventInfoContract eventInfo)
        {
            // A cancellation on any single profile counts as cancelling the event.
            var profileCancel = eventInfo.EventInfoProfiles != null && eventInfo.EventInfoProfiles.Any(x => x.CancelledAt.HasValue);

            return eventInfo.CancelledAt.HasValue || profileCancel;
        }

        private bool IsFlagSet(EventInfoContract eventInfo)
        {
            return eventInfo.JournalEntryRequiredOnDone;
        }

        public bool IsJournalEntryProvided(CalendarJournalBaseContract journalEntry)
        {
            return journalEntry != null && !string.IsNullOrWhiteSpace(journalEntry.Entry);
        }

        public CalendarJournalEntryTypes GetCalendarJournalEntryTypeForEventStatusChange(bool done, bool cancelled)
        {
            // Done outranks cancelled when both are true.
            return done ?
                CalendarJournalEntryTypes.EventDone :
                    cancelled ?
                        CalendarJournalEntryTypes.EventCancelled :
                        CalendarJournalEntryTypes.EventNotDone;
        }

        public CalendarJournalEntryTypes GetCalendarJournalEntryTypeForEventStatusChange(EventStatuses status)
        {
            switch (status)
            {
                case EventStatuses.Done:
                    return CalendarJournalEntryTypes.EventDone;
                case EventStatuses.Cancelled:
                    return CalendarJournalEntryTypes.EventCancelled;
                // Every status other than Done or Cancelled maps to EventNotDone.
                default:
                    return CalendarJournalEntryTypes.EventNotDone;
            }
        }
    }
}
