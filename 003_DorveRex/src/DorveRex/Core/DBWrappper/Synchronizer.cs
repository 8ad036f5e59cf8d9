/*
 * Keeps a local database and a remote web service in step for the signed-in user. It pushes
 * locally modified records (user config, profiles, per-profile data) to the server. It then pulls
 * remote changes for each current profile through SyncNow and marks profiles and globals as
 * synced. Synchronize builds one instance, which hooks profile-change and logout events and a
 * push-notification callback, then starts a 30-second repeating timer. Every run goes through
 * SynchronizeNow, where a type-wide lock and isUpdating keep runs from overlapping. After logout
 * the guarded properties throw DBLoggedOutException, which ends a run, and the timer callback then
 * returns false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using DorveRex.Core.Business;
using static DorveRex.Core.Dependentor;
using DorveRex.Core.LocalModel;
using DorveRex.Core.Utility;
using JaltaLin.Contracts;

namespace DorveRex.Core.DBWrappper
{
    public partial class Synchronizer
    {
        /// <summary>
        /// Builds the instance and starts the repeat loop. It returns without waiting for the first
        /// run, which carries on asynchronously.
        /// </summary>
        public static Synchronizer Synchronize(LocalDBStateInfo dbState, LocalDBService localDb, WebAPIService remoteDb)
        {
            Synchronizer s = new Synchronizer(dbState, localDb, remoteDb);
            s.SynchronizeRepeat();
            return s;
        }

        /// <summary>
        /// Throws DBLoggedOutException once logout has nulled the field, so any sync step reached
        /// after logout aborts; SynchronizeNow catches that and marks the run failed.
        /// </summary>
        private LocalDBStateInfo dbState
        {
            get
            {
                if (_dbState == null)
                    throw new DBLoggedOutException("Database logged out.");
                return _dbState;
            }
            set
            {
                _dbState = value;
            }
        }

        private LocalDBStateInfo _dbState = null;
        private LocalDBService _localDB = null;
        /// <summary>
        /// Config read at the start of a run, reused by later runs until local data changes;
        /// cleared on logout.
        /// </summary>
        private ConfigModel localConfigCache = null;
        private ProfileModel currentLocalProfileCache = null;

        /// <summary>
        /// True while a run is in progress; SynchronizeNow checks and sets it under
        /// lock(typeof(Synchronizer)) so only one run proceeds at a time.
        /// </summary>
        bool isUpdating = false;
        bool repeating = false;
        /// <summary>
        /// False after a failed run, which makes the next timer tick start another run.
        /// </summary>
        bool lastSyncOK = true;
        /// <summary>
        /// Number of consecutive failures with the same message; the error is reported once when it
        /// passes 5.
        /// </summary>
        int exceptionCount = 0;
        DateTime lastSyncTime = DateTime.Now;
        /// <summary>
        /// Set when a profile change could not start a run at once, or when the profile group
        /// changed during a run, so the next timer tick syncs.
        /// </summary>
        bool forceProfileSynch = false;
        /// <summary>
        /// Holds a push request that arrived while a run was already in progress, for the timer to
        /// replay.
        /// </summary>
        bool forceRemoteQueuedSynch = false;
        /// <summary>
        /// When true, the next upload pass also pushes profiles other than the current ones; it
        /// starts true so the first pass with modified data covers every local profile.
        /// </summary>
        bool otherProfilesNeedUpload = true;
        Exception lastException = null;
        bool lastExceptionSent = false;

        /// <summary>
        /// Same logout guard as dbState.
        /// </summary>
        private LocalDBService localDB
        {
            get
            {
                if (_localDB == null)
                    throw new DBLoggedOutException("Database logged out.");
                return _localDB;
            }
            set
            {
                _localDB = value;
            }
        }

        private WebAPIService remoteDB { get; set; }

        /// <summary>
        /// Subscribes to profile and logout events before any run starts; the push callback awaits
        /// an empty continuation, so a faulted run never throws into the push handler.
        /// </summary>
        private Synchronizer(LocalDBStateInfo dbState, LocalDBService localDb, WebAPIService remoteDb)
        {
            this.dbState = dbState;
            this.localDB = localDb;
            this.remoteDB = remoteDb;

            dbState.ProfileHasChanged += LocalDBStateInfo_CurrentInfo_ProfileHasChanged;
            dbState.LoggedOut += LocalDBStateInfo_CurrentInfo_LoggedOut;

            Dependentor.PushNotificationRegister.GlobalInstance.RegisterCallback(new SynchronizePushNotificationCallback(
                                        PushNotificationPayload.refresh,
                                        async push =>
                                        {
                                            await SynchronizeNow(true).ContinueWith(t => { });
                                        }));
        }

        /// <summary>
        /// Marks the state as syncing, then starts a run without awaiting it if online and idle;
        /// otherwise it leaves forceProfileSynch for the timer to act on.
        /// </summary>
        private void LocalDBStateInfo_CurrentInfo_ProfileHasChanged(object sender, EventArgs e)
        {
            if (!dbState.LocalDataSynced)
                otherProfilesNeedUpload = true;//ensure if someone lagged (no network) that in the end all data be uplodaded

            if (dbState.CurrentProfileId != null)
            {
                dbState.Syncing();
                if (Dependentor.NetworkControl.GlobalInstance.Connected() && !isUpdating)
                    SynchronizeNow(false).ContinueWith(t => { }).ConfigureAwait(false);
                else
                    forceProfileSynch = true;
            }
        }
        /// <summary>
        /// Resets state to the values of a fresh instance so a later login starts with a full
        /// upload check; after this the guarded properties throw and the timer callback returns
        /// false.
        /// </summary>
        private void LocalDBStateInfo_CurrentInfo_LoggedOut(object sender, EventArgs e)
        {
            //clean up
            this.localDB = null;
            this.localConfigCache = null;
            this.currentLocalProfileCache = null;
            this.lastSyncOK = true;
            this.exceptionCount = 0;
            this.forceProfileSynch = false;
            this.otherProfilesNeedUpload = true;
            this.lastSyncTime = DateTime.Now;
            this.dbState = null;//the last thing
        }

        /// <summary>
        /// Runs one sync, then in its continuation starts a timer that ticks every 30 seconds; the
        /// callback returns false when logged out and true otherwise, even after a swallowed
        /// exception.
        /// </summary>
        private void SynchronizeRepeat()
        {
            if (repeating)
                return;

            repeating = true;
            this.SynchronizeNow(false).ContinueWith(a =>
                    {
                        Timer t = new Timer();
                        t.StartTimer(TimeSpan.FromSeconds(30), () =>
                        {
                            try
                            {
                                // Reads the backing fields directly because the properties would
                                // throw after logout.
                                if (_localDB == null || _dbState == null)
                                    return false;

                                // Syncs when there is no push registration, the last run failed,
                                // local data is unsynced, or a profile or push sync was requested;
                                // it also syncs when 24 hours have passed since the last
                                // successful run. Example: registered, last run OK, all synced,
                                // last success 3 hours ago: skipped; 25 hours ago: runs.
                                if (!(!string.IsNullOrWhiteSpace(Configuration.Current.PNRegistration) && lastSyncOK && dbState.LocalDataSynced && !forceProfileSynch && !forceRemoteQueuedSynch)
                                    || (lastSyncTime.AddHours(24) < DateTime.Now))
                                {
                                    // If a run is busy with a queued push, the new call only
                                    // re-queues it and returns, so the continuation keeps the flag
                                    // set for the next tick. Example: isUpdating true, flag true
                                    // gives retrySynch true and the flag stays set; isUpdating
                                    // false gives false, so the flag is cleared after the replayed
                                    // run.
                                    bool retrySynch = isUpdating && forceRemoteQueuedSynch;
                                    //do not await - Timer reentrance?
                                    Task.Run(() => SynchronizeNow(forceRemoteQueuedSynch)).ContinueWith(task => { forceRemoteQueuedSynch = retrySynch; });
                                }
                                return true;
                            }
                            catch (Exception) { }

                            return true;
                        });
                    });
        }
        /// <summary>
        /// Does nothing unless online and logged in remotely. It uploads local changes first, then
        /// downloads remote changes, then marks profiles and globals synced. remotePushSync is only
        /// read when another run is in progress, where it is stored for the timer. Every failure is
        /// caught here and recorded in lastSyncOK.
        /// </summary>
        public async Task SynchronizeNow(bool remotePushSync = false)
        {
            // Check-and-set under one lock, so two callers cannot both start a run.
            lock (typeof(Synchronizer))
            {
                if (isUpdating)
                {
                    dbState.Syncing();//its the remoteSync thread listener, thats why its here  
                    forceRemoteQueuedSynch = remotePushSync;
                    return;
                }
                isUpdating = true;
            }
            bool localDataWasChanged = false;
            try
            {
                // Offline or remotely logged out, the run ends with lastSyncOK unchanged and
                // isUpdating cleared in finally.
                if (Dependentor.NetworkControl.GlobalInstance.Connected() && remoteDB.IsLoggedIn())
                {
                    ProfileID currentProfileId;
                    // Reads and clears LocalDataSynced together with the profile id. Edits made
                    // during the upload set it false again and are caught by the next run; a
                    // failed upload restores it below.
                    lock (dbState)
                    {
                        localDataWasChanged = !dbState.LocalDataSynced;
                        dbState.LocalDataSynced = true;
                        currentProfileId = dbState.CurrentProfileId;
                    }
                    var localConfig = localConfigCache;


                    //Pull in Config for local caching
                    if (localDataWasChanged || localConfig == null)
                        localConfig = localConfigCache = await localDB.GetConfig();

                    #region push local to server
                    // Uploads only when local data changed since the last run; otherwise the run
                    // only pulls remote changes.
                    if (localDataWasChanged)
                    {
                        try
                        {
                            #region config
                            // User config and profile models go up before the per-profile records.
                            await this.SyncLocalToServer(localConfig);

                            #region profile
                            // Per-profile records are uploaded only when the config says data was
                            // modified. The flag is cleared only after all profiles in this pass
                            // succeed, so a failure midway leaves it set and the next run repeats
                            // the pass.
                            if (localConfig.DataModified)
                            {
                                if (currentProfileId != null)
                                {
                                    // A profile id can hold several ids; each is uploaded
                                    // separately.
                                    foreach (var pId in currentProfileId.Ids)
                                        await SyncLocalProfileToServer(pId);
                                }


                                if (otherProfilesNeedUpload)
                                {
                                    var localProfiles = await localDB.GetProfilesAsync();
                                    // Skips profiles already uploaded above. Example: current ids
                                    // {A, B}, local profiles A, B, C: only C is uploaded here.
                                    localProfiles = localProfiles.Where(p => currentProfileId == null || !currentProfileId.Ids.Any(cp => p.Id == cp));//already synced
                                    otherProfilesNeedUpload = false;
                                    foreach (ProfileModel profile in localProfiles)
                                        await SyncLocalProfileToServer(profile.Id);
                                }

                                //clear flag after every known profile has been synced
                                localConfig.DataModified = false;
                                // Persists the cleared flag so it survives a restart.
                                await localDB.UpdateConfigModifiedFlag("DataModified", false);
                            }
                            #endregion

                            #endregion



                        }
                        catch (Exception ex)
                        {
                            // A Forbidden response means this client may not modify the profile.
                            // If the group is still the one this run started with, the main thread
                            // either removes the display profile (display-only mode with a device
                            // user) or logs everything out.
                            if (ex is WebExceptionWithStatus && ((WebExceptionWithStatus)ex).StatusCode == System.Net.HttpStatusCode.Forbidden)
                            {//the current client profile can not be modified - trying to do it in Display Only Mode
                                // If the user switched group during the run, the stale Forbidden
                                // is ignored.
                                if (currentProfileId != null && currentProfileId.GroupId == dbState.CurrentProfileId.GroupId)
                                {
                                    Platform.GlobalInstance.BeginInvokeOnMainThread(async () =>
                                    {
                                        if (Configuration.Current.DisplayOnly && ApplicationController.Instance.DBService?.UsingDeviceUser == true)
                                        {
                                            var profileService = ApplicationController.Instance.DBService.SelectProfile(currentProfileId.SingleId);
                                            if (profileService != null)
                                                await ApplicationController.Instance.RemoveDisplayProfile(profileService);//if in display mode remove profile
                                        }
                                        else
                                            await ApplicationController.Instance.LogoutAll();//if logged in 
                                    });
                                }
                            }

                            // Restores the unsynced mark so the timer retries the upload;
                            // rethrowing lets the outer catch count the failure.
                            dbState.LocalDataSynced = false;
                            throw;
                        }
                        #endregion
                    }
                    else//generaly if no local chanegs has been done only sync remote->local
                        otherProfilesNeedUpload = false;

                    #region remote to local
                    // Pulls remote changes per current profile id and ORs the results; with no
                    // current profile, SyncNow is called once with null.
                    bool dataChanged = false;
                    if (currentProfileId != null)
                    {
                        foreach (var profileId in currentProfileId.Ids)
                            dataChanged |= await SyncNow(profileId, localConfig);
                    }
                    else
                        dataChanged |= await SyncNow(null, localConfig);

                    // DataChanged is raised once, after all profiles have been pulled.
                    if (dataChanged)
                        dbState.DataChanged();
                    #endregion
                    #region globals
                    if (currentProfileId != null)
                        await dbState.SetProfileSynced(currentProfileId);

                    await dbState.SetGlobalsSynced();
                    #endregion
                    //all done
                    lastSyncOK = true;
                    // Only a successful run resets the failure count and the 24-hour clock used by
                    // the timer.
                    exceptionCount = 0;
                    lastSyncTime = DateTime.Now;
                    // True when the profile group changed while this run was in progress, so the
                    // timer syncs the new group on its next tick. Example: run started in group
                    // G1, user switched to G2: true.
                    this.forceProfileSynch = currentProfileId?.GroupId != dbState?.CurrentProfileId?.GroupId;

                }
            }
            catch (DBLoggedOutException)
            {
                // Logout during the run: only marked failed, since the timer callback returns
                // false from then on.
                lastSyncOK = false;
            }
            catch (Exception ex)
            {
                // Errors for which CheckSocketException returns false are counted. The first
                // occurrence of a message sets the count to 0, and each identical repeat adds 1,
                // so the seventh identical failure in a row pushes it past 5 and is reported once.
                if (!new ExceptionChecker().CheckSocketException(ex))
                {
                    if (lastException != null && lastException.Message == ex.Message)
                    {
                        exceptionCount++;
                        if (exceptionCount > 5 && !lastExceptionSent)
                        {
                            try
                            {
                                ErrorReport.GlobalInstance.StoreException(ex, "-----Syncrhonization repeated error----");
                                ApplicationController.CheckErrors();
                            }
                            catch (Exception) { } //not to interupt
                            // Set even if reporting failed, so the same message is not reported
                            // again until a different one resets it.
                            lastExceptionSent = true;
                        }
                    }
                    if (lastException == null || lastException.Message != ex.Message)
                    {
                        lastExceptionSent = false;
                        exceptionCount = 0;
                    }
                }
                lastException = ex;

                lastSyncOK = false;
            }
            finally
            {
                // Releases the run under the same lock, so a waiting caller sees the cleared flag.
                lock (typeof(Synchronizer))
                {
                    isUpdating = false;
                }
            }
        }

        /// <summary>
        /// Uploads the user config and modified profile models. Each modified flag is cleared and
        /// persisted only after its section succeeds, so an exception leaves it set for the next
        /// run.
        /// </summary>
        private async Task SyncLocalToServer(ConfigModel localConfig)
        {
            if (localConfig.UserConfigModified)
            {
                //carer on server side is created/saved along with caters under login on account.  
                var carer = await localDB.GetCurrentUser();
                // With no current user nothing is sent, yet the user config flag is still cleared
                // below.
                if (carer != null)
                {
                    string prefLan = localConfig.PreferredLanguage;
                    // Reduces the language to a lowercase two-letter prefix, e.g. "en-GB" to "en";
                    // null or a single character passes unchanged.
                    if (prefLan != null && prefLan.Length > 1)
                        prefLan = prefLan.Substring(0, 2).ToLower();
                    await remoteDB.UpdateUserConfig(new UserConfigSyncContract()
                    {
                        OwnProfile = localConfig.OwnProfileId,
                        PreferredLanguage = prefLan,
                        HasImage = carer.HasImage,
                        UserDisplayName = carer.Name,
                        PhoneNumberCountryCode = carer.PhoneNumberCountryCode,
                        PhoneNumber = carer.PhoneNumber,
                        Email = carer.Email,
                    });

                    if (carer.HasImage)
                    {
                        var imageStream = await localDB.GetCarerImageDataAsync(carer.Id);
                        if (imageStream != null)
                            await remoteDB.SetUserImageDataAsync(imageStream);
                    }
                }

                localConfig.UserConfigModified = false;
                await localDB.UpdateConfigModifiedFlag("UserConfigModified", false);
            }

            #region profile models
            if (localConfig.ProfilesModified)
            {
                var localProfiles = await localDB.GetModifiedProfilesAsync();
                foreach (var profile in localProfiles)
                {
                    // Deletes on the server first; the local record is removed only after the
                    // remote delete succeeds.
                    if (profile.Deleted)
                    {
                        await remoteDB.SelectProfile(profile.Id).DeleteProfileAsync();
                        await localDB.SelectProfile(profile.Id).DeleteProfileAsync();
                    }
                    else
                    {
                        await remoteDB.UpdateProfile(profile);
                        profile.Modified = false;
                        await localDB.UpdateSyncInfo<ProfileModel>(profile.Id, false, retractRemote: false);

                        if (profile.HasImage)
                        {
                            var imageStream = await localDB.SelectProfile(profile.Id).GetProfileImageDataAsync();
                            if (imageStream != null)
                                await remoteDB.SelectProfile(profile.Id).SetProfileImageDataAsync(imageStream);
                        }
                    }
                }

                localConfig.ProfilesModified = false;
                await localDB.UpdateConfigModifiedFlag("ProfilesModified", false);
            }

            #endregion
        }
        /// <summary>
        /// Uploads one profile's modified records in a fixed order: views, carers, sounds, event
        /// images, schedule series, schedules, event infos, messages, gallery images, games, stream
        /// sources. A deleted record is removed remotely, then locally; any other is sent, then
        /// marked synced locally. Any exception propagates, and records not yet reached stay
        /// modified for the next run.
        /// </summary>
        private async Task SyncLocalProfileToServer(Guid currentProfileId)
        {
            try
            {
                ProfileID singleProfileId = new SingleProfileID(currentProfileId);
                var remoteDBProfile = remoteDB.SelectProfile(singleProfileId);

                #region profile views
                var profileViews = await localDB.GetModifiedProfileViews(currentProfileId);
                foreach (var profileView in profileViews)
                {
                    if (profileView.Deleted)
                    {
                        await remoteDB.DeleteProfileViewAsync(profileView.Id);
                        await localDB.DeleteProfileViewAsync(profileView.Id);
                    }
                    else
                    {
                        await remoteDB.UpdateProfileViewAsync(profileView);
                        await localDB.UpdateSyncInfo<ProfileViewModel>(profileView.Id, false, false);
                    }
                }
                #endregion

                #region carers
                var carers = await localDB.GetModifiedCarers(currentProfileId);
                foreach (var carer in carers)
                {
                    if (carer.Deleted)
                    {
                        await remoteDB.DeleteCarerAsync(carer);
                        await localDB.DeleteCarerAsync(carer);
                    }
                    else
                    {
                        await remoteDB.UpdateCarerAsync(carer);
                        await localDB.UpdateSyncInfo<ProfileCarerModel>(carer.Id, false, false);
                    }
                }
                #endregion
                #region sounds
                var sounds = await localDB.GetModifiedSounds(currentProfileId);
                foreach (var sound in sounds)
                {
                    if (sound.Deleted)
                    {
                        await remoteDB.DeleteEventSoundAsync(sound.Id);
                        await localDB.DeleteEventSoundAsync(sound.Id);
                    }
                    else
                    {
                        // Sound data is read before the metadata update and disposed after its
                        // upload.
                        Stream stream = await localDB.GetEventSoundDataAsync(sound.Id);
                        await remoteDB.UpdateEventSoundAsync(sound);
                        await remoteDB.SetEventSoundDataAsync(sound.Id, stream);

                        sound.Modified = false;
                        stream.Dispose();
                        await localDB.UpdateSyncInfo<EventSoundModel>(sound.Id, false, false);
                    }
                }
                #endregion
                #region event images
                var modifiedEventImages = await localDB.GetModifiedEventImages(currentProfileId);
                foreach (var image in modifiedEventImages)
                {
                    if (image.Deleted)
                    {
                        await remoteDB.DeleteEventImageAsync(image.Id);
                        await localDB.DeleteEventImageAsync(image.Id);
                    }
                    else
                    {
                        Stream imageData = await localDB.GetEventImageDataAsync(image.Id);
                        // An image with no stored data or no profile id is skipped and stays
                        // modified, so later runs try it again.
                        if (imageData != null && image.ProfileId != null)
                        {
                            await remoteDB.SetEventImageAsync(image.ProfileId, image.Id, imageData);
                            await localDB.UpdateSyncInfo<EventImageModel>(image.Id, false);
                        }
                    }
                }
                #endregion

                #region schedules
                // One update per series; the master and every segment it holds are then marked
                // synced locally.
                var masters = await localDB.GetModifiedScheduleSeries(currentProfileId);
                foreach (var master in masters)
                {
                    await remoteDB.UpdateEventSchedule(master);
                    await localDB.UpdateSyncInfo<EventScheduleMasterModel>(master.EventScheduleMasterId, false);
                    foreach (var segment in master.Segments)
                        await localDB.UpdateSyncInfo<EventScheduleModel>(segment.Id, false);
                }


                var schedules = await localDB.GetModifiedSchedules(currentProfileId);
                foreach (var schedule in schedules)
                {
                    if (schedule.Deleted)
                    {
                        await remoteDB.DeleteEventSchedule(schedule.Id);
                        await localDB.DeleteEventSchedule(schedule.Id);
                    }
                    else
                    {
                        await remoteDB.UpdateEventSchedule(schedule);
                        schedule.Modified = false;
                        await localDB.UpdateSyncInfo<EventScheduleModel>(schedule.Id, false, false);
                    }
                }

                // Event infos and tasks go up after the schedules they belong to.
                await this.SyncLocalEventInfoesToServer(currentProfileId);
                #endregion

                #region messages
                var messages = await localDB.GetModifiedMessages(currentProfileId);
                foreach (var message in messages)
                {
                    if (message.Deleted)
                    {
                        // Reminders are removed only locally.
                        if (message.Type != MessageType.Reminder)//can not be deleted, but hide
                            await remoteDB.DeleteScreenMessageAsync(message.Id);
                        await localDB.DeleteScreenMessageAsync(message.Id);
                    }
                    else
                    {
                        // A reminder is not sent, yet it is still marked synced.
                        if (message.Type != MessageType.Reminder)//can not be change except for news
                            await remoteDB.UpdateScreenMessageAsync(message);

                        message.Modified = false;
                        await localDB.UpdateSyncInfo<ScreenMessageModel>(message.Id, false, false);
                    }
                }


                #endregion
                #region images
                var gImages = await localDB.GetModifiedGalleryImages(currentProfileId);
                // Remote gallery list is fetched once, before the loop, and decides which images
                // need their binary data uploaded.
                var remoteImagesData = await remoteDBProfile.GetGalleryImagesAsync();
                foreach (var image in gImages)
                {
                    if (image.Deleted)
                    {
                        await remoteDB.DeleteGalleryImageAsync(image.Id);
                        await localDB.DeleteGalleryImageAsync(image.Id);
                    }
                    else
                    {
                        Task res = remoteDB.UpdateGalleryImageAsync(image);
                        await res;

                        bool toAdd = false;
                        if (res.Status == TaskStatus.RanToCompletion)//true if same modified date not updated server side
                        {
                            // Binary data is uploaded only for images not yet on the server;
                            // existing ones get metadata only.
                            toAdd = !remoteImagesData.Any(img => image.Id == img.Id);
                            if (toAdd)//do not add if not added then will not add if it has changed
                            {
                                Stream stream = await localDB.GetGalleryImageDataAsync(image.Id);
                                await remoteDB.SetGalleryImageDataAsync(image.Id, stream);
                                stream.Dispose();
                            }
                            image.Modified = false;
                            await localDB.UpdateSyncInfo<GalleryImageModel>(image.Id, false, false);
                        }

                        // For the own profile, a newly uploaded image's local data is deleted
                        // afterwards.
                        if (toAdd && Configuration.Current.IsCurrentOwnProfile(currentProfileId)) //if auto deploy in own profile new images set data to null
                            await localDB.DeleteGalleryImageData(image.Id);
                    }
                }

                // Games and stream sources have no delete branch; every modified one is sent as an
                // update.
                var localGames = await localDB.GetModifiedProfileGames(currentProfileId);
                foreach (var game in localGames)
                {
                    await remoteDB.UpdateProfileGameAsync(game);
                    game.Modified = false;
                    await localDB.UpdateSyncInfo<ProfileGameModel>(game.Id, false);
                }

                var localStreams = await localDB.GetModifiedProfileStreamSources(currentProfileId);
                foreach (var stream in localStreams)
                {
                    await remoteDB.UpdateProfileStreamSourceAsync(stream);
                    stream.Modified = false;
                    await localDB.UpdateSyncInfo<ProfileStreamSourceModel>(stream.Id, false);
                }


                #endregion
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Modified tasks are fetched once for the profile. For each modified event info, its tasks
        /// are sent only if at least one is modified, otherwise null. Only the modified tasks are
        /// marked synced. Example: event E with T1 modified and T2 not: both are sent, only T1 is
        /// cleared.
        /// </summary>
        private async Task SyncLocalEventInfoesToServer(Guid currentProfileId)
        {
            #region event infoes and tasks
            var eventInfos = await localDB.GetModifiedEventInfos(currentProfileId);
            var tasksForModifiedEvents = localDB.GetModifiedEventInfoTasks(currentProfileId);
            foreach (var eventInfo in eventInfos)
            {
                // ToList fixes the filtered set, so it is enumerated once for sending and once for
                // marking.
                var tasks = tasksForModifiedEvents.Where(e => e.EventInfoId == eventInfo.EventInfoId).ToList();
                await remoteDB.SetEventInfo(eventInfo, tasks.Any(t => t.Modified) ? tasks : null);//update(but when modified tasks *delete non existing)

                #region EventInfo: IsShown,IsDone, DoneBy
                await localDB.UpdateSyncInfo<EventInfoModel>(eventInfo.Id, false);
                foreach (var t in tasks.Where(t => t.Modified).ToList())
                    await localDB.UpdateSyncInfo<EventInfoTaskModel>(t.Id, false);
                #endregion
            }
            #endregion
        }

        /// <summary>
        /// If the id is among the current profile ids, the main thread removes the display profile
        /// (display-only mode with a device user) or logs everything out. The check reads _dbState
        /// directly so a logged-out state returns instead of throwing.
        /// </summary>
        private void LogOutProfile(Guid? currentProfileId)
        {
            if (currentProfileId != null && _dbState != null && dbState.CurrentProfileId.Ids.Contains(currentProfileId.Value))
                Platform.GlobalInstance.BeginInvokeOnMainThread(async () =>
                {
                    if (Configuration.Current.DisplayOnly && ApplicationController.Instance.DBService?.UsingDeviceUser == true)
                    {
                        var profileService = ApplicationController.Instance.DBService?.SelectProfile(currentProfileId.Value);
                        if (profileService != null)
                            await ApplicationController.Instance.RemoveDisplayProfile(profileService);//if in display mode remove profile
                    }
                    else
                        await ApplicationController.Instance.LogoutAll();//if logged in 
                });
        }
        /// <summary>
        /// Schedules are refreshed on either schedule or event-info changes, and event infos only
        /// on event-info changes, schedules first. With a null profile nothing runs and false is
        /// returned.
        /// </summary>
        private async Task<bool> SyncRemoteEventScheduleChanges(ChangesContract remoteChanges, Guid? currentProfileId, ProfileModel currentLocalProfile)
        {
            bool dataChanged = false;



            if ((remoteChanges.EventScheduleChanges || remoteChanges.EventInfoChanges) && currentProfileId != null)
            {
                dataChanged = true;
                await this.SyncRemoteEventSchedules(currentLocalProfile, currentProfileId.Value).ConfigureAwait(false);
            }

            if (remoteChanges.EventInfoChanges && currentProfileId != null)
            {
                dataChanged = true;
                await this.SyncRemoteEventInfoes(currentLocalProfile, currentProfileId.Value);
            }

            return dataChanged;
        }
        /// <summary>
        /// Mirrors the remote colour list by id: updates matches, inserts new ones, deletes local
        /// ones missing remotely. Example: remote {1, 2}, local {2, 3}: insert 1, update 2, delete
        /// 3.
        /// </summary>
        private async Task SyncSystemColours()
        {
            var remoteSystemColours = await remoteDB.GetSystemColoursAsync();
            var localSystemColours = await localDB.GetSystemColoursAsync();

            foreach (var remoteColour in remoteSystemColours)
            {
                var localColour = localSystemColours.FirstOrDefault(l => l.Id == remoteColour.Id);
                if (localColour != null)
                    await localDB.UpdateSystemColour(SystemColourModel.FromContract(remoteColour));
                else
                    await localDB.InsertSystemColour(SystemColourModel.FromContract(remoteColour));
            }
            foreach (var localColour in localSystemColours)
            {
                if (!remoteSystemColours.Any(rc => rc.Id == localColour.Id))
                    await localDB.DeleteSystemColour(localColour.Id);
            }

        }
        /// <summary>
        /// Acts only when the server reports organization gallery changes, a profile is set and it
        /// may view Photos. It fetches images changed since the stored version and applies them in
        /// order; a deleted image not known locally is ignored. It returns the server's result
        /// version (null when nothing was fetched) and whether data changed; localConfig itself is
        /// not updated here.
        /// </summary>
        private async Task<(int? orgGalleryVersion, bool dataChanged)> GetOrganizationGalleryForCurrentProfile(ChangesContract remoteChanges, Guid? currentProfileId, UserConfigSyncContract userConfig, ConfigModel localConfig)
        {
            bool dataChanged = false;
            int? orgGalleryVersion = null;
            if (remoteChanges.OrganizationGalleryImageChanges && currentProfileId != null)
            {
                if (localDB.PermissionRepository.HasViewPermission(currentProfileId.Value, ProfileAccessModules.Photos))
                {
                    // Marked changed before the fetch, so this is true even if no items come back.
                    dataChanged = true;
                    SyncResult<GalleryImageContract> imagesResult = await remoteDB.GetOrganizationModifiedGalleryImages(
                        currentProfileId.Value,
                        localConfig.OrganizationGalleryImageVersion);

                    IEnumerable<OrganizationGalleryImageModel> locals = await localDB.GetOrganizationGalleryImagesAsync();
                    foreach (var image in imagesResult.items)//ordered by modified asc
                    {
                        if (locals.Any(li => li.Id == image.Id))//update
                        {
                            if (image.Deleted)
                                await localDB.DeleteOrganizationGalleryImageAsync(image.Id);
                            else
                                await localDB.UpdateOrganizationGalleryImageAsync(OrganizationGalleryImageModel.FromContract(image, null));
                        }
                        else if (!image.Deleted)//new from server
                        {
                            await localDB.AddOrganizationGalleryImageAsync(OrganizationGalleryImageModel.FromContract(image, null));
                            if (Configuration.Current.IsCurrentOwnProfile(currentProfileId))//auto deploy
                            {
                                // Data is downloaded only for the own profile; the using block
                                // disposes the stream, and a null stream leaves the image without
                                // data.
                                using (Stream stream = await remoteDB.GetOrganizationGalleryImageDataAsync(image.Id))
                                {
                                    if (stream != null)
                                        await localDB.SetOrganizationGalleryImageDataAsync(image.Id, stream);
                                }
                            }
                        }
                    }
                    orgGalleryVersion = imagesResult.resultVersion;
                }
            }

            return (orgGalleryVersion, dataChanged);
        }
    }



}
