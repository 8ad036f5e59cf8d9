/*
 * Pulls schedule and event-info changes from the remote store since the versions saved on the
 * local profile and applies them to the local database as inserts, updates or deletes. Each sync
 * method writes the version returned by the remote call back to the profile, both in memory and in
 * its column. SyncRemoteEventSchedules also sends the profile's EventInfosVersion, so whether it
 * runs before or after SyncRemoteEventInfoes changes which version it sends.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using DorveRex.Core.LocalModel;
using JaltaLin.Contracts;
using Newtonsoft.Json;
using Plugin.InAppBilling;
using Xamarin.Essentials;

namespace DorveRex.Core.DBWrappper
{
    public partial class Synchronizer
    {
        /// <summary>
        /// Pairs a notification payload with the action to invoke; both are set once at
        /// construction and are read-only.
        /// </summary>
        private class SynchronizePushNotificationCallback : IPushNotificationCallback
        {
            public SynchronizePushNotificationCallback(PushNotificationPayload payload, Action<IPushNotification> callback)
            {
                Payload = payload;
                Callback = callback;
            }

            public PushNotificationPayload Payload { get; }
            public Action<IPushNotification> Callback { get; }
        }

		private async Task SyncRemoteEventSchedules(ProfileModel currentLocalProfile, Guid currentProfileId)
        {
			EventSchedulesSyncResult schedulesResult = await remoteDB.GetModifiedSchedules(
				currentProfileId,
				currentLocalProfile.EventSchedulesVersion,
				currentLocalProfile.EventInfosVersion);

            // Masters without an Id are skipped; an existing local row decides between insert and
            // update.
            foreach (var master in schedulesResult.masterItems.Where(m => m.Id.HasValue))
			{
				EventScheduleMasterModel masterLocal = await localDB.GetEventScheduleMaster(master.Id.Value);
				if (masterLocal == null)
				{
					await localDB.InsertEventScheduleMaster(EventScheduleMasterModel.FromContract(master));
				}
				else
				{
					await localDB.UpdateEventScheduleMaster(EventScheduleMasterModel.FromContract(master));
				}
			}

			foreach (var scheduleContract in schedulesResult.items)
            {
				var local = await localDB.GetEventScheduleDetailsAsync(scheduleContract.Id);
				// True for a profile event where the current profile has no non-deleted entry,
				// e.g. entries [current deleted, other live] gives true while wholeDeleted stays
				// false.
				bool myProfileDeleted = scheduleContract.ProfileEvent && !scheduleContract.ProfileEventSchedules.Any(p => p.ProfileId == currentProfileId && !p.Deleted);
				// && binds tighter than ||, so a profile event counts as wholly deleted when no
				// live entry has a ProfileId.
				bool wholeDeleted = scheduleContract.Deleted || scheduleContract.ProfileEvent && !scheduleContract.ProfileEventSchedules.Any(p => !p.Deleted && p.ProfileId.HasValue);
				EventScheduleModel eventSchedule = EventScheduleModel.FromContract(scheduleContract, true);
                if (local == null && !wholeDeleted && !myProfileDeleted)
                {
					await localDB.InsertEventSchedule(eventSchedule);
                }
                else
                {
					if (wholeDeleted)
					{
						// Deletion is only issued for schedules already stored locally.
						if (local != null)
						{
							await localDB.DeleteEventSchedule(scheduleContract.Id);
						}
					}
					else
					{
						await localDB.UpdateEventSchedule(eventSchedule, true);
					}
                }
            }

			// The version advances only after every item is applied; if an earlier await throws,
			// the next run fetches the same changes again.
			currentLocalProfile.EventSchedulesVersion = schedulesResult.resultVersion;
			await localDB.UpdateProfileColumn(currentLocalProfile.Id, "EventSchedulesVersion", schedulesResult.resultVersion);


		}


		private async Task SyncRemoteEventInfoes(ProfileModel currentLocalProfile, Guid currentProfileId)
		{
			var eventInfosResult = await remoteDB.GetModifiedEventInfos(currentProfileId, currentLocalProfile.EventInfosVersion).ConfigureAwait(false);

			eventInfosResult.items = eventInfosResult.items.OrderBy(ei => ei.Deleted);
			var infosToUpdate = eventInfosResult.items.Where(i => !i.Deleted);
			var infosToDelete = eventInfosResult.items.Where(i => i.Deleted);

			// SynchEventInfo is called synchronously, so the loop runs on the thread pool.
			await Task.Run(() =>
			{
				foreach (ProfileEventInfoContract event_info_contract in infosToUpdate)
				{
					localDB.SynchEventInfo(
						EventInfoModel.FromContract(event_info_contract), 
						event_info_contract.EventInfoTasks.Select(task => EventInfoTaskModel.FromContract(task)), true, true);
				}
			}).ConfigureAwait(false);

			// The schedule is checked last, after its info and tasks are removed, so the usage
			// check no longer counts this info.
			foreach (ProfileEventInfoContract eventInfo in infosToDelete)
			{
				await localDB.DeleteEventInfoIfExists(EventInfoModel.FromContract(eventInfo)).ConfigureAwait(false);

				foreach (var task in eventInfo.EventInfoTasks)
				{
					await localDB.DeleteEventInfoTask(EventInfoTaskModel.FromContract(task)).ConfigureAwait(false);
				}

				await localDB.DeleteEventScheduleIfNotUsed(eventInfo.EventScheduleId).ConfigureAwait(false);
			}

			currentLocalProfile.EventInfosVersion = eventInfosResult.resultVersion;
			await localDB.UpdateProfileColumn(currentLocalProfile.Id, "EventInfosVersion", eventInfosResult.resultVersion)
				.ConfigureAwait(false);
		}
    }
}
