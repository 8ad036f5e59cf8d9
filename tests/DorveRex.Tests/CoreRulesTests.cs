/*
 * Checks two business helpers directly with fixed inputs, without starting the app: the password
 * rules and the helper that decides journal entries for calendar events. Each assertion traces one
 * combination of dates, flags and timestamps to the expected answer.
 */
using System;
using System.Collections.Generic;
using JaltaLin.API.Business;
using JaltaLin.Contracts;
using Xunit;

namespace DorveRex.Tests
{
    public class PasswordValidationRulesTests
    {
        [Theory]
        [InlineData("Abcdefg1!", true)]
        [InlineData("abcdefg1!", true)]   // one missing class is tolerated
        [InlineData("abcdefg1", false)]   // upper case and symbol missing
        [InlineData("Ab1!", false)]       // too short
        public void OnePasswordClassMayBeMissing(string password, bool valid)
        {
            // A null result from ValidatePassword means the password passed, and any other result
            // counts as a rejection. "abcdefg1!" lacks only upper case and passes, while
            // "abcdefg1" lacks two classes and fails.
            Assert.Equal(valid, new PasswordValidationRules().ValidatePassword(password) == null);
        }
    }

    public class EventInfoHelperTests
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so each test gets its own
        /// helper.
        /// </summary>
        private readonly EventInfoHelper helper = new EventInfoHelper();

        [Fact]
        public void JournalEntryIsRequiredOnlyForPastCancelledOrFlaggedOrganisationEvents()
        {
            var today = DateTime.UtcNow;
            var yesterday = today.AddDays(-1);
            // A non-organisation event needs no entry even when it is past with flags set. For
            // organisation events, a past date, or a true third or fourth argument, is enough on
            // its own.
            Assert.False(helper.IsJournalEntryRequired(yesterday, false, true, true, isOrganizationEvent: false));
            Assert.False(helper.IsJournalEntryRequired(today, false, false, false, true));
            Assert.True(helper.IsJournalEntryRequired(yesterday, false, false, false, true));
            Assert.True(helper.IsJournalEntryRequired(today, false, true, false, true));
            Assert.True(helper.IsJournalEntryRequired(today, false, false, true, true));
            // A cancellation on one of the event's profiles counts like a flag on the event
            // itself.
            var profileCancelled = new EventInfoContract
            {
                EventDate = today,
                OrganizationEvent = true,
                EventInfoProfiles = new List<ProfileEventInfoContract> { new ProfileEventInfoContract { CancelledAt = today } }
            };
            Assert.True(helper.IsJournalEntryRequired(profileCancelled));
        }

        [Fact]
        public void MissingEntryIsReportedOnlyWhenOneIsRequired()
        {
            var yesterday = DateTime.UtcNow.AddDays(-1);
            // Only the blank entry on a required event gives true, since whitespace counts as
            // missing. A filled entry, or a null journal where no entry is needed, gives false.
            Assert.True(helper.CanEventBeSavedLocally(yesterday, true, false, false, new CalendarJournalBaseContract { Entry = "  " }, true));
            Assert.False(helper.CanEventBeSavedLocally(yesterday, true, false, false, new CalendarJournalBaseContract { Entry = "Done" }, true));
            Assert.False(helper.CanEventBeSavedLocally(yesterday, true, false, false, null, false));
        }

        [Fact]
        public void ConfirmationWinsOverCancellationUnlessATypeIsGiven()
        {
            // With both timestamps set, the event counts as done, but a type passed in explicitly
            // overrides that.
            var both = new EventInfoContract { ConfirmedAt = DateTime.UtcNow, CancelledAt = DateTime.UtcNow };
            Assert.Equal(CalendarJournalEntryTypes.EventDone, helper.GetCalendarJournalEntryType(both));
            Assert.Equal(CalendarJournalEntryTypes.EventCancelled, helper.GetCalendarJournalEntryType(new EventInfoContract { CancelledAt = DateTime.UtcNow }));
            Assert.Equal(CalendarJournalEntryTypes.EventNotDone, helper.GetCalendarJournalEntryType(both, CalendarJournalEntryTypes.EventNotDone));
            // The status-change overloads map Cancelled to EventCancelled and two true flags to
            // EventDone.
            Assert.Equal(CalendarJournalEntryTypes.EventCancelled, helper.GetCalendarJournalEntryTypeForEventStatusChange(EventStatuses.Cancelled));
            Assert.Equal(CalendarJournalEntryTypes.EventDone, helper.GetCalendarJournalEntryTypeForEventStatusChange(true, true));
        }
    }
}
