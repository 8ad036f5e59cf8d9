/*
 * Builds one full-day reminder screen message for each day before an event and links it to the
 * profiles that should see it. For each reminder, unwanted links are removed before new ones are
 * added. The EventInfoModel overload skips cancelled profiles; the Guid overload takes every id it
 * is given.
 */
using DorveRex.Core.LocalModel;

using JaltaLin.Contracts;

using System;
using System.Collections.Generic;
using System.Linq;

namespace DorveRex.Core
{
    public class RemindersFactory
	{
		public List<ScreenMessageModel> CreateReminders(DateTime eventOccurence, Guid eventScheduleId, IEnumerable<EventInfoModel> eventInfoModels, int remindersCount)
		{
			var list = new List<ScreenMessageModel>();
			// Reminder n falls n days before the event, so a count of 3 gives reminders one, two
			// and three days ahead, nearest first. A count of 0 gives an empty list, and a
			// negative count makes Enumerable.Range throw.
			foreach (var n in Enumerable.Range(1, remindersCount))
			{
				var reminder = CreateReminder(eventOccurence.AddDays(-n), eventScheduleId);
				var profilesToAdd = FindProfilesToAdd(reminder, eventInfoModels);
				// A new reminder has no links yet, so this finds nothing to remove.
				var profilesToRemove = FindProfilesToRemove(reminder, eventInfoModels);
				UpdateProfiles(reminder, profilesToAdd, profilesToRemove);
				list.Add(reminder);
			}
			return list;
		}

		public List<ScreenMessageModel> CreateReminders(DateTime eventOccurence, Guid eventScheduleId, IEnumerable<Guid> profileIds, int remindersCount)
		{
			var list = new List<ScreenMessageModel>();
			foreach (var n in Enumerable.Range(1, remindersCount))
			{
				var reminder = CreateReminder(eventOccurence.AddDays(-n), eventScheduleId);
                var profilesToAdd = FindProfilesToAdd(reminder, profileIds);
				var profilesToRemove = FindProfilesToRemove(reminder, profileIds);
                UpdateProfiles(reminder, profilesToAdd, profilesToRemove);
                list.Add(reminder);
            }
			return list;
		}

		private void UpdateProfiles(ScreenMessageModel reminder, IEnumerable<Guid> profilesToAdd, IEnumerable<ProfileScreenMessageModel> profilesToRemove)
        {
			foreach (var profilToRemove in profilesToRemove)
            {
				reminder.ProfileScreenMessages.Remove(profilToRemove);
            }

			foreach (var profileToAdd in profilesToAdd)
            {
                reminder.ProfileScreenMessages.Add(new ProfileScreenMessageModel() { Id = Guid.NewGuid(), ProfileId = profileToAdd, ScreenMessageId = reminder.Id});
            }
        }

        private IEnumerable<Guid> FindProfilesToAdd(ScreenMessageModel reminder, IEnumerable<EventInfoModel> newInfoModels)
        {
            // ToList evaluates the filter against the links as they stand before any are added. A
            // profile id repeated in the models therefore yields one link per occurrence.
            return newInfoModels.Where(nim => !reminder.ProfileScreenMessages.Any(op => op.ProfileId == nim.ProfileId) && !nim.CancelledAt.HasValue).ToList().Select(x => x.ProfileId);
        }

        private IEnumerable<Guid> FindProfilesToAdd(ScreenMessageModel reminder, IEnumerable<Guid> newProfileIds)
        {
            // This filter stays lazy and is checked against the growing link list while
            // UpdateProfiles adds to it, so a repeated id yields a single link.
            return newProfileIds.Where(np => !reminder.ProfileScreenMessages.Any(op => op.ProfileId == np));
        }

		private IEnumerable<ProfileScreenMessageModel> FindProfilesToRemove(ScreenMessageModel reminder, IEnumerable<EventInfoModel> newInfoModels)
        {
			// A link is dropped when its profile is absent from the models, or when any model for
			// that profile is cancelled.
			return reminder.ProfileScreenMessages.Where(op => !newInfoModels.Any(nim => op.ProfileId == nim.ProfileId) || newInfoModels.Any(nim => op.ProfileId == nim.ProfileId && nim.CancelledAt.HasValue));
        }

		private IEnumerable<ProfileScreenMessageModel> FindProfilesToRemove(ScreenMessageModel reminder, IEnumerable<Guid> newProfileIds)
        {
			return reminder.ProfileScreenMessages.Where(op => !newProfileIds.Any(np => op.ProfileId == np));
        }

		private ScreenMessageModel CreateReminder(DateTime date, Guid eventScheduleId)
		{
			// The reminder covers the whole calendar day of the given date, from 00:00 to 23:59.
			var reminder = new ScreenMessageModel
			{
				Id = Guid.NewGuid(),
				Type = MessageType.Reminder,
				Message = string.Empty,
				ValidFrom = date.Date,
				LeaveTime = date.Date.AddDays(1).AddMinutes(-1),
				WeekDaysValue = null,
				WeekOfMonthNumberValue = 0,
				WeekOfMonthMode = false,
				IntervalTypeValue = 0,
				Interval = 1,
				FullDay = true,
				EventScheduleId = eventScheduleId,
				ModifiedAt = DateTime.UtcNow,
				ProfileScreenMessages = new List<ProfileScreenMessageModel>()
			};
			return reminder;
		}
	}
}
