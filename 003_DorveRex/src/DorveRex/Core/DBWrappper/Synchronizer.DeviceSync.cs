/*
 * Pulls server changes into the local database and pushes local changes back, as one part of the
 * Synchronizer. SyncDevice asks the API for the change set for the current profile's ProfileID. It
 * applies identity and organisation changes, then refreshes each listed carer, profile, image,
 * tag, sound, position, game and stream source. Each Refresh method fetches one record and hands
 * it to the matching Insert method unless the local copy is at least as recent. RefreshLocalDB
 * walks every record id the server lists, without that recency check. The image and sound helpers
 * return a cached file stream, downloading on a miss, and report whether a file name is still
 * referenced by a local row.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DorveRex.Core.LocalModel;
using JaltaLin.Contracts;
using System.IO;
using DorveRex.Core.Business;

namespace DorveRex.Core.DBWrappper
{
    public partial class Synchronizer
    {
        /// <summary>
        /// Runs one incremental sync pass. With a null currentProfileId no ProfileID is built, so
        /// the change request is sent with null. From that response only licences, screen messages,
        /// gallery images and info cards are applied, because per-record updates need both a
        /// response and a ProfileID. Any exception inside the try is logged and swallowed, which
        /// skips the remaining uploads and cleanups in the block. The system message check after
        /// the block still runs either way.
        /// </summary>
        public async Task<bool> SyncDevice(ConfigModel localConfig, Guid? currentProfileId)
        {
            bool organizationChanged = false;
            ProfileID profileID = null;
            ProfileModel currentProfile = null;
            // We need to check if the profile ID is NULL first. If it is then the device hasn't been set up by any user.
            // Load the profile. This will get the ProfileID, Device ID and Organization ID.
            try
            {
                // The online state might be slightly off but it's all async so we just need to be close
                if (currentProfileId != null)
                {
                    // This will call an error if there's no profile in the DB. In this scenario we just check if we are online then save the data.
                    currentProfile = await ProfileModel.GetProfileFromId(currentProfileId.Value);

                    // The ProfileID built here is what the server uses to select changes. If
                    // loading the profile throws, control goes straight to the catch and the whole
                    // pass is skipped except the system message check.
                    profileID = currentProfile.CreateProfileID();
                }

                // We don't need to serialise empty profiles since they have no valid data. OrganisationID
                // is only required for merging recovered devices.
                var profileData = await APIService.Instance.Changes(profileID);

                if (profileData != null)
                {
                    // If there's no profile data to save in from the server then it's safe to skip this
                    if (profileData != null && profileID != null)
                    {
                        // LiveChanges carries identity changes for this device. They are applied
                        // to the in-memory profileID first and then persisted in one SaveProfileID
                        // call further down, so all the id edits must happen before that call.
                        if (profileData.LiveChanges != null)
                        {

                            if (profileData.OrganisationID != null)
                            {
                                // The organisation change is handled before the profile and device
                                // ids are updated and saved. HandleOrganisationUpdate may merge
                                // the device on the server or only store the new organisation id.
                                await HandleOrganisationUpdate(profileData.OrganisationID);
                            }

                            // Recovered profiles will change IDs and so we need to update
                            if (profileData.LiveChanges.ProfileID != null && profileData.LiveChanges.ProfileID != profileID.ProfileId)
                            {
                                // Overwriting the id here means SaveProfileID below stores the
                                // server's profile id rather than the one loaded from the local
                                // database.
                                profileID.ProfileId = profileData.LiveChanges.ProfileID.Value;
                            }

                            // Deviceid and orgid can be null on device connections.
                            if (profileData.LiveChanges.DeviceID != null && profileData.LiveChanges.DeviceID != profileID.DeviceId)
                            {
                                // A null DeviceID leaves the current device id untouched; only a
                                // different non-null value replaces it.
                                profileID.DeviceId = profileData.LiveChanges.DeviceID.Value;
                            }

                            if (profileData.LiveChanges.SystemMessageID != null)
                            {
                                // The message body is fetched separately by its id and saved only
                                // when the server returns one.
                                var systemMessage = await APIService.Instance.GetSystemMessage(profileData.LiveChanges.SystemMessageID);

                                if (systemMessage != null)
                                {
                                    DependencyService.Get<ISynchronizer>().SaveSystemMessage(systemMessage);
                                }

                            }

                            // Note, carerservice has its own transaction handling
                            DependencyService.Get<ICarerService>().SaveProfileID(profileID);

                            // Runs only when the server sets NoUserHint and a profile was actually
                            // loaded. The device's carer list is reloaded and the carer tied to
                            // this profile is logged back in, then profiles are synced.
                            if (profileData.LiveChanges.NoUserHint == true && currentProfile != null)
                            {
                                // Run sync to get the users to signin this device
                                await RefreshUsers(currentProfile.Guid);
                                await SyncProfiles();
                            }
                        }

                        // Config is fetched only when the response's user config applies to the
                        // current profile id (or there is no current profile), or its profile
                        // config matches the current profile id. Example: currentProfileId is null
                        // and UserConfig is present, so the first test passes whatever the UserID
                        // is.
                        if ((profileData.UserConfig != null && (!currentProfileId.HasValue || profileData.UserConfig.UserID == currentProfileId)) ||
                            (profileData.ProfileConfig != null && profileData.ProfileConfig.ProfileID == currentProfileId))
                        {
                            // The user config is returned only if it is newer than LastSynced. A
                            // null result means the local copy is current, and only then is the
                            // profile config checked the same way.
                            var userConfig = await APIService.Instance.GetUserConfigIfOutdated(localConfig.UserDeviceConfig.UserID, localConfig.UserDeviceConfig.LastSynced);

                            if (userConfig != null)
                            {
                                await UpdateLocalUserConfigFromRemote(userConfig, false);
                            }
                            else
                            {
                                // The profile config check needs both a local profile config, for
                                // its LastSynced value, and a profile id from the server response.
                                if (localConfig.UserDeviceConfig.UserProfileConfig != null && profileData.ProfileConfig != null)
                                {
                                    var profileConfig = await APIService.Instance.GetProfileConfigIfOutdated(localConfig.UserDeviceConfig.UserID, profileData.ProfileConfig.ProfileID, localConfig.UserDeviceConfig.UserProfileConfig.LastSynced);

                                    if (profileConfig != null)
                                    {
                                        await UpdateLocalProfileConfigFromRemote(profileConfig, false);
                                    }
                                }
                            }
                        }

                        // Each list holds ids of changed records, and a missing list is treated as
                        // empty. Ids are fetched and saved one at a time, with carers before
                        // profiles. A failure throws into the catch and stops all the lists after
                        // it.
                        foreach (var carerUpdate in profileData.Carers ?? new string[0])
                        {
                            await RefreshCarer(carerUpdate, true);
                        }

                        foreach (var profileUpdate in profileData.Profiles ?? new string[0])
                        {
                            await RefreshProfile(profileUpdate, true);
                        }

                        foreach (var imageUpdate in profileData.EventImages ?? new string[0])
                        {
                            await RefreshEventImage(imageUpdate, true);
                        }
                        
                        foreach (var tagUpdate in profileData.Tags ?? new string[0])
                        {
                            await RefreshTag(tagUpdate, true);
                        }

                        foreach (var soundUpdate in profileData.EventSounds ?? new string[0])
                        {
                            await RefreshSound(soundUpdate, true);
                        }

                        foreach (var capCarer in profileData.CarerPositions ?? new string[0])
                        {
                            await RefreshCarerPosition(capCarer);
                        }

                        foreach (var game in profileData.Games ?? new string[0])
                        {
                            // Games and stream sources are downloaded without a recency check.
                            // Their per-profile settings follow and go through
                            // RefreshProfileSetting with a mapping for each setting type.
                            await DownloadGame(game); 
                        }

                        foreach (var profileGame in profileData.ProfileGames ?? new string[0])
                        {
                            await RefreshProfileSetting<ProfileGameModel, ProfileGameSync>(new ProfileGameMapping(), profileGame, true); 
                        }

                        foreach (var streamSource in profileData.StreamSources ?? new string[0])
                        {
                            await DownloadStreamSource(streamSource); 
                        }

                        foreach (var profileStreamSource in profileData.ProfileStreamSources ?? new string[0])
                        {
                            await RefreshProfileSetting<ProfileStreamSourceModel, ProfileStreamSourceSync>(new ProfileStreamSourceMapping(), profileStreamSource, true);
                        }
                    }

                    // Licence updates are applied whenever a response arrives, even when no
                    // ProfileID was available.
                    if (profileData.Licences != null)
                    {
                        await ReceiveLicenceUpdates(profileData.Licences);
                    }
                }

                // These three updates depend only on a non-null response, so they also run for a
                // device with no current profile.
                if (profileData != null && profileData.ScreenMessages != null)
                {
                    await UpdateLocalScreenMessages(profileData.ScreenMessages);
                }

                if (profileData != null && profileData.GalleryImages != null)
                {
                    await UpdateLocalGalleryImages(profileData.GalleryImages);
                }

                if (profileData != null && profileData.InfoCards != null)
                {
                    await UpdateInfoCards(profileData.InfoCards);
                }

                // After incoming changes are applied, local event images and the profile are
                // uploaded. Unused files are then cleaned up and the remaining user updates
                // pushed. Newly added screen messages, gallery images and info cards are
                // downloaded last.
                await UploadEventImages(localConfig.UserID);
                await PullProfileFromDbAndUpload();

                // Cleanup no longer needed image files.
                await CleanupOldProfiles();
                await CleanupOldEventImages();
                await CleanupOldSounds();
                await CleanupOldGames();
                await CleanupOldStreamSources();

                // Push the local changes
                await UploadUserUpdates();

                // Download newly added screenmessages
                await DownloadScreenMessages();

                // Download newly added galleryimages
                await DownloadGalleryImages();

                // Download newly added info cards
                await DownloadInfoCards();
            }
            catch (Exception ex)
            {
                // Only the message is logged and the exception is not rethrown. A failed pass
                // therefore returns to the caller the same way as a successful one.
                APIService.CrashLog($"Exception in sync: {ex.Message}");
            }

            //              SYNC FINISHED - FOLLOWING NOT DATABSE RELATED ACTIONS ONLY

            var results = await APIService.Instance.GetSystemMessageIfOutdated("Default", localConfig.LastSystemMessageImageIDSync);
            
            // The system message is looked up under the fixed key "Default" and returned only if
            // newer than the stored image id. Saving it and then storing its ImageID makes the
            // next call skip the same message.
            if (results != null)
            {
                DependencyService.Get<ISynchronizer>().SaveSystemMessage(results);
                await UserDeviceConfig.SetLastSyncedSystemMessageImageId(results.ImageID);
            }

            return organizationChanged;
        }

        #region Local profile creation and updates

        /// <summary>
        /// When a user is logged in, the device is merged into the new organisation on the server;
        /// otherwise only the organisation id is stored locally. Callers must pass a non-null id,
        /// since the else branch reads organisationId.Value. The API transaction is completed
        /// before the merge and begun again after it. The auth service is reconnected at the end in
        /// every case except UsingOtherOrganisation, which returns early.
        /// </summary>
        private async Task HandleOrganisationUpdate(Guid? organisationId)
        {
            bool alreadyLoggedIn = await LoginViewModel.IsLoggedIn();

            if (alreadyLoggedIn)
            {
                // Merging the device into a new org has its own loss of transaction.
                APIService.Instance.TransactionComplete();
                var orgResult = await APIService.Instance.MergeDeviceIntoOrganisation(organisationId);
                APIService.Instance.BeginTransaction();

                // A Failure result is only logged, then control continues to the auth service
                // reconnect.
                if (orgResult.Result == MergeResultEnum.Failure)
                {
                    APIService.CrashLog("Connection lost during syncronise.");
                }
                else if (orgResult.Result == MergeResultEnum.UsingOtherOrganisation)
                {
                    // The server has refused to allow a current device to be used by another org as Users are signed in.
                    // This will mean that the device will continue to work as if it was setup but it will 
                    // never receives updates from the server or allow carer sign ins.
                    await DependencyService.Get<ISynchronizer>().DeviceSetupError(new DeviceSetupException("Device is already connected to another organisation and has active profiles for that organisation. It will not be able to receive updates from this server or allow any carer profile signins.", false));
                    // Returning here skips ReconnectAuthService, so the device keeps its current
                    // connection.
                    return;
                }
                else if (orgResult.Result != MergeResultEnum.Success)
                {
                    // Any other result that is not a success is passed on as a setup error
                    // carrying the server's message.
                    await DependencyService.Get<ISynchronizer>().DeviceSetupError(new DeviceSetupException(orgResult.Message, false));
                }
            }
            else
            {
                // Note, carerservice has its own transaction handling
                // If the user cannot login because they are a temporary user or there's no network then we
                // just skip the merge and treat it as a reinstall of the app. 
                DependencyService.Get<ICarerService>().SaveOrganisationID(organisationId.Value);
            }

            await DependencyService.Get<ISynchronizer>().ReconnectAuthService();
        }

        /// <summary>
        /// Fetches all carers for this device and persists them. It returns false when the server
        /// gives null or an empty list, in which case nothing is written. A carer whose ProfileID
        /// equals the given guid is logged in again. Example: carer A has ProfileID p1 and carer B
        /// has none; with current guid p1, A is logged in.
        /// </summary>
        private async Task<bool> RefreshUsers(Guid? currentProfileGuid)
        {
            var carers = await APIService.Instance.SelectAllCarersForCurrentDevice();

            if (carers != null && carers.Any())
            {
                await PersistCarers(carers);

                var carer = carers.FirstOrDefault(c => c.ProfileID.HasValue && c.ProfileID.Value == currentProfileGuid);

                // Remove any logins that don't match the user ids for the device since we lost the session
                var currentProfiles = await ProfileModel.GetInitialProfilesForDisplay();

                if (carer != null)
                {
                    // This will not write anything to the db unless the user is back signed in.
                    await LogCarerIn(carer.UserID, false);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false only when the server has no carer for the id. With checkIfUpdated, a local
        /// carer whose LastUpdated is equal to or later than the server's is left alone and true is
        /// returned; for example, server 10:00 and local 10:00 means no write. If either timestamp
        /// is null the comparison is false, so InsertCarer runs.
        /// </summary>
        private async Task<bool> RefreshCarer(string carerId, bool checkIfUpdated)
        {
            var carer = await APIService.Instance.SelectCarerForDevice(carerId);

            if (carer != null)
            {
                if (checkIfUpdated)
                {
                    var currentProfile = await CarerModel.GetFromGuidAsync(carer.UserID);

                    if (currentProfile != null && carer.LastUpdated <= currentProfile.LastUpdated)
                        return true;
                }

                await InsertCarer(carer);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Same pattern for profiles: fetch by id, skip when the local copy is at least as recent,
        /// otherwise insert. It returns false only when the server has no such profile.
        /// </summary>
        private async Task<bool> RefreshProfile(string profileId, bool checkIfUpdated)
        {
            var profile = await APIService.Instance.SelectProfile(profileId);

            if (profile != null)
            {
                if (checkIfUpdated)
                {
                    var currentProfile = await ProfileModel.GetProfileFromId(profile.ProfileID);

                    if (currentProfile != null && profile.LastUpdated <= currentProfile.LastUpdated)
                        return true;
                }

                await InsertProfile(profile);

                return true;
            }

            return false;
        }

        /// <summary>
        /// The mapping supplies both the local lookup and the conversion, so one method serves
        /// every profile setting type. The lookup key is the setting's ProfileID with its GameID.
        /// ConvertToModel with saveResult true writes the record.
        /// </summary>
        private async Task<bool> RefreshProfileSetting<T, S>(IModelMapping<T, S> mapping, string settingId, bool checkIfUpdated) where S : ProfileSetting where T : ProfileSettingModel, new()
        {
            var setting = await APIService.Instance.SelectProfileSetting<S>(settingId);

            if (setting != null)
            {
                if (checkIfUpdated)
                {
                    var currentProfile = await mapping.GetFromGuidAsync(setting.ProfileID, setting.GameID);

                    if (currentProfile != null && setting.LastUpdated <= currentProfile.LastUpdated)
                        return true;
                }

                await mapping.ConvertToModel(setting, saveResult: true);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Carer positions have no recency check. Each fetched position is saved immediately as a
        /// one-item array.
        /// </summary>
        private async Task<bool> RefreshCarerPosition(string carerPositionId)
        {
            var carerPosition = await APIService.Instance.SelectCarerPosition(carerPositionId);

            if (carerPosition != null)
            {
                await CarerPositionModel.SaveCarerPositions(new CarerPositionContract[] { carerPosition });

                return true;
            }

            return false;
        }

        /// <summary>
        /// Same fetch, compare and insert pattern as RefreshCarer, keyed by EventImageID.
        /// </summary>
        private async Task<bool> RefreshEventImage(string eventImageId, bool checkIfUpdated)
        {
            var eventImage = await APIService.Instance.SelectEventImage(eventImageId);

            if (eventImage != null)
            {
                if (checkIfUpdated)
                {
                    var currentProfile = await EventImageModel.GetFromGuidAsync(eventImage.EventImageID);

                    if (currentProfile != null && eventImage.LastUpdated <= currentProfile.LastUpdated)
                        return true;
                }

                await InsertEventImage(eventImage);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Same fetch, compare and insert pattern, keyed by TagID.
        /// </summary>
        private async Task<bool> RefreshTag(string tagId, bool checkIfUpdated)
        {
            var tag = await APIService.Instance.SelectTag(tagId);

            if (tag != null)
            {
                if (checkIfUpdated)
                {
                    var currentProfile = await TagModel.GetFromGuidAsync(tag.TagID);

                    if (currentProfile != null && tag.LastUpdated <= currentProfile.LastUpdated)
                        return true;
                }

                await InsertTag(tag);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Same fetch, compare and insert pattern, keyed by EventSoundID.
        /// </summary>
        private async Task<bool> RefreshSound(string soundId, bool checkIfUpdated)
        {
            var sound = await APIService.Instance.SelectSound(soundId);

            if (sound != null)
            {
                if (checkIfUpdated)
                {
                    var currentProfile = await EventSoundModel.GetFromGuidAsync(sound.EventSoundID);

                    if (currentProfile != null && sound.LastUpdated <= currentProfile.LastUpdated)
                        return true;
                }

                await InsertSound(sound);

                return true;
            }

            return false;
        }
        #endregion

        /// <summary>
        /// Full refresh pass. Deletions are fetched first, then user and profile config, carers,
        /// and every record id the server lists. Each record is passed with checkIfUpdated false,
        /// although InsertProfile still keeps a local profile that is not older. There is no
        /// try/catch here, so an exception reaches the caller and stops the pass. The returned
        /// value is RefreshUsers' result, which is true when the server listed any carers.
        /// </summary>
        public async Task<bool> RefreshLocalDB(Guid currentProfileID)
        {
            bool organizationRefreshed = false;

            // Topology needs updating at the end.
            // Usercarers does so we don't have to do it here.

            // Handle deletions separately since the sync data may not have it.
            await APIService.Instance.SelectAllDeletionsForCurrentDevice();

            // Select the user device config. We only really need the default backgrounds for this user
            var userConfig = await APIService.Instance.SelectUserConfig();
            ConfigModel localConfig = await ConfigModel.Instance;

            // User config is applied only when there is no current profile, or when the server's
            // user id equals the current profile's guid.
            if (userConfig != null && (localConfig.CurrentProfile == null || userConfig.UserID == localConfig.CurrentProfile.Guid))
            {
                await UpdateLocalUserConfigFromRemote(userConfig, true);

                // The profile loaded by currentProfileID supplies the carer guid and profile guid
                // used to select the profile config.
                var currentProfile = await ProfileModel.GetProfileFromId(currentProfileID);
                var profileConfig = await APIService.Instance.SelectProfileConfig(currentProfile.CarerGuid, currentProfile.Guid);
                
                if (profileConfig != null)
                {
                    await UpdateLocalProfileConfigFromRemote(profileConfig, true);
                }
            }

            organizationRefreshed = await RefreshUsers(currentProfileID);

            var profileIds = await APIService.Instance.GetAllProfileIDs();

            // A null id list from the server is treated as empty, as in each loop below.
            foreach (var profile in profileIds ?? new string[0])
            {
                await RefreshProfile(profile, false);
            }

            var eventImageIDs = await APIService.Instance.GetAllEventImageIDs();

            foreach (var imageEvent in eventImageIDs ?? new string[0])
            {
                await RefreshEventImage(imageEvent, false);
            }
            
            var tagIds = await APIService.Instance.GetAllTagIDs();

            foreach (var tag in tagIds ?? new string[0])
            {
                await RefreshTag(tag, false);
            }

            var soundIDs = await APIService.Instance.GetAllEventSoundIDs();

            foreach (var event2 in soundIDs ?? new string[0])
            {
                await RefreshSound(event2, false);
            }

            var carerPositionIDs = await APIService.Instance.GetAllCarerPositionIDs();

            foreach (var carerPosition in carerPositionIDs ?? new string[0])
            {
                await RefreshCarerPosition(carerPosition);
            }

            var games = await APIService.Instance.SelectAllGames();

            foreach (var game in games ?? new string[0])
            {
                await DownloadGame(game);
            }

            var profileGames = await APIService.Instance.SelectAllProfileGames();

            foreach (var profileGame in profileGames ?? new string[0])
            {
                await RefreshProfileSetting<ProfileGameModel, ProfileGameSync>(new ProfileGameMapping(), profileGame, false);
            }

            var streamSources = await APIService.Instance.SelectAllStreamSources();

            foreach (var streamSource in streamSources ?? new string[0])
            {
                await DownloadStreamSource(streamSource);
            }

            var profileStreamSources = await APIService.Instance.SelectAllProfileStreamSources();

            foreach (var profileStreamSource in profileStreamSources ?? new string[0])
            {
                await RefreshProfileSetting<ProfileStreamSourceModel, ProfileStreamSourceSync>(new ProfileStreamSourceMapping(), profileStreamSource, false);
            }

            var screenMessages = await APIService.Instance.SelectAllScreenMessages();

            if (screenMessages != null)
            {
                await UpdateLocalScreenMessages(screenMessages);
            }

            var galleryImages = await APIService.Instance.SelectAllGalleryImages();

            if (galleryImages != null)
            {
                await UpdateLocalGalleryImages(galleryImages);
            }

            var infoCards = await APIService.Instance.SelectAllInfoCards();

            if (infoCards != null)
            {
                await UpdateInfoCards(infoCards);
            }

            // Note, download sounds and images last so that the records exists.
            await DownloadEventImages();
            await DownloadSounds();
            
            // Cleanup no longer needed image files.
            await CleanupOldProfiles();
            await CleanupOldEventImages();
            await CleanupOldSounds();
            await CleanupOldGames();
            await CleanupOldStreamSources();

            return organizationRefreshed;
        }

        #region Local profile creation and updates

        /// <summary>
        /// Copies the server's hashed PIN and LastUpdated onto the carer's registration, if one
        /// exists, before saving the carer. With no registration only the carer record is saved.
        /// </summary>
        private async Task InsertCarrerTransaction(CarerContract carrer)
        {
            var reg = await RegistrationModel.GetCurrentUserCarerRegistration(carrer.UserID);

            if (reg != null)
            {
                reg.HashedPIN = carrer.PIN;
                reg.LastUpdated = carrer.LastUpdated;
                await reg.SaveItemAsync();
            }

            await InsertCarer(carrer);
        }

        /// <summary>
        /// A carer that is not yet local is built from the contract. An existing one is updated
        /// when it has no LastUpdated or the server's value is later. Either way the record is
        /// saved with the contract through SaveWithSyncAsync. Example: local 10:00 and server 09:00
        /// means no Update call, but the save still runs.
        /// </summary>
        private async Task<CarerModel> InsertCarer(CarerContract carrer)
        {
            CarerModel localCarrer = await CarerModel.GetFromGuidAsync(carrer.UserID);

            if (localCarrer == null)
            {
                localCarrer = CarerModel.FromCarrerContract(carrer);
            }
            else if (localCarrer.LastUpdated == null || (carrer.LastUpdated.HasValue && carrer.LastUpdated > localCarrer.LastUpdated))
            {
                localCarrer.Update(carrer);
            }

            await localCarrer._mapping.SaveWithSyncAsync<CarerModel, CarerContract>(localCarrer, carrer);

            return localCarrer;
        }

        /// <summary>
        /// Unlike the other Insert methods, this one returns without saving when the local profile
        /// is not older. Example: server LastUpdated is null and local is 10:00; the HasValue test
        /// fails, so the unchanged local profile is returned unsaved.
        /// </summary>
        private async Task<ProfileModel> InsertProfile(ProfileContract profile)
        {
            ProfileModel localProfile = await ProfileModel.GetProfileFromId(profile.ProfileID);

            if (localProfile == null)
            {
                localProfile = ProfileModel.FromContractToProfile(profile);
            }
            else if (localProfile.LastUpdated == null || (profile.LastUpdated.HasValue && profile.LastUpdated > localProfile.LastUpdated))
            {
                localProfile.Update(profile);
            }
            else
            {
                return localProfile;
            }

            await localProfile._mapping.SaveWithSyncAsync<ProfileModel, ProfileContract>(localProfile, profile);

            return localProfile;
        }

        /// <summary>
        /// Same create-or-update rule as InsertCarer, keyed by EventImageID, and also always saved.
        /// </summary>
        private async Task<EventImageModel> InsertEventImage(EventImageContract eventImage)
        {
            EventImageModel localEventImage = await EventImageModel.GetFromGuidAsync(eventImage.EventImageID);

            if (localEventImage == null)
            {
                localEventImage = EventImageModel.FromEventImageContract(eventImage);
            }
            else if (localEventImage.LastUpdated == null || (eventImage.LastUpdated.HasValue && eventImage.LastUpdated > localEventImage.LastUpdated))
            {
                localEventImage.Update(eventImage);
            }

            await localEventImage._mapping.SaveWithSyncAsync<EventImageModel, EventImageContract>(localEventImage, eventImage);

            return localEventImage;
        }
        
        /// <summary>
        /// Same create-or-update rule, keyed by TagID, with the save running whether or not Update
        /// was called.
        /// </summary>
        private async Task<TagModel> InsertTag(TagContract tag)
        {
            TagModel localTag = await TagModel.GetFromGuidAsync(tag.TagID);

            if (localTag == null)
            {
                localTag = TagModel.FromTagContract(tag);
            }
            else if (localTag.LastUpdated == null || (tag.LastUpdated.HasValue && tag.LastUpdated > localTag.LastUpdated))
            {
                localTag.Update(tag);
            }

            await localTag._mapping.SaveWithSyncAsync<TagModel, TagContract>(localTag, tag);

            return localTag;
        }

        /// <summary>
        /// Same create-or-update rule, keyed by EventSoundID, with the save running whether or not
        /// Update was called.
        /// </summary>
        private async Task<EventSoundModel> InsertSound(EventSoundContract eventSound)
        {
            EventSoundModel localEventSound = await EventSoundModel.GetFromGuidAsync(eventSound.EventSoundID);

            if (localEventSound == null)
            {
                localEventSound = EventSoundModel.FromEventSoundContract(eventSound);
            }
            else if (localEventSound.LastUpdated == null || (eventSound.LastUpdated.HasValue && eventSound.LastUpdated > localEventSound.LastUpdated))
            {
                localEventSound.Update(eventSound);
            }

            await localEventSound._mapping.SaveWithSyncAsync<EventSoundModel, EventSoundContract>(localEventSound, eventSound);

            return localEventSound;
        }
        #endregion

        #region Local Images

        /// <summary>
        /// Returns the local copy of an image file. If none is found it
        /// will be downloaded. Use this method when you need an image
        /// to load right away.
        /// </summary>
        /// <param name="fileName">The file name of the image.</param>
        public async Task<Stream> GetLocalImageByFileName(string fileName)
        {
            // On a cache miss the file is downloaded and the cache read again only if the download
            // reports success. A failed download returns null.
            var localImage = DependencyService.Get<IMediaAccessor>().GetCache(fileName);

            if (localImage == null)
            {
                if (await DownloadImageFile(fileName, true))
                {
                    localImage = DependencyService.Get<IMediaAccessor>().GetCache(fileName);
                }
            }

            return localImage;
        }

        /// <summary>
        /// Reads the local sound file, downloads it on a miss, and re-reads only after a successful
        /// download, otherwise returning null.
        /// </summary>
        public async Task<Stream> GetLocalSoundByFileName(string fileName)
        {
            var localSound = DependencyService.Get<IMediaAccessor>().GetSoundFile(fileName);

            if (localSound == null)
            {
                if (await DownloadSoundFile(fileName, true))
                {
                    localSound = DependencyService.Get<IMediaAccessor>().GetSoundFile(fileName);
                }
            }

            return localSound;
        }

        /// <summary>
        /// Checks whether an image file is still referenced by any local record.
        /// </summary>
        /// <param name="fileName">The file name of the image.</param>
        public bool QueueImageForDownload(string fileName)
        {
            // Each SELECT yields 0 or 1 for whether the name appears in that table's file columns.
            // UNION merges the results and removes duplicates, so the rows come out as 0, 1, or
            // both. The arguments bind in order to the ? placeholders.
            string query = "SELECT count(*) > 0 AS Value from \"ProfileModel\" WHERE ImageFile = ? OR BackgroundFile = ? UNION SELECT count(*) > 0 AS Value from \"EventImageModel\" WHERE ImageFile = ? UNION " +
                "SELECT count(*) > 0 AS Value from \"ConfigModel\" WHERE DefaultProfileImagefile = ? OR DefaultProfileBackgroundfile  = ? OR DefaultPinBackgroundfile  = ? OR DefaultImageBackgroundfile  = ? OR DefaultMessageBackgroundfile  = ? OR \"DefaultBackgroundLinearGradientfile\" = ? " +
                "UNION SELECT count(*) > 0 AS Value from \"GalleryImageModel\" WHERE ImageFileName = ? " +
                "UNION SELECT count(*) > 0 AS Value from \"SystemMessageModel\" WHERE ImageFilename = ? ";

            IEnumerable<IEnumerable<int>> val = DataAccess.Query<int>(query, new object[] { fileName, fileName, fileName, fileName, fileName, fileName, fileName, fileName, fileName, fileName, fileName, fileName, fileName } );
            // Flattens the rows and keeps the non-zero values. Example: rows 0 and 1 leave a 1,
            // giving true; a single 0 row gives false.
            IEnumerable<int> val2 = val.SelectMany(x => x).Where(s => s != 0);

            return val2.Any() && val.SelectMany(x => x).Any(i => i > 0);
        }

        #endregion

        #region Local Sounds

        /// <summary>
        /// Checks whether a sound file is still referenced by any local record.
        /// </summary>
        /// <param name="fileName">The file name of the sound.</param>
        public bool QueueSoundForDownload(string fileName)
        {
            // count(*) > 0 yields 0 or 1. FirstOrDefault gives 0 when no row comes back, and a
            // null query result passes null to Convert.ToBoolean, which returns false.
            bool val = Convert.ToBoolean(DataAccess.Query<int>("SELECT count(*) > 0 AS Value from \"EventSoundModel\" WHERE WavFile = ? ", fileName)?.FirstOrDefault());

            return val;
        }
        #endregion

        #region Local Images


        /// <summary>
        /// Returns the local copy of a sound file. If none is found it
        /// will be downloaded. Use this method when you need a sound
        /// to load right away.
        /// </summary>
        /// <param name="fileName">The file name of the sound.</param>
        public async Task<Stream> GetLocalSoundFile(string fileName)
        {
            // Reads the local sound file, downloading on a miss. The file is re-read only after a
            // successful download, so a failure returns null.
            var localSound = DependencyService.Get<IMediaAccessor>().GetSoundFile(fileName);

            if (localSound == null)
            {
                if (await DownloadSoundFile(fileName, true))
                {
                    localSound = DependencyService.Get<IMediaAccessor>().GetSoundFile(fileName);
                }
            }

            return localSound;
        }
        #endregion
    }
}
