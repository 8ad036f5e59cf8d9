/*
 * Sets a new status and comment on one or more scheduled events of a profile and saves them
 * through the profile database service. Both public methods run each event through
 * PrepareEventInfoToUpload, which loads the stored record or creates one, sets the confirm or
 * cancel time and attaches a journal entry. The single path then saves one record with optional
 * tasks, and the bulk path saves all prepared records in one call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DorveRex.Core.LocalModel;
using DorveRex.Core.ViewModels.HelperModels;
using JaltaLin.API.Business.Contracts;
using JaltaLin.Contracts;

namespace DorveRex.Core.ViewModels
{
    public class ProfleEventInfoSetter
    {
        public static async Task<EventInfoModel> SetProfileEventStatus(
            IDBSingleProfileService dbService,
            IEventInfoHelper eventInfoHelper,
            Guid eventScheduleId,
            DateTime eventDate,
            EventStatuses status,
            string comment,
            bool journalEntryRequiredOnDone,
            IEnumerable<EventInfoTaskContract> tasks = null
            )
        {
            var evInfo = await PrepareEventInfoToUpload(dbService, eventInfoHelper, eventScheduleId, eventDate, status, comment, journalEntryRequiredOnDone);

            // When tasks is null, the null-conditional passes null rather than an empty sequence.
            await dbService.SetEventInfo(evInfo, tasks?.Select(t => EventInfoTaskModel.FromContract(t)));
            return evInfo;
        }

        public static async Task SetProfileEventStatusBulk(
            IDBSingleProfileService dbService,
            IEventInfoHelper eventInfoHelper,
            IEnumerable<ProfileEventInfoBaseListVM> eventInfos,
            EventStatuses status,
            string comment
            )
        {
            var infosToUpdate = new List<EventInfoModel>();
            var tasksToUpdate = new List<EventInfoTaskModel>();

            foreach (var evInfo in eventInfos)
            {
                // Each event is prepared in turn and awaited before the next, so there is one
                // database lookup per event, in input order.
                infosToUpdate.Add(await PrepareEventInfoToUpload(dbService, eventInfoHelper, evInfo.EventScheduleId, evInfo.EventDate, status, comment, evInfo.JournalEntryRequiredOnDone));
            }

            await dbService.SetEventInfos(infosToUpdate, tasksToUpdate);
        }

        private static async Task<EventInfoModel> PrepareEventInfoToUpload(
            IDBSingleProfileService dbService,
            IEventInfoHelper eventInfoHelper,
            Guid eventScheduleId, DateTime eventDate, EventStatuses status, string comment, bool journalEntryRequiredOnDone)
        {
            var evInfo = await dbService.GetEventInfo(eventScheduleId, eventDate);
            var now = DateTime.Now;
            // Current local time cut to the whole minute, with kind Unspecified; 14:37:52.8
            // becomes 14:37:00.
            var confirmDate = new DateTime(new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0, 0).Ticks, DateTimeKind.Unspecified);

            // A missing record is created with a fresh Id and the service's ProfileId.
            if (evInfo == null)
                evInfo = new EventInfoModel
                {
                    Id = Guid.NewGuid(),
                    EventTime = eventDate,
                    EventScheduleId = eventScheduleId,
                    ProfileId = dbService.ProfileId
                };
            // Any status other than Validated or Cancelled clears both timestamps, so an earlier
            // confirm or cancel is undone.
            evInfo.ConfirmedAt = status == EventStatuses.Validated ? confirmDate : (DateTime?)null;
            evInfo.CancelledAt = status == EventStatuses.Cancelled ? confirmDate : (DateTime?)null;
            evInfo.JournalEntryRequiredOnDone = journalEntryRequiredOnDone;

            // Replaces any earlier journal entry on the record instead of adding to it.
            evInfo.CalendarJournalEntry = new CalendarJournalBaseContract
            {
                Entry = comment,
                EntryType = eventInfoHelper.GetCalendarJournalEntryTypeForEventStatusChange(status)
            };

            return evInfo;
        }
    }
}
