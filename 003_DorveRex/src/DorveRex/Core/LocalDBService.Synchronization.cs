/*
 * Gives the synchronizer its access to the local database through dbService. For local-to-server
 * sync it reads the rows flagged Modified for a profile and adds the related data the upload
 * needs. For server-to-local sync it inserts, updates and deletes the rows and image files the
 * server sends. UpdateSyncInfo and UpdateConfigModifiedFlag hold the sync state shared by both
 * directions: each row's Modified flag, the config's flags and dbState.LocalDataSynced. Most
 * methods run synchronously inside an async signature.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DorveRex.Core.Business;
using DorveRex.Core.LocalModel;

namespace DorveRex.Core
{
    /// <summary>
    /// What the Synchronizer reads and writes in the local database: the sync versions and
    /// Modified flags, and the rows it pulls from the server.
    /// </summary>
    public partial class LocalDBService
    {
        #region Sync state
        /// <summary>
        /// The column name must be one of the table's columns; it can not be a parameter.
        /// </summary>
        private string CheckedColumn<T>(string column)
        {
            // Column names are spliced into SQL text, so this accepts only a name the table
            // mapping knows. Any other string throws ArgumentException before any SQL runs.
            if (dbService.GetMapping<T>().FindColumn(column) == null)
                throw new ArgumentException("No column " + column + " in " + typeof(T).Name, nameof(column));
            return column;
        }

        public async Task<ConfigModel> GetConfig()
        {
            // The config is read as the first ConfigModel row, or null if the table is empty.
            return dbService.Table<ConfigModel>().FirstOrDefault();
        }

        public async Task UpdateConfig(ConfigModel config)
        {
            dbService.Update(config);
        }

        /// <summary>
        /// Sets one of the config's flags (DataModified, ProfilesModified, UserConfigModified).
        /// </summary>
        public async Task UpdateConfigModifiedFlag(string flag, bool value)
        {
            // There is no where clause, so every ConfigModel row gets the flag, not only the one
            // GetConfig returns.
            dbService.Execute("update ConfigModel set \"" + CheckedColumn<ConfigModel>(flag) + "\" = ?", value);
        }

        /// <summary>
        /// Stores one of the profile's sync versions (EventSchedulesVersion, InfoCardsVersion ...).
        /// </summary>
        public async Task UpdateProfileColumn(Guid profileId, string column, int value)
        {
            // The column name is checked against ProfileModel, while the value and the profile Id
            // are passed as parameters. An unknown profileId updates no row and raises no error.
            dbService.Execute("update ProfileModel set \"" + CheckedColumn<ProfileModel>(column) + "\" = ? where Id = ?", value, profileId);
        }

        /// <summary>
        /// Sets the Modified flag of the row with the given key. Marking a row modified with
        /// retractRemote also withdraws the synced state (the config flag and LocalDataSynced), so
        /// the Synchronizer sends the row on its next pass.
        /// </summary>
        public async Task UpdateSyncInfo<T>(object id, bool modified, bool retractRemote = true) where T : ISynchronizable
        {
            // Table and key names come from the mapping of T, so the same statement serves any
            // ISynchronizable table whatever its primary key column is called.
            var mapping = dbService.GetMapping<T>();
            dbService.Execute("update \"" + mapping.TableName + "\" set Modified = ? where \"" + mapping.PK.Name + "\" = ?", modified, id);
            if (modified && retractRemote)
            {
                // ProfileModel rows raise ProfilesModified, and every other type raises
                // DataModified. Clearing a row's flag (modified false) leaves the config flags and
                // LocalDataSynced unchanged.
                await UpdateConfigModifiedFlag(typeof(T) == typeof(ProfileModel) ? nameof(ConfigModel.ProfilesModified) : nameof(ConfigModel.DataModified), true);
                // dbState may be null, and then only the database flags change.
                if (dbState != null)
                    dbState.LocalDataSynced = false;
            }
        }
        #endregion

        #region Modified rows (local to server)
        public async Task<IEnumerable<ProfileModel>> GetModifiedProfilesAsync()
        {
            return dbService.Table<ProfileModel>().Where(p => p.Modified).ToList();
        }

        public async Task<IEnumerable<ProfileViewModel>> GetModifiedProfileViews(Guid profileId)
        {
            return dbService.Table<ProfileViewModel>().Where(v => v.ProfileId == profileId && v.Modified).ToList();
        }

        public async Task<IEnumerable<ProfileCarerModel>> GetModifiedCarers(Guid profileId)
        {
            // Each returned link row has the carer's details copied onto it from CarerModel, so
            // the upload carries them with the link.
            var carers = dbService.Table<ProfileCarerModel>().Where(c => c.ProfileId == profileId && c.Modified).ToList();
            foreach (var profileCarer in carers)
            {
                var carer = dbService.Find<CarerModel>(profileCarer.CarerId);
                // A link whose carer row is missing is still returned, just without the copied
                // details.
                if (carer == null)
                    continue;
                profileCarer.Name = carer.Name;
                profileCarer.Email = carer.Email;
                profileCarer.VideoAccount = carer.VideoAccount;
                profileCarer.HasImage = carer.HasImage;
                profileCarer.PhoneNumber = carer.PhoneNumber;
                profileCarer.PhoneNumberCountryCode = carer.PhoneNumberCountryCode;
                profileCarer.Registered = carer.Registered;
                profileCarer.Guest = carer.Guest;
            }
            return carers;
        }

        /// <summary>
        /// Removes the link row itself, whichever profile is selected.
        /// </summary>
        public async Task DeleteCarerAsync(ProfileCarerModel profileCarer)
        {
            // The delete uses only the link's Id, so its ProfileId plays no part.
            dbService.Delete<ProfileCarerModel>(profileCarer.Id);
        }

        public async Task<IEnumerable<EventSoundModel>> GetModifiedSounds(Guid profileId)
        {
            return dbService.Table<EventSoundModel>().Where(s => s.ProfileId == profileId && s.Modified).ToList();
        }

        /// <summary>
        /// Images without a profile are shared ones and come along with every profile.
        /// </summary>
        public async Task<IEnumerable<EventImageModel>> GetModifiedEventImages(Guid profileId)
        {
            // A null ProfileId matches any profileId given, so a modified shared image is returned
            // on the pass of every profile.
            return dbService.Table<EventImageModel>().Where(i => (i.ProfileId == profileId || i.ProfileId == null) && i.Modified).ToList();
        }

        /// <summary>
        /// Modified series that have a segment linked to the profile, each with all its segments.
        /// </summary>
        public async Task<IEnumerable<EventScheduleSeries>> GetModifiedScheduleSeries(Guid profileId)
        {
            // The Modified flag checked here is the master's, not the segment's. The join returns
            // every segment of the modified masters that is linked to the profile.
            var segments = dbService.Query<EventScheduleModel>(
                "select S.* from EventScheduleModel S inner join EventScheduleMasterModel M on S.EventScheduleMasterId = M.Id " +
                "inner join ProfileEventScheduleModel P on P.EventScheduleId = S.Id where M.Modified = 1 and P.ProfileId = ?", profileId);
            var series = new List<EventScheduleSeries>();
            // One segment per master is enough to load the whole series. For example, segments A1
            // and A2 of master A and B1 of master B lead to two loads, for A1 and B1.
            foreach (var segment in segments.GroupBy(s => s.EventScheduleMasterId).Select(g => g.First()))
                series.Add(await GetEventScheduleSeriesByEventScheduleId(segment.Id));
            return series;
        }

        /// <summary>
        /// Modified schedules linked to the profile, with their tasks, exceptions, tags and links.
        /// </summary>
        public async Task<IEnumerable<EventScheduleModel>> GetModifiedSchedules(Guid profileId)
        {
            // Only the Ids are kept. Distinct keeps a schedule linked to the profile by several
            // link rows from being loaded twice.
            var ids = dbService.Query<EventScheduleModel>(
                "select distinct S.* from EventScheduleModel S inner join ProfileEventScheduleModel P on P.EventScheduleId = S.Id " +
                "where S.Modified = 1 and P.ProfileId = ?", profileId).Select(s => s.Id).Distinct().ToList();
            var schedules = new List<EventScheduleModel>();
            // Each schedule is reloaded with its details, one query chain per Id.
            foreach (var id in ids)
                schedules.Add(await GetEventScheduleDetailsAsync(id));
            return schedules;
        }

        public async Task<IEnumerable<EventInfoModel>> GetModifiedEventInfos(Guid profileId)
        {
            var eventInfos = dbService.Table<EventInfoModel>().Where(ei => ei.ProfileId == profileId && ei.Modified).ToList();
            foreach (var eventInfo in eventInfos)
                eventInfo.Users = GetEventInfoUsers(eventInfo.Id);
            return eventInfos;
        }

        /// <summary>
        /// All tasks (changed or not) of the profile's modified event infos, since a task list is
        /// sent whole.
        /// </summary>
        public IEnumerable<EventInfoTaskModel> GetModifiedEventInfoTasks(Guid profileId)
        {
            return dbService.Query<EventInfoTaskModel>(
                "select * from EventInfoTaskModel where EventInfoId in (select EventInfoId from EventInfoModel where ProfileId = ? and Modified = 1)", profileId);
        }

        public async Task<IEnumerable<ScreenMessageModel>> GetModifiedMessages(Guid profileId)
        {
            return dbService.Query<ScreenMessageModel>(
                "select distinct M.* from ScreenMessageModel M inner join ProfileScreenMessageModel PM on M.Id = PM.ScreenMessageId " +
                "where PM.ProfileId = ? and M.Modified = 1", profileId).Select(FillScreenMessage).ToList();
        }

        public async Task<IEnumerable<GalleryImageModel>> GetModifiedGalleryImages(Guid profileId)
        {
            return dbService.Table<GalleryImageModel>().Where(g => g.ProfileId == profileId && g.Modified).ToList();
        }

        /// <summary>
        /// Drops the local copy of an image's data; its row and thumbnail stay.
        /// </summary>
        public async Task DeleteGalleryImageData(Guid imageId)
        {
            // Only the file named by the bare Id is removed. The thumbnail file carries the
            // thumbnail suffix, so it stays.
            DeleteImageFileIfExists(imageId.ToString());
        }

        public async Task<IEnumerable<ProfileGameModel>> GetModifiedProfileGames(Guid profileId)
        {
            var games = dbService.Table<ProfileGameModel>().Where(g => g.ProfileId == profileId && g.Modified).ToList();
            foreach (var game in games)
                game.Game = dbService.Find<GameModel>(game.GameId);
            return games;
        }

        public async Task<IEnumerable<ProfileStreamSourceModel>> GetModifiedProfileStreamSources(Guid profileId)
        {
            var streams = dbService.Table<ProfileStreamSourceModel>().Where(s => s.ProfileId == profileId && s.Modified).ToList();
            foreach (var stream in streams)
                stream.StreamSource = dbService.Find<StreamSourceModel>(stream.StreamSourceId);
            return streams;
        }
        #endregion

        #region Server to local
        public async Task<EventScheduleMasterModel> GetEventScheduleMaster(Guid masterId)
        {
            return dbService.Find<EventScheduleMasterModel>(masterId);
        }

        public async Task InsertEventScheduleMaster(EventScheduleMasterModel master)
        {
            dbService.Insert(master);
        }

        public async Task UpdateEventScheduleMaster(EventScheduleMasterModel master)
        {
            dbService.Update(master);
        }

        /// <summary>
        /// Stores an event info and its tasks as the server sent them, so none of them is left
        /// marked modified. Runs synchronously.
        /// </summary>
        public void SynchEventInfo(EventInfoModel eventInfo, IEnumerable<EventInfoTaskModel> tasks, bool skipJournalEntry = false, bool skipReminders = false)
        {
            // The tasks are materialized once so the transaction and the loop see the same list.
            // Null tasks are passed on as null and then looped over as an empty list.
            var taskList = tasks?.ToList();
            // Preparing the event info and clearing the Modified flag of each task run in one
            // transaction. A failure inside it therefore undoes both, and no task is left half
            // stored.
            dbService.RunInTransaction(() =>
            {
                PrepareEventInfoToChange(eventInfo, taskList, skipJournalEntry);
                foreach (var task in taskList ?? new List<EventInfoTaskModel>())
                    dbService.Execute("update EventInfoTaskModel set Modified = 0 where Id = ?", task.Id);
            });
            // Reminders are regenerated after the transaction and only when the info's schedule
            // exists locally. The caller blocks on GetResult until this finishes.
            if (!skipReminders)
            {
                var schedule = dbService.Find<EventScheduleModel>(eventInfo.EventScheduleId);
                if (schedule != null)
                    RegenerateReminders(schedule).GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Deletes the stored row of the same occurrence (by Id, or by schedule, profile and day)
        /// with its carer links.
        /// </summary>
        public async Task DeleteEventInfoIfExists(EventInfoModel eventInfo)
        {
            // Only the calendar day of EventTime is kept, marked as UTC, to compare with the
            // stored EventTimeDB. For example, 14:30 on some day becomes 00:00 UTC of that day.
            var day = new DateTime(eventInfo.EventTime.Date.Ticks, DateTimeKind.Utc);
            // The match is by Id, or by the same schedule, profile and day. A local row made for
            // the same occurrence under another Id is therefore found as well.
            var existing = dbService.Find<EventInfoModel>(ei => ei.Id == eventInfo.Id || (ei.EventTimeDB == day && ei.EventScheduleId == eventInfo.EventScheduleId && ei.ProfileId == eventInfo.ProfileId));
            if (existing == null)
                return;
            // The carer links are deleted before the event info, and both steps are in one
            // transaction.
            dbService.RunInTransaction(() =>
            {
                dbService.Table<EventInfoUserModel>().Delete(u => u.EventInfoId == existing.Id);
                dbService.Delete<EventInfoModel>(existing.Id);
            });
        }

        public async Task DeleteEventInfoTask(EventInfoTaskModel task)
        {
            // Rows are matched by event info and schedule task, not by the task's own Id. Every
            // stored row with that pair is removed.
            dbService.Table<EventInfoTaskModel>().Delete(t => t.EventInfoId == task.EventInfoId && t.EventScheduleTaskId == task.EventScheduleTaskId);
        }

        /// <summary>
        /// Deletes the schedule once no profile link and no event info refers to it.
        /// </summary>
        public async Task DeleteEventScheduleIfNotUsed(Guid eventScheduleId)
        {
            // The delete goes ahead only when the schedule exists, no ProfileEventScheduleModel
            // row links it and no event info refers to it. Otherwise the method returns without
            // doing anything.
            if (dbService.Find<EventScheduleModel>(eventScheduleId) == null
                || dbService.Table<ProfileEventScheduleModel>().Where(p => p.EventScheduleId == eventScheduleId).Count() > 0
                || dbService.Table<EventInfoModel>().Where(ei => ei.EventScheduleId == eventScheduleId).Count() > 0)
                return;
            await DeleteEventSchedule(eventScheduleId);
        }

        public async Task CreateProfile(ProfileModel profile)
        {
            dbService.Insert(profile);
        }

        public async Task InsertUserGlobalPermissionsAsync(string permission, Guid userId)
        {
            dbService.Insert(new GlobalPermissionModel { Permission = permission, UserId = userId });
        }

        public async Task DeleteUserGlobalPermissionAsync(string permission, Guid userId)
        {
            // Every row with this permission and user is removed, including duplicates.
            dbService.Table<GlobalPermissionModel>().Delete(p => p.Permission == permission && p.UserId == userId);
        }

        public async Task InsertPermissionAsync(string permission, Guid profileId)
        {
            dbService.Insert(new ProfilePermissionModel { Permission = permission, ProfileId = profileId });
        }

        public async Task DeletePermissionAsync(string permission, Guid profileId)
        {
            // Likewise, every row with this permission and profile is removed.
            dbService.Table<ProfilePermissionModel>().Delete(p => p.Permission == permission && p.ProfileId == profileId);
        }

        /// <summary>
        /// The organization's settings are one row, replaced as a whole.
        /// </summary>
        public async Task UpdateOrganizationConfig(OrganizationConfigModel organizationConfig)
        {
            // The delete and the insert share one transaction. If the insert fails the old row is
            // restored, so no read after commit finds the table empty.
            dbService.RunInTransaction(() =>
            {
                dbService.DeleteAll<OrganizationConfigModel>();
                dbService.Insert(organizationConfig);
            });
        }

        public async Task CreateLicence(LicenceModel licence)
        {
            dbService.Insert(licence);
        }

        public async Task UpdateLicence(LicenceModel licence)
        {
            // Unlike CreateLicence, this replaces a stored licence with the same key or adds one
            // if none exists.
            dbService.InsertOrReplace(licence);
        }

        public async Task<IEnumerable<SystemColourModel>> GetSystemColoursAsync()
        {
            return dbService.Table<SystemColourModel>().ToList();
        }

        public async Task InsertSystemColour(SystemColourModel colour)
        {
            dbService.Insert(colour);
        }

        public async Task UpdateSystemColour(SystemColourModel colour)
        {
            dbService.Update(colour);
        }

        public async Task DeleteSystemColour(Guid id)
        {
            dbService.Delete<SystemColourModel>(id);
        }

        public async Task InsertTagAsync(TagModel tag)
        {
            dbService.Insert(tag);
        }

        /// <summary>
        /// Tags are keyed locally by LocalId; the stored tag with the same Id and profile is
        /// replaced, or the tag is added.
        /// </summary>
        public async Task UpdateTagAsync(TagModel tag)
        {
            // Server tags are matched by Id together with ProfileId, because the same tag Id can
            // be stored once per profile.
            var existing = dbService.Table<TagModel>().Where(t => t.Id == tag.Id && t.ProfileId == tag.ProfileId).FirstOrDefault();
            if (existing == null)
            {
                dbService.Insert(tag);
            }
            else
            {
                // The stored LocalId is copied over because Update finds the row by its primary
                // key. Without the copy, Update would miss the existing row.
                tag.LocalId = existing.LocalId;
                dbService.Update(tag);
            }
        }

        public async Task InsertCarerPositionAsync(CarerPositionModel position)
        {
            dbService.Insert(position);
        }

        public async Task UpdateCarerPositionAsync(CarerPositionModel position)
        {
            dbService.Update(position);
        }

        public async Task DeleteCarerPositionAsync(Guid id)
        {
            dbService.Delete<CarerPositionModel>(id);
        }
        #endregion

        #region Games and stream sources
        public async Task<IEnumerable<GameModel>> GetGamesAsync()
        {
            return dbService.Table<GameModel>().ToList();
        }

        public async Task InsertGameAsync(GameModel game)
        {
            dbService.Insert(game);
        }

        public async Task UpdateGameAsync(GameModel game)
        {
            dbService.Update(game);
        }

        public async Task DeleteGameAsync(Guid id)
        {
            // The game state is deleted under the same Id as the game, and the image file named by
            // that Id goes too.
            dbService.Delete<GameModel>(id);
            dbService.Delete<GameStateModel>(id);
            DeleteImageFileIfExists(id.ToString());
        }

        public async Task SetGameImageAsync(Guid id, Stream imageData)
        {
            // A null stream leaves any stored image in place.
            if (imageData != null)
                await FileStorage.GetInstance().StoreImageFile(imageData, id.ToString());
        }

        public async Task<IEnumerable<ProfileGameModel>> GetProfileGamesRecordsAsync(Guid profileId)
        {
            return dbService.Table<ProfileGameModel>().Where(g => g.ProfileId == profileId).ToList();
        }

        public async Task InsertProfileGameAsync(ProfileGameModel profileGame)
        {
            dbService.Insert(profileGame);
        }

        public async Task DeleteProfileGameAsync(int id)
        {
            dbService.Delete<ProfileGameModel>(id);
        }

        public async Task<IEnumerable<StreamSourceModel>> GetStreamSourcesAsync()
        {
            return dbService.Table<StreamSourceModel>().ToList();
        }

        public async Task InsertStreamSourceAsync(StreamSourceModel streamSource)
        {
            dbService.Insert(streamSource);
        }

        public async Task UpdateStreamSourceAsync(StreamSourceModel streamSource)
        {
            dbService.Update(streamSource);
        }

        public async Task DeleteStreamSourceAsync(Guid id)
        {
            dbService.Delete<StreamSourceModel>(id);
            // The image file named by the source's Id is deleted along with the row.
            DeleteImageFileIfExists(id.ToString());
        }

        public async Task SetStreamSourceImageAsync(Guid id, Stream imageData)
        {
            // As with games, a null stream stores nothing and keeps the current image.
            if (imageData != null)
                await FileStorage.GetInstance().StoreImageFile(imageData, id.ToString());
        }

        public async Task<IEnumerable<ProfileStreamSourceModel>> GetProfileStreamSourcesRecordsAsync(Guid profileId)
        {
            return dbService.Table<ProfileStreamSourceModel>().Where(s => s.ProfileId == profileId).ToList();
        }

        public async Task InsertProfileStreamSourceAsync(ProfileStreamSourceModel profileStreamSource)
        {
            dbService.Insert(profileStreamSource);
        }

        public async Task DeleteProfileStreamSourceAsync(int id)
        {
            dbService.Delete<ProfileStreamSourceModel>(id);
        }
        #endregion

        #region Files
        public async Task SetEventImageDataAsync(Guid imageId, Stream imageData)
        {
            await FileStorage.GetInstance().StoreImageFile(imageData, imageId.ToString());
        }

        public async Task SetCarerImageDataAsync(Guid carerId, Stream imageData)
        {
            await FileStorage.GetInstance().StoreImageFile(imageData, carerId.ToString());
        }

        public async Task SetGalleryImageThumbnailDataAsync(Guid imageId, Stream imageData)
        {
            // The thumbnail is stored under the Id plus MediaConverter.ThumbnailNameSuffix, apart
            // from the image data stored under the bare Id.
            await FileStorage.GetInstance().StoreImageFile(imageData, imageId + MediaConverter.ThumbnailNameSuffix);
        }

        public async Task AddOrganizationGalleryImageAsync(OrganizationGalleryImageModel image)
        {
            dbService.Insert(image);
        }

        public async Task UpdateOrganizationGalleryImageAsync(OrganizationGalleryImageModel image)
        {
            dbService.Update(image);
        }

        public async Task DeleteOrganizationGalleryImageAsync(Guid imageId)
        {
            dbService.Delete<OrganizationGalleryImageModel>(imageId);
            // The row goes first, then the image file named by the same Id.
            DeleteImageFileIfExists(imageId.ToString());
        }

        public async Task SetOrganizationGalleryImageDataAsync(Guid imageId, Stream imageData)
        {
            await FileStorage.GetInstance().StoreImageFile(imageData, imageId.ToString());
        }

        public async Task AddInfoCardAsync(InfoCardModel infoCard)
        {
            dbService.Insert(infoCard);
        }

        public async Task UpdateInfoCardAsync(InfoCardModel infoCard)
        {
            dbService.Update(infoCard);
        }

        /// <summary>
        /// Deletes the card with its file, and with imageFilesCount image files numbered from 0.
        /// </summary>
        public async Task DeleteInfoCardAsync(Guid infoCardId, int imageFilesCount)
        {
            dbService.Delete<InfoCardModel>(infoCardId);
            // The loop starts at -1, which passes a null number for the card's own file. It then
            // passes the image numbers from 0. For example, imageFilesCount 2 deletes the files
            // null, 0 and 1.
            for (int i = -1; i < imageFilesCount; i++)
            {
                try
                {
                    // Each file is deleted on its own. An IOException on one does not stop the
                    // loop, so the remaining files are still deleted.
                    await FileStorage.GetInstance().DeleteInfoCardFile(infoCardId, i < 0 ? (int?)null : i);
                }
                catch (IOException)
                {
                    // A file that was never downloaded is not there to delete.
                }
            }
        }

        public async Task SetInfoCardDataAsync(Guid infoCardId, Stream data, int? imageNumber)
        {
            // A null imageNumber stores the card's own file, and a number stores that image. This
            // matches the numbering DeleteInfoCardAsync removes.
            await FileStorage.GetInstance().StoreInfoCardFile(data, infoCardId.ToString(), imageNumber);
        }
        #endregion
    }
}
