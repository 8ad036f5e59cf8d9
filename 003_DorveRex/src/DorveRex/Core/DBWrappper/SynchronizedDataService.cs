/*
 * Serves every data call of a signed-in user by choosing, call by call, between a web API service
 * and a local SQLite service. Sign-in calls go to the web API, and SignedIn wraps the returned
 * user with a newly migrated local database in a new Session. Copies made for profiles through the
 * MultiProfileService base share that Session (connection, sync state, Synchronizer, permission
 * repository) but narrow their own remote and local services. The local side is used only when
 * Held, ProfileHeld or GlobalsHeld finds the data synced. Local writes are then flagged through
 * Changed, Removed or UserChanged, and web API writes to synced data are followed by Pull.
 */
using Cyvimex.Common.Video.Interfaces;
using DorveRex.Core.Business;
using DorveRex.Core.DBWrappper.DBMigrations;
using DorveRex.Core.LocalModel;
using DorveRex.Core.LocalModel.ToDoTasks;
using DorveRex.Core.Utility;
using JaltaLin.API.Contracts.ToDoTask;
using JaltaLin.API.Results;
using JaltaLin.Contracts;
using SQLite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace DorveRex.Core.DBWrappper
{
    /// <summary>
    /// The data service of a signed-in user: the web API (WebAPIService) together with the user's
    /// local database (LocalDBService), kept in step by the Synchronizer. Data the local database
    /// holds is read and written there, and the Synchronizer sends the changes on; everything else
    /// goes to the web API. Before sign-in it only offers the sign-in calls.
    /// </summary>
    public class SynchronizedDataService : MultiProfileService, IDBUserService, IDBGlobalService, IDBVideoSignallingService, IDBMultiProfileService, IDBSingleProfileService, IDBSynchronizable
    {
        /// <summary>
        /// What all copies of one signed-in user's service share.
        /// </summary>
        private class Session
        {
            /// <summary>
            /// Null for a Session made by the public constructor; then every held check is false
            /// and all data calls go to the web API.
            /// </summary>
            public LocalDBStateInfo State;
            /// <summary>
            /// User-level services: unlike the per-copy fields, they are never narrowed to a
            /// profile, and the Synchronizer is built on them.
            /// </summary>
            public WebAPIService Remote;
            public LocalDBService Local;
            /// <summary>
            /// Created by the first StartSynchronization of any copy, then shared by all of them.
            /// </summary>
            public Synchronizer Synchronizer;
            /// <summary>
            /// Created on first use by the PermissionRepository property.
            /// </summary>
            public IPermissionRepository Permissions;
            /// <summary>
            /// Set only by SignedIn; Removed and DeleteCarerAsync run SQL on it directly.
            /// </summary>
            public SQLiteConnection Connection;
        }

        /// <summary>
        /// Per-copy services; SetProfile replaces them with profile-bound ones, so after a profile
        /// is selected they differ from Session.Remote and Session.Local.
        /// </summary>
        private WebAPIService remote;
        private LocalDBService local;
        private readonly Session shared;

        /// <summary>
        /// Wraps services that are not signed in yet. The new Session has no State, so until
        /// sign-in every data call goes to the web API.
        /// </summary>
        public SynchronizedDataService(WebAPIService remote, LocalDBService local)
            : this(remote, local, new Session { Remote = remote, Local = local })
        {
        }

        /// <summary>
        /// Used for copies and for SignedIn; the given Session is stored as is, not copied.
        /// </summary>
        private SynchronizedDataService(WebAPIService remote, LocalDBService local, Session shared)
        {
            this.remote = remote;
            this.local = local;
            this.shared = shared;
        }

        /// <summary>
        /// A copy keeps this copy's current services and the same Session object, so the sync state
        /// and Synchronizer are never duplicated.
        /// </summary>
        protected override MultiProfileService NewMultiInstance()
        {
            return new SynchronizedDataService(remote, local, shared);
        }

        protected override SingleProfileService NewSingleInstance()
        {
            return new SynchronizedDataService(remote, local, shared);
        }

        /// <summary>
        /// The base records the profile first, then both inner services are narrowed to it; the
        /// casts rely on SelectProfile returning the same service types.
        /// </summary>
        protected override void SetProfile(ProfileID id)
        {
            base.SetProfile(id);
            remote = (WebAPIService)remote.SelectProfile(id);
            local = (LocalDBService)local.SelectProfile(id);
        }

        /// <summary>
        /// Opens the local database of the user that the web API has just signed in, creating or
        /// upgrading its tables.
        /// </summary>
        private static SynchronizedDataService SignedIn(IDBUserService user)
        {
            // A failed sign-in gives null, which the callers pass on unchanged.
            if (user == null)
            {
                return null;
            }

            // The cast relies on the web API returning its own service type for the signed-in
            // user.
            var remoteUser = (WebAPIService)user;
            // There is one database per user in device storage, named by the user id as 32 hex
            // digits without hyphens plus ".db3", so each login keeps its own file and signing in
            // again reopens it.
            var path = Path.Combine(Dependentor.FileSystem.GlobalInstance.GetDeviceStorageDirectory(), remoteUser.UserId.ToString("N") + ".db3");
            var connection = new SQLiteConnection(path);
            // Migration runs before any service uses the connection, so the local service and
            // state always see the migrated tables.
            DBMigrator.Migrate(connection);
            // The database file is excluded from device backup.
            Dependentor.FileSystem.GlobalInstance.DontBackup(path);

            var state = new LocalDBStateInfo(connection);
            // The local service and the sync state share this one connection, which is also kept
            // in the Session for direct SQL.
            var localUser = new LocalDBService(state, connection, remoteUser.UserId);
            // Unlike the public constructor's Session, this one has State and Connection, so held
            // checks can succeed. Synchronizer and Permissions stay null until first use.
            return new SynchronizedDataService(remoteUser, localUser, new Session { State = state, Remote = remoteUser, Local = localUser, Connection = connection });
        }

        /// <summary>
        /// True when the local database keeps all the given profiles up to date: they are the
        /// profiles being synchronised and have been synced at least once.
        /// </summary>
        private async Task<bool> Held(IEnumerable<Guid> profileIds)
        {
            // Example: with CurrentProfileId.Ids = {P1, P2}, asking for {P1} is true only if the
            // local row for P1 has LastSynced set. Asking for {P3} or for null, or asking before
            // any profile is chosen for sync, gives false.
            var current = shared.State?.CurrentProfileId;
            if (profileIds == null || current == null)
            {
                return false;
            }

            foreach (var id in profileIds)
            {
                // Each id must be in the synced set and have a local profile row with LastSynced;
                // the first miss returns false without checking the rest.
                if (!current.Ids.Contains(id) || (await local.GetProfileAsync(id))?.LastSynced == null)
                {
                    return false;
                }
            }

            // An empty id list passes the loop and counts as held.
            return true;
        }

        /// <summary>
        /// The given profile, or else the selected one(s).
        /// </summary>
        private Task<bool> ProfileHeld(Guid? profileId = null)
        {
            // A given id is checked on its own; otherwise all ids of this copy's ProfileID are
            // checked. A copy without a profile passes null, so the call goes to the web API.
            return Held(profileId != null ? new[] { profileId.Value } : ProfileID?.Ids);
        }

        /// <summary>
        /// The user's own data (profiles, config, permissions, licences) is held once the first
        /// sync has finished.
        /// </summary>
        private async Task<bool> GlobalsHeld()
        {
            // Checks the local config row rather than any profile, so it turns true after the
            // first sync whichever profile is selected.
            return shared.State != null && (await local.GetConfig())?.LastSynced != null;
        }

        /// <summary>
        /// Files are stored locally only for some profiles, so a missing one is fetched from the
        /// web API.
        /// </summary>
        private static async Task<Stream> LocalOrRemote(Func<Task<Stream>> fromLocal, Func<Task<Stream>> fromRemote)
        {
            // Only an IOException from the local read counts as missing; any other exception
            // propagates.
            Stream data = null;
            try
            {
                data = await fromLocal();
            }
            catch (IOException)
            {
            }

            // Example: a local read that returns null or throws IOException leads to the remote
            // read, whose result, null included, is returned.
            return data ?? await fromRemote();
        }

        /// <summary>
        /// A row the app has written locally is marked modified, so the Synchronizer sends it on.
        /// The key is read after the write, which may fill it in.
        /// </summary>
        private async Task Changed<T>(Task write, Func<object> id) where T : ISynchronizable
        {
            // The write is awaited before id() is called, so an Id set by an insert is the key
            // that gets flagged.
            await write;
            await local.UpdateSyncInfo<T>(id(), true);
        }

        /// <summary>
        /// A row deleted locally stays, marked Deleted and modified, until the Synchronizer has
        /// deleted it on the server and then here.
        /// </summary>
        private async Task Removed<T>(object id) where T : IDeletableSynchronizable
        {
            // The update uses the mapped table and primary key names of T, because T gives no
            // typed way to set Deleted.
            var table = shared.Connection.GetMapping<T>();
            shared.Connection.Execute("update \"" + table.TableName + "\" set Deleted = 1 where \"" + table.PK.Name + "\" = ?", id);
            // The soft-deleted row is then flagged modified, like any local change.
            await local.UpdateSyncInfo<T>(id, true);
        }

        /// <summary>
        /// The user's own details and language go with the user config, which the Synchronizer
        /// sends once it is marked modified.
        /// </summary>
        private async Task UserChanged(Task write)
        {
            await write;
            // Only the config's user-modified flag is set; no row key is involved.
            await local.UpdateConfigModifiedFlag(nameof(ConfigModel.UserConfigModified), true);
            // The shared state is also marked as not synced after the change.
            shared.State.LocalDataSynced = false;
        }

        /// <summary>
        /// Brings a change just made on the server into the local database.
        /// </summary>
        private Task Pull()
        {
            // Before the Synchronizer is started this returns a completed task, so nothing is
            // pulled.
            return shared.Synchronizer?.SynchronizeNow() ?? Task.CompletedTask;
        }

        #region IDBSynchronizable
        /// <summary>
        /// Starts the Synchronizer of this user once; a service bound to a profile also makes that
        /// profile the one kept in sync.
        /// </summary>
        public void StartSynchronization()
        {
            // A service without a local database has nothing to sync.
            if (shared.State == null)
            {
                return;
            }

            // Each call from a profile-bound copy overwrites the synced profile, so the last copy
            // to start decides which profiles Held accepts.
            if (ProfileID != null)
            {
                shared.State.CurrentProfileId = ProfileID;
            }

            if (shared.Synchronizer == null)
            {
                // Built on the Session's user-level services and state, not on this copy's
                // profile-bound ones.
                shared.Synchronizer = Synchronizer.Synchronize(shared.State, shared.Local, shared.Remote);
            }
        }

        public async Task ForceSync()
        {
            StartSynchronization();
            if (shared.Synchronizer != null)
            {
                // Waits for one sync run, so data the caller reads next is local where held.
                // Without a local database neither step does anything.
                await shared.Synchronizer.SynchronizeNow();
            }
        }
        #endregion

        #region Session
        /// <summary>
        /// These session properties come from this copy's web API service.
        /// </summary>
        public Guid UserId => remote.UserId;

        public string CountryCode => remote.CountryCode;

        public bool OrganizationUser => remote.OrganizationUser;

        public List<string> VideoAccounts => remote.VideoAccounts;

        public bool UsingDeviceUser => remote.UsingDeviceUser;

        /// <summary>
        /// Raised when the Synchronizer has brought in changes.
        /// </summary>
        public event EventHandler DataHasChanged
        {
            add
            {
                // Handlers added while there is no State are dropped silently and never raised;
                // removing does nothing either.
                if (shared.State != null)
                    shared.State.DataHasChanged += value;
            }
            remove
            {
                if (shared.State != null)
                    shared.State.DataHasChanged -= value;
            }
        }

        public IPermissionRepository PermissionRepository
        {
            // The first copy that asks becomes the repository's data service for all copies
            // sharing the Session.
            get { return shared.Permissions ?? (shared.Permissions = new PermissionRepository(this, shared.State)); }
        }

        public bool IsLoggedIn()
        {
            // Login state is the web API's; the local database does not count.
            return remote.IsLoggedIn();
        }

        public async Task<IDBUserService> AuthenticateUserAsync(string login, string password, string otp, Guid? organizationId)
        {
            // The three sign-in overloads return a new service with its own local database, or
            // null when sign-in fails; this instance stays unchanged.
            return SignedIn(await remote.AuthenticateUserAsync(login, password, otp, organizationId));
        }

        public async Task<IDBUserService> AuthenticateUserAsync(string login, string PIN, Guid? organizationId)
        {
            return SignedIn(await remote.AuthenticateUserAsync(login, PIN, organizationId));
        }

        public async Task<IDBUserService> AuthenticateUserAsync(string externalCode, Guid? organizationId)
        {
            return SignedIn(await remote.AuthenticateUserAsync(externalCode, organizationId));
        }

        public IDBUserService AutoAuthenticateAsync(UserLogin data)
        {
            // The web API call here returns the user directly, without a task to await.
            return SignedIn(remote.AutoAuthenticateAsync(data));
        }

        public async Task<IDBUserService> RegisterDevice(string deviceId)
        {
            return SignedIn(await remote.RegisterDevice(deviceId));
        }

        public async Task<DbUserServiceWithProfile> RegisterDeviceByCode(string deviceUserId, string code)
        {
            // Only the service inside the result is wrapped; a null result is returned as is.
            var result = await remote.RegisterDeviceByCode(deviceUserId, code);
            if (result != null)
            {
                result.DbUserService = SignedIn(result.DbUserService);
            }

            return result;
        }

        public async Task<IDBUserService> RegisterDeviceForProfile(string deviceUserId, Guid profileId)
        {
            return SignedIn(await remote.RegisterDeviceForProfile(deviceUserId, profileId));
        }

        /// <summary>
        /// Stops the Synchronizer, closes (and by default deletes) the local database and ends the
        /// web API session.
        /// </summary>
        public async Task Logout(bool deleteLocalDBFile = true)
        {
            // The shared state is told first. Then the local database is closed if it was opened,
            // and then the web API session is ended. The delete flag goes to both services.
            shared.State?.Logout();
            if (local.IsLoggedIn())
            {
                await local.Logout(deleteLocalDBFile);
            }

            await remote.Logout(deleteLocalDBFile);
        }

        /// <summary>
        /// Names from the local carers and profiles; the web API for callers not known here.
        /// </summary>
        public async Task<string> GetCallerNameAsync(Guid userId, string videoAccount)
        {
            // The local lookup is used only after the first sync; a null or empty local name falls
            // back to the web API.
            var name = await GlobalsHeld() ? await local.GetCallerNameAsync(userId, videoAccount) : null;
            return string.IsNullOrEmpty(name) ? await remote.GetCallerNameAsync(userId, videoAccount) : name;
        }
        #endregion

        #region Profile data: local while the profile is kept in sync, else the web API
        /// <summary>
        /// Each call in this region awaits ProfileHeld, using the given profile id where there is
        /// one, then awaits the chosen local or remote task, and local writes go through Changed
        /// with the row key. Example: SetEventImageAsync on a held profile writes the image
        /// locally, then flags the EventImageModel row imageId as modified.
        /// </summary>
        public async Task SetEventImageAsync(Guid? profileId, Guid imageId, Stream imageData) => await (await ProfileHeld(profileId) ? Changed<EventImageModel>(local.SetEventImageAsync(profileId, imageId, imageData), () => imageId) : remote.SetEventImageAsync(profileId, imageId, imageData));

        public async Task<IEnumerable<TagModel>> GetTagsAsync(Guid? profileID) => await (await ProfileHeld(profileID) ? local.GetTagsAsync(profileID) : remote.GetTagsAsync(profileID));

        public async Task<IEnumerable<EventSoundModel>> GetEventSoundsAsync(Guid? profileId) => await (await ProfileHeld(profileId) ? local.GetEventSoundsAsync(profileId) : remote.GetEventSoundsAsync(profileId));

        /// <summary>
        /// Calls with no profile id check every id of this copy's ProfileID, so a copy bound to two
        /// profiles reads locally only when both are held.
        /// </summary>
        public async Task<IEnumerable<WithProfileId<EventModel>>> GetAllCalendarOccurrencesAsync(DateTime timeFrom, DateTime timeTo, bool setProfile = true) => await (await ProfileHeld() ? local.GetAllCalendarOccurrencesAsync(timeFrom, timeTo, setProfile) : remote.GetAllCalendarOccurrencesAsync(timeFrom, timeTo, setProfile));

        public async Task<IEnumerable<GalleryImageModel>> GetGalleryImagesAsync() => await (await ProfileHeld() ? local.GetGalleryImagesAsync() : remote.GetGalleryImagesAsync());

        public async Task<IEnumerable<WithProfileId<ScreenMessageModel>>> GetScreenMessagesAsync(DateTime? timeFrom, DateTime? timeTo) => await (await ProfileHeld() ? local.GetScreenMessagesAsync(timeFrom, timeTo) : remote.GetScreenMessagesAsync(timeFrom, timeTo));

        public async Task<IEnumerable<WithProfileId<ProfileStreamSourceModel>>> GetProfileStreamSourcesAsync() => await (await ProfileHeld() ? local.GetProfileStreamSourcesAsync() : remote.GetProfileStreamSourcesAsync());

        public async Task<IEnumerable<WithProfileId<ProfileGameModel>>> GetProfileGamesAsync() => await (await ProfileHeld() ? local.GetProfileGamesAsync() : remote.GetProfileGamesAsync());

        public async Task<IEnumerable<ProfileCarerModel>> GetCarersAsync(Guid? profileId) => await (await ProfileHeld(profileId) ? local.GetCarersAsync(profileId) : remote.GetCarersAsync(profileId));

        public async Task<IEnumerable<ProfileViewModel>> GetProfileViewsAsync() => await (await ProfileHeld() ? local.GetProfileViewsAsync() : remote.GetProfileViewsAsync());

        public async Task<IEnumerable<InfoCardModel>> GetInfoCardsAsync(Guid? profileId) => await (await ProfileHeld(profileId) ? local.GetInfoCardsAsync(profileId) : remote.GetInfoCardsAsync(profileId));

        public async Task<IEnumerable<EventImageModel>> GetEventImageListAsync(Guid? profileId) => await (await ProfileHeld(profileId) ? local.GetEventImageListAsync(profileId) : remote.GetEventImageListAsync(profileId));

        /// <summary>
        /// Reads in this region return local rows only while the profile is held; otherwise the web
        /// API answers and nothing is cached.
        /// </summary>
        public async Task<EventScheduleSegment> GetEventScheduleDetailsAsync(Guid scheduleID) => await (await ProfileHeld() ? local.GetEventScheduleDetailsAsync(scheduleID) : remote.GetEventScheduleDetailsAsync(scheduleID));

        public async Task<IEnumerable<string>> GetUserProfilePermissions() => await (await ProfileHeld() ? local.GetUserProfilePermissions() : remote.GetUserProfilePermissions());

        public async Task DeleteEventSchedule(Guid eventId)
        {
            // Not held: the web API deletes the schedule, and no local reminders are touched here.
            if (!await ProfileHeld())
            {
                await remote.DeleteEventSchedule(eventId);
                return;
            }

            // Its reminders are kept on this device only, so they go at once.
            await Removed<EventScheduleModel>(eventId);
            // The schedule is read back after the soft delete and its reminders are regenerated
            // with deleted set; if the read gives null, no reminders are regenerated.
            var schedule = await local.GetEventScheduleDetailsAsync(eventId);
            if (schedule != null)
                await local.RegenerateReminders(schedule, true);
        }

        /// <summary>
        /// Insert, update and the insert with reminders all flag the EventScheduleModel row by the
        /// model's Id.
        /// </summary>
        public async Task InsertEventSchedule(EventScheduleModel eventScheduleModel) => await (await ProfileHeld() ? Changed<EventScheduleModel>(local.InsertEventSchedule(eventScheduleModel), () => eventScheduleModel.Id) : remote.InsertEventSchedule(eventScheduleModel));

        public async Task UpdateEventSchedule(EventScheduleModel eventScheduleModel, bool ignoreReminders = false) => await (await ProfileHeld() ? Changed<EventScheduleModel>(local.UpdateEventSchedule(eventScheduleModel, ignoreReminders), () => eventScheduleModel.Id) : remote.UpdateEventSchedule(eventScheduleModel, ignoreReminders));

        public async Task InsertEventScheduleAndReminders(EventScheduleModel model, List<ScreenMessageModel> reminders) => await (await ProfileHeld() ? Changed<EventScheduleModel>(local.InsertEventScheduleAndReminders(model, reminders), () => model.Id) : remote.InsertEventScheduleAndReminders(model, reminders));

        /// <summary>
        /// A series update flags the master row, keyed by EventScheduleMasterId, not a single
        /// schedule.
        /// </summary>
        public async Task UpdateEventSchedule(EventScheduleSeries eventScheduleModel) => await (await ProfileHeld() ? Changed<EventScheduleMasterModel>(local.UpdateEventSchedule(eventScheduleModel), () => eventScheduleModel.EventScheduleMasterId) : remote.UpdateEventSchedule(eventScheduleModel));

        public async Task<EventScheduleSeries> GetEventScheduleSeriesByEventScheduleId(Guid eventScheduleId) => await (await ProfileHeld() ? local.GetEventScheduleSeriesByEventScheduleId(eventScheduleId) : remote.GetEventScheduleSeriesByEventScheduleId(eventScheduleId));

        public async Task<EventInfoModel> GetEventInfo(Guid eventScheduleId, DateTime eventDate) => await (await ProfileHeld() ? local.GetEventInfo(eventScheduleId, eventDate) : remote.GetEventInfo(eventScheduleId, eventDate));

        public async Task<IEnumerable<EventInfoModel>> GetEventInfos(Guid eventScheduleId, DateTime from, DateTime to, bool withTasks = false) => await (await ProfileHeld() ? local.GetEventInfos(eventScheduleId, from, to, withTasks) : remote.GetEventInfos(eventScheduleId, from, to, withTasks));

        /// <summary>
        /// Only the event info row is flagged; its tasks are passed to the local write but get no
        /// flag of their own.
        /// </summary>
        public async Task SetEventInfo(EventInfoModel eventInfoModel, IEnumerable<EventInfoTaskModel> eventInfoTasks, bool skipJournalEntry = false, bool skipReminders = false) => await (await ProfileHeld() ? Changed<EventInfoModel>(local.SetEventInfo(eventInfoModel, eventInfoTasks, skipJournalEntry, skipReminders), () => eventInfoModel.Id) : remote.SetEventInfo(eventInfoModel, eventInfoTasks, skipJournalEntry, skipReminders));

        public async Task SetEventInfos(IEnumerable<EventInfoModel> eventInfoModel, IEnumerable<EventInfoTaskModel> eventInfoTasks, bool skipJournalEntry = false, bool skipReminders = false)
        {
            if (!await ProfileHeld())
            {
                await remote.SetEventInfos(eventInfoModel, eventInfoTasks, skipJournalEntry, skipReminders);
                return;
            }

            // After the bulk write, each event info is flagged by its Id, one at a time; the tasks
            // get no flag. The sequence is enumerated twice, once by the write and once here.
            await local.SetEventInfos(eventInfoModel, eventInfoTasks, skipJournalEntry, skipReminders);
            foreach (var eventInfo in eventInfoModel)
                await local.UpdateSyncInfo<EventInfoModel>(eventInfo.Id, true);
        }

        public async Task<int> CountUserVisits(Guid userId) => await (await ProfileHeld() ? local.CountUserVisits(userId) : remote.CountUserVisits(userId));

        public async Task InsertProfileViewAsync(ProfileViewModel profileViewModel) => await (await ProfileHeld() ? Changed<ProfileViewModel>(local.InsertProfileViewAsync(profileViewModel), () => profileViewModel.Id) : remote.InsertProfileViewAsync(profileViewModel));

        public async Task UpdateProfileViewAsync(ProfileViewModel profileViewModel) => await (await ProfileHeld() ? Changed<ProfileViewModel>(local.UpdateProfileViewAsync(profileViewModel), () => profileViewModel.Id) : remote.UpdateProfileViewAsync(profileViewModel));

        /// <summary>
        /// Deletes in this region go through Removed: the row stays with Deleted set and is flagged
        /// modified.
        /// </summary>
        public async Task DeleteProfileViewAsync(Guid id) => await (await ProfileHeld() ? Removed<ProfileViewModel>(id) : remote.DeleteProfileViewAsync(id));

        public async Task<ProfileCarerModel> GetCarerAsync(Guid carerId) => await (await ProfileHeld() ? local.GetCarerAsync(carerId) : remote.GetCarerAsync(carerId));

        public async Task InsertCarerAsync(ProfileCarerModel profileCarer) => await (await ProfileHeld() ? Changed<ProfileCarerModel>(local.InsertCarerAsync(profileCarer), () => profileCarer.Id) : remote.InsertCarerAsync(profileCarer));

        public async Task UpdateCarerAsync(ProfileCarerModel profileCarer) => await (await ProfileHeld() ? Changed<ProfileCarerModel>(local.UpdateCarerAsync(profileCarer), () => profileCarer.Id) : remote.UpdateCarerAsync(profileCarer));

        /// <summary>
        /// The carer link row is found by this copy's ProfileId and the carer id, and the row's own
        /// Id is soft-deleted; when no row matches, null is passed as the key.
        /// </summary>
        public async Task DeleteCarerAsync(Guid carerId) => await (await ProfileHeld() ? Removed<ProfileCarerModel>(shared.Connection.Table<ProfileCarerModel>().Where(c => c.ProfileId == ProfileId && c.CarerId == carerId).FirstOrDefault()?.Id) : remote.DeleteCarerAsync(carerId));

        public async Task<bool> IsLastCarer() => await (await ProfileHeld() ? local.IsLastCarer() : remote.IsLastCarer());

        /// <summary>
        /// Counts come from local rows while held, so rows marked Deleted by Removed are still
        /// present in the table.
        /// </summary>
        public async Task<int> CountCarersAsync(bool onlyWriteAccess = false) => await (await ProfileHeld() ? local.CountCarersAsync(onlyWriteAccess) : remote.CountCarersAsync(onlyWriteAccess));

        public async Task<IEnumerable<EventSoundModel>> GetEventSoundsAsync() => await (await ProfileHeld() ? local.GetEventSoundsAsync() : remote.GetEventSoundsAsync());

        public async Task InsertEventSoundAsync(EventSoundModel soundModel) => await (await ProfileHeld() ? Changed<EventSoundModel>(local.InsertEventSoundAsync(soundModel), () => soundModel.Id) : remote.InsertEventSoundAsync(soundModel));

        public async Task UpdateEventSoundAsync(EventSoundModel soundModel) => await (await ProfileHeld() ? Changed<EventSoundModel>(local.UpdateEventSoundAsync(soundModel), () => soundModel.Id) : remote.UpdateEventSoundAsync(soundModel));

        /// <summary>
        /// Writing the sound data flags the sound row by its id, so the data change is handled like
        /// any other row change.
        /// </summary>
        public async Task SetEventSoundDataAsync(Guid id, Stream stream) => await (await ProfileHeld() ? Changed<EventSoundModel>(local.SetEventSoundDataAsync(id, stream), () => id) : remote.SetEventSoundDataAsync(id, stream));

        public async Task DeleteEventSoundAsync(Guid id) => await (await ProfileHeld() ? Removed<EventSoundModel>(id) : remote.DeleteEventSoundAsync(id));

        public async Task UpdateProfileGameAsync(ProfileGameModel profilegameModel) => await (await ProfileHeld() ? Changed<ProfileGameModel>(local.UpdateProfileGameAsync(profilegameModel), () => profilegameModel.Id) : remote.UpdateProfileGameAsync(profilegameModel));

        public async Task UpdateProfileStreamSourceAsync(ProfileStreamSourceModel profileStereamSourceModel) => await (await ProfileHeld() ? Changed<ProfileStreamSourceModel>(local.UpdateProfileStreamSourceAsync(profileStereamSourceModel), () => profileStereamSourceModel.Id) : remote.UpdateProfileStreamSourceAsync(profileStereamSourceModel));

        public async Task<bool> GetEventImageConflicts(Guid id) => await (await ProfileHeld() ? local.GetEventImageConflicts(id) : remote.GetEventImageConflicts(id));

        public async Task DeleteEventImageAsync(Guid imageId) => await (await ProfileHeld() ? Removed<EventImageModel>(imageId) : remote.DeleteEventImageAsync(imageId));

        public async Task<InfoCardModel> GetInfoCardAsync(Guid infoCardId) => await (await ProfileHeld() ? local.GetInfoCardAsync(infoCardId) : remote.GetInfoCardAsync(infoCardId));

        public async Task AddGalleryImageAsync(GalleryImageModel imageModel) => await (await ProfileHeld() ? Changed<GalleryImageModel>(local.AddGalleryImageAsync(imageModel), () => imageModel.Id) : remote.AddGalleryImageAsync(imageModel));

        public async Task<int> CountGalleryImagesAsync() => await (await ProfileHeld() ? local.CountGalleryImagesAsync() : remote.CountGalleryImagesAsync());

        public async Task DeleteGalleryImageAsync(Guid imageId) => await (await ProfileHeld() ? Removed<GalleryImageModel>(imageId) : remote.DeleteGalleryImageAsync(imageId));

        public async Task UpdateGalleryImageAsync(GalleryImageModel imageModel) => await (await ProfileHeld() ? Changed<GalleryImageModel>(local.UpdateGalleryImageAsync(imageModel), () => imageModel.Id) : remote.UpdateGalleryImageAsync(imageModel));

        /// <summary>
        /// Setting image data flags the gallery image row by imageId, the same key the image
        /// metadata uses.
        /// </summary>
        public async Task SetGalleryImageDataAsync(Guid imageId, Stream imageStream) => await (await ProfileHeld() ? Changed<GalleryImageModel>(local.SetGalleryImageDataAsync(imageId, imageStream), () => imageId) : remote.SetGalleryImageDataAsync(imageId, imageStream));

        public async Task<IEnumerable<ScreenMessageModel>> GetScreenMessageByEventScheduleId(Guid eventScheduleId) => await (await ProfileHeld() ? local.GetScreenMessageByEventScheduleId(eventScheduleId) : remote.GetScreenMessageByEventScheduleId(eventScheduleId));

        public async Task<ScreenMessageModel> GetScreenMessageDetailsAsync(Guid screenMessageId) => await (await ProfileHeld() ? local.GetScreenMessageDetailsAsync(screenMessageId) : remote.GetScreenMessageDetailsAsync(screenMessageId));

        public async Task InsertScreenMessageAsync(ScreenMessageModel screenMessageContract) => await (await ProfileHeld() ? Changed<ScreenMessageModel>(local.InsertScreenMessageAsync(screenMessageContract), () => screenMessageContract.Id) : remote.InsertScreenMessageAsync(screenMessageContract));

        public async Task UpdateScreenMessageAsync(ScreenMessageModel screenMessageContract) => await (await ProfileHeld() ? Changed<ScreenMessageModel>(local.UpdateScreenMessageAsync(screenMessageContract), () => screenMessageContract.Id) : remote.UpdateScreenMessageAsync(screenMessageContract));

        public async Task DeleteScreenMessageAsync(Guid screenMessageId) => await (await ProfileHeld() ? Removed<ScreenMessageModel>(screenMessageId) : remote.DeleteScreenMessageAsync(screenMessageId));

        #endregion

        #region User data: local once the first sync is done
        /// <summary>
        /// This region uses GlobalsHeld: user-level data is local once the first sync has finished,
        /// whatever profile is selected.
        /// </summary>
        public async Task<IEnumerable<string>> GetUserGlobalPermissions(Guid userId) => await (await GlobalsHeld() ? local.GetUserGlobalPermissions(userId) : remote.GetUserGlobalPermissions(userId));

        /// <summary>
        /// The user's image and details are flagged through the user config, not by a row key.
        /// </summary>
        public async Task SetUserImageDataAsync(Stream imageStream) => await (await GlobalsHeld() ? UserChanged(local.SetUserImageDataAsync(imageStream)) : remote.SetUserImageDataAsync(imageStream));

        public async Task<CarerModel> GetCurrentUser() => await (await GlobalsHeld() ? local.GetCurrentUser() : remote.GetCurrentUser());

        public async Task UpdateCurrentUser(CarerModel carer) => await (await GlobalsHeld() ? UserChanged(local.UpdateCurrentUser(carer)) : remote.UpdateCurrentUser(carer));

        /// <summary>
        /// The profile list is read locally after the first sync, even for profiles that are not
        /// kept in sync.
        /// </summary>
        public async Task<IEnumerable<ProfileModel>> GetProfilesAsync() => await (await GlobalsHeld() ? local.GetProfilesAsync() : remote.GetProfilesAsync());

        public async Task<IEnumerable<LicenceModel>> GetLicences() => await (await GlobalsHeld() ? local.GetLicences() : remote.GetLicences());

        public async Task<ProfileModel> GetProfileAsync(Guid profileId) => await (await GlobalsHeld() ? local.GetProfileAsync(profileId) : remote.GetProfileAsync(profileId));

        public async Task<UserDeviceConfig> GetDeviceConfig() => await (await GlobalsHeld() ? local.GetDeviceConfig() : remote.GetDeviceConfig());

        public async Task<OrganizationConfigModel> GetOrganizationConfig() => await (await GlobalsHeld() ? local.GetOrganizationConfig() : remote.GetOrganizationConfig());

        /// <summary>
        /// Profile rows are user-level data, so they follow GlobalsHeld, not ProfileHeld, and are
        /// keyed by the profile's Id.
        /// </summary>
        public async Task UpdateProfile(ProfileModel profile) => await (await GlobalsHeld() ? Changed<ProfileModel>(local.UpdateProfile(profile), () => profile.Id) : remote.UpdateProfile(profile));

        /// <summary>
        /// The local branch soft-deletes the row of this copy's ProfileId; deleteDBEntries is
        /// passed only to the web API.
        /// </summary>
        public async Task DeleteProfileAsync(bool deleteDBEntries = true) => await (await GlobalsHeld() ? Removed<ProfileModel>(ProfileId) : remote.DeleteProfileAsync(deleteDBEntries));

        /// <summary>
        /// The image belongs to this copy's profile, so its ProfileModel row is flagged.
        /// </summary>
        public async Task SetProfileImageDataAsync(Stream imageStream) => await (await GlobalsHeld() ? Changed<ProfileModel>(local.SetProfileImageDataAsync(imageStream), () => ProfileId) : remote.SetProfileImageDataAsync(imageStream));

        #endregion

        #region Data pulled with the synced profile
        /// <summary>
        /// These organisation lists are checked against the synced profiles in the shared state,
        /// not this copy's profile, so any copy reads them locally once those profiles are synced.
        /// </summary>
        public async Task<IEnumerable<CarerPositionModel>> GetCarerPositionsAsync() => await (await Held(shared.State?.CurrentProfileId?.Ids) ? local.GetCarerPositionsAsync() : remote.GetCarerPositionsAsync());

        public async Task<IEnumerable<TagModel>> GetOrganizationTagsAsync() => await (await Held(shared.State?.CurrentProfileId?.Ids) ? local.GetOrganizationTagsAsync() : remote.GetOrganizationTagsAsync());

        public async Task<IEnumerable<OrganizationGalleryImageModel>> GetOrganizationGalleryImagesAsync() => await (await Held(shared.State?.CurrentProfileId?.Ids) ? local.GetOrganizationGalleryImagesAsync() : remote.GetOrganizationGalleryImagesAsync());

        #endregion

        #region Kept on this device only
        /// <summary>
        /// This region always calls the local service, with no held check.
        /// </summary>
        public Task UpdateGameStateAsync(Guid gameId, string gameState) => local.UpdateGameStateAsync(gameId, gameState);

        public Task<string> GetGameStateAsync(Guid gameId) => local.GetGameStateAsync(gameId);

        /// <summary>
        /// The language is written locally and then flagged through the user config, like the other
        /// user details.
        /// </summary>
        public Task SetCurrentUserLanguage(string userPreferredLanguage) => UserChanged(local.SetCurrentUserLanguage(userPreferredLanguage));

        /// <summary>
        /// Event image rows written here are not flagged, unlike SetEventImageAsync.
        /// </summary>
        public Task InsertEventImageAsync(EventImageModel carerModel) => local.InsertEventImageAsync(carerModel);

        public Task UpdateEventImageAsync(EventImageModel carerModel) => local.UpdateEventImageAsync(carerModel);

        /// <summary>
        /// DeleteEventSchedule calls the local version directly with deleted set; this one passes
        /// the caller's flag.
        /// </summary>
        public Task RegenerateReminders(EventScheduleModel eventScheduleModel, bool deleted = false) => local.RegenerateReminders(eventScheduleModel, deleted);

        #endregion

        #region Files: local copy when there is one
        /// <summary>
        /// File reads try the local copy first whether or not the profile is held, so a stored file
        /// is served even before the first sync finishes.
        /// </summary>
        public Task<Stream> GetCurrentUserImage() => LocalOrRemote(() => local.GetCurrentUserImage(), () => remote.GetCurrentUserImage());

        public Task<Stream> GetCallerImageAsync(Guid userId, string videoAccount) => LocalOrRemote(() => local.GetCallerImageAsync(userId, videoAccount), () => remote.GetCallerImageAsync(userId, videoAccount));

        public Task<Stream> GetOrganizationGalleryImageDataAsync(Guid imageId) => LocalOrRemote(() => local.GetOrganizationGalleryImageDataAsync(imageId), () => remote.GetOrganizationGalleryImageDataAsync(imageId));

        public Task<Stream> GetEventImageDataAsync(Guid imageId) => LocalOrRemote(() => local.GetEventImageDataAsync(imageId), () => remote.GetEventImageDataAsync(imageId));

        public Task<Stream> GetCarerImageDataAsync(Guid carerId) => LocalOrRemote(() => local.GetCarerImageDataAsync(carerId), () => remote.GetCarerImageDataAsync(carerId));

        public Task<Stream> GetEventSoundDataAsync(Guid id) => LocalOrRemote(() => local.GetEventSoundDataAsync(id), () => remote.GetEventSoundDataAsync(id));

        public Task<Stream> GetInfoCardDataAsync(Guid infoCardId, int? imageNumber = null) => LocalOrRemote(() => local.GetInfoCardDataAsync(infoCardId, imageNumber), () => remote.GetInfoCardDataAsync(infoCardId, imageNumber));

        public Task<Stream> GetGalleryImageDataAsync(Guid imageId) => LocalOrRemote(() => local.GetGalleryImageDataAsync(imageId), () => remote.GetGalleryImageDataAsync(imageId));

        public Task<Stream> GetGalleryImageThumbnailDataAsync(Guid imageId) => LocalOrRemote(() => local.GetGalleryImageThumbnailDataAsync(imageId), () => remote.GetGalleryImageThumbnailDataAsync(imageId));

        /// <summary>
        /// Reads the image of this copy's profile, narrowed by SetProfile.
        /// </summary>
        public Task<Stream> GetProfileImageDataAsync() => LocalOrRemote(() => local.GetProfileImageDataAsync(), () => remote.GetProfileImageDataAsync());

        public Task<Stream> GetGameImageAsync(Guid id) => LocalOrRemote(() => local.GetGameImageAsync(id), () => remote.GetGameImageAsync(id));

        public Task<Stream> GetStreamSourceImageAsync(Guid id) => LocalOrRemote(() => local.GetStreamSourceImageAsync(id), () => remote.GetStreamSourceImageAsync(id));

        #endregion

        #region Web API changes to synced data, pulled back at once
        /// <summary>
        /// Each change in this region is made on the web API and then pulled into the local
        /// database. The pull is awaited, so synced reads after the call see the change.
        /// </summary>
        public async Task CreateProfileForCurrentUser(ProfileModel profile, string userDisplayNameForProfile, string profileConsentLanguage)
        {
            await remote.CreateProfileForCurrentUser(profile, userDisplayNameForProfile, profileConsentLanguage);
            await Pull();
        }

        public async Task AddProfileToLinkedGroup(Guid profileToAddId, Guid? profileId = null)
        {
            await remote.AddProfileToLinkedGroup(profileToAddId, profileId);
            await Pull();
        }

        public async Task DeleteLinkedProfiles(Guid profileId)
        {
            await remote.DeleteLinkedProfiles(profileId);
            await Pull();
        }

        public async Task UpdateLinkedProfiles(Guid profileId, IEnumerable<Guid> subProfiles)
        {
            await remote.UpdateLinkedProfiles(profileId, subProfiles);
            await Pull();
        }

        public async Task CancelEventSchedulesBulk(string journalEntry, IEnumerable<EventInfoBaseContract> contracts)
        {
            // Bulk cancellation also goes through the web API and is pulled back, rather than
            // being flagged locally.
            await remote.CancelEventSchedulesBulk(journalEntry, contracts);
            await Pull();
        }

        public async Task CreateDummyProfileDataAsync()
        {
            await remote.CreateDummyProfileDataAsync();
            await Pull();
        }

        public async Task InviteCarerAsync(string email, string name, bool writeAccess, bool allowVideo)
        {
            await remote.InviteCarerAsync(email, name, writeAccess, allowVideo);
            await Pull();
        }

        public async Task InviteExistingCarerAsync(ProfileCarerModel profileCarer, string email)
        {
            await remote.InviteExistingCarerAsync(profileCarer, email);
            await Pull();
        }

        #endregion

        #region Served by the web API only
        /// <summary>
        /// From here on, each call passes straight to this copy's web API service, with no local
        /// read and no pull afterwards.
        /// </summary>
        public bool CheckRefreshToken() => remote.CheckRefreshToken();

        public Task ForgottenPassword(string email) => remote.ForgottenPassword(email);

        public Task ResetForgottenPassword(ResetPasswordBindingModel model) => remote.ResetForgottenPassword(model);

        public Task RegisterUser(string email, string password, string displayName, string phoneNumber, string preferredLanguage, string promoCode) => remote.RegisterUser(email, password, displayName, phoneNumber, preferredLanguage, promoCode);

        public Task RegisterInvitedUser(string email, string password, string displayName, string phoneNumber, string token, string preferredLanguage, string promoCode) => remote.RegisterInvitedUser(email, password, displayName, phoneNumber, token, preferredLanguage, promoCode);

        /// <summary>
        /// The video signalling calls go to the web API and never touch the local database.
        /// </summary>
        public Task<VideoConferenceStartCallContract> VideoSignalStartCall(string videoAccount, string conferenceId, string supportedVideoProvider, Guid? organizationUserId = null) => remote.VideoSignalStartCall(videoAccount, conferenceId, supportedVideoProvider, organizationUserId);

        public Task VideoSignalReject(string videoAccount, string conferenceId) => remote.VideoSignalReject(videoAccount, conferenceId);

        public Task VideoSignalUserHangUp(string videoAccount, string conferenceId) => remote.VideoSignalUserHangUp(videoAccount, conferenceId);

        public Task VideoSignalUserCancel(string videoAccount, string conferenceId) => remote.VideoSignalUserCancel(videoAccount, conferenceId);

        public Task VideoSignalNoAnswer(string videoAccount, string conferenceId) => remote.VideoSignalNoAnswer(videoAccount, conferenceId);

        public Task VideoSignalUserReject(string videoAccount, string conferenceId) => remote.VideoSignalUserReject(videoAccount, conferenceId);

        public Task VideoSignalUserRejectPermission(string videoAccount, string conferenceId) => remote.VideoSignalUserRejectPermission(videoAccount, conferenceId);

        public Task VideoSignalAuthFailed(string callWith, string conferenceId) => remote.VideoSignalAuthFailed(callWith, conferenceId);

        public Task VideoSignalAuthFailedTimeout(string callWith, string conferenceId) => remote.VideoSignalAuthFailedTimeout(callWith, conferenceId);

        public Task VideoSignalLogAuthFailed(string toVideoAccount, string conferenceId, VideoAuthenticationLevels videoAuthenticationLevel) => remote.VideoSignalLogAuthFailed(toVideoAccount, conferenceId, videoAuthenticationLevel);

        public Task VideoSignalLogAuthSucceeded(string toVideoAccount, string conferenceId, VideoAuthenticationLevels videoAuthenticationLevel) => remote.VideoSignalLogAuthSucceeded(toVideoAccount, conferenceId, videoAuthenticationLevel);

        public Task VideoSignalFallBackVerification(string toVideoAccount, string conferenceId) => remote.VideoSignalFallBackVerification(toVideoAccount, conferenceId);

        public Task VideoSignalProviderNotSupported(string callWith, string conferenceId, bool isVideoProviderDeprecated, IEnumerable<string> requestedVideoProviderNames) => remote.VideoSignalProviderNotSupported(callWith, conferenceId, isVideoProviderDeprecated, requestedVideoProviderNames);

        public Task VideoSignalRequiredAuthImageMissing(string callWith, string conferenceId) => remote.VideoSignalRequiredAuthImageMissing(callWith, conferenceId);

        public Task VideoSignalRejectBusy(string videoAccount, string conferenceId) => remote.VideoSignalRejectBusy(videoAccount, conferenceId);

        /// <summary>
        /// With no provider name given, "Vidyo" is sent as the accepted provider.
        /// </summary>
        public Task<VideoConferenceAuthConrtact> VideoSignalCallAnswered(Guid userId, string toVideoAccount, string conferenceId, bool authenticating, string acceptedVideoProviderName = "Vidyo") => remote.VideoSignalCallAnswered(userId, toVideoAccount, conferenceId, authenticating, acceptedVideoProviderName);

        public Task VideoSignalCallEnded(string toVideoAccount, string conferenceId) => remote.VideoSignalCallEnded(toVideoAccount, conferenceId);

        public Task VideoSignalCallFailed(string toVideoAccount, string conferenceId) => remote.VideoSignalCallFailed(toVideoAccount, conferenceId);

        public Task VideoSignalCallConnected(string toVideoAccount, string conferenceId) => remote.VideoSignalCallConnected(toVideoAccount, conferenceId);

        public Task<string> PNGetRegistration(string handle, string platform, string existingRegistrationId) => remote.PNGetRegistration(handle, platform, existingRegistrationId);

        /// <summary>
        /// Push registration calls go to the web API with the given handle and platform.
        /// </summary>
        public Task<bool> PNUnregistration(string registrationId, string platform) => remote.PNUnregistration(registrationId, platform);

        public Task PNClearRegistrations(string handle, string platform) => remote.PNClearRegistrations(handle, platform);

        public Task<Guid> GetMyProfile(string displaySetupCode) => remote.GetMyProfile(displaySetupCode);

        public Task ChangePassword(string oldPassword, string newPassword) => remote.ChangePassword(oldPassword, newPassword);

        public Task SetPIN(string oldPassword, string newPIN) => remote.SetPIN(oldPassword, newPIN);

        public Task SetPINWithCode(string authCode, string newPIN) => remote.SetPINWithCode(authCode, newPIN);

        public Task SetupPINDevice() => remote.SetupPINDevice();

        public Task EnablePINLoginForDevice(bool enable) => remote.EnablePINLoginForDevice(enable);

        public Task<IEnumerable<ProfileUserInfoContract>> GetUserProfileNames() => remote.GetUserProfileNames();

        public Task<OrganizationEventInfoModel> GetOrganizationEventInfo(Guid eventScheduleId, DateTime eventDate, bool includeProfileEventInfos) => remote.GetOrganizationEventInfo(eventScheduleId, eventDate, includeProfileEventInfos);

        public Task<IEnumerable<EventInfoTaskContract>> GetEventInfoTasksAsync(Guid eventScheduleId, DateTime eventDate, Guid? profileId) => remote.GetEventInfoTasksAsync(eventScheduleId, eventDate, profileId);

        public Task UpdateEventInfoTasks(Guid id, EventInfoContract eventInfoContract, Guid? profileId) => remote.UpdateEventInfoTasks(id, eventInfoContract, profileId);

        public Task UpdateOrganizationEventInfoForAllProfiles(OrganizationEventInfoModel eventInfoModel, EventStatuses done) => remote.UpdateOrganizationEventInfoForAllProfiles(eventInfoModel, done);

        public Task UpdateOrganizationEventInfoForProfiles(OrganizationEventInfoModel eventInfoModel) => remote.UpdateOrganizationEventInfoForProfiles(eventInfoModel);

        public Task UpdateOrganizationEventInfo(OrganizationEventInfoModel eventInfoModel) => remote.UpdateOrganizationEventInfo(eventInfoModel);

        public Task<IEnumerable<ProfileOnlineInfoModel>> GetOnlineProfiles() => remote.GetOnlineProfiles();

        public Task VideoCall(Guid profileId) => remote.VideoCall(profileId);

        public Task<bool> CanVideoCall(Guid profileId) => remote.CanVideoCall(profileId);

        public Task PostVideoOnline(string platform) => remote.PostVideoOnline(platform);

        public Task PostVideoOffline() => remote.PostVideoOffline();

        public Task<UserStatusContract> GetProfileStatus(string profileVideoAccount, string platform) => remote.GetProfileStatus(profileVideoAccount, platform);

        /// <summary>
        /// Device online status is posted to the web API for the given profile; the local database
        /// is not used.
        /// </summary>
        public Task<UserStatusContract> PostDeviceOnlineStatus(Guid profileId, string platform, bool isActive, bool resetSerialNumber = false, bool fromBackgroundService = false) => remote.PostDeviceOnlineStatus(profileId, platform, isActive, resetSerialNumber, fromBackgroundService);

        public Task<IEnumerable<ProfileModel>> GetLinkedProfilesWorksiteUser() => remote.GetLinkedProfilesWorksiteUser();

        public Task<IEnumerable<ProfileWithPermissionsContract>> GetProfilesWithPermissionAsync() => remote.GetProfilesWithPermissionAsync();

        public Task SendTestSMS(string phoneNumber) => remote.SendTestSMS(phoneNumber);

        public Task SendTestEmail(string email) => remote.SendTestEmail(email);

        public Task<IEnumerable<ProgramContract>> GetPrograms() => remote.GetPrograms();

        public Task<IEnumerable<LocationModel>> GetAttendanceLocations() => remote.GetAttendanceLocations();

        public Task<ScheduledAttendanceContract> GetAttendance(DateTime checkingDateTime, Guid? locationId, int type) => remote.GetAttendance(checkingDateTime, locationId, type);

        /// <summary>
        /// Attendance changes go to the web API only and are not pulled back into the local
        /// database.
        /// </summary>
        public Task PutInOut(InOutOccurenceContract contract) => remote.PutInOut(contract);

        public Task DeleteInOut(Guid id) => remote.DeleteInOut(id);

        public Task<IEnumerable<EventModel>> GetOrganizationEvents(DateTime from, DateTime to, bool includeCarers, bool includeProfiles, bool includeProfileEvents) => remote.GetOrganizationEvents(from, to, includeCarers, includeProfiles, includeProfileEvents);

        public Task<IEnumerable<OrganizationUserModel>> GetOrganizationUsers() => remote.GetOrganizationUsers();

        public Task SendCommunicationLogUserFeedback(string userMessage, string groupName = null) => remote.SendCommunicationLogUserFeedback(userMessage, groupName);

        public Task<IEnumerable<LocationModel>> GetLocationsForPermission(string permission) => remote.GetLocationsForPermission(permission);

        public Task<IEnumerable<LocationModel>> GetLocationsForUserRoles() => remote.GetLocationsForUserRoles();

        public Task<IEnumerable<CommunicationLogModel>> GetOrgCommunicationLogs(int pageNo = 0, int pageSize = 0, Guid? tagId = null, Guid? locationId = null, Guid? profileTagId = null, bool? isImportant = null, string remarks = null, DateTime? from = null, DateTime? to = null) => remote.GetOrgCommunicationLogs(pageNo, pageSize, tagId, locationId, profileTagId, isImportant, remarks, from, to);

        public Task<IEnumerable<CommunicationLogTextModel>> GetCommunicationLogTexts() => remote.GetCommunicationLogTexts();

        public Task<Dictionary<Guid, List<string>>> GetAvailableCommLogImportantEntries(DateTime now) => remote.GetAvailableCommLogImportantEntries(now);

        public Task<bool> IsProfileConsentAccepted(Guid profileId) => remote.IsProfileConsentAccepted(profileId);

        public Task SetProfileConsentAccepeted(Guid profileId, string language) => remote.SetProfileConsentAccepeted(profileId, language);

        public Task SetProfileParentConsentAccepeted(Guid profileId, string language, Guid parentUserId) => remote.SetProfileParentConsentAccepeted(profileId, language, parentUserId);

        public Task SetUserConsentAccepeted() => remote.SetUserConsentAccepeted();

        public Task SendProfileConsentInfo(Guid profileId, string email, string phoneNumber, string userName) => remote.SendProfileConsentInfo(profileId, email, phoneNumber, userName);

        public Task SendProfileConsentToParent(Guid profileId, string parentEmail, string profileName) => remote.SendProfileConsentToParent(profileId, parentEmail, profileName);

        public Task<IEnumerable<ExternalProductModel>> GetProducts(string appReceipt, Guid? profileId) => remote.GetProducts(appReceipt, profileId);

        public Task PutSubscription(Guid? profileID, SubscriptionVerifyData subscriptionVerifyData, bool newInAppBillingClient) => remote.PutSubscription(profileID, subscriptionVerifyData, newInAppBillingClient);

        public Task<string> GetCurrentPurchaseId(Guid profileId) => remote.GetCurrentPurchaseId(profileId);

        public Task<IEnumerable<WeatherCityModel>> GetWeatherCities(string countryCode) => remote.GetWeatherCities(countryCode);

        public Task<IEnumerable<WeatherCountryModel>> GetWeatherCountries() => remote.GetWeatherCountries();

        public Task<bool> IsUserConsentAccepted() => remote.IsUserConsentAccepted();

        public Task<bool> RequiresAuthenticationSetup(Guid? profileId) => remote.RequiresAuthenticationSetup(profileId);

        public Task<EventScheduleSegment> GetOrganizationEventScheduleDetailsAsync(Guid scheduleID) => remote.GetOrganizationEventScheduleDetailsAsync(scheduleID);

        public Task<EventInfoModel> GetOrganizationEventInfoAsync(Guid eventScheduleId, DateTime eventDate) => remote.GetOrganizationEventInfoAsync(eventScheduleId, eventDate);

        public Task<int> GetNoOfSharedOrgProfiles(Guid eventScheduleId, DateTime eventDate) => remote.GetNoOfSharedOrgProfiles(eventScheduleId, eventDate);

        /// <summary>
        /// To-do tasks are read and updated only through the web API, so they never use the local
        /// database.
        /// </summary>
        public Task<IEnumerable<ToDoTaskWithAssignmentModel>> GetToDoTasksWithAssignment(Guid? profileId, DateTime? fromDate, DateTime? toDate, ToDoTaskQueryFilter filters) => remote.GetToDoTasksWithAssignment(profileId, fromDate, toDate, filters);

        public Task<ToDoTaskInfoModel> GetToDoTaskInfo(Guid? profileId, Guid taskInfoId) => remote.GetToDoTaskInfo(profileId, taskInfoId);

        public Task UpdateToDoTaskInfo(Guid? profileId, Guid taskInfoId, ToDoTaskInfoContract contract) => remote.UpdateToDoTaskInfo(profileId, taskInfoId, contract);

        public Task<AccountDeletionConflictContract> DeleteAccountPreviewConflict() => remote.DeleteAccountPreviewConflict();

        /// <summary>
        /// Account deletion goes to the web API only; the local database file is closed and deleted
        /// by Logout, not here.
        /// </summary>
        public Task DeleteMyAccount(string password) => remote.DeleteMyAccount(password);

        public Task DeleteMyExternalAccount(string authCode) => remote.DeleteMyExternalAccount(authCode);

        public Task ValidateExternalAuthCode(string authCode) => remote.ValidateExternalAuthCode(authCode);

        public Task<IEnumerable<ProfileToLinkNotificationContract>> GetPendingProfilesToLink() => remote.GetPendingProfilesToLink();

        public Task DoNotShowProfileLinkNotificationAgain(int profileUserId) => remote.DoNotShowProfileLinkNotificationAgain(profileUserId);

        public Task<IEnumerable<ProfileLinkOptionContract>> GetLinkedProfiles(Guid profileId) => remote.GetLinkedProfiles(profileId);

        public Task<IEnumerable<SystemColourContract>> GetWeekdayColoursAsync() => remote.GetWeekdayColoursAsync();

        public Task<IEnumerable<WithProfileId<VisitModel>>> GetVisits(DateTime timeFrom, DateTime timeTo) => remote.GetVisits(timeFrom, timeTo);

        public Task<IEnumerable<CommunicationLogModel>> GetCommunicationLogs(int pageNo = 0, int pageSize = 0, Guid? tagId = null, bool? isImportant = null, string remarks = null, DateTime? from = null, DateTime? to = null) => remote.GetCommunicationLogs(pageNo, pageSize, tagId, isImportant, remarks, from, to);

        public Task<CommunicationLogModel> GetCommunicationLog(Guid profileId, Guid entryId) => remote.GetCommunicationLog(profileId, entryId);

        public Task RemoveDeviceFromProfile() => remote.RemoveDeviceFromProfile();

        public Task<string> GetDisplaySetupCode(Guid profileId) => remote.GetDisplaySetupCode(profileId);

        /// <summary>
        /// The ad hoc sign-ins return the web API's service without SignedIn, so that user gets no
        /// local database and no synchronization.
        /// </summary>
        public Task<IDBMultiProfileService> AuthenticateAdhocUserAsync(string login, string password, string otp) => remote.AuthenticateAdhocUserAsync(login, password, otp);

        public Task<IDBMultiProfileService> AuthenticateAdhocUserAsync(string code, string PIN) => remote.AuthenticateAdhocUserAsync(code, PIN);

        public Task<IDBMultiProfileService> AuthenticateAdhocUserAsync(string externalToken) => remote.AuthenticateAdhocUserAsync(externalToken);

        public Task<bool> HasProfileEvents(DateTime? start, bool includeFuture, Guid eventScheduleId) => remote.HasProfileEvents(start, includeFuture, eventScheduleId);

        public Task<FaceRecognitionVerificationResult> VerifyProfileImageAsync(Stream imageStream, string toVideoAccount, string sessionId, int orientation, OSPlatform? os = null) => remote.VerifyProfileImageAsync(imageStream, toVideoAccount, sessionId, orientation, os);

        public Task<FaceRecognitionDetectionResult> ValidateProfileAuthImageAsync(Stream imageStream, OSPlatform? os = null) => remote.ValidateProfileAuthImageAsync(imageStream, os);

        public Task<FaceRecognitionDetectionResult> SetProfileAuthImageAsync(Stream imageStream, int orientation, ProfileAuthConfirmationContract authConfirmationContract) => remote.SetProfileAuthImageAsync(imageStream, orientation, authConfirmationContract);

        public Task<VideoCallExternalUserAccountAuthResult> AuthenticateExternalUser(string code, string conferenceId, string toVideoAccount, string deviceSerialNumber = null) => remote.AuthenticateExternalUser(code, conferenceId, toVideoAccount, deviceSerialNumber);

        public Task<string> GetPaymentSetupUrl() => remote.GetPaymentSetupUrl();

        public Task CancelPayment() => remote.CancelPayment();

        public Task SendLicenceSupportRequest(string userMessage) => remote.SendLicenceSupportRequest(userMessage);

        public Task SetPayment() => remote.SetPayment();

        /// <summary>
        /// Communication log changes are not pulled back, and their reads also go to the web API.
        /// </summary>
        public Task UpdateCommunicationLog(Guid id, CommunicationLogModel communicationLogModel) => remote.UpdateCommunicationLog(id, communicationLogModel);

        public Task InsertCommunicationLog(CommunicationLogModel communicationLogModel) => remote.InsertCommunicationLog(communicationLogModel);

        public Task InsertCommunicationLogWithVisit(CommunicationLogContract communicationLogContract, bool addVisit, string visitTitle) => remote.InsertCommunicationLogWithVisit(communicationLogContract, addVisit, visitTitle);

        public Task<IEnumerable<CommunicationLogOrganizationContract>> GetCommunicationLogExternalOrganizations() => remote.GetCommunicationLogExternalOrganizations();

        public Task<IEnumerable<string>> GetCommunicationLogExternalUsers(int count) => remote.GetCommunicationLogExternalUsers(count);

        public Task DeleteCommunicationLog(Guid id) => remote.DeleteCommunicationLog(id);

        public Task<IEnumerable<ProfileInfoFieldValue>> GetProfileInfoFieldsValue() => remote.GetProfileInfoFieldsValue();

        public Task<IEnumerable<ProfileInfoFieldValue>> GetBasicInfoFields() => remote.GetBasicInfoFields();

        public Task<IEnumerable<ProfileInfoFieldValue>> GetADLFields() => remote.GetADLFields();

        public Task<IEnumerable<ProfileInfoFieldValue>> GetIndividualPlanFields() => remote.GetIndividualPlanFields();

        public Task<IEnumerable<ProfileInfoFieldValue>> GetProgressFields(int setId, Guid? profileInfoValueSetId = null) => remote.GetProgressFields(setId, profileInfoValueSetId);

        public Task<IEnumerable<Questionnaire>> GetProgress(int setId) => remote.GetProgress(setId);

        public Task LockQuestionnaire(Guid profileInfoValueSetId) => remote.LockQuestionnaire(profileInfoValueSetId);

        /// <summary>
        /// Questionnaire inserts and updates go to the web API, with an optional value set id for
        /// the set being edited.
        /// </summary>
        public Task InsertQuestionnaire(IEnumerable<ProfileInfoValueContract> contracts, Guid? profileInfoValueSetId = null) => remote.InsertQuestionnaire(contracts, profileInfoValueSetId);

        public Task UpdateQuestionnaire(IEnumerable<ProfileInfoValueContract> contracts, Guid? profileInfoValueSetId = null) => remote.UpdateQuestionnaire(contracts, profileInfoValueSetId);

        public Task<IEnumerable<ProfileInfoSet>> GetQuestionnaireList() => remote.GetQuestionnaireList();

        public Task InsertLastSeen(DateTime timestamp) => remote.InsertLastSeen(timestamp);

        public Task UpdateDeviceSettings(DeviceCurrentSettingsContract settings) => remote.UpdateDeviceSettings(settings);

        /// <summary>
        /// Weather data lookups go to the web API only.
        /// </summary>
        public Task<string> GetWeatherDataSourceUrl(int geonamesId) => remote.GetWeatherDataSourceUrl(geonamesId);

        #endregion

    }
}
