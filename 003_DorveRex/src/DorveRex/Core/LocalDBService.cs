/*
 * Reads and writes the local SQLite copy of events, carers and caller details for the signed-in
 * user and profile. Saving an event upserts the event row, then brings its task rows and
 * carer-link rows in line with the incoming lists, deleting links that are no longer listed. Carer
 * reads copy contact fields from the shared carer row onto the per-profile link and add permission
 * flags from the current user's global and profile permissions. The video-signalling calls read no
 * database state; the call lookups resolve a caller's name and image from its video account.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Cyvimex.Common.Video;
using DorveRex.Core.LocalModel;
using DorveRex.Core.Utility;
using JaltaLin.API.Business;
using JaltaLin.Contracts;
using Newtonsoft.Json;
using SQLite;

namespace DorveRex.Core
{
    public partial class LocalDBService : MultiProfileService,
        IDBUserService, IDBGlobalService,
            Cyvimex.Common.Video.Interfaces.IDBVideoSignallingService,
            IDBSingleProfileService, IDBMultiProfileService
    {
        private void PrepareEventInfoToChange(EventInfoModel eventInfoModel, IEnumerable<EventInfoTaskModel> tasks, bool skipJournalEntry = false)
        {
            EventInfoModel existingEvent;
            // Keeps only the calendar day and marks it UTC, so an event at 14:30 is matched by
            // midnight of that day against the stored EventTimeDB.
            var eventDate = new DateTime(eventInfoModel.EventTime.Date.Ticks, DateTimeKind.Utc);
            // Matches the stored row by primary Id, or by the same day, schedule and profile, so a
            // resaved occurrence with a new Id still hits its row.
            existingEvent = dbService.Find<EventInfoModel>(ei => ei.Id == eventInfoModel.Id || (ei.EventTimeDB == eventDate && ei.EventScheduleId == eventInfoModel.EventScheduleId && ei.ProfileId == eventInfoModel.ProfileId));
            // Runs after the lookup, so the match uses the schedule id as passed in, while
            // validation and the write use the corrected one.
            CorrectEventScheduleIdForSeries(eventInfoModel);
            // Throws before anything is written, so a rejected event leaves no partial rows.
            ValidateEvent(eventDate, eventInfoModel, skipJournalEntry);

            if (existingEvent != null)
            {
                if (eventInfoModel.Id != existingEvent.Id) {
                    // Takes over the stored Id so the update lands on the row that was found, even
                    // when it matched by day and schedule only.
                    eventInfoModel.Id = existingEvent.Id;
                }
                dbService.Update(eventInfoModel);
            }
            else
            {
                // Only new rows get an EventInfoId here: one already known for this schedule and
                // day is reused, otherwise a fresh one is made. Updated rows keep whatever
                // EventInfoId the caller set.
                eventInfoModel.EventInfoId = GetEventInfoId(eventInfoModel.EventScheduleId, eventDate) ?? Guid.NewGuid();
                dbService.Insert(eventInfoModel);
            }

            // Tasks hang off EventInfoId, whereas the carer links below hang off the row's Id.
            PrepareEventInfoTasks(eventInfoModel.EventInfoId, tasks);

            // A null Users list leaves the links untouched; an empty list removes every existing
            // link for the event.
            if (eventInfoModel.Users != null)
            {
                // Snapshot taken before inserts, so links added in the loop are never candidates
                // for the deletion pass.
                var allExisting = dbService.Table<EventInfoUserModel>().Where(ui => ui.EventInfoId == eventInfoModel.Id).ToList();
                foreach (var user in eventInfoModel.Users)
                {
                    if (!allExisting.Any(ee => ee.CarerId == user))
                    {
                        dbService.Insert(new EventInfoUserModel { CarerId = user, EventInfoId = eventInfoModel.Id });
                    }
                }

                // Any stored carer not in the incoming list is deleted; the query is evaluated
                // lazily against the pre-insert snapshot.
                var deleteRemoved = allExisting.Where(existing => !eventInfoModel.Users.Any(current => current == existing.CarerId));
                foreach (var remove in deleteRemoved)
                {
                    dbService.Delete(remove);
                }
            }
        }

        /// <summary>
        /// Syncs an event's task rows with the given list by EventScheduleTaskId: matches are
        /// updated, new ones inserted, leftovers deleted. Every written task is flagged Modified.
        /// Null skips the whole sync; an empty list deletes all stored tasks.
        /// </summary>
        private void PrepareEventInfoTasks(Guid eventInfoId, IEnumerable<EventInfoTaskModel> tasks)
        {
            if (tasks != null)
            {
                var allTasks = dbService.Table<EventInfoTaskModel>().Where(ei => ei.EventInfoId == eventInfoId).ToList();
                foreach (var eit in tasks)
                {
                    // Re-parents each incoming task, so callers may pass tasks that still point at
                    // another event.
                    if (eit.EventInfoId != eventInfoId)
                        eit.EventInfoId = eventInfoId;

                    // Two incoming tasks with the same EventScheduleTaskId both take the stored
                    // row's Id and update the same row; with no stored match both are inserted.
                    var exists = allTasks.FirstOrDefault(ei => ei.EventScheduleTaskId == eit.EventScheduleTaskId);

                    if (exists != null)
                    {
                        eit.Id = exists.Id;
                        eit.Modified = true;
                        dbService.Update(eit);
                    }
                    else
                    {
                        eit.Modified = true;
                        dbService.Insert(eit);
                    }
                }

                // Compares against the snapshot loaded before the loop, so only rows that existed
                // beforehand can be removed.
                var deleteRemoved = allTasks.Where(ei => !tasks.Select(t => t.EventScheduleTaskId).Contains(ei.EventScheduleTaskId)).ToList();
                // ReSharper disable once PossibleMultipleEnumeration
                foreach (var task in deleteRemoved)
                {
                    dbService.Delete(task);
                }
            }
        }

        /// <summary>
        /// Throws when the helper returns true for this event's day, confirmed and cancelled state,
        /// journal requirements and whether its schedule is an organization event. Passing
        /// skipJournalEntry bypasses the check completely.
        /// </summary>
        public void ValidateEvent(DateTime eventDate, EventInfoModel eventInfoModel, bool skipJournalEntry = false)
        {
            if (!skipJournalEntry)
            {
                // A missing schedule row counts as not an organization event.
                var orgEvent = dbService.Find<EventScheduleModel>(es => es.Id == eventInfoModel.EventScheduleId)?.IsOrganizationEvent ?? false;
                if (new EventInfoHelper().CanEventBeSavedLocally(eventDate, eventInfoModel.ConfirmedAt.HasValue, eventInfoModel.CancelledAt.HasValue,
                    eventInfoModel.JournalEntryRequiredOnDone, eventInfoModel.CalendarJournalEntry, orgEvent))
                    throw new Exception(AppResources.CannotSaveMissingJournalEntry);
            }
        }

        public async Task<int> CountUserVisits(Guid userId)
        {
            // Counts carer-link rows for the user whose event's profile and schedule pair appears
            // in ProfileEventScheduleModel for the current profile.
            return dbService
                .ExecuteScalar<int>(
                    @"select count(*)
                  from EventInfoUserModel EIU
                  join EventInfoModel EI on EIU.EventInfoId = EI.Id
                  join ProfileEventScheduleModel PES on EI.ProfileId = PES.ProfileId and EI.EventScheduleId = PES.EventScheduleId
                  where EIU.CarerId = ? and PES.ProfileId = ?", userId, profileId.Value);
        }

#region IDBUserService
        // Video Signalling

        public async Task<VideoConferenceStartCallContract> VideoSignalStartCall(string videoAccount, string conferenceId, string supportedVideoProvider, Guid? organizationUserId = null)
        {
            // Makes no call locally and echoes the conference id back; the account and provider
            // arguments are ignored.
            return await Task.FromResult(new VideoConferenceStartCallContract { ConferenceId = conferenceId });
        }

        public async Task VideoSignalReject(string videoAccount, string conferenceId)
        {
        }

        public async Task VideoSignalUserHangUp(string videoAccount, string conferenceId)
        {

        }

        public async Task VideoSignalUserCancel(string videoAccount, string conferenceId)
        {

        }

        public async Task VideoSignalNoAnswer(string videoAccount, string conferenceId)
        {

        }

        public async Task VideoSignalUserReject(string videoAccount, string conferenceId)
        {

        }

        public async Task VideoSignalUserRejectPermission(string videoAccount, string conferenceId)
        {

        }

        public async Task VideoSignalAuthFailed(string videoAccount, string conferenceId)
        {

        }

        public async Task VideoSignalAuthFailedTimeout(string videoAccount, string conferenceId)
        {

        }

        public async Task VideoSignalLogAuthFailed(string toVideoAccount, string conferenceId, VideoAuthenticationLevels videoAuthenticationLevel)
        {

		}

        public async Task VideoSignalLogAuthSucceeded(string toVideoAccount, string conferenceId, VideoAuthenticationLevels videoAuthenticationLevel)
        {

        }

	    public async Task VideoSignalFallBackVerification(string toVideoAccount, string conferenceId)
	    {
		    
	    }

		public async Task VideoSignalRejectBusy(string videoAccount, string conferenceId)
        {

        }

	    public async Task<VideoConferenceAuthConrtact> VideoSignalCallAnswered(Guid userId, string toVideoAccount, string conferenceId, bool authenticating, string acceptedVideoProviderName = "Vidyo")
	    {
		    // Locally there is no authentication result, so callers receive null.
		    return null;
	    }

        public async Task VideoSignalCallEnded(string toVideoAccount, string conferenceId)
        {

        }

        public async Task VideoSignalCallFailed(string toVideoAccount, string conferenceId)
        {

		}

        public async Task VideoSignalCallConnected(string toVideoAccount, string conferenceId)
        {

        }

#region Calls

		/// <summary>
		/// Resolves a display name in order: a profile with this video account gives its ShortName,
		/// then a carer's name for the current profile, then the carer's own name. An empty string
		/// means no match.
		/// </summary>
		public async Task<string> GetCallerNameAsync(Guid userId, string videoAccount)
        {
            var profile = dbService.Table<ProfileModel>().FirstOrDefault(pm => pm.VideoAccount == videoAccount);
            if (profile != null) {
                return profile.ShortName;
            }

            var carer = dbService.Table<CarerModel> ().FirstOrDefault(cm => cm.VideoAccount == videoAccount);
            if (carer == null) {
                return string.Empty;
            }

            if (this.dbState.CurrentProfileId != null) {
                // Uses the per-profile name only when a current profile is set and the name is not
                // blank.
                var profileCarer = dbService.Table <ProfileCarerModel>().FirstOrDefault(pcm => pcm.ProfileId == this.dbState.CurrentProfileId.SingleId && pcm.CarerId == carer.Id);
                if (profileCarer != null && !string.IsNullOrWhiteSpace(profileCarer.ProfileName)) {
                    return profileCarer.ProfileName;
                }
            }

            return carer.Name;
	    }

		/// <summary>
		/// Returns null for an unknown video account; otherwise opens the image stored under the
		/// carer's Id for reading.
		/// </summary>
		public async Task<Stream> GetCallerImageAsync(Guid userId, string videoAccount)
		{
            var carer = dbService.Table<CarerModel>().FirstOrDefault(c => c.VideoAccount == videoAccount);
            if (carer == null) {
                return null;
            }

            return await FileStorage.GetInstance().GetImageFile(carer.Id, FileStorage.FileAccessMode.Read);
        }
#endregion

        /// <summary>
        /// Builds the carer view for the current profile: link row plus fields from the carer row
        /// plus editing flags. Returns null when the carer is not linked to the current profile.
        /// </summary>
        public async Task<ProfileCarerModel> GetCarerAsync(Guid carerId)
        {
            var profileCarers = Query<ProfileCarerModel>(c => c.ProfileId == profileId.Value && c.CarerId == carerId);
            if (profileCarers != null && profileCarers.Any())
            {
                var profileCarer = profileCarers.First();
                var carer = dbService.Find<CarerModel>(carerId);
                var profile = dbService.Find<ProfileModel>(profileId.Value);
				profileCarer.Name = carer.Name;
				profileCarer.Email = carer.Email;
				profileCarer.VideoAccount = carer.VideoAccount;
				profileCarer.HasImage = carer.HasImage;
				profileCarer.PhoneNumber = carer.PhoneNumber;
				profileCarer.PhoneNumberCountryCode = carer.PhoneNumberCountryCode;
				profileCarer.Registered = carer.Registered;
				profileCarer.Guest = carer.Guest;

                var isSelf = UserId == carerId;
                // Needs the user-administration global permission as a string match in the list
                // the current user's global permissions return.
                var hasUserAdministrationPermission = (await GetUserGlobalPermissions(UserId)).ToList().Contains(GlobalPermissions.UserAdministration.ToString());
                var hasModifyFamilyCarersPermission = PermissionRepository.HasModifyPermission(profileId.Value, ProfileAccessModules.FamilyCarers);
                var hasProperPermission = HasProperPermission(profileCarer.OrganizationUser, hasUserAdministrationPermission, hasModifyFamilyCarersPermission);

                // Hidden when the current user or this carer belongs to an organization, or the
                // carer is a guest. Editable additionally requires a profile without an
                // organization name and a carer other than the user.
                profileCarer.AccessLevelVisible = !OrganizationUser && !profileCarer.OrganizationUser && !carer.Guest;
                profileCarer.AccessLevelEditable = profileCarer.AccessLevelVisible && string.IsNullOrEmpty(profile.OrganizationName) && !isSelf;
                profileCarer.PrivateSettingsEditable = ArePrivateSettingsEditable(carer, profileCarer.OrganizationUser, hasUserAdministrationPermission, hasModifyFamilyCarersPermission);
                // Organization carers can never be deleted. Otherwise an organization user needs
                // modify rights on family carers, and anyone else needs a profile with a blank
                // organization name or to be deleting themselves.
                profileCarer.DeletionPermitted = !profileCarer.OrganizationUser && (OrganizationUser ? hasModifyFamilyCarersPermission : string.IsNullOrWhiteSpace(profile.OrganizationName) | isSelf);
                profileCarer.NameEditable = carer.Guest || profileCarer.PrivateSettingsEditable;
				profileCarer.IsSelfEditing = isSelf;
				profileCarer.CanGuestBeInvited = carer.Guest & hasProperPermission;
				// Because && binds looser than |, the last term reads (!OrganizationUser |
				// hasProperPermission): a non-organization user passes it regardless of
				// permission.
				profileCarer.CanBeReinvited = !string.IsNullOrWhiteSpace(carer.Email) && !carer.Registered && !profileCarer.OrganizationUser && !OrganizationUser | hasProperPermission;
				profileCarer.HasProperPermission = hasProperPermission;
                return profileCarer;
            }

            return null;
        }

        /// <summary>
        /// Organization carers are governed by user administration rights, everyone else by modify
        /// rights on family carers.
        /// </summary>
        private bool HasProperPermission(bool isCarerInOrg, bool hasUserAdministrationPermission, bool hasModifyFamilyCarersPermission)
        {
            return isCarerInOrg ? hasUserAdministrationPermission : hasModifyFamilyCarersPermission;
        }

        private bool ArePrivateSettingsEditable(CarerModel carer, bool isCarerInOrg, bool hasUserAdministrationPermission, bool hasModifyFamilyCarersPermission)
        {
            // && binds tighter than ||, so the user's own record is always editable, an
            // organization carer needs an organization user with user administration, and a
            // non-organization carer needs an organization user with family-carer rights and an
            // unregistered carer.
            return UserId == carer.Id || (OrganizationUser && isCarerInOrg && hasUserAdministrationPermission) || (OrganizationUser && !isCarerInOrg) && hasModifyFamilyCarersPermission && !carer.Registered;
        }

        /// <summary>
        /// An explicit profileId wins over the current profile. With neither, every carer in the
        /// table is returned sorted by name, without any link data or flags.
        /// </summary>
        public async Task<IEnumerable<ProfileCarerModel>> GetCarersAsync(Guid? profileId)
        {
            if (this.ProfileID == null && !profileId.HasValue)
            {
                return dbService.Query<CarerModel>(@"select * from CarerModel PC ORDER BY PC.Name")
                    .ToList()
                    .Select(carer => new ProfileCarerModel
                    {
						Name = carer.Name,
		                Email = carer.Email,
		                CarerId = carer.Id,
		                VideoAccount = carer.VideoAccount,
		                HasImage = carer.HasImage,
		                PhoneNumber = carer.PhoneNumber,
		                PhoneNumberCountryCode = carer.PhoneNumberCountryCode,
		                Registered = carer.Registered,
		                Guest = carer.Guest,
                    }).Distinct();
            }

            // Each profile id chosen by LinkedProfileSolver gets its own query, and carer fields
            // are filled from the carer row per result.
            return LinkedProfileSolver<ProfileCarerModel>(profileId != null ? new SingleProfileID((Guid)profileId) : this.ProfileID, pId => {
                // Organization carers are returned only to organization users; removed carers not at all.
                var res = Query<ProfileCarerModel>(c => c.ProfileId == pId && !c.Deleted && (!c.OrganizationUser || OrganizationUser));
                foreach (var r in res) {
                    var c = dbService.Find<CarerModel>(r.CarerId);
                    r.Name = c.Name;
                    r.Email = c.Email;
                    r.VideoAccount = c.VideoAccount;
                    r.HasImage = c.HasImage;
                    r.PhoneNumber = c.PhoneNumber;
                    r.PhoneNumberCountryCode = c.PhoneNumberCountryCode;
                    r.Registered = c.Registered;
                    r.Guest = c.Guest;
                }
                return res;
            });
        }

#endregion
    }
}
