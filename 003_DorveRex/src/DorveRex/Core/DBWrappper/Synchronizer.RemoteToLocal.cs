/*
 * Pulls remote changes into the local database for the signed-in user and, when one is given, for
 * a single selected profile. One change summary from remoteDB decides which sections run. It
 * starts with app-version obsolescence tracking and the mobile system message. Next come
 * user-level data: device lock settings, global permissions, carer record, licences, profiles and
 * carer links. Last come the profile-scoped sets: config, schedules, screen messages, gallery
 * images and info cards. Each section stores its new version only after its writes finish, and
 * failures are rethrown after handling profile-not-found and forbidden responses.
 */
using DorveRex.Core.LocalModel;
using DorveRex.Core.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace DorveRex.Core.DBWrappper
{
    /// <summary>
    /// Performs all remote to local synchronization
    /// </summary>
    public partial class Synchronizer
    {
        /// <summary>
        /// Synchronizes the remote changes of the user and of the current profile into the local database
        /// </summary>
        /// <returns>True if profile data has changed</returns>
        public async Task<bool> SyncNow(Guid? currentProfileId, ConfigModel localConfig)
        {
            // Everything runs inside one try so that the catch below can react to specific web
            // errors; the catch always rethrows, so callers still see every failure.
            try
            {
                // Set to true by each section that finds changes; it is the method's result.
                var profileChanges = false;
                // Wraps the id in the selector type that the gallery section passes to
                // localDB.SelectProfile; stays null when no profile is selected.
                var profileId = currentProfileId == null ? null : new SingleProfileID(currentProfileId.Value);
                // Works on a local copy of the cached profile row; the field and this variable are
                // updated together whenever the row is reloaded.
                var localCache = currentLocalProfileCache;
                JaltaLin.Contracts.ChangesContract changes;
                // With a profile selected, the request carries that profile's stored section
                // versions; without one, only the user config version is sent.
                if (currentProfileId != null)
                {
                    // The cached row is reused only when it belongs to the requested profile;
                    // switching profiles or a cold start forces a read from localDB.
                    if (localCache == null || localCache.Id != currentProfileId)
                    {
                        currentLocalProfileCache = localCache = await localDB.GetProfileAsync(currentProfileId.Value);
                    }
                    if (localCache != null)
                    {
                        // Each version tells the server what this device already holds for that
                        // section, so only newer changes are reported.
                        changes = await remoteDB.GetChanges(currentProfileId.Value, localConfig.UserConfigVersion, localCache.ProfileConfigVersion, localCache.ScreenMessagesVersion, localCache.EventSchedulesVersion, localCache.EventInfosVersion, localCache.GalleryImagesVersion, localCache.InfoCardsVersion, localConfig.OrganizationGalleryImageVersion);
                    }
                    else
                    {
                        // No local row exists for the profile yet, so every profile section is
                        // requested from version zero while the user config version is still sent.
                        changes = await remoteDB.GetChanges(currentProfileId.Value, localConfig.UserConfigVersion, 0, 0, 0, 0, 0, 0, 0);
                    }
                }
                else
                {
                    // User-only request: no profile sections can be reported, so every profile
                    // block below is skipped by its HasValue check.
                    changes = await remoteDB.GetChanges(localConfig.UserConfigVersion);
                }
                // Picks the build number and display version published for the running platform,
                // iOS or Android.
                var currentVersion = Dependentor.Platform.GlobalInstance.IsIOS ? changes.CurrentIOSVersion : changes.CurrentAndroidVersionCode;
                var displayVersion = Dependentor.Platform.GlobalInstance.IsIOS ? changes.CurrentIOSDisplayVersion : changes.CurrentAndroidDisplayVersionCode;

                // Both values must be positive to count; for example a published display version
                // 12 against an installed 10 marks the app outdated.
                if (displayVersion > 0 && Configuration.Current.AppDisplayVersionCode > 0 && displayVersion > Configuration.Current.AppDisplayVersionCode)
                {
                    // The first sync that sees the newer version only records the time;
                    // notification can happen on later syncs.
                    var obsoleteSince = Configuration.Current.ObsoleteDisplayVersionSince;
                    if (obsoleteSince == null)
                    {
                        //Let the user know
                        Configuration.Current.ObsoleteDisplayVersionSince = DateTime.Now;
                    }
                    else
                    {
                        // Days since the app was first seen as outdated.
                        var notObsoleteDays = (DateTime.Now - obsoleteSince.Value).TotalDays;
                        // Days since the last obsolete notification, or the same value as above
                        // when none was sent yet.
                        var notifyDays = Configuration.Current.ObsoleteNotificationSent == null ? notObsoleteDays : (DateTime.Now - Configuration.Current.ObsoleteNotificationSent.Value).TotalDays;
                        // Takes the smaller of the two, so a recent notification resets the wait:
                        // outdated 10 days but notified 2 days ago gives 2, which blocks a new
                        // notice.
                        if (notifyDays < notObsoleteDays) notObsoleteDays = notifyDays;

                        // The server is notified only from a desktop view without MDM display,
                        // with a selected profile, and after more than 5 days by the value above.
                        if (!Configuration.Current.DisplayMDM && Configuration.Current.DesktopView && notObsoleteDays > 5 && currentProfileId.HasValue)
                        {
                            //Send notify
                            await remoteDB.NotifyObsoleteVersion(currentProfileId.Value);
                            // Stored so the next sync waits again before another notice.
                            Configuration.Current.ObsoleteNotificationSent = DateTime.Now;
                        }
                    }
                }
                else if (displayVersion <= Configuration.Current.AppDisplayVersionCode)
                {
                    // Clearing the notification time together with the start time makes the next
                    // outdated period begin with a fresh first sighting.
                    Configuration.Current.ObsoleteNotificationSent = null;
                    Configuration.Current.ObsoleteDisplayVersionSince = null;
                }

                // Same check for the build number, but it only records when the build became
                // outdated and sends no notification.
                if (currentVersion > 0 && Configuration.Current.AppVersionCode > 0 && currentVersion > Configuration.Current.AppVersionCode)
                {
                    if (Configuration.Current.ObsoleteVersionSince == null)
                        Configuration.Current.ObsoleteVersionSince = DateTime.Now;
                }
                else if (currentVersion <= Configuration.Current.AppVersionCode)
                {
                    // Cleared when the installed build is not older than the published one,
                    // including when the server publishes 0.
                    Configuration.Current.ObsoleteVersionSince = null;
                }

                // Display-only devices neither fetch nor replace the system message.
                if (!Configuration.Current.DisplayOnly)
                {
                    // Missing message on either side counts as version 0, so no message locally
                    // and none remotely is no change.
                    var localSytemMsgVersion = Configuration.Current.SystemMessage == null ? 0 : Configuration.Current.SystemMessage.Version;
                    // A remote version of null becomes 0 here, matching the local default above.
                    var currentSystemMsgVersion = changes.CurrentMobileSystemMessageVersion == null ? 0 : changes.CurrentMobileSystemMessageVersion.GetValueOrDefault();

                    // Any difference, higher or lower, replaces the stored message with the latest
                    // one for this app version.
                    if (localSytemMsgVersion != currentSystemMsgVersion)
                    {
                        // A new system message. Fetch system message for this mobile version
                        var appVersion = Dependentor.ApplicationInfo.GlobalInstance.GetVersion();
                        // Captured after the app version is read; the fetched message is assigned
                        // to this configuration object.
                        var configData = Configuration.Current;
                        var msg = await remoteDB.GetLatestMobileSystemMessage(appVersion);
                        // The fetched value is stored even if it is null, which clears the local
                        // message.
                        configData.SystemMessage = msg;
                    }
                }

                // User config is fetched once here and reused by the organization gallery step
                // below even when only gallery images changed.
                if (changes.UserConfigChanges || changes.OrganizationGalleryImageChanges)
                {
                    // User-level changes also count as profile changes, because profiles, carers
                    // and gallery data may be rewritten.
                    profileChanges = true;
                    var userConfigRemote = await remoteDB.GetUserConfig();
                    // Tracks whether the lock timeout differs from the config passed in, which
                    // decides at the end whether the app locker restarts.
                    var lockingSettingsUpdated = false;

                    // The rest of this inner block runs only for real user config changes, not for
                    // gallery-only changes.
                    if (changes.UserConfigChanges)
                    {
                        //Check that we have not been denied access because of security updates by the management server
                        JaltaLin.Contracts.DeviceLockTimeout? currentDeviceTimeout = null;
                        // Defaults apply to private users and display-only devices: no timeout and
                        // no lock on device lock.
                        bool currentLockWhenTheDeviceIsLockedByUser = false;
                        // Only organization users on non-display devices read lock rules from the
                        // management device config.
                        if (remoteDB.UserData.OrganizationUser && !Configuration.Current.DisplayOnly)
                        {
                            // Device config from the server supplies the lock timeout and whether
                            // to lock when the user locks the device.
                            var deviceConfig = await remoteDB.GetDeviceConfig();
                            currentDeviceTimeout = deviceConfig.AccessLockTimeout;
                            currentLockWhenTheDeviceIsLockedByUser = deviceConfig.LockWhenTheDeviceIsLockedByUser;
                        }

                        // The local general config is the stored copy the lock settings are
                        // compared against and written back to.
                        var localGeneralConfig = await localDB.GetConfig();
                        // Updates when the server set a timeout that differs, or the
                        // lock-on-device-lock flag differs. A private user with a stored flag of
                        // true goes through here too, which resets the timeout to null and the
                        // flag to false.
                        if ((currentDeviceTimeout.HasValue && currentDeviceTimeout != localGeneralConfig.AccessLockTimeout) || currentLockWhenTheDeviceIsLockedByUser != localGeneralConfig.LockWhenTheDeviceIsLockedByUser)
                        {
                            // Compared against the config passed into the method rather than the
                            // one just read, and decides the locker restart below.
                            lockingSettingsUpdated = localConfig.AccessLockTimeout != currentDeviceTimeout;
                            // Both settings are written together so the stored config and the
                            // locker stay consistent.
                            localGeneralConfig.AccessLockTimeout = currentDeviceTimeout;
                            localGeneralConfig.LockWhenTheDeviceIsLockedByUser = currentLockWhenTheDeviceIsLockedByUser;

                            // Persisted before the locker is told, so the stored config already
                            // holds the values the locker now uses.
                            await localDB.UpdateConfig(localGeneralConfig);
                            // Applies the new values to the running locker right away.
                            ApplicationLocker.GetInstance().SetLockTimeout(currentDeviceTimeout, currentLockWhenTheDeviceIsLockedByUser);
                        }

                        //Update global permissions
                        //Calculate diff
                        var remoteGlobalPermissions = userConfigRemote.GlobalPermissions;
                        // Permissions are compared by value equality, like two sets.
                        var localGlobalPermissions = await localDB.GetUserGlobalPermissions(userConfigRemote.Id);
                        // Remote {A, B} against local {B, C} inserts A here and deletes C below; B
                        // is left alone.
                        var newGlobalPermissions = remoteGlobalPermissions.Where(p => !localGlobalPermissions.Any(lp => lp == p));
                        // Both queries are deferred LINQ and are evaluated when their foreach
                        // loops run.
                        var removedGlobalPermissions = localGlobalPermissions.Where(lp => !remoteGlobalPermissions.Any(p => p == lp));

                        // Inserts run before deletes; each permission is keyed by the remote user
                        // id.
                        foreach (var p in newGlobalPermissions) await localDB.InsertUserGlobalPermissionsAsync(p, userConfigRemote.Id);
                        // Removes local permissions the server no longer lists for this user.
                        foreach (var p in removedGlobalPermissions) await localDB.DeleteUserGlobalPermissionAsync(p, userConfigRemote.Id);

                        // A user who is no profile's carer yet gets the local carer record from the user config.
                        CarerModel currentCarer = await localDB.GetCurrentUser() ?? CarerModel.FromContract(userConfigRemote, userConfigRemote.Id, remoteDB.UserData.VideoAccount);
                        // These fields always follow the server, whether the record was read
                        // locally or just built from the contract.
                        currentCarer.HasImage = userConfigRemote.HasImage;
                        // The local carer name follows the remote display name.
                        currentCarer.Name = userConfigRemote.UserDisplayName;
                        // Phone number and its country code are copied as a pair.
                        currentCarer.PhoneNumber = userConfigRemote.PhoneNumber;
                        currentCarer.PhoneNumberCountryCode = userConfigRemote.PhoneNumberCountryCode;
                        // Both login switches are copied separately from the server's user config.
                        currentCarer.EnablePINOrQrCodeLogins = userConfigRemote.EnablePINOrQrCodeLogins;
                        currentCarer.EnablePINLogins = userConfigRemote.EnablePINLogins;
                        // Saved whether the record came from localDB or was just created from the
                        // contract.
                        await localDB.UpdateCurrentUser(currentCarer);

                        // Organization config exists only for organization users; a null response
                        // leaves the stored copy unchanged.
                        if (remoteDB.UserData.OrganizationUser)
                        {
                            // Fetched each time the user config changes, not per profile.
                            var orgConfigRemote = await remoteDB.GetOrganizationConfig();
                            // Only a non-null response is written, so an empty reply keeps the
                            // local organization config.
                            if (orgConfigRemote != null)
                                await localDB.UpdateOrganizationConfig(orgConfigRemote);
                        }

                        // Get actual licences
                        var licences = await remoteDB.GetLicences();

                        // Read once so each remote licence can be matched by Id without another
                        // query.
                        var localLicences = await localDB.GetLicences();

                        // Upsert by Id: a known licence is updated, an unknown one is created.
                        // Local licences missing from the remote list are kept.
                        foreach (var licence in licences)
                        {
                            // Matching is by Id only; other licence fields are not compared before
                            // the update.
                            if (localLicences.FirstOrDefault(lic => lic.Id == licence.Id) != null)
                            {
                                //Update
                                await localDB.UpdateLicence(licence);
                            }
                            else
                            {
                                //Add new
                                await localDB.CreateLicence(licence);
                            }
                        }

                        // Awaited before the profile loop, so system colours are stored even if a
                        // later profile step throws.
                        await SyncSystemColours();

                        // Lists profiles changed since the stored user config version, which is
                        // only advanced after all of this block succeeds.
                        var profileModifications = await remoteDB.GetModifiedProfiles(localConfig.UserConfigVersion);
                        // Each item is either a deletion or a create/update of a whole profile
                        // row.
                        foreach (var profile in profileModifications.items)
                        {
                            // Deletions of profiles that were never stored locally need no action.
                            if (profile.Deleted)
                            {
                                // Only a locally stored profile is deleted.
                                var localProfile = await localDB.GetProfileAsync(profile.Id);
                                if (localProfile != null)
                                {
                                    // Deleting the profile this desktop view is showing as its own
                                    // is not done here; the flag is cleared on the UI thread and
                                    // the sync aborts. The user config version is not saved, so
                                    // the next sync sees the deletion again.
                                    if (Configuration.Current.DesktopView && Configuration.Current.IsCurrentOwnProfile(profile.Id))
                                    {
                                        // The flag is set through the main thread because it is
                                        // read by the UI.
                                        Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() => Configuration.Current.P2P_DataExistsForCurrentProfile = false);
                                        // Thrown inside the try, so it goes through the catch,
                                        // which rethrows it because it is not a web error.
                                        throw new Exception("Current profile deleted");
                                    }
                                    // The profile selector performs the delete for its own profile
                                    // id.
                                    await localDB.SelectProfile(profile.Id).DeleteProfileAsync(true);
                                }
                            }
                            else
                            {
                                // Non-deleted profiles are upserted: an existing row is refilled
                                // from the contract, otherwise a new row is created.
                                var localProfile = await localDB.GetProfileAsync(profile.Id);
                                if (localProfile != null)
                                {
                                    // Refills the stored row in place so local fields the contract
                                    // does not carry stay on it.
                                    localProfile.FillFromContract(profile);
                                    // Saves the refilled row back to localDB.
                                    await localDB.UpdateProfile(localProfile);
                                }
                                else
                                {
                                    // A profile seen for the first time is created from the
                                    // contract.
                                    await localDB.CreateProfile(LocalModel.ProfileModel.FromContract(profile));
                                }

                                // The image is fetched on every profile change that reports an
                                // image; a null result leaves the stored image.
                                if (profile.HasImage)
                                {
                                    //Update Image
                                    var imageData = await remoteDB.SelectProfile(profile.Id).GetProfileImageDataAsync();
                                    // A null image from the server is skipped, so the stored image
                                    // stays.
                                    if (imageData != null)
                                    {
                                        // Written through a profile selector on the local side.
                                        await localDB.SelectProfile(profile.Id).SetProfileImageDataAsync(imageData);
                                    }
                                }
                            }
                        }

                        // Carer links where the current user is the carer, changed since the same
                        // user config version.
                        var carerChanges = await remoteDB.GetModifiedCurrentUserAsCarers(localConfig.UserConfigVersion);
                        // Each link is looked up by profile and carer id.
                        foreach (var carerPermission in carerChanges)
                        {
                            // Existence is checked within the link's own profile, so the same
                            // carer id in two profiles gives two records.
                            var carer = await localDB.SelectProfile(carerPermission.ProfileId).GetCarerAsync(carerPermission.CarerId);

                            // Upsert: an existing link is updated, a missing one is inserted.
                            if (carer != null)
                            {
                                // The same contract object is used for both the update and the
                                // insert.
                                await localDB.UpdateCarerAsync(carerPermission);
                            }
                            else
                            {
                                await localDB.InsertCarerAsync(carerPermission);
                            }
                        }
                    }

                    // Runs for both user config and gallery changes; returns the new organization
                    // gallery version, or null to keep the stored one, plus whether anything
                    // changed.
                    var (organizationConfigGalleryConfigVersion, organizationGalleryChanges) = await GetOrganizationGalleryForCurrentProfile(changes, currentProfileId, userConfigRemote, localConfig);
                    // Combined with OR so an earlier true is never lost.
                    profileChanges |= organizationGalleryChanges;
                    // Reloaded so lock settings written above are kept when the config is saved
                    // again.
                    var gk = await localDB.GetConfig();
                    // Reassigns the parameter, so later reads in this method see the reloaded
                    // config.
                    localConfig = gk;
                    // The own profile id always follows the server's user config.
                    localConfig.OwnProfileId = userConfigRemote.OwnProfile;
                    // Saving the result version marks every user-level change above as applied; a
                    // failure earlier leaves the old version, so those changes are fetched again.
                    localConfig.UserConfigVersion = userConfigRemote.ResultVersion;
                    // A null gallery version keeps the stored one.
                    if (organizationConfigGalleryConfigVersion != null) localConfig.OrganizationGalleryImageVersion = organizationConfigGalleryConfigVersion.Value;
                    // Stored before the in-memory cache is replaced.
                    await localDB.UpdateConfig(localConfig);
                    // Keeps the in-memory config equal to what was just stored.
                    localConfigCache = localConfig;

                    // The profile loop above may have rewritten or created the current profile's
                    // row, so it is read again before profile sections use its versions.
                    if (currentProfileId.HasValue)
                    {
                        // Field and local variable are reloaded together, as at the start.
                        currentLocalProfileCache = localCache = await localDB.GetProfileAsync(currentProfileId.Value);
                    }
                    // Only a changed lock timeout, as tracked above, restarts the locker; changing
                    // only the flag does not.
                    if (lockingSettingsUpdated)
                    {
                        // The locker restarts with the local database, which already holds the new
                        // settings.
                        ApplicationController.Instance.StartAppLocker(localDB);
                    }
                }

                // Every profile-scoped section below requires a selected profile. They depend on
                // localCache having been loaded for it; with no local row its versions count as
                // zero, as they were sent to GetChanges.
                if (currentProfileId.HasValue && localCache == null)
                    localCache = new ProfileModel { Id = currentProfileId.Value };
                // Profile config covers permissions, views, event images, tags, sounds, carers,
                // positions, games and stream sources, all from one fetch.
                if (currentProfileId.HasValue && changes.ProfileConfigChanges)
                {
                    //Make sure profile is loaded
                    var profile = localDB.SelectProfile(currentProfileId.Value);
                    // Marked before any fetch, so the result is true even if nothing differs in
                    // detail.
                    profileChanges = true;

                    //Check permission and profile views
                    var profileConfigRemote = await remoteDB.GetModifiedConfigAsync(currentProfileId.Value, localCache.ProfileConfigVersion);

                    // Permission sets are diffed by value like the global ones above, but scoped
                    // to the current profile.
                    var remotePermissions = profileConfigRemote.Permissions;
                    // Read through the profile selector so they belong to the current profile.
                    var localPermissions = await profile.GetUserProfilePermissions();

                    // Remote entries absent locally are inserted.
                    var newPermissions = remotePermissions.Where(p => !localPermissions.Any(lp => lp == p));
                    // Local entries absent remotely are deleted.
                    var removedPermissions = localPermissions.Where(lp => !remotePermissions.Any(p => p == lp));

                    // Inserts run before deletes, both keyed by the current profile id.
                    foreach (var p in newPermissions) await localDB.InsertPermissionAsync(p, currentProfileId.Value);
                    foreach (var p in removedPermissions) await localDB.DeletePermissionAsync(p, currentProfileId.Value);

                    //Force reload of cache
                    localDB.PermissionRepository.ForceReload();

                    //Profile views
                    var remoteViews = profileConfigRemote.ProfileViews;
                    // Views are matched by Id; every matched remote view is updated, even if
                    // nothing in it changed.
                    var localViews = await profile.AsMultiProfile().GetProfileViewsAsync();

                    // New views are built from the contract and then assigned the current profile
                    // id below.
                    var newViews = remoteViews.Where(pv => !localViews.Any(lp => lp.Id == pv.Id)).Select(pv => ProfileViewModel.FromContract(pv));
                    // Matched views are updated from the remote contract in full.
                    var modifiedViews = remoteViews.Where(pv => localViews.Any(lp => lp.Id == pv.Id)).Select(pv => ProfileViewModel.FromContract(pv));
                    // Local views whose Id no longer appears remotely are deleted.
                    var deletedViews = localViews.Where(lp => !remoteViews.Any(p => p.Id == lp.Id));

                    // The contract does not supply the owning profile, so the current profile id
                    // is set before each insert.
                    foreach (var pv in newViews)
                    {
                        // Set before insert so the view belongs to the current profile.
                        pv.ProfileId = currentProfileId.Value;
                        // New view rows are written after the profile id is set.
                        await localDB.InsertProfileViewAsync(pv);
                    }
                    // Updated views also get the current profile id before saving.
                    foreach (var pv in modifiedViews)
                    {
                        // Same profile assignment as for inserts.
                        pv.ProfileId = currentProfileId.Value;
                        // Row updated before the display settings below are copied from it.
                        await localDB.UpdateProfileViewAsync(pv);
                        // Uses the first login that has a display profile.
                        var displayLogin = Configuration.Current.GetUserLogins().Where(u => u.DisplayProfileId != null).FirstOrDefault();
                        // Display settings are copied only when that login shows this profile;
                        // with several modified views, the last one processed wins.
                        if (displayLogin != null && displayLogin.DisplayProfileId == currentProfileId.Value)
                        {
                            // The view's settings overwrite the display settings in Configuration.
                            Configuration.Current.KeepOn = pv.KeepOn;
                            Configuration.Current.DimTheScreen = pv.DimTheScreen;
                            Configuration.Current.DimFromTime = pv.DimFromTime;
                            Configuration.Current.DimToTime = pv.DimToTime;
                            Configuration.Current.ProfileScreen = pv.ProfileScreen;
                            Configuration.Current.ShowNightTimeClock = pv.ShowNightTimeClock;
                            Configuration.Current.ShowNightTimeText = pv.ShowNightTimeText;
                            Configuration.Current.ShowNightTimeIcon = pv.ShowNightTimeIcon;
                            // The clock type is the last setting copied from the view.
                            Configuration.Current.ClockType = pv.ClockType;
                        }
                    }

                    // Deletions run after updates, keyed by view Id.
                    foreach (var pv in deletedViews)
                    {
                        // Removes the view row by Id.
                        await localDB.DeleteProfileViewAsync(pv.Id);
                    }


                    //Event images
                    var remoteImages = profileConfigRemote.EventImages.Select(ei => EventImageModel.FromContract(ei));
                    // Local images for this profile, matched to remote ones by Id.
                    var localItems = await profile.AsMultiProfile().GetEventImageListAsync(profile.ProfileId);
                    // Local images missing remotely are removed after inserts and updates.
                    var removedImages = localItems.Where(index => !remoteImages.Any(ei => ei.Id == index.Id));
                    // Remote images with no local match are inserted.
                    var newImages = remoteImages.Where(index => !localItems.Any(ei => ei.Id == index.Id));
                    // Matched images are updated from the remote contract.
                    var modifiedImages = remoteImages.Where(index => localItems.Any(ei => ei.Id == index.Id));

                    // New and updated images both download their data again; a null result keeps
                    // whatever data is stored.
                    foreach (var image in newImages)
                    {
                        // The row is inserted before its data is written.
                        await localDB.InsertEventImageAsync(image);
                        // Image data is downloaded by image Id.
                        var data = await remoteDB.GetEventImageDataAsync(image.Id);
                        // Data is written only when the server returns some.
                        if (data != null) await localDB.SetEventImageDataAsync(image.Id, data);
                    }
                    // Every matched image is updated and downloaded again, whether it changed or
                    // not.
                    foreach (var image in modifiedImages)
                    {
                        // Metadata is updated before the data is replaced.
                        await localDB.UpdateEventImageAsync(image);
                        // Data is downloaded again for each matched image.
                        var data = await remoteDB.GetEventImageDataAsync(image.Id);
                        if (data != null) await localDB.SetEventImageDataAsync(image.Id, data);
                    }

                    // Removals run last.
                    foreach (var image in removedImages)
                    {
                        // Deletes the local image by Id.
                        await localDB.DeleteEventImageAsync(image.Id);
                    }
                    // Tags are matched by Id and upserted; tags absent remotely stay local.
                    var remoteTags = profileConfigRemote.Tags.Select(ec => TagModel.FromContract(ec));
                    // Local tags are read for the current profile.
                    var localTags = await localDB.GetTagsAsync(currentProfileId.Value);
                    // Unmatched remote tags are inserted.
                    var newTags = remoteTags.Where(tag => !localTags.Any(local => local.Id == tag.Id));
                    // Matched remote tags are updated.
                    var modifiedTags = remoteTags.Where(tag => localTags.Any(local => local.Id == tag.Id));

                    // Tags get the current profile id before saving, as the views do.
                    foreach (var tag in newTags)
                    {
                        // Profile id set before the insert.
                        tag.ProfileId = currentProfileId.Value;
                        // New tag written.
                        await localDB.InsertTagAsync(tag);
                    }
                    // Matched tags are updated with the profile id set.
                    foreach (var tag in modifiedTags)
                    {
                        // Profile id set before the update.
                        tag.ProfileId = currentProfileId.Value;
                        // Existing tag updated.
                        await localDB.UpdateTagAsync(tag);
                    }

                    //Event sounds
                    var remoteSounds = profileConfigRemote.EventSounds;
                    // Sounds are diffed by Id: unknown remote ones inserted, known ones updated,
                    // local ones missing remotely deleted.
                    var localSounds = await profile.GetEventSoundsAsync();
                    // New sounds are built from the contract.
                    var newSounds = remoteSounds.Where(sound => !localSounds.Any(local => local.Id == sound.Id)).Select(ec => EventSoundModel.FromContract(ec));
                    // Matched sounds are updated from the contract.
                    var modifiedSounds = remoteSounds.Where(sound => localSounds.Any(local => local.Id == sound.Id)).Select(ec => EventSoundModel.FromContract(ec));
                    // Local sounds missing remotely are removed.
                    var removedSounds = localSounds.Where(local => !remoteSounds.Any(sound => sound.Id == local.Id));


                    // Each inserted sound downloads its data right after the row is written.
                    foreach (var sound in newSounds)
                    {
                        // Row inserted first.
                        await localDB.InsertEventSoundAsync(sound);
                        // Sound data is fetched by sound Id.
                        var data = await remoteDB.GetEventSoundDataAsync(sound.Id);
                        // Written with the downloaded data.
                        await localDB.SetEventSoundDataAsync(sound.Id, data);
                    }
                    // Updated sounds download their data again as well.
                    foreach (var sound in modifiedSounds)
                    {
                        // Row updated before the data.
                        await localDB.UpdateEventSoundAsync(sound);
                        // Data downloaded again.
                        var data = await remoteDB.GetEventSoundDataAsync(sound.Id);
                        // Updated data written.
                        await localDB.SetEventSoundDataAsync(sound.Id, data);
                    }

                    // Deletions last.
                    foreach (var sound in removedSounds)
                    {
                        // Deletes the sound by Id.
                        await localDB.DeleteEventSoundAsync(sound.Id);
                    }

                    //Carers cache
                    var remoteCarers = profileConfigRemote.Carers;
                    // Local carers of this profile, read through the multi-profile view with a
                    // null argument.
                    var localCarers = await profile.AsMultiProfile().GetCarersAsync(null);
                    // Only local carers flagged Modified are deleted when missing remotely; others
                    // are kept.
                    var deleted = localCarers.Where(c => c.Modified && !remoteCarers.Any(c2 => c2.CarerId == c.CarerId));

                    // Carers are matched by CarerId, not by record Id.
                    var newCarers = remoteCarers.Where(c => !localCarers.Any(c2 => c2.CarerId == c.CarerId));
                    // Matched carers are updated.
                    var modifiedCarers = remoteCarers.Where(c => localCarers.Any(c2 => c2.CarerId == c.CarerId));

                    // New carers are inserted, and their image is fetched only when the contract
                    // says one exists.
                    foreach (var carer in newCarers)
                    {
                        // Row built from the contract and inserted.
                        await localDB.InsertCarerAsync(ProfileCarerModel.FromContract(carer));
                        // No image request is made for carers without one.
                        if (carer.HasImage)
                        {
                            // Image fetched through the current profile on the remote side.
                            var personData = await remoteDB.SelectProfile(currentProfileId.Value).GetCarerImageDataAsync(carer.CarerId);
                            // A null image is skipped.
                            if (personData != null) await localDB.SetCarerImageDataAsync(carer.CarerId, personData);
                        }
                    }

                    // Matched carers are updated and their image is fetched again when one exists.
                    foreach (var carer in modifiedCarers)
                    {
                        // Row updated from the contract.
                        await localDB.UpdateCarerAsync(ProfileCarerModel.FromContract(carer));
                        // Image fetched only when present.
                        if (carer.HasImage)
                        {
                            // Same remote image request as for new carers.
                            var personData = await remoteDB.SelectProfile(currentProfileId.Value).GetCarerImageDataAsync(carer.CarerId);
                            // A null image keeps the stored one.
                            if (personData != null) await localDB.SetCarerImageDataAsync(carer.CarerId, personData);
                        }
                    }

                    // Deletion goes through the profile selector by CarerId.
                    foreach (var carerModel in deleted)
                    {
                        // Removes the carer from the current profile.
                        await profile.DeleteCarerAsync(carerModel.CarerId);
                    }

                    //Positions
                    var remotePositions = profileConfigRemote.Positions;
                    // Read without a profile filter and matched by position Id; like carers, only
                    // Modified local rows are deleted.
                    var localPositions = await localDB.GetCarerPositionsAsync();
                    // Only local positions flagged Modified and missing remotely are deleted.
                    var deletedPositions = localPositions.Where(p => p.Modified && !remotePositions.Any(rp => rp.CarerPositionId == p.Id));
                    // Unmatched remote positions are inserted.
                    var newPositions = remotePositions.Where(rp => !localPositions.Any(p => p.Id == rp.CarerPositionId));
                    // Matched remote positions are updated.
                    var modifiedPositions = remotePositions.Where(rp => localPositions.Any(p => p.Id == rp.CarerPositionId));

                    // Inserts first.
                    foreach (var pos in newPositions)
                    {
                        // Built from the contract.
                        await localDB.InsertCarerPositionAsync(CarerPositionModel.FromContract(pos));
                    }
                    // Then updates.
                    foreach (var pos in modifiedPositions)
                    {
                        // Also built from the contract.
                        await localDB.UpdateCarerPositionAsync(CarerPositionModel.FromContract(pos));
                    }
                    // Then deletions by Id.
                    foreach (var d in deletedPositions)
                    {
                        // Deletes the position by Id.
                        await localDB.DeleteCarerPositionAsync(d.Id);
                    }

                    //Games
                    var remoteGames = profileConfigRemote.Games;
                    // Game rows skip global games on both sides; only non-global games are
                    // inserted, updated or removed here.
                    var localGames = await localDB.GetGamesAsync();
                    // New non-global games are built from the contract.
                    var newGames = remoteGames.Where(g => !g.IsGlobal && !localGames.Any(g2 => g2.Id == g.Id)).Select(ec => GameModel.FromContract(ec));
                    // Matched non-global games are updated from the contract.
                    var modifiedgames = remoteGames.Where(g => !g.IsGlobal && localGames.Any(g2 => g2.Id == g.Id)).Select(ec => GameModel.FromContract(ec));
                    // Local non-global games missing remotely are removed.
                    var removedGames = localGames.Where(g => !g.IsGlobal && !remoteGames.Any(rg => rg.Id == g.Id));

                    // A game's image is downloaded only when it has one.
                    foreach (var game in newGames)
                    {
                        // Row inserted first.
                        await localDB.InsertGameAsync(game);
                        // Image fetched only when present.
                        if (game.HasImage)
                        {
                            // Image fetched by game Id.
                            var gameData = await remoteDB.GetGameImageAsync(game.Id);
                            // Written without a null check.
                            await localDB.SetGameImageAsync(game.Id, gameData);
                        }
                    }

                    // Matched games are updated and their image is downloaded again.
                    foreach (var game in modifiedgames)
                    {
                        // Row updated.
                        await localDB.UpdateGameAsync(game);
                        // Image only when present.
                        if (game.HasImage)
                        {
                            // Same image fetch as for new games.
                            var gameData = await remoteDB.GetGameImageAsync(game.Id);
                            // Written as for new games.
                            await localDB.SetGameImageAsync(game.Id, gameData);
                        }
                    }

                    // Removals last.
                    foreach (var game in removedGames)
                    {
                        // Deletes the game by Id.
                        await localDB.DeleteGameAsync(game.Id);
                    }

                    // Profile-to-game links are built for every remote game, global ones included,
                    // and are keyed by profile id plus game id.
                    var remotePGames = remoteGames.Select(g => ProfileGameModel.FromContract(g, profile.ProfileId));
                    // Link rows for the current profile are read from localDB.
                    var localProfileGames = await localDB.GetProfileGamesRecordsAsync(currentProfileId.Value);
                    // Remote links with no matching local row are inserted.
                    var newPGames = remotePGames.Where(pg => !localProfileGames.Any(lpg => lpg.ProfileId == pg.ProfileId && lpg.GameId == pg.GameId));
                    // Remote links with a matching local row are updated.
                    var modifiedPGames = remotePGames.Where(pg => localProfileGames.Any(lpg => lpg.ProfileId == pg.ProfileId && lpg.GameId == pg.GameId));
                    // Global links are never removed here, even when the game is missing remotely.
                    var removedPGames = localProfileGames.Where(lpg => !lpg.IsGlobal && !remoteGames.Any(rg => rg.Id == lpg.GameId));

                    // Inserts first.
                    foreach (var pgame in newPGames)
                    {
                        // New link row written.
                        await localDB.InsertProfileGameAsync(pgame);
                    }
                    // Updates reuse the local row's Id; First always finds one because these links
                    // passed the same match in the filter.
                    foreach (var pgame in modifiedPGames)
                    {
                        // Assigned before saving so the existing row is updated.
                        pgame.Id = localProfileGames.First(lpg => lpg.ProfileId == pgame.ProfileId && lpg.GameId == pgame.GameId).Id;
                        // Existing link updated.
                        await localDB.UpdateProfileGameAsync(pgame);
                    }

                    // Deletions of non-global links missing remotely.
                    foreach (var pgame in removedPGames)
                    {
                        // Deletes by local link Id.
                        await localDB.DeleteProfileGameAsync(pgame.Id);
                    }

                    //Smart device apps
                    var remoteStreamSources = profileConfigRemote.StreamSources;
                    // Stream sources follow the same pattern as games: global sources are skipped
                    // for the source rows but linked per profile below.
                    var localStreamSources = await localDB.GetStreamSourcesAsync();
                    // New non-global sources are built from the contract.
                    var newStreamSources = remoteStreamSources.Where(rg => !rg.IsGlobal && !localStreamSources.Any(g2 => g2.Id == rg.Id)).Select(ec => StreamSourceModel.FromContract(ec));
                    // Matched non-global sources are updated from the contract.
                    var modifiedStreamSources = remoteStreamSources.Where(rg => !rg.IsGlobal && localStreamSources.Any(g2 => g2.Id == rg.Id)).Select(ec => StreamSourceModel.FromContract(ec));
                    // Local non-global sources missing remotely are removed.
                    var removedStreamSources = localStreamSources.Where(g => !g.IsGlobal && !remoteStreamSources.Any(rg => rg.Id == g.Id));

                    // Inserted with its image when it has one.
                    foreach (var streamSource in newStreamSources)
                    {
                        // Row inserted first.
                        await localDB.InsertStreamSourceAsync(streamSource);
                        // Image fetched only when present.
                        if (streamSource.HasImage)
                        {
                            // Image fetched by source Id.
                            var streamSourceData = await remoteDB.GetStreamSourceImageAsync(streamSource.Id);
                            // Written without a null check.
                            await localDB.SetStreamSourceImageAsync(streamSource.Id, streamSourceData);
                        }
                    }

                    // Updated and its image downloaded again.
                    foreach (var streamSource in modifiedStreamSources)
                    {
                        // Row updated.
                        await localDB.UpdateStreamSourceAsync(streamSource);
                        // Image only when present.
                        if (streamSource.HasImage)
                        {
                            // Same image fetch as for new sources.
                            var streamSourceData = await remoteDB.GetStreamSourceImageAsync(streamSource.Id);
                            // Written as for new sources.
                            await localDB.SetStreamSourceImageAsync(streamSource.Id, streamSourceData);
                        }
                    }

                    // Removals last.
                    foreach (var streamSource in removedStreamSources)
                    {
                        // Deletes by source Id.
                        await localDB.DeleteStreamSourceAsync(streamSource.Id);
                    }

                    // Links cover every remote source, global ones included, keyed by profile id
                    // plus source id.
                    var remoteProfileStreamSources = remoteStreamSources.Select(g => ProfileStreamSourceModel.FromContract(g, profile.ProfileId));
                    // Link rows for the current profile.
                    var localProfileStreamSources = await localDB.GetProfileStreamSourcesRecordsAsync(currentProfileId.Value);
                    // Unmatched remote links are inserted.
                    var newProfileStreamSources = remoteProfileStreamSources.Where(pg => !localProfileStreamSources.Any(lpg => lpg.ProfileId == pg.ProfileId && lpg.StreamSourceId == pg.StreamSourceId));
                    // Matched remote links are updated.
                    var modifiedProfileStreamSources = remoteProfileStreamSources.Where(pg => localProfileStreamSources.Any(lpg => lpg.ProfileId == pg.ProfileId && lpg.StreamSourceId == pg.StreamSourceId));
                    // Global links are kept even when missing remotely.
                    var removedProfileStreamSources = localProfileStreamSources.Where(lpg => !lpg.IsGlobal && !remoteStreamSources.Any(rg => rg.Id == lpg.StreamSourceId));

                    // Inserts first.
                    foreach (var pgame in newProfileStreamSources)
                    {
                        // New link row written.
                        await localDB.InsertProfileStreamSourceAsync(pgame);
                    }
                    // Updates take the local row's Id, which the filter above guarantees exists.
                    foreach (var streamSource in modifiedProfileStreamSources)
                    {
                        // Id set before saving so the existing row is updated.
                        streamSource.Id = localProfileStreamSources.First(lpg => lpg.ProfileId == streamSource.ProfileId && lpg.StreamSourceId == streamSource.StreamSourceId).Id;
                        // Existing link updated.
                        await localDB.UpdateProfileStreamSourceAsync(streamSource);
                    }

                    // Deletions last.
                    foreach (var streamSource in removedProfileStreamSources)
                    {
                        // Deletes the link by local Id.
                        await localDB.DeleteProfileStreamSourceAsync(streamSource.Id);
                    }

                    // The version is advanced only after every sub-step succeeded; an exception
                    // above keeps the old version so the whole set is fetched again.
                    localCache.ProfileConfigVersion = profileConfigRemote.ResultVersion;
                    // Stored both in the cache and in the profile row so both stay in step.
                    await localDB.UpdateProfileColumn(localCache.Id, "ProfileConfigVersion", profileConfigRemote.ResultVersion);
                }

                // Called on every sync, with or without a profile; the helper gets the same change
                // summary and profile cache.
                var scheduleChanges = await SyncRemoteEventScheduleChanges(changes, currentProfileId, localCache);
                // OR keeps an earlier true.
                profileChanges |= scheduleChanges;

                // Screen messages changed since the stored version are applied one by one.
                if (changes.ScreenMessageChanges && currentProfileId.HasValue)
                {
                    // Marked before the fetch.
                    profileChanges = true;
                    // Only messages newer than the stored version are returned.
                    var screenMessageChanges = await remoteDB.GetModifiedMessages(currentProfileId.Value, localCache.ScreenMessagesVersion);
                    // Each message is inserted, updated or deleted locally.
                    foreach (var curMsg in screenMessageChanges.items)
                    {
                        // Looked up within the current profile.
                        var localMsg = await localDB.SelectProfile(currentProfileId.Value).GetScreenMessageDetailsAsync(curMsg.Id);
                        // A message is kept only while it is linked to the current profile.
                        var hasProfile = curMsg.ProfileScreenMessages.Any(psm => psm.ProfileId == currentProfileId);
                        // An unlinked message is deleted whether or not it is stored: unknown and
                        // linked inserts, known and linked updates.
                        if (localMsg == null && hasProfile)
                        {
                            // First sighting of a linked message.
                            await localDB.InsertScreenMessageAsync(ScreenMessageModel.FromContract(curMsg));
                        }
                        else if (hasProfile)
                        {
                            //Update
                            await localDB.UpdateScreenMessageAsync(ScreenMessageModel.FromContract(curMsg));
                        }
                        else
                        {
                            //Delete
                            await localDB.DeleteScreenMessageAsync(curMsg.Id);
                        }
                    }
                    // Stored after all messages were applied.
                    localCache.ScreenMessagesVersion = screenMessageChanges.resultVersion;
                    // Persisted to the profile row as well.
                    await localDB.UpdateProfileColumn(localCache.Id, "ScreenMessagesVersion", screenMessageChanges.resultVersion);
                }

                // Gallery items changed since the stored version; deleted items unknown locally
                // are ignored.
                if (changes.GalleryImageChanges && currentProfileId.HasValue)
                {
                    // Marked before the fetch.
                    profileChanges = true;
                    // Only items newer than the stored version.
                    var galleryChanges = await remoteDB.GetModifiedGalleryImages(currentProfileId.Value, localCache.GalleryImagesVersion);
                    // Local items are read once before the loop and not refreshed during it.
                    var localItems = await localDB.SelectProfile(profileId).GetGalleryImagesAsync();
                    // Each changed item is compared with that list by Id.
                    foreach (var curItem in galleryChanges.items)
                    {
                        // Known item: delete or update.
                        if (localItems.Any(localItem => localItem.Id == curItem.Id))
                        {
                            // Deleted remotely, so removed locally.
                            if (curItem.Deleted)
                            {
                                // Deletes by item Id.
                                await localDB.DeleteGalleryImageAsync(curItem.Id);
                            }
                            else
                            {
                                // Metadata is updated; the thumbnail is downloaded only if its
                                // file is missing from storage.
                                await localDB.UpdateGalleryImageAsync(GalleryImageModel.FromContract(curItem, null));
                                // The thumbnail file name is the item Id plus the thumbnail
                                // suffix.
                                if (!FileStorage.GetInstance().ImageFileExisits(curItem.Id + MediaConverter.ThumbnailNameSuffix))
                                {
                                    // Downloaded only when the file is missing.
                                    var gkProfileThumb = await remoteDB.GetGalleryImageThumbnailDataAsync(curItem.Id);
                                    // The using block disposes the stream after it is written; a
                                    // null stream is skipped.
                                    using (var thumb = gkProfileThumb)
                                        if (thumb != null)
                                        {
                                            // Rewinds the stream so the write starts at the first
                                            // byte.
                                            thumb.Position = 0;
                                            // Thumbnail stored for the item.
                                            await localDB.SetGalleryImageThumbnailDataAsync(curItem.Id, thumb);
                                        }
                                }
                            }
                        }
                        else if (!curItem.Deleted)
                        {
                            // New items always get a thumbnail; the full image is downloaded only
                            // for the user's own profile.
                            await localDB.AddGalleryImageAsync(GalleryImageModel.FromContract(curItem, null));

                            // Full image only for the own profile.
                            if (Configuration.Current.IsCurrentOwnProfile(currentProfileId))
                            {
                                // Full image downloaded by item Id.
                                var gkIdItem = await remoteDB.GetGalleryImageDataAsync(curItem.Id);
                                // Disposed after writing; null skipped.
                                using (var item = gkIdItem)
                                    if (item != null)
                                        await localDB.SetGalleryImageDataAsync(curItem.Id, item);
                            }

                            // The thumbnail is fetched for every new item.
                            var gkIdThumb = await remoteDB.GetGalleryImageThumbnailDataAsync(curItem.Id);
                            // Disposed after the write.
                            using (var thumb = gkIdThumb)
                                if (thumb != null)
                                {
                                    // Rewound before writing, as above.
                                    thumb.Position = 0;
                                    // Thumbnail stored for the new item.
                                    await localDB.SetGalleryImageThumbnailDataAsync(curItem.Id, thumb);
                                }
                        }
                    }
                    // Stored after all items were applied.
                    localCache.GalleryImagesVersion = galleryChanges.resultVersion;
                    // Persisted to the profile row.
                    await localDB.UpdateProfileColumn(localCache.Id, "GalleryImagesVersion", galleryChanges.resultVersion);
                }

                // Info cards changed since the stored version; file data depends on
                // HasImageVersion and FileConverted.
                if (changes.InfoCardChanges && currentProfileId.HasValue)
                {
                    // Marked before the fetch.
                    profileChanges = true;

                    // Only cards newer than the stored version.
                    var infoCardChanges = await remoteDB.GetModifiedInfoCards(currentProfileId.Value, localCache.InfoCardsVersion);

                    // Local cards read once for matching by Id.
                    var localItems = await localDB.GetInfoCardsAsync(currentProfileId);
                    // Each card is applied by Id.
                    foreach (var curItem in infoCardChanges.items)
                    {
                        // Known card: delete or update.
                        if (localItems.Any(localItem => localItem.Id == curItem.Id))
                        {
                            // Deleted remotely, so removed locally.
                            if (curItem.Deleted)
                            {
                                // The delete receives the page file count when the card has an
                                // image version, else 0.
                                await localDB.DeleteInfoCardAsync(curItem.Id, curItem.HasImageVersion ? curItem.ImageVersionFilesCount : 0);
                            }
                            else
                            {
                                // Metadata updated before files are fetched.
                                await localDB.UpdateInfoCardAsync(DorveRex.Core.LocalModel.InfoCardModel.FromContract(curItem));
                                // Converted card with an image version: pages are fetched by
                                // index, so a count of 3 fetches indices 0, 1 and 2.
                                if (curItem.HasImageVersion && (curItem.FileConverted ?? false))
                                {
                                    // Indexed from 0 up to the page count minus one.
                                    for (int i = 0; i < curItem.ImageVersionFilesCount; i++)
                                    {
                                        // Page data fetched by card and index.
                                        var imageData = await remoteDB.GetInfoCardDataAsync(curItem.Id, i);
                                        // Missing pages are skipped.
                                        if (imageData != null)
                                            await localDB.SetInfoCardDataAsync(curItem.Id, imageData, i);
                                    }
                                }
                                else if (curItem.FileConverted ?? false)
                                {
                                    // Converted card without image version: a single file fetched
                                    // with a null index. An unconverted card gets no file data.
                                    var imageData = await remoteDB.GetInfoCardDataAsync(curItem.Id, null);
                                    // A null file is skipped.
                                    if (imageData != null)
                                        await localDB.SetInfoCardDataAsync(curItem.Id, imageData, null);
                                }
                            }
                        }
                        else if (!curItem.Deleted)
                        {
                            // Unknown and not deleted: added, then files fetched with the same
                            // rules as for updates.
                            await localDB.AddInfoCardAsync(DorveRex.Core.LocalModel.InfoCardModel.FromContract(curItem));
                            // Paged files by index.
                            if (curItem.HasImageVersion && (curItem.FileConverted ?? false))
                            {
                                // Indices 0 up to count minus one.
                                for (int i = 0; i < curItem.ImageVersionFilesCount; i++)
                                {
                                    // Page data fetched by index.
                                    var imageData = await remoteDB.GetInfoCardDataAsync(curItem.Id, i);
                                    // Missing pages skipped.
                                    if (imageData != null)
                                        await localDB.SetInfoCardDataAsync(curItem.Id, imageData, i);
                                }
                            }
                            else if (curItem.FileConverted ?? false)
                            {
                                // Single file with a null index.
                                var imageData = await remoteDB.GetInfoCardDataAsync(curItem.Id, null);
                                // A null file is skipped.
                                if (imageData != null)
                                    await localDB.SetInfoCardDataAsync(curItem.Id, imageData, null);
                            }
                        }
                    }
                    // Stored after all cards were applied.
                    localCache.InfoCardsVersion = infoCardChanges.resultVersion;
                    // Persisted to the profile row.
                    await localDB.UpdateProfileColumn(localCache.Id, "InfoCardsVersion", infoCardChanges.resultVersion);
                }

                // True when any section above ran or the schedule or gallery helpers reported
                // changes.
                return profileChanges;
            }
            catch (Exception ex)
            {
                // Only web errors with a status get special handling; all others are rethrown
                // untouched.
                if (ex is WebExceptionWithStatus webException)
                {
                    // The server reports that the selected profile no longer exists.
                    if (webException.ErrorData == JaltaLin.Contracts.ResponseErrorUserData.ProfileDoesNotExist)
                    {
                        // Display-only devices log the profile out.
                        if (Configuration.Current.DisplayOnly)
                        {
                            // Logs out the profile given to this call.
                            LogOutProfile(currentProfileId);
                        }
                        else
                        {
                            // Other devices clear the current profile, go back to the profile list
                            // and show an error toast.
                            dbState.CurrentProfileId = null;
                            // Navigation back to the profiles list.
                            ApplicationController.viewLoader.PopToProfilesList();
                            // Toast with the not-found message; 3000 is passed as the duration.
                            Dependentor.UserDialogs.GlobalInstance.ErrorToast(AppResources.Error404Message, 3000);
                        }
                    }
                    else if (webException.StatusCode == HttpStatusCode.Forbidden)
                    {
                        // A forbidden response logs out the profile as well.
                        LogOutProfile(currentProfileId);
                    }
                }
                // Rethrow keeps the original stack trace for the caller.
                throw;
            }
        }
    }
}
