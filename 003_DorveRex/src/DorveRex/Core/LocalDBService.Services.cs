/*
 * Serves a signed-in user's data from a local SQLite database in place of the web API. The data
 * members read and write tables through the one connection in dbService, and images and sounds go
 * to FileStorage as files named by an Id. Instances made by NewMultiInstance and NewSingleInstance
 * share the connection, the state object and the user, so all of them see the same rows and change
 * events. Schedule deletes, event info saves and profile deletes run inside a transaction that is
 * rolled back and rethrown on failure; where reminders are rebuilt, that happens only after the
 * commit. Members that need the server throw NotSupportedException, and after Logout the
 * connection is null, so the data members can no longer be used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using DorveRex.Core.Business;
using DorveRex.Core.LocalModel;
using DorveRex.Core.LocalModel.ToDoTasks;
using DorveRex.Core.Utility;
using JaltaLin.API.Contracts.ToDoTask;
using JaltaLin.API.Results;
using JaltaLin.Contracts;
using SQLite;

namespace DorveRex.Core
{
    public partial class LocalDBService
    {
        #region Local database
        /// <summary>
        /// Shared with every instance made by NewMultiInstance and NewSingleInstance.
        /// DataHasChanged subscriptions are stored on this object rather than on the service, and
        /// Logout informs it before the connection is closed.
        /// </summary>
        private LocalDBStateInfo dbState;
        /// <summary>
        /// The open SQLite connection. It is null after the parameterless constructor and after
        /// Logout, and IsLoggedIn tests exactly that. Every data member dereferences it. Clones
        /// hold their own reference, so Logout on one instance closes the connection without
        /// nulling the field in the others.
        /// </summary>
        private SQLiteConnection dbService;
        private Guid currentUserId;
        /// <summary>
        /// Filled on the first read of PermissionRepository and copied into clones. A repository
        /// built before cloning is shared by the clones; one built later belongs only to the
        /// instance that built it.
        /// </summary>
        private IPermissionRepository _PermissionRepository;

        /// <summary>
        /// Leaves dbState and dbService null, so IsLoggedIn is false and any member that touches
        /// the connection or the state cannot work on this instance.
        /// </summary>
        public LocalDBService()
        {
        }

        /// <summary>
        /// Works on the open database of one signed-in user.
        /// </summary>
        public LocalDBService(LocalDBStateInfo dbState, SQLiteConnection dbService, Guid userId)
        {
            this.dbState = dbState;
            this.dbService = dbService;
            this.currentUserId = userId;
        }

        /// <summary>
        /// Both factories copy the connection, the state and the user into a fresh instance. They
        /// copy the field rather than the property, so cloning never builds a repository as a side
        /// effect.
        /// </summary>
        protected override MultiProfileService NewMultiInstance()
        {
            return new LocalDBService(dbState, dbService, currentUserId) { _PermissionRepository = _PermissionRepository };
        }

        protected override SingleProfileService NewSingleInstance()
        {
            return new LocalDBService(dbState, dbService, currentUserId) { _PermissionRepository = _PermissionRepository };
        }

        /// <summary>
        /// SQLite turns the expression into a where clause, and the matching rows are loaded into a
        /// list before return.
        /// </summary>
        private List<T> Query<T>(Expression<Func<T, bool>> predicate) where T : new()
        {
            return dbService.Table<T>().Where(predicate).ToList();
        }

        /// <summary>
        /// Runs listProvider once for each id in profileId.Ids, in that order, and concatenates the
        /// results. ToList makes every query run now, not when the caller enumerates. An id listed
        /// twice gives its rows twice.
        /// </summary>
        private IEnumerable<T> LinkedProfileSolver<T>(ProfileID profileId, Func<Guid, IEnumerable<T>> listProvider)
        {
            return profileId.Ids.SelectMany(listProvider).ToList();
        }

        /// <summary>
        /// Resolves against this instance's own ProfileID. The outer ToList copies the already
        /// built list into the List&lt;T&gt; that the signature needs.
        /// </summary>
        private List<T> FromEachProfile<T>(Func<Guid, IEnumerable<T>> listProvider)
        {
            return LinkedProfileSolver(ProfileID, listProvider).ToList();
        }

        /// <summary>
        /// SQLite's BeginTransaction throws when a transaction is already open on the connection,
        /// so the transactional methods below cannot be nested inside one another.
        /// </summary>
        private void BeginTransaction()
        {
            dbService.BeginTransaction();
        }

        private void CommitTransaction()
        {
            dbService.Commit();
        }

        private void RollbackTransaction()
        {
            dbService.Rollback();
        }

        /// <summary>
        /// The raw query names the EventScheduleModel table, so that table's columns fill the
        /// derived segment type. An unknown Id gives null.
        /// </summary>
        private EventScheduleSegment GetEventScheduleDetails(Guid scheduleId)
        {
            var schedule = dbService.Query<EventScheduleSegment>("select * from EventScheduleModel where Id = ?", scheduleId).FirstOrDefault();
            // Only a schedule that belongs to a series has a master. For a schedule without one,
            // or whose master row is not stored, the series fields keep their defaults.
            var master = schedule?.EventScheduleMasterId != null ? dbService.Find<EventScheduleMasterModel>(schedule.EventScheduleMasterId.Value) : null;
            if (master != null)
            {
                schedule.SeriesId = master.Id;
                schedule.SeriesStart = master.SeriesStartDate;
                schedule.SeriesValidTo = master.SeriesEndDate;
            }
            return schedule;
        }

        /// <summary>
        /// An occurrence of a series belongs to the segment whose validity covers its day.
        /// </summary>
        private void CorrectEventScheduleIdForSeries(EventInfoModel eventInfoModel)
        {
            // Schedules without a master, and schedule ids with no row, leave the event unchanged.
            var masterId = dbService.Find<EventScheduleModel>(eventInfoModel.EventScheduleId)?.EventScheduleMasterId;
            if (masterId == null)
                return;
            var day = eventInfoModel.EventTime.Date;
            // The master and Deleted filters run in SQL, and the day test runs in memory after
            // ToList. Example: segment A starts on day 1 with ValidTo at midnight of day 10, and
            // segment B starts on day 10 with no end. An event on day 10 fails A's ValidTo test
            // and goes to B, while an event on day 9 goes to A. If no segment matches, the id
            // stays as it was.
            var segment = dbService.Table<EventScheduleModel>().Where(s => s.EventScheduleMasterId == masterId && !s.Deleted).ToList()
                .FirstOrDefault(s => s.FirstOccurrence.Date <= day && (s.ValidTo == null || s.ValidTo > day));
            if (segment != null)
                eventInfoModel.EventScheduleId = segment.Id;
        }

        /// <summary>
        /// The EventInfoId that any profile's row already uses for this occurrence.
        /// </summary>
        private Guid? GetEventInfoId(Guid eventScheduleId, DateTime eventDate)
        {
            // The match is on the exact stored EventTimeDB value, so eventDate must carry the same
            // ticks as the stored day key. The result is null when no profile has a row yet.
            return dbService.Table<EventInfoModel>().Where(ei => ei.EventScheduleId == eventScheduleId && ei.EventTimeDB == eventDate).FirstOrDefault()?.EventInfoId;
        }

        private List<Guid> GetEventInfoUsers(Guid eventInfoRowId)
        {
            // Keyed by the row's own Id rather than by the EventInfoId that the profiles share, so
            // each profile's row keeps its own list of carers.
            return dbService.Table<EventInfoUserModel>().Where(u => u.EventInfoId == eventInfoRowId).ToList().Select(u => u.CarerId).ToList();
        }

        private void DeleteImageFileIfExists(string fileName)
        {
            // The existence check and the path use the same name, so a name that carries the
            // thumbnail suffix removes only the thumbnail file.
            if (FileStorage.GetInstance().ImageFileExisits(fileName))
                FileStorage.GetInstance().DeleteFile(FileStorage.GetInstance().CreateImageFilePath(fileName));
        }
        #endregion

        #region IDBUserService (local)
        public Guid UserId => currentUserId;

        /// <summary>
        /// True as soon as the table holds any row. GetOrganizationConfig returns null in exactly
        /// the cases where this is false.
        /// </summary>
        public bool OrganizationUser => dbService.Table<OrganizationConfigModel>().Count() > 0;

        public List<string> VideoAccounts
        {
            get
            {
                // Holds zero or one entry: the current user's own account, when the carer row
                // exists and has one.
                var account = dbService.Find<CarerModel>(UserId)?.VideoAccount;
                return account != null ? new List<string> { account } : new List<string>();
            }
        }

        public event EventHandler DataHasChanged
        {
            // Handlers are kept on the shared state object. Every instance built on the same
            // dbState therefore reaches the same handler list, and any of them can remove a
            // handler that another one added.
            add => dbState.DataHasChanged += value;
            remove => dbState.DataHasChanged -= value;
        }

        public IPermissionRepository PermissionRepository
        {
            // Built lazily from this instance and the shared state, then cached. A value set from
            // outside replaces it, and setting null makes the next read build a new one.
            get => _PermissionRepository ?? (_PermissionRepository = new PermissionRepository(this, dbState));
            set => _PermissionRepository = value;
        }

        public bool IsLoggedIn()
        {
            // Only checks that a connection object is held; it does not check whether that
            // connection is still open.
            return dbService != null;
        }

        public async Task Logout(bool deleteLocalDBFile = true)
        {
            // The path is read first because dbService is nulled below. The state is told first,
            // then the connection is closed, then the file is removed. With deleteLocalDBFile
            // false the file stays on disk. The method has no await, so it runs to the end at
            // once, and an exception from File.Delete ends up in the returned Task.
            var path = dbService.DatabasePath;
            dbState.Logout();
            dbService.Close();
            dbService = null;
            if (deleteLocalDBFile && File.Exists(path))
                File.Delete(path);
        }

        public async Task<IEnumerable<string>> GetUserGlobalPermissions(Guid userId)
        {
            // Filters by the given user, who need not be the current one. The permission strings
            // are projected in memory after ToList.
            return dbService.Table<GlobalPermissionModel>().Where(p => p.UserId == userId).ToList().Select(p => p.Permission).ToList();
        }

        public async Task SetUserImageDataAsync(Stream imageStream)
        {
            // The file is written under the user's Id before the row is touched. If no carer row
            // exists, the file is still stored but HasImage is never set.
            await FileStorage.GetInstance().StoreImageFile(imageStream, UserId.ToString());
            var carer = dbService.Find<CarerModel>(UserId);
            if (carer != null)
            {
                carer.HasImage = true;
                dbService.Update(carer);
            }
        }

        public async Task<CarerModel> GetCurrentUser()
        {
            return dbService.Find<CarerModel>(UserId);
        }

        public async Task UpdateCurrentUser(CarerModel carer)
        {
            // InsertOrReplace writes the whole row by primary key and inserts it when the user has
            // no carer row yet. Any field left empty on carer overwrites the stored value.
            dbService.InsertOrReplace(carer);
        }

        public async Task<Stream> GetCurrentUserImage()
        {
            return await FileStorage.GetInstance().GetImageFile(UserId);
        }

        public async Task<Stream> GetOrganizationGalleryImageDataAsync(Guid imageId)
        {
            return await FileStorage.GetInstance().GetImageFile(imageId);
        }

        /// <summary>
        /// Leaves out soft-deleted profiles. Apart from that it returns the whole table, not just
        /// the profiles in this instance's selection.
        /// </summary>
        public async Task<IEnumerable<ProfileModel>> GetProfilesAsync()
        {
            return dbService.Table<ProfileModel>().Where(p => !p.Deleted).ToList();
        }

        public async Task<IEnumerable<LicenceModel>> GetLicences()
        {
            return dbService.Table<LicenceModel>().ToList();
        }

        public async Task<IEnumerable<CarerPositionModel>> GetCarerPositionsAsync()
        {
            // The name order is applied in SQL.
            return dbService.Table<CarerPositionModel>().OrderBy(p => p.Name).ToList();
        }

        public async Task<ProfileModel> GetProfileAsync(Guid profileId)
        {
            return dbService.Find<ProfileModel>(profileId);
        }

        public async Task SetEventImageAsync(Guid? profileId, Guid imageId, Stream imageData)
        {
            // The file is stored on every call. The row is added only when missing, and it is
            // added with Modified set. An existing row keeps its ProfileId and Modified flag
            // unchanged.
            await FileStorage.GetInstance().StoreImageFile(imageData, imageId.ToString());
            if (dbService.Find<EventImageModel>(imageId) == null)
                dbService.Insert(new EventImageModel { Id = imageId, ProfileId = profileId, Modified = true });
        }

        public async Task<IEnumerable<TagModel>> GetTagsAsync(Guid? profileID)
        {
            return dbService.Table<TagModel>().Where(t => t.ProfileId == profileID).ToList();
        }

        public async Task<IEnumerable<TagModel>> GetOrganizationTagsAsync()
        {
            return dbService.Table<TagModel>().Where(t => t.ProfileId == null).ToList();
        }

        public async Task UpdateGameStateAsync(Guid gameId, string gameState)
        {
            // GameId is the primary key, since GetGameStateAsync finds the row by it. Each game
            // therefore has one saved state, and a new state replaces the old one.
            dbService.InsertOrReplace(new GameStateModel { GameId = gameId, GameState = gameState });
        }

        public async Task<string> GetGameStateAsync(Guid gameId)
        {
            // Null for a game that has no saved state.
            return dbService.Find<GameStateModel>(gameId)?.GameState;
        }

        /// <summary>
        /// Changes only the stored config row. First() throws InvalidOperationException when the
        /// config table is empty.
        /// </summary>
        public async Task SetCurrentUserLanguage(string userPreferredLanguage)
        {
            // The synchronizer sends the language with the user config it finds modified.
            var config = dbService.Table<ConfigModel>().First();
            config.PreferredLanguage = userPreferredLanguage;
            config.UserConfigModified = true;
            dbService.Update(config);
        }

        public async Task<UserDeviceConfig> GetDeviceConfig()
        {
            // Copies only the two lock settings out of the config row. Like
            // SetCurrentUserLanguage, it throws when no config row exists.
            var config = dbService.Table<ConfigModel>().First();
            return new UserDeviceConfig
            {
                AccessLockTimeout = config.AccessLockTimeout,
                LockWhenTheDeviceIsLockedByUser = config.LockWhenTheDeviceIsLockedByUser
            };
        }

        public async Task<OrganizationConfigModel> GetOrganizationConfig()
        {
            return dbService.Table<OrganizationConfigModel>().FirstOrDefault();
        }

        public async Task<Stream> GetEventImageDataAsync(Guid imageId)
        {
            return await FileStorage.GetInstance().GetImageFile(imageId);
        }

        public async Task<IEnumerable<EventSoundModel>> GetEventSoundsAsync(Guid? profileId)
        {
            return dbService.Table<EventSoundModel>().Where(s => s.ProfileId == profileId && !s.Deleted).ToList();
        }
        #endregion

        #region IDBSingleProfileService (local)
        public async Task<EventScheduleSegment> GetEventScheduleDetailsAsync(Guid scheduleID)
        {
            // Starts from the schedule row with its series fields and adds the linked rows. When
            // no schedule has this Id, the result is null and no link table is read.
            var schedule = GetEventScheduleDetails(scheduleID);
            if (schedule != null)
            {
                // Tasks come back in SortOrder. Exceptions are reduced to their DateTime values
                // and tags to their TagIds, each projected in memory after ToList.
                schedule.Tasks = dbService.Table<EventScheduleTaskModel>().Where(e => e.EventScheduleId == scheduleID).OrderBy(e => e.SortOrder).ToList();
                schedule.Exceptions = dbService.Table<EventScheduleExceptionModel>().Where(e => e.EventScheduleId == scheduleID).ToList().Select(e => e.DateTime.Value).ToList();
                schedule.Tags = dbService.Table<EventScheduleTagModel>().Where(e => e.EventScheduleId == scheduleID).ToList().Select(e => e.TagId).ToList();
                schedule.ProfileEventSchedules = dbService.Table<ProfileEventScheduleModel>().Where(e => e.EventScheduleId == scheduleID).ToList();
            }
            return schedule;
        }

        public async Task<IEnumerable<string>> GetUserProfilePermissions()
        {
            // profileId.Value throws InvalidOperationException when no profile is set on this
            // instance. The same holds for every member below that reads it.
            var pId = profileId.Value;
            return dbService.Table<ProfilePermissionModel>().Where(p => p.ProfileId == pId).ToList().Select(p => p.Permission).ToList();
        }

        public async Task DeleteEventSchedule(Guid eventId)
        {
            // Read before the deletes so that the reminder rebuild still has the schedule after
            // its row is gone. For an unknown Id the deletes match nothing and the rebuild is
            // skipped.
            var schedule = dbService.Find<EventScheduleModel>(eventId);
            BeginTransaction();
            try
            {
                // The link rows go first and the schedule row last, all in one transaction, so a
                // failure at any step leaves every table as it was.
                dbService.Table<ProfileEventScheduleModel>().Delete(e => e.EventScheduleId == eventId);
                dbService.Table<EventScheduleTaskModel>().Delete(e => e.EventScheduleId == eventId);
                dbService.Table<EventScheduleExceptionModel>().Delete(e => e.EventScheduleId == eventId);
                dbService.Table<EventScheduleTagModel>().Delete(e => e.EventScheduleId == eventId);
                dbService.Delete<EventScheduleModel>(eventId);
                CommitTransaction();
            }
            catch
            {
                RollbackTransaction();
                throw;
            }
            // Runs only after the commit, with deleted set. RemindersRepository then receives the
            // schedule's existing reminders and an empty list of new ones.
            if (schedule != null)
                await RegenerateReminders(schedule, true);
        }

        public async Task InsertEventSchedule(EventScheduleModel eventScheduleModel)
        {
            // A segment is stored in the schedule table too; saveEventScheduleModel writes its links.
            dbService.Insert(eventScheduleModel, typeof(EventScheduleModel));
            await saveEventScheduleModel(eventScheduleModel);
        }

        public async Task UpdateEventSchedule(EventScheduleModel eventScheduleModel, bool ignoreReminders = false)
        {
            await saveEventScheduleModel(eventScheduleModel, ignoreReminders);
        }

        public async Task InsertEventScheduleAndReminders(EventScheduleModel model, List<ScreenMessageModel> reminders)
        {
            dbService.Insert(model, typeof(EventScheduleModel));
            // Passes true for ignoreReminders and then inserts the given reminders, each with its
            // links. No transaction wraps these steps, so a failing reminder leaves the schedule
            // and any earlier reminders stored.
            await saveEventScheduleModel(model, true);
            foreach (var reminder in reminders)
            {
                await InsertScreenMessageAsync(reminder);
            }
        }

        public async Task UpdateEventSchedule(EventScheduleSeries eventScheduleModel)
        {
            // A series without a master gets a new Id, which is written back to the model so the
            // caller and every segment share it. InsertOrReplace then creates or overwrites the
            // master row with the series dates and Modified flag.
            var masterId = eventScheduleModel.EventScheduleMasterId ?? Guid.NewGuid();
            eventScheduleModel.EventScheduleMasterId = masterId;
            dbService.InsertOrReplace(new EventScheduleMasterModel
            {
                Id = masterId,
                SeriesStartDate = eventScheduleModel.SeriesStartDate,
                SeriesEndDate = eventScheduleModel.SeriesEndDate,
                Modified = eventScheduleModel.Modified
            });
            foreach (var segment in eventScheduleModel.Segments)
            {
                segment.EventScheduleMasterId = masterId;
                // Segments not yet in the database are inserted into the schedule table before
                // saveEventScheduleModel, as in InsertEventSchedule. Existing segments are only
                // saved.
                if (dbService.Find<EventScheduleModel>(segment.Id) == null)
                    dbService.Insert(segment, typeof(EventScheduleModel));
                await saveEventScheduleModel(segment);
            }
            // Event infos are saved without tasks, and with both journal entries and reminders
            // skipped. A null list skips this step.
            if (eventScheduleModel.EventInfos != null)
                await SetEventInfos(eventScheduleModel.EventInfos, null, true, true);
        }

        public async Task<EventScheduleSeries> GetEventScheduleSeriesByEventScheduleId(Guid eventScheduleId)
        {
            var schedule = dbService.Find<EventScheduleModel>(eventScheduleId);
            // An unknown Id gives null, and nothing else is read.
            if (schedule == null)
                return null;
            // With a master, only segments that are not soft-deleted are collected. A standalone
            // schedule is taken as found, whether deleted or not.
            var masterId = schedule.EventScheduleMasterId;
            var master = masterId != null ? dbService.Find<EventScheduleMasterModel>(masterId.Value) : null;
            // A schedule outside any series forms a series of its own.
            var segmentIds = masterId == null ? new List<Guid> { eventScheduleId }
                : dbService.Table<EventScheduleModel>().Where(s => s.EventScheduleMasterId == masterId && !s.Deleted).ToList().Select(s => s.Id).ToList();
            // Each segment is loaded with its tasks, exceptions, tags and profile links. The event
            // info rows of every profile for that segment are collected alongside.
            var segments = new List<EventScheduleModel>();
            var eventInfos = new List<EventInfoModel>();
            foreach (var id in segmentIds)
            {
                segments.Add(await GetEventScheduleDetailsAsync(id));
                eventInfos.AddRange(dbService.Table<EventInfoModel>().Where(ei => ei.EventScheduleId == id).ToList());
            }
            // A standalone schedule supplies its own FirstOccurrence, ValidTo and Modified. With a
            // master, the end date comes from the master, with no fallback to the schedule.
            // Segments are sorted by first occurrence whatever order the table returned them in.
            return new EventScheduleSeries
            {
                EventScheduleMasterId = masterId,
                SeriesStartDate = master?.SeriesStartDate ?? schedule.FirstOccurrence,
                SeriesEndDate = master != null ? master.SeriesEndDate : schedule.ValidTo,
                Segments = segments.OrderBy(s => s.FirstOccurrence).ToList(),
                EventInfos = eventInfos,
                Modified = master?.Modified ?? schedule.Modified
            };
        }

        public async Task<EventInfoModel> GetEventInfo(Guid eventScheduleId, DateTime eventDate)
        {
            var pId = profileId.Value;
            // Keeps the ticks of the date's midnight and only marks the Kind as Utc, the same key
            // form RegenerateReminders builds; no time-zone conversion takes place. Example: an
            // eventDate at 14:30 of some day becomes 00:00 of that same day, marked Utc.
            var day = new DateTime(eventDate.Date.Ticks, DateTimeKind.Utc);
            var eventInfo = dbService.Table<EventInfoModel>().Where(ei => ei.EventScheduleId == eventScheduleId && ei.ProfileId == pId && ei.EventTimeDB == day).FirstOrDefault();
            // Carers are attached only when a row was found; otherwise the result is null.
            if (eventInfo != null)
                eventInfo.Users = GetEventInfoUsers(eventInfo.Id);
            return eventInfo;
        }

        public async Task<IEnumerable<EventInfoModel>> GetEventInfos(Guid eventScheduleId, DateTime from, DateTime to, bool withTasks = false)
        {
            // The range is half-open: an event at exactly from is included and one at exactly to
            // is not. Both bounds are re-marked Utc with unchanged ticks, like the day key in
            // GetEventInfo.
            var eventInfos = dbService.Query<EventInfoModel>("select * from EventInfoModel where ProfileId = ? and EventScheduleId = ? and EventTimeDB >= ? and EventTimeDB < ?",
                profileId.Value, eventScheduleId, new DateTime(from.Ticks, DateTimeKind.Utc), new DateTime(to.Ticks, DateTimeKind.Utc));
            foreach (var eventInfo in eventInfos)
            {
                eventInfo.Users = GetEventInfoUsers(eventInfo.Id);
                if (withTasks)
                {
                    // Tasks are found by the shared EventInfoId, while carers are found by the
                    // row's own Id. All on an empty list is true, so an event without tasks counts
                    // as done. With three tasks, one of which is neither Done nor Checked, the
                    // flag is false.
                    var tasks = dbService.Table<EventInfoTaskModel>().Where(t => t.EventInfoId == eventInfo.EventInfoId).ToList();
                    eventInfo.HasNoTasksOrAllDone = tasks.All(t => t.Done || t.Checked);
                }
            }
            return eventInfos;
        }

        public async Task SetEventInfo(EventInfoModel eventInfoModel, IEnumerable<EventInfoTaskModel> eventInfoTasks, bool skipJournalEntry = false, bool skipReminders = false)
        {
            await SetEventInfos(new[] { eventInfoModel }, eventInfoTasks, skipJournalEntry, skipReminders);
        }

        public async Task SetEventInfos(IEnumerable<EventInfoModel> eventInfoModel, IEnumerable<EventInfoTaskModel> eventInfoTasks, bool skipJournalEntry = false, bool skipReminders = false)
        {
            // Decides whether tasks get filtered. A single event receives the task list exactly as
            // passed, even tasks that name another EventInfoId. An empty sequence does not count
            // as single and saves nothing, and a null task list stays null for every event.
            var single = eventInfoModel.Count() == 1;
            BeginTransaction();
            try
            {
                foreach (var eventInfo in eventInfoModel)
                {
                    // With several events each one takes only the tasks that name it.
                    PrepareEventInfoToChange(eventInfo, single ? eventInfoTasks : eventInfoTasks?.Where(t => t.EventInfoId == eventInfo.EventInfoId).ToList(), skipJournalEntry);
                }
                // PrepareEventInfoToChange runs for every event inside one transaction. A failure
                // in any of them rolls back all rows written for the batch and rethrows, before
                // any reminder work starts.
                CommitTransaction();
            }
            catch
            {
                RollbackTransaction();
                throw;
            }
            if (!skipReminders)
            {
                // Each distinct schedule is rebuilt once, and only after the commit; a schedule Id
                // with no row is skipped. Example: five events spread over two schedules trigger
                // two rebuilds.
                foreach (var scheduleId in eventInfoModel.Select(e => e.EventScheduleId).Distinct())
                {
                    var schedule = dbService.Find<EventScheduleModel>(scheduleId);
                    if (schedule != null)
                        await RegenerateReminders(schedule);
                }
            }
        }

        public async Task InsertProfileViewAsync(ProfileViewModel profileViewModel)
        {
            dbService.Insert(profileViewModel);
        }

        public async Task UpdateProfileViewAsync(ProfileViewModel profileViewModel)
        {
            dbService.Update(profileViewModel);
        }

        public async Task DeleteProfileViewAsync(Guid id)
        {
            dbService.Delete<ProfileViewModel>(id);
        }

        /// <summary>
        /// The carer's own fields live in CarerModel; a link without them keeps the stored carer.
        /// </summary>
        private void SaveCarer(ProfileCarerModel profileCarer)
        {
            var carer = dbService.Find<CarerModel>(profileCarer.CarerId);
            // A link without a Name leaves a stored carer untouched. Otherwise every listed field
            // is copied over, and nulls overwrite stored values. A carer not yet stored is always
            // created, even from a link without a Name.
            if (carer != null && profileCarer.Name == null)
                return;
            carer = carer ?? new CarerModel { Id = profileCarer.CarerId };
            carer.Name = profileCarer.Name;
            carer.Email = profileCarer.Email;
            carer.VideoAccount = profileCarer.VideoAccount;
            carer.HasImage = profileCarer.HasImage;
            carer.PhoneNumber = profileCarer.PhoneNumber;
            carer.PhoneNumberCountryCode = profileCarer.PhoneNumberCountryCode;
            carer.Registered = profileCarer.Registered;
            carer.Guest = profileCarer.Guest;
            dbService.InsertOrReplace(carer);
        }

        public async Task InsertCarerAsync(ProfileCarerModel profileCarer)
        {
            SaveCarer(profileCarer);
            // The carer row is saved before the link is inserted as given. An existing link with
            // the same primary key makes Insert throw after the carer row has already been
            // written.
            dbService.Insert(profileCarer);
        }

        public async Task UpdateCarerAsync(ProfileCarerModel profileCarer)
        {
            SaveCarer(profileCarer);
            // Upserts by profile and carer rather than by the link's own Id. When a link exists,
            // its Id is copied in so that Update rewrites that row instead of matching nothing.
            var existing = dbService.Table<ProfileCarerModel>().Where(c => c.ProfileId == profileCarer.ProfileId && c.CarerId == profileCarer.CarerId).FirstOrDefault();
            if (existing == null)
            {
                dbService.Insert(profileCarer);
            }
            else
            {
                profileCarer.Id = existing.Id;
                dbService.Update(profileCarer);
            }
        }

        public async Task DeleteCarerAsync(Guid carerId)
        {
            var pId = profileId.Value;
            // Removes only the link to the current profile. The CarerModel row and the links to
            // other profiles stay.
            dbService.Table<ProfileCarerModel>().Delete(c => c.ProfileId == pId && c.CarerId == carerId);
        }

        public async Task<bool> IsLastCarer()
        {
            // The last carer with full access: no other carer of the profile has write access.
            var pId = profileId.Value;
            // Example: if the current user and one other carer both have write access, the result
            // is false. If only the current user has it, or no carer has it, the result is true.
            // Soft-deleted links are ignored.
            return !dbService.Table<ProfileCarerModel>().Where(c => c.ProfileId == pId && !c.Deleted && c.WriteAccess).ToList().Any(c => c.CarerId != UserId);
        }

        public async Task<Stream> GetCarerImageDataAsync(Guid carerId)
        {
            return await FileStorage.GetInstance().GetImageFile(carerId);
        }

        public async Task<int> CountCarersAsync(bool onlyWriteAccess = false)
        {
            var pId = profileId.Value;
            // Counts the non-deleted links of the current profile; with onlyWriteAccess, only
            // those with write access. The count runs in memory after ToList.
            return dbService.Table<ProfileCarerModel>().Where(c => c.ProfileId == pId && !c.Deleted).ToList().Count(c => !onlyWriteAccess || c.WriteAccess);
        }

        public async Task<IEnumerable<EventSoundModel>> GetEventSoundsAsync()
        {
            // Uses the profile set on this instance, which may be null, in place of one given by
            // the caller.
            return await GetEventSoundsAsync(profileId);
        }

        public async Task<Stream> GetEventSoundDataAsync(Guid id)
        {
            // Sound files are named by the Id plus the MP3 extension. The same name is used when
            // they are stored and when they are deleted.
            return await FileStorage.GetInstance().GetSoundFile(id + MediaFileExtension.Mp3);
        }

        public async Task InsertEventSoundAsync(EventSoundModel soundModel)
        {
            dbService.Insert(soundModel);
        }

        public async Task UpdateEventSoundAsync(EventSoundModel soundModel)
        {
            dbService.Update(soundModel);
        }

        public async Task SetEventSoundDataAsync(Guid id, Stream stream)
        {
            await FileStorage.GetInstance().StoreSoundFile(stream, id + MediaFileExtension.Mp3);
        }

        public async Task DeleteEventSoundAsync(Guid id)
        {
            // The row is deleted first. The existence check means a sound that never had data
            // stored is still removed without touching the file system.
            dbService.Delete<EventSoundModel>(id);
            if (FileStorage.GetInstance().SoundFileExists(id + MediaFileExtension.Mp3))
                FileStorage.GetInstance().DeleteFile(FileStorage.GetInstance().CreateSoundFilePath(id + MediaFileExtension.Mp3));
        }

        public async Task UpdateProfileGameAsync(ProfileGameModel profilegameModel)
        {
            // The same upsert as UpdateCarerAsync, keyed by game and profile. When a row exists,
            // its Id is copied in before Update.
            var existing = dbService.Table<ProfileGameModel>().Where(g => g.GameId == profilegameModel.GameId && g.ProfileId == profilegameModel.ProfileId).FirstOrDefault();
            if (existing == null)
            {
                dbService.Insert(profilegameModel);
            }
            else
            {
                profilegameModel.Id = existing.Id;
                dbService.Update(profilegameModel);
            }
        }

        public async Task UpdateProfileStreamSourceAsync(ProfileStreamSourceModel profileStereamSourceModel)
        {
            // The same upsert, keyed by stream source and profile.
            var existing = dbService.Table<ProfileStreamSourceModel>().Where(s => s.StreamSourceId == profileStereamSourceModel.StreamSourceId && s.ProfileId == profileStereamSourceModel.ProfileId).FirstOrDefault();
            if (existing == null)
            {
                dbService.Insert(profileStereamSourceModel);
            }
            else
            {
                profileStereamSourceModel.Id = existing.Id;
                dbService.Update(profileStereamSourceModel);
            }
        }

        public async Task<bool> GetEventImageConflicts(Guid id)
        {
            // An image is in conflict while a schedule still shows it.
            return dbService.Table<EventScheduleModel>().Where(s => s.EventImageId == id && !s.Deleted).Count() > 0;
        }

        public async Task InsertEventImageAsync(EventImageModel carerModel)
        {
            dbService.Insert(carerModel);
        }

        public async Task UpdateEventImageAsync(EventImageModel carerModel)
        {
            dbService.Update(carerModel);
        }

        public async Task DeleteEventImageAsync(Guid imageId)
        {
            dbService.Delete<EventImageModel>(imageId);
            // The row goes first, then the image file named by the Id, if such a file is present.
            DeleteImageFileIfExists(imageId.ToString());
        }

        public async Task<InfoCardModel> GetInfoCardAsync(Guid infoCardId)
        {
            return dbService.Find<InfoCardModel>(infoCardId);
        }

        public async Task<Stream> GetInfoCardDataAsync(Guid infoCardId, int? imageNumber = null)
        {
            return await FileStorage.GetInstance().GetInfoCardFile(infoCardId, imageNumber);
        }

        public async Task AddGalleryImageAsync(GalleryImageModel imageModel)
        {
            dbService.Insert(imageModel);
        }

        public async Task<int> CountGalleryImagesAsync()
        {
            var pId = profileId.Value;
            // Soft-deleted images are not counted, and the count runs in SQL.
            return dbService.Table<GalleryImageModel>().Where(g => g.ProfileId == pId && !g.Deleted).Count();
        }

        public async Task DeleteGalleryImageAsync(Guid imageId)
        {
            dbService.Delete<GalleryImageModel>(imageId);
            DeleteImageFileIfExists(imageId.ToString());
            // Removes both the full image and its thumbnail, each only when present. The thumbnail
            // is stored under the Id plus the thumbnail suffix.
            DeleteImageFileIfExists(imageId + MediaConverter.ThumbnailNameSuffix);
        }

        public async Task UpdateGalleryImageAsync(GalleryImageModel imageModel)
        {
            dbService.Update(imageModel);
        }

        public async Task<Stream> GetGalleryImageDataAsync(Guid imageId)
        {
            return await FileStorage.GetInstance().GetImageFile(imageId);
        }

        public async Task<Stream> GetGalleryImageThumbnailDataAsync(Guid imageId)
        {
            // The thumbnail name is the image Id with MediaConverter's suffix appended, the same
            // name DeleteGalleryImageAsync removes.
            return await FileStorage.GetInstance().GetImageFile(imageId + MediaConverter.ThumbnailNameSuffix);
        }

        public async Task SetGalleryImageDataAsync(Guid imageId, Stream imageStream)
        {
            await FileStorage.GetInstance().StoreImageFile(imageStream, imageId.ToString());
        }

        public async Task UpdateProfile(ProfileModel profile)
        {
            dbService.Update(profile);
        }

        public async Task DeleteProfileAsync(bool deleteDBEntries = true)
        {
            // Without deleteDBEntries the local rows are kept, so there is nothing to do here.
            if (!deleteDBEntries)
                return;
            // Deletes every row tied to this profile in one transaction, with the profile row
            // last. Rows that the profile only links to, such as schedules, screen messages and
            // carers, are kept, and so are the image files of the deleted gallery rows.
            var pId = profileId.Value;
            BeginTransaction();
            try
            {
                dbService.Table<ProfileEventScheduleModel>().Delete(e => e.ProfileId == pId);
                dbService.Table<ProfileCarerModel>().Delete(e => e.ProfileId == pId);
                dbService.Table<ProfilePermissionModel>().Delete(e => e.ProfileId == pId);
                dbService.Table<ProfileViewModel>().Delete(e => e.ProfileId == pId);
                dbService.Table<ProfileScreenMessageModel>().Delete(e => e.ProfileId == pId);
                dbService.Table<ProfileGameModel>().Delete(e => e.ProfileId == pId);
                dbService.Table<ProfileStreamSourceModel>().Delete(e => e.ProfileId == pId);
                dbService.Table<GalleryImageModel>().Delete(e => e.ProfileId == pId);
                dbService.Table<InfoCardModel>().Delete(e => e.ProfileId == pId);
                dbService.Table<EventInfoModel>().Delete(e => e.ProfileId == pId);
                dbService.Delete<ProfileModel>(pId);
                CommitTransaction();
            }
            catch
            {
                RollbackTransaction();
                throw;
            }
        }

        public async Task<Stream> GetProfileImageDataAsync()
        {
            return await FileStorage.GetInstance().GetImageFile(profileId.Value);
        }

        public async Task SetProfileImageDataAsync(Stream imageStream)
        {
            // profileId.Value is evaluated before the file is stored, so an instance with no
            // profile throws before anything is written. HasImage is set only when the profile row
            // exists.
            await FileStorage.GetInstance().StoreImageFile(imageStream, profileId.Value.ToString());
            var profile = dbService.Find<ProfileModel>(profileId.Value);
            if (profile != null)
            {
                profile.HasImage = true;
                dbService.Update(profile);
            }
        }

        private ScreenMessageModel FillScreenMessage(ScreenMessageModel message)
        {
            // Adds the profile links and the exception times to the message object itself and
            // returns that same object, which lets it be used directly in a Select.
            message.ProfileScreenMessages = dbService.Table<ProfileScreenMessageModel>().Where(p => p.ScreenMessageId == message.Id).ToList();
            message.Exceptions = dbService.Table<ScreenMessageExceptionModel>().Where(e => e.ScreenMessageId == message.Id).ToList().Select(e => e.DateTime.Value).ToList();
            return message;
        }

        private void InsertScreenMessageLinks(ScreenMessageModel message)
        {
            // Each link is given the message's Id before it is inserted, so callers need not set
            // it. A null list inserts nothing, and each exception time is wrapped in a new row.
            foreach (var profile in message.ProfileScreenMessages ?? new List<ProfileScreenMessageModel>())
            {
                profile.ScreenMessageId = message.Id;
                dbService.Insert(profile);
            }
            foreach (var exception in message.Exceptions ?? new List<DateTime>())
            {
                dbService.Insert(new ScreenMessageExceptionModel { ScreenMessageId = message.Id, DateTime = exception });
            }
        }

        public async Task<IEnumerable<ScreenMessageModel>> GetScreenMessageByEventScheduleId(Guid eventScheduleId)
        {
            return dbService.Table<ScreenMessageModel>().Where(m => m.EventScheduleId == eventScheduleId && !m.Deleted).ToList().Select(FillScreenMessage).ToList();
        }

        public async Task<ScreenMessageModel> GetScreenMessageDetailsAsync(Guid screenMessageId)
        {
            var message = dbService.Find<ScreenMessageModel>(screenMessageId);
            return message != null ? FillScreenMessage(message) : null;
        }

        public async Task InsertScreenMessageAsync(ScreenMessageModel screenMessageContract)
        {
            // The message row goes in first, then its links.
            dbService.Insert(screenMessageContract);
            InsertScreenMessageLinks(screenMessageContract);
        }

        public async Task UpdateScreenMessageAsync(ScreenMessageModel screenMessageContract)
        {
            dbService.Update(screenMessageContract);
            // A null list leaves its stored rows as they are.
            if (screenMessageContract.ProfileScreenMessages != null)
                dbService.Table<ProfileScreenMessageModel>().Delete(p => p.ScreenMessageId == screenMessageContract.Id);
            if (screenMessageContract.Exceptions != null)
                dbService.Table<ScreenMessageExceptionModel>().Delete(e => e.ScreenMessageId == screenMessageContract.Id);
            // A list that was passed is written back in full. Example: stored exceptions on two
            // days, replaced by a list of one, leave exactly one row.
            InsertScreenMessageLinks(screenMessageContract);
        }

        public async Task DeleteScreenMessageAsync(Guid screenMessageId)
        {
            // Links are deleted before the message row. No transaction wraps the three deletes.
            dbService.Table<ProfileScreenMessageModel>().Delete(p => p.ScreenMessageId == screenMessageId);
            dbService.Table<ScreenMessageExceptionModel>().Delete(e => e.ScreenMessageId == screenMessageId);
            dbService.Delete<ScreenMessageModel>(screenMessageId);
        }

        /// <summary>
        /// Rebuilds the reminders of the schedule's first occurrence for its profiles; a profile
        /// whose occurrence is cancelled gets none.
        /// </summary>
        public async Task RegenerateReminders(EventScheduleModel eventScheduleModel, bool deleted = false)
        {
            var scheduleId = eventScheduleModel.Id;
            // Only reminder messages of this schedule are collected for replacement; other message
            // types linked to it stay.
            var existing = dbService.Table<ScreenMessageModel>().Where(m => m.EventScheduleId == scheduleId && m.TypeValue == (int)MessageType.Reminder).ToList();
            var reminders = new List<ScreenMessageModel>();
            if (!deleted)
            {
                // The first occurrence's midnight, re-marked Utc as in GetEventInfo, is the key
                // used to look up cancellations on that day.
                var day = new DateTime(eventScheduleModel.FirstOccurrence.Date.Ticks, DateTimeKind.Utc);
                var cancelled = dbService.Table<EventInfoModel>().Where(ei => ei.EventScheduleId == scheduleId && ei.EventTimeDB == day).ToList()
                    .Where(ei => ei.CancelledAt.HasValue).Select(ei => ei.ProfileId).ToList();
                // Example: profiles P1, P2 and P3 are linked, and P2's event info for that day has
                // CancelledAt set. Reminders are then created for P1 and P3 only, using the
                // schedule's RemindersCount.
                var profileIds = dbService.Table<ProfileEventScheduleModel>().Where(p => p.EventScheduleId == scheduleId).ToList()
                    .Select(p => p.ProfileId).Where(p => !cancelled.Contains(p)).ToList();
                reminders = new RemindersFactory().CreateReminders(eventScheduleModel.FirstOccurrence, scheduleId, profileIds, eventScheduleModel.RemindersCount);
            }
            // When deleted is set, the new list stays empty, so the repository receives only the
            // existing reminders.
            await new RemindersRepository(this).Update(existing, reminders, eventScheduleModel.FirstOccurrence);
        }

        public async Task<Stream> GetGameImageAsync(Guid id)
        {
            return await FileStorage.GetInstance().GetImageFile(id);
        }

        public async Task<Stream> GetStreamSourceImageAsync(Guid id)
        {
            return await FileStorage.GetInstance().GetImageFile(id);
        }
        #endregion

        #region IDBMultiProfileService (local)
        public async Task<IEnumerable<WithProfileId<EventModel>>> GetAllCalendarOccurrencesAsync(DateTime timeFrom, DateTime timeTo, bool setProfile = true)
        {
            // Delegates the whole window to GetEvents.
            return await GetEvents(timeFrom, timeTo);
        }

        public async Task<IEnumerable<GalleryImageModel>> GetGalleryImagesAsync()
        {
            // Collects the non-deleted gallery images of each profile in ProfileID. Each image
            // gets a GetData delegate that reads its file only when it is called.
            return LinkedProfileSolver(ProfileID, pId => dbService.Table<GalleryImageModel>().Where(g => g.ProfileId == pId && !g.Deleted).ToList())
                .Select(g =>
                {
                    g.GetData = () => GetGalleryImageDataAsync(g.Id);
                    return g;
                }).ToList();
        }

        public async Task<IEnumerable<OrganizationGalleryImageModel>> GetOrganizationGalleryImagesAsync()
        {
            return dbService.Table<OrganizationGalleryImageModel>().ToList()
                .Select(g =>
                {
                    g.GetData = () => GetOrganizationGalleryImageDataAsync(g.Id);
                    return g;
                }).ToList();
        }

        public async Task<IEnumerable<WithProfileId<ScreenMessageModel>>> GetScreenMessagesAsync(DateTime? timeFrom, DateTime? timeTo)
        {
            // Joins messages with their profile links and keeps only rows where neither is
            // soft-deleted. Each message is then expanded into one item for every occurrence that
            // DBUtils.GenerateMessagesOccurrences returns for the window.
            return FromEachProfile(pId => dbService.Query<ScreenMessageModel>(
                    "select M.* from ScreenMessageModel M inner join ProfileScreenMessageModel PM on M.Id = PM.ScreenMessageId " +
                    "where PM.ProfileId = ? and M.Deleted = 0 and PM.Deleted = 0", pId)
                .Select(FillScreenMessage)
                .SelectMany(message => DBUtils.GenerateMessagesOccurrences(message, timeFrom, timeTo, false).Select(occurrence =>
                {
                    // One copy of the message for each occurrence in the window.
                    var item = new ScreenMessageModel();
                    // Simple properties are copied into each item, but the link and exception
                    // lists are assigned by reference, so all occurrences of one message share
                    // those lists. A message linked to two profiles of ProfileID appears once
                    // under each of them.
                    ModelHelper.CopySimpleProperties(message, item);
                    item.ProfileScreenMessages = message.ProfileScreenMessages;
                    item.Exceptions = message.Exceptions;
                    item.OccurrenceTime = occurrence;
                    return WithProfileId.New(pId, item);
                })));
        }

        public async Task<IEnumerable<WithProfileId<ProfileStreamSourceModel>>> GetProfileStreamSourcesAsync()
        {
            return FromEachProfile(pId => dbService.Table<ProfileStreamSourceModel>().Where(s => s.ProfileId == pId).ToList().Select(s =>
            {
                // Each link is filled with its stream source by one Find per row. A source that is
                // not stored leaves StreamSource null.
                s.StreamSource = dbService.Find<StreamSourceModel>(s.StreamSourceId);
                return WithProfileId.New(pId, s);
            }));
        }

        public async Task<IEnumerable<WithProfileId<ProfileGameModel>>> GetProfileGamesAsync()
        {
            return FromEachProfile(pId => dbService.Table<ProfileGameModel>().Where(g => g.ProfileId == pId).ToList().Select(g =>
            {
                // Same lookup for games: one Find per link, and Game stays null when the game row
                // is not stored.
                g.Game = dbService.Find<GameModel>(g.GameId);
                return WithProfileId.New(pId, g);
            }));
        }

        public async Task<IEnumerable<ProfileViewModel>> GetProfileViewsAsync()
        {
            // Returns only the views of ProfileID's single id, not those of each linked profile.
            var pId = ProfileID.SingleId;
            return dbService.Table<ProfileViewModel>().Where(v => v.ProfileId == pId && !v.Deleted).ToList();
        }

        public async Task<IEnumerable<InfoCardModel>> GetInfoCardsAsync(Guid? profileId)
        {
            // The parameter shadows the instance's profile, and null falls back to
            // ProfileID.GroupId. Cards come back in SortOrder.
            var pId = profileId ?? ProfileID.GroupId;
            return dbService.Table<InfoCardModel>().Where(c => c.ProfileId == pId).OrderBy(c => c.SortOrder).ToList();
        }

        public async Task<IEnumerable<EventImageModel>> GetEventImageListAsync(Guid? profileId)
        {
            // Images without a profile are shared by all profiles.
            Guid? pId = profileId ?? ProfileID.GroupId;
            return dbService.Table<EventImageModel>().Where(i => (i.ProfileId == pId || i.ProfileId == null) && !i.Deleted).ToList();
        }
        #endregion

        #region Served by the web API
        /// <summary>
        /// Every member in this region throws NotSupportedException naming itself. In the async
        /// ones the exception is placed in the returned Task, so it surfaces when the Task is
        /// awaited, not at the call.
        /// </summary>
        public async Task AddProfileToLinkedGroup(Guid profileToAddId, Guid? profileId) => throw new NotSupportedException(nameof(AddProfileToLinkedGroup) + " is served by the web API");
        public async Task<bool> CanVideoCall(Guid profileId) => throw new NotSupportedException(nameof(CanVideoCall) + " is served by the web API");
        public async Task ChangePassword(string oldPassword, string newPassword) => throw new NotSupportedException(nameof(ChangePassword) + " is served by the web API");
        /// <summary>
        /// Members without async, such as this property, throw at the moment they are read or
        /// called.
        /// </summary>
        public string CountryCode => throw new NotSupportedException(nameof(CountryCode) + " is served by the web API");
        public async Task CreateProfileForCurrentUser(ProfileModel profileModel, string userDisplayNameForProfile, string profileConsentLanguage) => throw new NotSupportedException(nameof(CreateProfileForCurrentUser) + " is served by the web API");
        public async Task<AccountDeletionConflictContract> DeleteAccountPreviewConflict() => throw new NotSupportedException(nameof(DeleteAccountPreviewConflict) + " is served by the web API");
        public async Task DeleteInOut(Guid id) => throw new NotSupportedException(nameof(DeleteInOut) + " is served by the web API");
        public async Task DeleteLinkedProfiles(Guid profileId) => throw new NotSupportedException(nameof(DeleteLinkedProfiles) + " is served by the web API");
        public async Task DeleteMyAccount(string password) => throw new NotSupportedException(nameof(DeleteMyAccount) + " is served by the web API");
        public async Task DeleteMyExternalAccount(string authCode) => throw new NotSupportedException(nameof(DeleteMyExternalAccount) + " is served by the web API");
        public async Task DoNotShowProfileLinkNotificationAgain(int profileUserId) => throw new NotSupportedException(nameof(DoNotShowProfileLinkNotificationAgain) + " is served by the web API");
        public async Task EnablePINLoginForDevice(bool enable) => throw new NotSupportedException(nameof(EnablePINLoginForDevice) + " is served by the web API");
        public async Task<IEnumerable<LocationModel>> GetAttendanceLocations() => throw new NotSupportedException(nameof(GetAttendanceLocations) + " is served by the web API");
        public async Task<Dictionary<Guid, List<string>>> GetAvailableCommLogImportantEntries(DateTime now) => throw new NotSupportedException(nameof(GetAvailableCommLogImportantEntries) + " is served by the web API");
        public async Task<IEnumerable<CommunicationLogTextModel>> GetCommunicationLogTexts() => throw new NotSupportedException(nameof(GetCommunicationLogTexts) + " is served by the web API");
        public async Task<string> GetCurrentPurchaseId(Guid profileId) => throw new NotSupportedException(nameof(GetCurrentPurchaseId) + " is served by the web API");
        public async Task<IEnumerable<ProfileLinkOptionContract>> GetLinkedProfiles(Guid profileId) => throw new NotSupportedException(nameof(GetLinkedProfiles) + " is served by the web API");
        public async Task<IEnumerable<ProfileModel>> GetLinkedProfilesWorksiteUser() => throw new NotSupportedException(nameof(GetLinkedProfilesWorksiteUser) + " is served by the web API");
        public async Task<IEnumerable<LocationModel>> GetLocationsForPermission(string permission) => throw new NotSupportedException(nameof(GetLocationsForPermission) + " is served by the web API");
        public async Task<IEnumerable<LocationModel>> GetLocationsForUserRoles() => throw new NotSupportedException(nameof(GetLocationsForUserRoles) + " is served by the web API");
        public async Task<Guid> GetMyProfile(string displaySetupCode) => throw new NotSupportedException(nameof(GetMyProfile) + " is served by the web API");
        public async Task<int> GetNoOfSharedOrgProfiles(Guid eventScheduleId, DateTime eventDate) => throw new NotSupportedException(nameof(GetNoOfSharedOrgProfiles) + " is served by the web API");
        public async Task<IEnumerable<ProfileOnlineInfoModel>> GetOnlineProfiles() => throw new NotSupportedException(nameof(GetOnlineProfiles) + " is served by the web API");
        public async Task<IEnumerable<CommunicationLogModel>> GetOrgCommunicationLogs(int pageNo = 0, int pageSize = 0, Guid? tagId = null, Guid? locationId = null, Guid? profileTagId = null, bool? isImportant = null, string remarks = null, DateTime? from = null, DateTime? to = null) => throw new NotSupportedException(nameof(GetOrgCommunicationLogs) + " is served by the web API");
        public async Task<OrganizationEventInfoModel> GetOrganizationEventInfo(Guid eventScheduleId, DateTime eventDate, bool includeProfileEventInfos) => throw new NotSupportedException(nameof(GetOrganizationEventInfo) + " is served by the web API");
        public async Task<EventScheduleSegment> GetOrganizationEventScheduleDetailsAsync(Guid scheduleID) => throw new NotSupportedException(nameof(GetOrganizationEventScheduleDetailsAsync) + " is served by the web API");
        public async Task<IEnumerable<EventModel>> GetOrganizationEvents(DateTime @from, DateTime to, bool includeCarers, bool includeProfiles, bool includeProfileEvents) => throw new NotSupportedException(nameof(GetOrganizationEvents) + " is served by the web API");
        public async Task<IEnumerable<OrganizationUserModel>> GetOrganizationUsers() => throw new NotSupportedException(nameof(GetOrganizationUsers) + " is served by the web API");
        public async Task<IEnumerable<ProfileToLinkNotificationContract>> GetPendingProfilesToLink() => throw new NotSupportedException(nameof(GetPendingProfilesToLink) + " is served by the web API");
        public async Task<IEnumerable<ExternalProductModel>> GetProducts(string appReceipt, Guid? profileId) => throw new NotSupportedException(nameof(GetProducts) + " is served by the web API");
        public async Task<UserStatusContract> GetProfileStatus(string profileVideoAccount, string platform) => throw new NotSupportedException(nameof(GetProfileStatus) + " is served by the web API");
        public async Task<IEnumerable<ProfileWithPermissionsContract>> GetProfilesWithPermissionAsync() => throw new NotSupportedException(nameof(GetProfilesWithPermissionAsync) + " is served by the web API");
        public async Task<IEnumerable<ProgramContract>> GetPrograms() => throw new NotSupportedException(nameof(GetPrograms) + " is served by the web API");
        public async Task<ToDoTaskInfoModel> GetToDoTaskInfo(Guid? profileId, Guid taskInfoId) => throw new NotSupportedException(nameof(GetToDoTaskInfo) + " is served by the web API");
        public async Task<IEnumerable<ProfileUserInfoContract>> GetUserProfileNames() => throw new NotSupportedException(nameof(GetUserProfileNames) + " is served by the web API");
        public async Task<IEnumerable<WeatherCityModel>> GetWeatherCities(string countryCode) => throw new NotSupportedException(nameof(GetWeatherCities) + " is served by the web API");
        public async Task<IEnumerable<WeatherCountryModel>> GetWeatherCountries() => throw new NotSupportedException(nameof(GetWeatherCountries) + " is served by the web API");
        public async Task<IEnumerable<SystemColourContract>> GetWeekdayColoursAsync() => throw new NotSupportedException(nameof(GetWeekdayColoursAsync) + " is served by the web API");
        public async Task<bool> IsProfileConsentAccepted(Guid profileId) => throw new NotSupportedException(nameof(IsProfileConsentAccepted) + " is served by the web API");
        public async Task<bool> IsUserConsentAccepted() => throw new NotSupportedException(nameof(IsUserConsentAccepted) + " is served by the web API");
        public async Task PNClearRegistrations(string handle, string platform) => throw new NotSupportedException(nameof(PNClearRegistrations) + " is served by the web API");
        public async Task<string> PNGetRegistration(string handle, string platform, string existingRegistrationId) => throw new NotSupportedException(nameof(PNGetRegistration) + " is served by the web API");
        public async Task<bool> PNUnregistration(string registrationId, string platform) => throw new NotSupportedException(nameof(PNUnregistration) + " is served by the web API");
        public async Task<UserStatusContract> PostDeviceOnlineStatus(Guid profileId, string platform, bool isActive, bool resetSerialNumber = false , bool fromBackgroundService = false) => throw new NotSupportedException(nameof(PostDeviceOnlineStatus) + " is served by the web API");
        public async Task PostVideoOffline() => throw new NotSupportedException(nameof(PostVideoOffline) + " is served by the web API");
        public async Task PostVideoOnline(string platform) => throw new NotSupportedException(nameof(PostVideoOnline) + " is served by the web API");
        public async Task PutInOut(InOutOccurenceContract contract) => throw new NotSupportedException(nameof(PutInOut) + " is served by the web API");
        public async Task PutSubscription(Guid? profileID, SubscriptionVerifyData subscriptionVerifyData, bool newInAppBillingClient) => throw new NotSupportedException(nameof(PutSubscription) + " is served by the web API");
        public async Task<IDBUserService> RegisterDeviceForProfile(string deviceUserId, Guid profileId) => throw new NotSupportedException(nameof(RegisterDeviceForProfile) + " is served by the web API");
        public async Task<bool> RequiresAuthenticationSetup(Guid? profileId) => throw new NotSupportedException(nameof(RequiresAuthenticationSetup) + " is served by the web API");
        public async Task SendCommunicationLogUserFeedback(string userMessage, string groupName = null) => throw new NotSupportedException(nameof(SendCommunicationLogUserFeedback) + " is served by the web API");
        public async Task SendProfileConsentInfo(Guid profileId, string email, string phoneNumber, string userName) => throw new NotSupportedException(nameof(SendProfileConsentInfo) + " is served by the web API");
        public async Task SendProfileConsentToParent(Guid profileId, string parentEmail, string profileName) => throw new NotSupportedException(nameof(SendProfileConsentToParent) + " is served by the web API");
        public async Task SendTestEmail(string email) => throw new NotSupportedException(nameof(SendTestEmail) + " is served by the web API");
        public async Task SendTestSMS(string phoneNumber) => throw new NotSupportedException(nameof(SendTestSMS) + " is served by the web API");
        public async Task SetPIN(string password, string newPIN) => throw new NotSupportedException(nameof(SetPIN) + " is served by the web API");
        public async Task SetPINWithCode(string authCode, string newPIN) => throw new NotSupportedException(nameof(SetPINWithCode) + " is served by the web API");
        public async Task SetProfileConsentAccepeted(Guid profileId, string language) => throw new NotSupportedException(nameof(SetProfileConsentAccepeted) + " is served by the web API");
        public async Task SetProfileParentConsentAccepeted(Guid profileId, string language, Guid parentUserId) => throw new NotSupportedException(nameof(SetProfileParentConsentAccepeted) + " is served by the web API");
        public async Task SetUserConsentAccepeted() => throw new NotSupportedException(nameof(SetUserConsentAccepeted) + " is served by the web API");
        public async Task SetupPINDevice() => throw new NotSupportedException(nameof(SetupPINDevice) + " is served by the web API");
        public async Task UpdateEventInfoTasks(Guid id, EventInfoContract eventInfoContract, Guid? profileId) => throw new NotSupportedException(nameof(UpdateEventInfoTasks) + " is served by the web API");
        public async Task UpdateLinkedProfiles(Guid profileId, IEnumerable<Guid> subProfiles) => throw new NotSupportedException(nameof(UpdateLinkedProfiles) + " is served by the web API");
        public async Task UpdateOrganizationEventInfo(OrganizationEventInfoModel eventInfoModel) => throw new NotSupportedException(nameof(UpdateOrganizationEventInfo) + " is served by the web API");
        public async Task UpdateOrganizationEventInfoForAllProfiles(OrganizationEventInfoModel model, EventStatuses done) => throw new NotSupportedException(nameof(UpdateOrganizationEventInfoForAllProfiles) + " is served by the web API");
        public async Task UpdateOrganizationEventInfoForProfiles(OrganizationEventInfoModel model) => throw new NotSupportedException(nameof(UpdateOrganizationEventInfoForProfiles) + " is served by the web API");
        public async Task UpdateToDoTaskInfo(Guid? profileId, Guid taskInfoId, ToDoTaskInfoContract contract) => throw new NotSupportedException(nameof(UpdateToDoTaskInfo) + " is served by the web API");
        public bool UsingDeviceUser => throw new NotSupportedException(nameof(UsingDeviceUser) + " is served by the web API");
        public async Task ValidateExternalAuthCode(string authCode) => throw new NotSupportedException(nameof(ValidateExternalAuthCode) + " is served by the web API");
        public async Task VideoCall(Guid profileId) => throw new NotSupportedException(nameof(VideoCall) + " is served by the web API");
        public async Task<IDBUserService> AuthenticateUserAsync(string externalCode, Guid? organizationId) => throw new NotSupportedException(nameof(AuthenticateUserAsync) + " is served by the web API");
        /// <summary>
        /// Not async and returning IDBUserService directly, so the exception is thrown at the call
        /// itself.
        /// </summary>
        public IDBUserService AutoAuthenticateAsync(UserLogin data) => throw new NotSupportedException(nameof(AutoAuthenticateAsync) + " is served by the web API");
        public bool CheckRefreshToken() => throw new NotSupportedException(nameof(CheckRefreshToken) + " is served by the web API");
        public async Task ForgottenPassword(string email) => throw new NotSupportedException(nameof(ForgottenPassword) + " is served by the web API");
        public async Task<IDBUserService> RegisterDevice(string deviceUserId) => throw new NotSupportedException(nameof(RegisterDevice) + " is served by the web API");
        public async Task<DbUserServiceWithProfile> RegisterDeviceByCode(string deviceUserId, string code) => throw new NotSupportedException(nameof(RegisterDeviceByCode) + " is served by the web API");
        public async Task ResetForgottenPassword(ResetPasswordBindingModel model) => throw new NotSupportedException(nameof(ResetForgottenPassword) + " is served by the web API");
        public async Task VideoSignalProviderNotSupported(string toVideoAccount, string conferenceId, bool isVideoProviderDeprecated, IEnumerable<string> requestedVideoProviderNames) => throw new NotSupportedException(nameof(VideoSignalProviderNotSupported) + " is served by the web API");
        public async Task VideoSignalRequiredAuthImageMissing(string toVideoAccount, string conferenceId) => throw new NotSupportedException(nameof(VideoSignalRequiredAuthImageMissing) + " is served by the web API");
        public async Task<IDBMultiProfileService> AuthenticateAdhocUserAsync(string externalToken) => throw new NotSupportedException(nameof(AuthenticateAdhocUserAsync) + " is served by the web API");
        public async Task<IDBMultiProfileService> AuthenticateAdhocUserAsync(string code, string PIN) => throw new NotSupportedException(nameof(AuthenticateAdhocUserAsync) + " is served by the web API");
        public async Task<IDBMultiProfileService> AuthenticateAdhocUserAsync(string login, string password, string otp) => throw new NotSupportedException(nameof(AuthenticateAdhocUserAsync) + " is served by the web API");
        public async Task<VideoCallExternalUserAccountAuthResult> AuthenticateExternalUser(string code, string conferenceId, string toVideoAccount, string deviceSerialNumber = null) => throw new NotSupportedException(nameof(AuthenticateExternalUser) + " is served by the web API");
        public async Task CancelEventSchedulesBulk(string journalEntry, IEnumerable<EventInfoBaseContract> contracts) => throw new NotSupportedException(nameof(CancelEventSchedulesBulk) + " is served by the web API");
        public async Task CancelPayment() => throw new NotSupportedException(nameof(CancelPayment) + " is served by the web API");
        public async Task CreateDummyProfileDataAsync() => throw new NotSupportedException(nameof(CreateDummyProfileDataAsync) + " is served by the web API");
        public async Task DeleteCommunicationLog(Guid id) => throw new NotSupportedException(nameof(DeleteCommunicationLog) + " is served by the web API");
        public async Task<IEnumerable<ProfileInfoFieldValue>> GetADLFields() => throw new NotSupportedException(nameof(GetADLFields) + " is served by the web API");
        public async Task<IEnumerable<ProfileInfoFieldValue>> GetBasicInfoFields() => throw new NotSupportedException(nameof(GetBasicInfoFields) + " is served by the web API");
        public async Task<IEnumerable<CommunicationLogOrganizationContract>> GetCommunicationLogExternalOrganizations() => throw new NotSupportedException(nameof(GetCommunicationLogExternalOrganizations) + " is served by the web API");
        public async Task<IEnumerable<string>> GetCommunicationLogExternalUsers(int count) => throw new NotSupportedException(nameof(GetCommunicationLogExternalUsers) + " is served by the web API");
        public async Task<IEnumerable<ProfileInfoFieldValue>> GetIndividualPlanFields() => throw new NotSupportedException(nameof(GetIndividualPlanFields) + " is served by the web API");
        public async Task<string> GetPaymentSetupUrl() => throw new NotSupportedException(nameof(GetPaymentSetupUrl) + " is served by the web API");
        public async Task<IEnumerable<ProfileInfoFieldValue>> GetProfileInfoFieldsValue() => throw new NotSupportedException(nameof(GetProfileInfoFieldsValue) + " is served by the web API");
        public async Task<IEnumerable<Questionnaire>> GetProgress(int setId) => throw new NotSupportedException(nameof(GetProgress) + " is served by the web API");
        public async Task<IEnumerable<ProfileInfoFieldValue>> GetProgressFields(int id, Guid? profileInfoValueSetId = null) => throw new NotSupportedException(nameof(GetProgressFields) + " is served by the web API");
        public async Task<IEnumerable<ProfileInfoSet>> GetQuestionnaireList() => throw new NotSupportedException(nameof(GetQuestionnaireList) + " is served by the web API");
        public async Task<string> GetWeatherDataSourceUrl(int geonamesId) => throw new NotSupportedException(nameof(GetWeatherDataSourceUrl) + " is served by the web API");
        public async Task<bool> HasProfileEvents(DateTime? start, bool includeFuture, Guid eventScheduleId) => throw new NotSupportedException(nameof(HasProfileEvents) + " is served by the web API");
        public async Task InsertCommunicationLog(CommunicationLogModel communicationLogModel) => throw new NotSupportedException(nameof(InsertCommunicationLog) + " is served by the web API");
        public async Task InsertCommunicationLogWithVisit(CommunicationLogContract communicationLogContract, bool addVisit, string visitTitle) => throw new NotSupportedException(nameof(InsertCommunicationLogWithVisit) + " is served by the web API");
        public async Task InsertLastSeen(DateTime timestamp) => throw new NotSupportedException(nameof(InsertLastSeen) + " is served by the web API");
        public async Task InsertQuestionnaire(IEnumerable<ProfileInfoValueContract> contracts, Guid? profileInfoValueSetId) => throw new NotSupportedException(nameof(InsertQuestionnaire) + " is served by the web API");
        public async Task InviteCarerAsync(string login, string name, bool writeAccess, bool allowVideo) => throw new NotSupportedException(nameof(InviteCarerAsync) + " is served by the web API");
        public async Task InviteExistingCarerAsync(ProfileCarerModel profileCarer, string email) => throw new NotSupportedException(nameof(InviteExistingCarerAsync) + " is served by the web API");
        public async Task LockQuestionnaire(Guid profileInfoValueSetId) => throw new NotSupportedException(nameof(LockQuestionnaire) + " is served by the web API");
        public async Task SendLicenceSupportRequest(string userMessage) => throw new NotSupportedException(nameof(SendLicenceSupportRequest) + " is served by the web API");
        public async Task SetPayment() => throw new NotSupportedException(nameof(SetPayment) + " is served by the web API");
        public async Task<FaceRecognitionDetectionResult> SetProfileAuthImageAsync(Stream imageStream, int orientation, ProfileAuthConfirmationContract authConfirmationContract) => throw new NotSupportedException(nameof(SetProfileAuthImageAsync) + " is served by the web API");
        public async Task UpdateCommunicationLog(Guid id, CommunicationLogModel communicationLogModel) => throw new NotSupportedException(nameof(UpdateCommunicationLog) + " is served by the web API");
        public async Task UpdateDeviceSettings(DeviceCurrentSettingsContract settings) => throw new NotSupportedException(nameof(UpdateDeviceSettings) + " is served by the web API");
        public async Task UpdateQuestionnaire(IEnumerable<ProfileInfoValueContract> contracts, Guid? profileInfoValueSetId) => throw new NotSupportedException(nameof(UpdateQuestionnaire) + " is served by the web API");
        public async Task<FaceRecognitionDetectionResult> ValidateProfileAuthImageAsync(Stream imageStream, OSPlatform? os = null) => throw new NotSupportedException(nameof(ValidateProfileAuthImageAsync) + " is served by the web API");
        public async Task<CommunicationLogModel> GetCommunicationLog(Guid profileId, Guid entryId) => throw new NotSupportedException(nameof(GetCommunicationLog) + " is served by the web API");
        public async Task<IEnumerable<CommunicationLogModel>> GetCommunicationLogs(int pageNo = 0, int pageSize = 0, Guid? tagId = null, bool? isImportant = null, string remarks = null, DateTime? from = null, DateTime? to = null) => throw new NotSupportedException(nameof(GetCommunicationLogs) + " is served by the web API");
        public async Task<string> GetDisplaySetupCode(Guid profileId) => throw new NotSupportedException(nameof(GetDisplaySetupCode) + " is served by the web API");
        public async Task<IEnumerable<WithProfileId<VisitModel>>> GetVisits(DateTime timeFrom, DateTime timeTo) => throw new NotSupportedException(nameof(GetVisits) + " is served by the web API");
        public async Task RemoveDeviceFromProfile() => throw new NotSupportedException(nameof(RemoveDeviceFromProfile) + " is served by the web API");
        public async Task<ScheduledAttendanceContract> GetAttendance(DateTime checkingDateTime, Guid? locationId, int type) => throw new NotSupportedException(nameof(GetAttendance) + " is served by the web API");
        public async Task<IEnumerable<EventInfoTaskContract>> GetEventInfoTasksAsync(Guid eventScheduleId, DateTime eventDate, Guid? profileId) => throw new NotSupportedException(nameof(GetEventInfoTasksAsync) + " is served by the web API");
        public async Task<EventInfoModel> GetOrganizationEventInfoAsync(Guid eventScheduleId, DateTime eventDate) => throw new NotSupportedException(nameof(GetOrganizationEventInfoAsync) + " is served by the web API");
        public async Task<IEnumerable<ToDoTaskWithAssignmentModel>> GetToDoTasksWithAssignment(Guid? profileId, DateTime? fromDate, DateTime? toDate, ToDoTaskQueryFilter filters) => throw new NotSupportedException(nameof(GetToDoTasksWithAssignment) + " is served by the web API");
        /// <summary>
        /// The login overloads throw like the rest, so signing in cannot go through this class.
        /// </summary>
        public async Task<IDBUserService> AuthenticateUserAsync(string login, string password, string otp, Guid? organizationId) => throw new NotSupportedException(nameof(AuthenticateUserAsync) + " is served by the web API");
        public async Task<IDBUserService> AuthenticateUserAsync(string login, string PIN, Guid? organizationId) => throw new NotSupportedException(nameof(AuthenticateUserAsync) + " is served by the web API");
        public async Task RegisterUser(string email, string password, string displayName, string phoneNumber, string preferredLanguage, string promoCode) => throw new NotSupportedException(nameof(RegisterUser) + " is served by the web API");
        public async Task RegisterInvitedUser(string email, string password, string displayName, string phoneNumber, string token, string preferredLanguage, string promoCode) => throw new NotSupportedException(nameof(RegisterInvitedUser) + " is served by the web API");
        public async Task<FaceRecognitionVerificationResult> VerifyProfileImageAsync(Stream imageStream, string toVideoAccount, string sessionId, int orientation, OSPlatform? os = null) => throw new NotSupportedException(nameof(VerifyProfileImageAsync) + " is served by the web API");
        #endregion
    }
}
