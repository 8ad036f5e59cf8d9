/*
 * Combines several per-profile database services, kept in a dictionary keyed by profile Guid,
 * behind one set of user, global, video-signalling and multi-profile interfaces. Each call is
 * handled in one of three ways: passed to the primary sub-service held in firstSubDB, routed to
 * the sub-service found by profile id or user id, or run on every sub-service in turn, with list
 * results joined by MergeSubRecords. Profiles come in through the constructor and AddUserProfile,
 * whose DataHasChanged events are re-raised from this object. The dictionary and the primary
 * reference are the shared state; MultiUserProfileID and MultiPermissionRepository read them live
 * rather than copying them.
 */
using Cyvimex.Common.Video.Interfaces;
using DorveRex.Core.LocalModel;
using DorveRex.Core.LocalModel.ToDoTasks;
using DorveRex.Core.Utility;
using JaltaLin.API.Contracts.ToDoTask;
using JaltaLin.Contracts;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace DorveRex.Core.DBWrappper
{
    public class MultiUserService : IDBUserService, IDBGlobalService, IDBVideoSignallingService, IDBMultiProfileService, IDBSynchronizable
    {
        /// <summary>
        /// Maps each profile's ProfileId to its service as returned by AsMultiProfile; enumeration
        /// order of Values decides the order of fan-out calls and of merged results.
        /// </summary>
        private Dictionary<Guid, IDBMultiProfileService> subDBs = new Dictionary<Guid, IDBMultiProfileService>();
        /// <summary>
        /// Primary sub-service; CountryCode, OrganizationUser and most single-target calls read
        /// from it. It is set from the dictionary's values and is changed only by RemoveUserProfile
        /// and SetFirstUserProfile.
        /// </summary>
        private IDBMultiProfileService firstSubDB;
        /// <summary>
        /// Created once in the constructor with a back-reference to this instance, so its values
        /// follow later changes to subDBs and firstSubDB.
        /// </summary>
        private MultiUserProfileID multiUserProfileID;

        /// <summary>
        /// Comes from the primary only, so it changes when SetFirstUserProfile or RemoveUserProfile
        /// replaces the primary.
        /// </summary>
        public Guid UserId => firstSubDB.UserId;

        public string CountryCode => firstSubDB.CountryCode;

        public bool OrganizationUser => firstSubDB.OrganizationUser;

        /// <summary>
        /// Flattens the accounts of every sub-service in dictionary order; an account shared by two
        /// profiles appears twice.
        /// </summary>
        public List<string> VideoAccounts => subDBs.Values.SelectMany(db => db.VideoAccounts).ToList();

        /// <summary>
        /// Unlike the other primary-based properties, this one yields false instead of throwing
        /// when no primary is set.
        /// </summary>
        public bool UsingDeviceUser => firstSubDB?.UsingDeviceUser ?? false;

        /// <summary>
        /// Re-raised with the sub-service's own sender and args, so handlers see which profile's
        /// data changed rather than this object.
        /// </summary>
        public event EventHandler DataHasChanged;

        /// <summary>
        /// True from two registered profiles upward; a fresh instance holds one and reports false.
        /// </summary>
        public bool HasMultipleProfiles => subDBs.Count() > 1;

        /// <summary>
        /// The given service becomes both the only dictionary entry and the primary, so the
        /// instance is never created empty.
        /// </summary>
        public MultiUserService(IDBSingleProfileService firstDB)
        {
            subDBs = new Dictionary<Guid, IDBMultiProfileService>();
            firstSubDB = firstDB.AsMultiProfile();
            subDBs.Add(firstDB.ProfileId, firstSubDB);
            multiUserProfileID = new MultiUserProfileID() { service = this };
            // A delegate rather than the dictionary itself is passed, so the repository reads the
            // current set of profiles each time, including ones added or removed later.
            PermissionRepository = new MultiPermissionRepository(() => subDBs);
            // Forwards the first profile's change notifications; AddUserProfile does the same for
            // each later profile.
            firstDB.DataHasChanged += (s, e) => DataHasChanged?.Invoke(s, e);
        }

        /// <summary>
        /// Removes by ProfileId; an id not in the dictionary leaves everything unchanged. Returns
        /// this so calls can be chained.
        /// </summary>
        public IDBMultiProfileService RemoveUserProfile(IDBSingleProfileService dbToRemove)
        {
            if (subDBs.ContainsKey(dbToRemove.ProfileId))
            {
                subDBs.Remove(dbToRemove.ProfileId);
                // The primary is matched by its ProfileID.SingleId, so removing any other profile
                // keeps the current primary.
                if (firstSubDB.ProfileID.SingleId == dbToRemove.ProfileId)
                {
                    // The next primary is whichever entry the dictionary enumerates first. If the
                    // removed profile was the last one, First() throws InvalidOperationException
                    // after the entry is already gone.
                    firstSubDB = subDBs.Values.First();
                }
            }

            return this;
        }

        /// <summary>
        /// Makes an already registered profile primary, reusing the stored wrapper rather than
        /// wrapping the argument again. An unregistered profile is ignored without error.
        /// </summary>
        public IDBMultiProfileService SetFirstUserProfile(IDBSingleProfileService dbToSet)
        {
            if (subDBs.ContainsKey(dbToSet.ProfileId))
            {
                firstSubDB = subDBs[dbToSet.ProfileId];
            }

            return this;
        }

        /// <summary>
        /// A ProfileId already present is skipped entirely, so its event is never subscribed twice.
        /// Adding never changes the primary.
        /// </summary>
        public IDBMultiProfileService AddUserProfile(IDBSingleProfileService dbToAdd)
        {
            if (!subDBs.ContainsKey(dbToAdd.ProfileId))
            {
                subDBs.Add(dbToAdd.ProfileId, dbToAdd.AsMultiProfile());
                dbToAdd.DataHasChanged += (s, e) => DataHasChanged?.Invoke(s, e);
            }

            return this;
        }
        /// <summary>
        /// Calls listProvider on each sub-service one after another, awaiting each before the next,
        /// and concatenates results in dictionary order without removing duplicates. An exception
        /// from any provider ends the whole merge. Profiles must not be added or removed while a
        /// merge is pending, since changing the dictionary during the await breaks the running
        /// enumeration. Example: two profiles returning 3 and 2 items give 5 items, traced as
        /// "items.Count = 5, subDBs.Count = 2".
        /// </summary>
        protected async Task<IEnumerable<T>> MergeSubRecords<T>(Func<IDBMultiProfileService, Task<IEnumerable<T>>> listProvider)
        {
            List<T> items = new List<T>();
            foreach (var service in subDBs.Values)
            {
                items.AddRange(await listProvider(service));
            }
            Trace.WriteLine($"MergeSubRecords items.Count = {items.Count}, subDBs.Count = {subDBs.Count}");
            return items;
        }
        /// <summary>
        /// Returns the first sub-service in dictionary order whose UserId matches, or null when
        /// none does, in which case callers that dereference the result throw
        /// NullReferenceException. When several profiles belong to one user, as with calls passing
        /// this.UserId, the first match handles the call even if it is not firstSubDB.
        /// </summary>
        internal IDBUserService GetDBServiceForUser(Guid userId)
        {
            return subDBs.Values.FirstOrDefault(db => db.UserId == userId);
        }
        /// <summary>
        /// Only sub-services that implement IDBSynchronizable are started; others are skipped
        /// without notice.
        /// </summary>
        public void StartSynchronization()
        {
            foreach (var subDb in subDBs.Values)
            {
                if (subDb is IDBSynchronizable syncDb)
                {
                    syncDb.StartSynchronization();
                }
            }
        }

        /// <summary>
        /// Syncs are awaited one at a time, so a failing sub-service stops the ones after it.
        /// </summary>
        public async Task ForceSync()
        {
            foreach (var service in subDBs.Values)
            {
                if (service is IDBSynchronizable syncService)
                {
                    await syncService.ForceSync();
                }
            }
        }
        #region IDBGlobalService
        public Task<IDBUserService> AuthenticateUserAsync(string login, string password, string otp, Guid? organizationId)
        {
            throw new NotImplementedException();
        }
        public Task<IDBUserService> AuthenticateUserAsync(string login, string PIN, Guid? organizationId)
        {
            throw new NotImplementedException();
        }
        public Task<IDBUserService> AuthenticateUserAsync(string externalCode, Guid? organizationId)
        {
            throw new NotImplementedException();
        }

        public bool CheckRefreshToken()
        {
            throw new NotImplementedException();
        }

        public IDBUserService AutoAuthenticateAsync(UserLogin data)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Registration, password reset and forgotten password go to the primary alone.
        /// </summary>
        public Task RegisterInvitedUser(string email, string password, string displayName, string phoneNumber, string token, string preferredLanguage, string promoCode)
        {
            return ((IDBGlobalService)firstSubDB).RegisterInvitedUser(email, password, displayName, phoneNumber, token, preferredLanguage, promoCode);
        }

        public Task RegisterUser(string email, string password, string displayName, string phoneNumber, string preferredLanguage, string promoCode)
        {
            return ((IDBGlobalService)firstSubDB).RegisterUser(email, password, displayName, phoneNumber, preferredLanguage, promoCode);
        }

        public Task ResetForgottenPassword(JaltaLin.Contracts.ResetPasswordBindingModel model)
        {
            return ((IDBGlobalService)firstSubDB).ResetForgottenPassword(model);
        }

        public Task ForgottenPassword(string email)
        {
            return ((IDBGlobalService)firstSubDB).ForgottenPassword(email);
        }

        public Task<UserDeviceConfig> GetDeviceConfig()
        {
            return ((IDBUserService)firstSubDB).GetDeviceConfig();
        }

        public Task<OrganizationConfigModel> GetOrganizationConfig()
        {
            return ((IDBUserService)firstSubDB).GetOrganizationConfig();
        }

        /// <summary>
        /// The registration id is threaded through the sub-services: each receives the result of
        /// the one before, and the last result is returned. Example: starting from null, profile A
        /// returns r1, B is called with r1 and its answer becomes the result. With no sub-services
        /// the input is returned unchanged.
        /// </summary>
        public async Task<string> PNGetRegistration(string handle, string platform, string existingRegistrationId)
        {
            foreach (var subdb in subDBs.Values)
            {
                existingRegistrationId = await ((IDBUserService)subdb).PNGetRegistration(handle, platform, existingRegistrationId);
            }

            return existingRegistrationId;
        }

        /// <summary>
        /// Every sub-service is called, and the result is true if any of them returns true.
        /// Example: false then true gives true. An empty dictionary yields true from the initial
        /// Count &lt; 1 test.
        /// </summary>
        public async Task<bool> PNUnregistration(string registrationId, string platform)
        {
            bool result = subDBs.Count < 1;
            foreach (var subdb in subDBs.Values)
            {
                result |= await ((IDBUserService)subdb).PNUnregistration(registrationId, platform);
            }

            return result;
        }

        /// <summary>
        /// Clears registrations on every profile in turn with the same handle and platform.
        /// </summary>
        public async Task PNClearRegistrations(string handle, string platform)
        {
            foreach (var subdb in subDBs.Values)
            {
                await ((IDBUserService)subdb).PNClearRegistrations(handle, platform);
            }
        }

        /// <summary>
        /// Applies the same language to every profile in turn.
        /// </summary>
        public async Task SetCurrentUserLanguage(string userPreferredLanguage)
        {
            foreach (var subdb in subDBs.Values)
            {
                await ((IDBUserService)subdb).SetCurrentUserLanguage(userPreferredLanguage);
            }
        }

        /// <summary>
        /// Looks up by the profile's Id, sharing the Guid overload's behaviour.
        /// </summary>
        public IDBSingleProfileService SelectProfile(SingleProfile profile)
        {
            return SelectProfile(profile.Id);
        }

        /// <summary>
        /// An unknown profile id returns null; a known one delegates to that sub-service's
        /// SelectProfile with the same id.
        /// </summary>
        public IDBSingleProfileService SelectProfile(Guid profileId)
        {
            subDBs.TryGetValue(profileId, out var profile);
            return profile == null ? null : ((IDBUserService)profile).SelectProfile(profileId);
        }

        public IDBMultiProfileService SelectProfile(ProfileID profileId)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region IDBUserService
        /// <summary>
        /// Assigned once in the constructor.
        /// </summary>
        public IPermissionRepository PermissionRepository { get; private set; }
        public Task ChangePassword(string oldPassword, string newPassword)
        {
            return ((IDBUserService)firstSubDB).ChangePassword(oldPassword, newPassword);
        }

        public Task CreateProfileForCurrentUser(ProfileModel profile, string userDisplayNameForProfile, string profileConsentLanguage)
        {
            return ((IDBUserService)firstSubDB).CreateProfileForCurrentUser(profile, userDisplayNameForProfile, profileConsentLanguage);
        }

        public Task DeleteInOut(Guid id)
        {
            throw new NotImplementedException();
        }

        public Task<ScheduledAttendanceContract> GetAttendance(DateTime checkingDateTime, Guid? locationId, int type)
        {
            throw new NotImplementedException();
        }

        public Task<IEnumerable<LocationModel>> GetAttendanceLocations()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Routed by the caller's userId, so an id belonging to no registered profile throws
        /// NullReferenceException here.
        /// </summary>
        public Task<Stream> GetCallerImageAsync(Guid userId, string videoAccount)
        {
            return GetDBServiceForUser(userId).GetCallerImageAsync(userId, videoAccount);
        }

        public Task<string> GetCallerNameAsync(Guid userId, string videoAccount)
        {
            return GetDBServiceForUser(userId).GetCallerNameAsync(userId, videoAccount);
        }

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for an unregistered profile id.
        /// </summary>
        public Task VideoCall(Guid profileId)
        {
            var profile = subDBs[profileId];
            return ((IDBUserService)profile).VideoCall(profileId);
        }
        public Task<bool> CanVideoCall(Guid profileId)
        {
            var profile = subDBs[profileId];
            return ((IDBUserService)profile).CanVideoCall(profileId);
        }

        /// <summary>
        /// Every profile is marked online in turn.
        /// </summary>
        public async Task PostVideoOnline(string platform)
        {
            foreach (var subdb in subDBs.Values)
            {
                await ((IDBUserService)subdb).PostVideoOnline(platform);
            }
        }

        /// <summary>
        /// Nothing is sent unless the primary reports a logged-in state; otherwise each profile is
        /// marked offline in turn.
        /// </summary>
        public async Task PostVideoOffline()
        {
            if (IsLoggedIn())
            {
                foreach (var subdb in subDBs.Values)
                {
                    await ((IDBUserService)subdb).PostVideoOffline();
                }
            }
        }

        /// <summary>
        /// Each sub-service is sent its own SingleId, falling back to the given profileId only when
        /// its ProfileID is null. Only the users lists are merged into the new contract; its other
        /// members keep their defaults. Example: profiles reporting 2 and 1 users give a contract
        /// with 3 users.
        /// </summary>
        public async Task<UserStatusContract> PostDeviceOnlineStatus(Guid profileId, string platform, bool isActive, bool resetSerialNumber = false, bool fromBackgroundService = false)
        {
            UserStatusContract result = new UserStatusContract();

            result.users = await MergeSubRecords(async srvc => (await ((IDBUserService)srvc).PostDeviceOnlineStatus(srvc.ProfileID?.SingleId ?? profileId, platform, isActive, resetSerialNumber, fromBackgroundService)).users);

            return result;
        }

        /// <summary>
        /// Status lookups and all video signalling below go to the primary, whatever profile the
        /// video account belongs to.
        /// </summary>
        public Task<UserStatusContract> GetProfileStatus(string profileVideoAccount, string platform)
        {
            return ((IDBUserService)firstSubDB).GetProfileStatus(profileVideoAccount, platform);
        }

        public Task<VideoConferenceStartCallContract> VideoSignalStartCall(string videoAccount, string conferenceId, string supportedVideoProvider, Guid? organizationUserId = default)
        {
            return firstSubDB.VideoSignalStartCall(videoAccount, conferenceId, supportedVideoProvider, organizationUserId);
        }

        public Task VideoSignalReject(string videoAccount, string conferenceId)
        {
            return firstSubDB.VideoSignalReject(videoAccount, conferenceId);
        }

        public Task VideoSignalUserHangUp(string videoAccount, string conferenceId)
        {
            return firstSubDB.VideoSignalUserHangUp(videoAccount, conferenceId);
        }

        public Task VideoSignalUserCancel(string videoAccount, string conferenceId)
        {
            return firstSubDB.VideoSignalUserCancel(videoAccount, conferenceId);
        }

        public Task VideoSignalNoAnswer(string videoAccount, string conferenceId)
        {
            return firstSubDB.VideoSignalNoAnswer(videoAccount, conferenceId);
        }

        public Task VideoSignalUserReject(string videoAccount, string conferenceId)
        {
            return firstSubDB.VideoSignalUserReject(videoAccount, conferenceId);
        }

        public Task VideoSignalUserRejectPermission(string videoAccount, string conferenceId)
        {
            return firstSubDB.VideoSignalUserRejectPermission(videoAccount, conferenceId);
        }

        public Task VideoSignalAuthFailed(string videoAccount, string conferenceId)
        {
            return firstSubDB.VideoSignalAuthFailed(videoAccount, conferenceId);
        }

        public Task VideoSignalAuthFailedTimeout(string videoAccount, string conferenceId)
        {
            return firstSubDB.VideoSignalAuthFailedTimeout(videoAccount, conferenceId);
        }

        public Task VideoSignalLogAuthFailed(string toVideoAccount, string conferenceId, VideoAuthenticationLevels videoAuthenticationLevel)
        {
            return firstSubDB.VideoSignalLogAuthFailed(toVideoAccount, conferenceId, videoAuthenticationLevel);
        }

        public Task VideoSignalLogAuthSucceeded(string toVideoAccount, string conferenceId, VideoAuthenticationLevels videoAuthenticationLevel)
        {
            return firstSubDB.VideoSignalLogAuthSucceeded(toVideoAccount, conferenceId, videoAuthenticationLevel);
        }

        public Task VideoSignalFallBackVerification(string toVideoAccount, string conferenceId)
        {
            return firstSubDB.VideoSignalFallBackVerification(toVideoAccount, conferenceId);
        }

        public Task VideoSignalProviderNotSupported(string callWith, string conferenceId, bool isVideoProviderDeprecated, IEnumerable<string> requestedVideoProviderNames)
        {
            return firstSubDB.VideoSignalProviderNotSupported(callWith, conferenceId, isVideoProviderDeprecated, requestedVideoProviderNames);
        }

        public Task VideoSignalRequiredAuthImageMissing(string callWith, string conferenceId)
        {
            return firstSubDB.VideoSignalRequiredAuthImageMissing(callWith, conferenceId);
        }

        public Task VideoSignalRejectBusy(string videoAccount, string conferenceId)
        {
            return firstSubDB.VideoSignalRejectBusy(videoAccount, conferenceId);
        }

        public Task VideoSignalCallEnded(string toVideoAccount, string conferenceId)
        {
            return firstSubDB.VideoSignalCallEnded(toVideoAccount, conferenceId);
        }

        public Task VideoSignalCallFailed(string toVideoAccount, string conferenceId)
        {
            return firstSubDB.VideoSignalCallFailed(toVideoAccount, conferenceId);
        }

        public Task VideoSignalCallConnected(string toVideoAccount, string conferenceId)
        {
            return firstSubDB.VideoSignalCallConnected(toVideoAccount, conferenceId);
        }

        /// <summary>
        /// Unlike the other signalling calls, the answer is routed by userId, so an unregistered
        /// user throws NullReferenceException.
        /// </summary>
        public Task<VideoConferenceAuthConrtact> VideoSignalCallAnswered(Guid userId, string toVideoAccount, string conferenceId, bool authenticating, string acceptedVideoProviderName = "Vidyo")
        {
            return GetDBServiceForUser(userId).VideoSignalCallAnswered(userId, toVideoAccount, conferenceId, authenticating, acceptedVideoProviderName);
        }

        /// <summary>
        /// Joins carer positions from all profiles; duplicates across profiles are kept.
        /// </summary>
        public Task<IEnumerable<CarerPositionModel>> GetCarerPositionsAsync()
        {
            return MergeSubRecords(async (srvc) => await ((IDBUserService)srvc).GetCarerPositionsAsync());
        }
        /// <summary>
        /// Routed to the first sub-service belonging to the primary's user; the page arguments go
        /// to that one service only.
        /// </summary>
        public Task<IEnumerable<CommunicationLogModel>> GetOrgCommunicationLogs(int pageNo = 0, int pageSize = 0, Guid? tagId = default(Guid?), Guid? locationId = default(Guid?), Guid? profileTagId = default(Guid?), bool? isImportant = default(bool?), string remarks = null, DateTime? from = default(DateTime?), DateTime? to = default(DateTime?)) => GetDBServiceForUser(UserId).GetOrgCommunicationLogs(pageNo, pageSize, tagId, locationId, profileTagId, isImportant, remarks, from, to);

        public Task<IEnumerable<CommunicationLogTextModel>> GetCommunicationLogTexts()
        {
            return MergeSubRecords(async (srvc) => await ((IDBUserService)srvc).GetCommunicationLogTexts());
        }

        /// <summary>
        /// Current-user data comes from the first sub-service sharing the primary's UserId.
        /// </summary>
        public Task<CarerModel> GetCurrentUser() => GetDBServiceForUser(UserId).GetCurrentUser();

        public Task<Stream> GetCurrentUserImage() => GetDBServiceForUser(UserId).GetCurrentUserImage();

        public Task<IEnumerable<LicenceModel>> GetLicences() => GetDBServiceForUser(UserId).GetLicences();

        /// <summary>
        /// The same permission name is queried on every profile and the locations are joined, so a
        /// location shared by two profiles appears twice.
        /// </summary>
        public Task<IEnumerable<LocationModel>> GetLocationsForPermission(string permission)
        {
            return MergeSubRecords(async (srvc) => await ((IDBUserService)srvc).GetLocationsForPermission(permission));
        }

        public Task<IEnumerable<LocationModel>> GetLocationsForUserRoles() => GetDBServiceForUser(UserId).GetLocationsForUserRoles();

        public Task<IEnumerable<ProfileOnlineInfoModel>> GetOnlineProfiles()
        {
            return MergeSubRecords(async (srvc) => await ((IDBUserService)srvc).GetOnlineProfiles());
        }

        public Task<OrganizationEventInfoModel> GetOrganizationEventInfo(Guid eventScheduleId, DateTime eventDate, bool includeProfileEventInfos) => throw new NotImplementedException();

        public Task<IEnumerable<EventInfoTaskContract>> GetEventInfoTasksAsync(Guid eventScheduleId, DateTime eventDate, Guid? profileId) => GetDBServiceForUser(UserId).GetEventInfoTasksAsync(eventScheduleId, eventDate, profileId);

        public Task UpdateEventInfoTasks(Guid id, EventInfoContract eventInfoContract, Guid? profileId) => GetDBServiceForUser(UserId).UpdateEventInfoTasks(id, eventInfoContract, profileId);

        public Task<IEnumerable<EventModel>> GetOrganizationEvents(DateTime from, DateTime to, bool includeCarers, bool includeProfiles, bool includeProfileEvents) => throw new NotImplementedException();

        public Task<Stream> GetOrganizationGalleryImageDataAsync(Guid imageId) => throw new NotImplementedException();

        public Task<IEnumerable<OrganizationGalleryImageModel>> GetOrganizationGalleryImagesAsync()
        {
            return MergeSubRecords(async (srvc) => await srvc.GetOrganizationGalleryImagesAsync());
        }

        public Task<IEnumerable<OrganizationUserModel>> GetOrganizationUsers() => throw new NotImplementedException();

        /// <summary>
        /// Throws KeyNotFoundException when the profile id is not registered.
        /// </summary>
        public Task<ProfileModel> GetProfileAsync(Guid profileId)
        {
            var profile = subDBs[profileId];
            return ((IDBUserService)profile).GetProfileAsync(profileId);
        }

        /// <summary>
        /// Each profile service returns its own profiles and the lists are joined in dictionary
        /// order.
        /// </summary>
        public Task<IEnumerable<ProfileModel>> GetProfilesAsync()
        {
            return MergeSubRecords(async (srvc) => await ((IDBUserService)srvc).GetProfilesAsync());
        }

        public Task<IEnumerable<ProfileModel>> GetLinkedProfilesWorksiteUser()
        {
            return MergeSubRecords(async (srvc) => await ((IDBUserService)srvc).GetLinkedProfilesWorksiteUser());
        }

        public Task<IEnumerable<ProfileWithPermissionsContract>> GetProfilesWithPermissionAsync()
        {
            return MergeSubRecords(async (srvc) => await ((IDBUserService)srvc).GetProfilesWithPermissionAsync());
        }
        public Task<IEnumerable<ProgramContract>> GetPrograms() => throw new NotImplementedException();
        /// <summary>
        /// With a profile id, SelectProfile picks that profile's service; an unknown id makes it
        /// null and the call throws NullReferenceException. Without one, all profiles are queried
        /// and tags are deduplicated by Id, keeping the first seen. Example: A returns tags 1 and
        /// 2, B returns 2 and 3, giving 1, 2, 3 with tag 2 taken from A.
        /// </summary>
        public async Task<IEnumerable<TagModel>> GetTagsAsync(Guid? profileId)
        {
            if (profileId.HasValue)
            {
                return await ((IDBUserService)SelectProfile(profileId.Value)).GetTagsAsync(profileId);
            }
            return (await MergeSubRecords(async (srvc) => await ((IDBUserService)srvc).GetTagsAsync(profileId))).GroupBy(t => t.Id).Select(t => t.First());
        }

        public Task<IEnumerable<TagModel>> GetOrganizationTagsAsync() => GetDBServiceForUser(UserId).GetOrganizationTagsAsync();

        /// <summary>
        /// Routed by the given userId rather than the primary's.
        /// </summary>
        public Task<IEnumerable<string>> GetUserGlobalPermissions(Guid userId) => GetDBServiceForUser(userId).GetUserGlobalPermissions(userId);

        public Task<IEnumerable<ProfileUserInfoContract>> GetUserProfileNames() => throw new NotImplementedException();
        /// <summary>
        /// Login state is taken from the primary only; PostVideoOffline depends on it.
        /// </summary>
        public bool IsLoggedIn()
        {
            return ((IDBGlobalService)firstSubDB).IsLoggedIn();
        }

        /// <summary>
        /// Every sub-service is logged out in turn, each called with deleteLocalDBFile set to true;
        /// an exception stops the ones after it.
        /// </summary>
        public async Task Logout(bool deleteLocalDBFile = true)
        {
            foreach (var subdb in subDBs.Values)
            {
                await ((IDBUserService)subdb).Logout(true);
            }
        }
        public Task PutInOut(InOutOccurenceContract contract) => throw new NotImplementedException();

        public Task<IDBUserService> RegisterDevice(string deviceId) => throw new NotImplementedException();
        public Task<DbUserServiceWithProfile> RegisterDeviceByCode(string deviceUserId, string code) => throw new NotImplementedException();
        public Task<IDBUserService> RegisterDeviceForProfile(string deviceUserId, Guid profileId) => throw new NotImplementedException();

        /// <summary>
        /// Display setup codes, feedback and test messages go through the primary.
        /// </summary>
        public Task<Guid> GetMyProfile(string displaySetupCode)
        {
            return ((IDBUserService)firstSubDB).GetMyProfile(displaySetupCode);
        }

        public Task SendCommunicationLogUserFeedback(string userMessage, string groupName = null)
        {
            return ((IDBUserService)firstSubDB).SendCommunicationLogUserFeedback(userMessage, groupName);
        }

        public Task SendTestEmail(string email)
        {
            return ((IDBUserService)firstSubDB).SendTestEmail(email);
        }

        public Task SendTestSMS(string phoneNumber)
        {
            return ((IDBUserService)firstSubDB).SendTestSMS(phoneNumber);
        }

        /// <summary>
        /// A null profileId uses the primary; a given id must be registered or the indexer throws
        /// KeyNotFoundException. The original profileId, null included, is passed on.
        /// </summary>
        public Task SetEventImageAsync(Guid? profileId, Guid imageId, Stream imageData)
        {
            var profile = firstSubDB;
            if (profileId != null)
                profile = subDBs[(Guid)profileId];

            return ((IDBUserService)profile).SetEventImageAsync(profileId, imageId, imageData);
        }

        public Task SetPIN(string oldPassword, string newPIN) => throw new NotImplementedException();

        public Task SetPINWithCode(string authCode, string newPIN) => throw new NotSupportedException();

        public Task SetupPINDevice() => throw new NotImplementedException();

        public Task EnablePINLoginForDevice(bool enable) => throw new NotSupportedException();

        public Task SetUserImageDataAsync(Stream imageStream) => throw new NotImplementedException();

        public Task UpdateCurrentUser(CarerModel carer) => throw new NotImplementedException();

        public Task UpdateOrganizationEventInfo(OrganizationEventInfoModel eventInfoModel) => throw new NotImplementedException();

        public Task UpdateOrganizationEventInfoForAllProfiles(OrganizationEventInfoModel eventInfoModel, EventStatuses done) => throw new NotImplementedException();

        public Task UpdateOrganizationEventInfoForProfiles(OrganizationEventInfoModel eventInfoModel) => throw new NotImplementedException();
        /// <summary>
        /// Consent checks and updates for any profile id are handled by the primary.
        /// </summary>
        public Task<bool> IsProfileConsentAccepted(Guid profileId)
        {
            return ((IDBUserService)firstSubDB).IsProfileConsentAccepted(profileId);
        }

        public Task SetProfileConsentAccepeted(Guid profileId, string language)
        {
            return ((IDBUserService)firstSubDB).SetProfileConsentAccepeted(profileId, language);
        }

        public Task SetProfileParentConsentAccepeted(Guid profileId, string language, Guid parentUserId)
        {
            return ((IDBUserService)firstSubDB).SetProfileParentConsentAccepeted(profileId, language, parentUserId);
        }

        public Task SendProfileConsentInfo(Guid profileId, string email, string phoneNumber, string userName)
        {
            return ((IDBUserService)firstSubDB).SendProfileConsentInfo(profileId, email, phoneNumber, userName);
        }

        public Task SendProfileConsentToParent(Guid profileId, string parentEmail, string profileName)
        {
            return ((IDBUserService)firstSubDB).SendProfileConsentToParent(profileId, parentEmail, profileName);
        }

        public Task<bool> IsUserConsentAccepted()
        {
            return ((IDBUserService)firstSubDB).IsUserConsentAccepted();
        }

        public Task SetUserConsentAccepeted()
        {
            return ((IDBUserService)firstSubDB).SetUserConsentAccepeted();
        }

        /// <summary>
        /// Products are fetched through the primary even when a profileId is given.
        /// </summary>
        public Task<IEnumerable<ExternalProductModel>> GetProducts(string appReceipt, Guid? profileId)
        {
            return ((IDBUserService)firstSubDB).GetProducts(appReceipt, profileId);
        }

        /// <summary>
        /// Routed like SetEventImageAsync: a given id selects its sub-service and must be
        /// registered, null falls back to the primary.
        /// </summary>
        public Task PutSubscription(Guid? profileId, SubscriptionVerifyData subscriptionVerifyData, bool newInAppBillingClient)
        {
            if (profileId != null)
                return ((IDBUserService)this.subDBs[(Guid)profileId]).PutSubscription(profileId, subscriptionVerifyData, newInAppBillingClient);
            else
                return ((IDBUserService)this.firstSubDB).PutSubscription(profileId, subscriptionVerifyData, newInAppBillingClient);
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unregistered profile id.
        /// </summary>
        public Task<string> GetCurrentPurchaseId(Guid profileId)
        {
            return ((IDBUserService)subDBs[profileId]).GetCurrentPurchaseId(profileId);
        }

        /// <summary>
        /// Weather and game state are read and written through the primary only.
        /// </summary>
        public Task<IEnumerable<WeatherCityModel>> GetWeatherCities(string countryCode)
        {
            return ((IDBUserService)firstSubDB).GetWeatherCities(countryCode);
        }

        public Task<IEnumerable<WeatherCountryModel>> GetWeatherCountries()
        {
            return ((IDBUserService)firstSubDB).GetWeatherCountries();
        }

        public Task<string> GetGameStateAsync(Guid gameId)
        {
            return ((IDBUserService)firstSubDB).GetGameStateAsync(gameId);
        }

        public Task UpdateGameStateAsync(Guid gameId, string gameState)
        {
            return ((IDBUserService)firstSubDB).UpdateGameStateAsync(gameId, gameState);
        }
        #endregion

        #region IDBMultiProfileService
        /// <summary>
        /// Always the same MultiUserProfileID instance, whose values follow the current profiles.
        /// </summary>
        public ProfileID ProfileID => multiUserProfileID;

        /// <summary>
        /// Uses the first entry in dictionary order, which need not be the primary; throws
        /// InvalidOperationException when no profiles are registered.
        /// </summary>
        public IDBSingleProfileService SelectDefaultSingleProfile()
        {
            return subDBs.Values.First().SelectDefaultSingleProfile();
        }

        /// <summary>
        /// Results carry their profile id through WithProfileId, so merged occurrences stay
        /// traceable to their profile.
        /// </summary>
        public Task<IEnumerable<WithProfileId<EventModel>>> GetAllCalendarOccurrencesAsync(DateTime timeFrom, DateTime timeTo, bool setProfile = true)
        {
            return MergeSubRecords(async (srvc) => await srvc.GetAllCalendarOccurrencesAsync(timeFrom, timeTo, setProfile));
        }

        /// <summary>
        /// The same profileId filter is passed to every sub-service.
        /// </summary>
        public Task<IEnumerable<ProfileCarerModel>> GetCarersAsync(Guid? profileId)
        {
            return MergeSubRecords(async (srvc) => await srvc.GetCarersAsync(profileId));
        }

        /// <summary>
        /// A single entry is looked up through the primary even when profileId names another
        /// profile.
        /// </summary>
        public Task<CommunicationLogModel> GetCommunicationLog(Guid profileId, Guid entryId)
        {
            return firstSubDB.GetCommunicationLog(profileId, entryId);
        }

        /// <summary>
        /// Paging is applied inside each sub-service before joining, so pageSize 10 with three
        /// profiles can return up to 30 entries, and pageNo advances every profile together.
        /// </summary>
        public Task<IEnumerable<CommunicationLogModel>> GetCommunicationLogs(int pageNo = 0, int pageSize = 0, Guid? tagId = default(Guid?), bool? isImportant = default(bool?), string remarks = null, DateTime? from = default(DateTime?), DateTime? to = default(DateTime?))
        {
            return MergeSubRecords(async (srvc) => await srvc.GetCommunicationLogs(pageNo, pageSize, tagId, isImportant, remarks, from, to));
        }

        public Task<Dictionary<Guid, List<string>>> GetAvailableCommLogImportantEntries(DateTime until)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Gallery images, games, stream sources, views, screen messages and visits below are all
        /// joined across every profile.
        /// </summary>
        public Task<IEnumerable<GalleryImageModel>> GetGalleryImagesAsync()
        {
            return MergeSubRecords(async (srvc) => await srvc.GetGalleryImagesAsync());
        }

        public Task<IEnumerable<WithProfileId<ProfileGameModel>>> GetProfileGamesAsync()
        {
            return MergeSubRecords(async (srvc) => await srvc.GetProfileGamesAsync());
        }

        public Task<IEnumerable<WithProfileId<ProfileStreamSourceModel>>> GetProfileStreamSourcesAsync()
        {
            return MergeSubRecords(async (srvc) => await srvc.GetProfileStreamSourcesAsync());
        }

        public Task<IEnumerable<ProfileViewModel>> GetProfileViewsAsync()
        {
            return MergeSubRecords(async (srvc) => await srvc.GetProfileViewsAsync());
        }

        public Task<IEnumerable<WithProfileId<ScreenMessageModel>>> GetScreenMessagesAsync(DateTime? timeFrom, DateTime? timeTo)
        {
            return MergeSubRecords(async (srvc) => await srvc.GetScreenMessagesAsync(timeFrom, timeTo));
        }

        public Task<IEnumerable<WithProfileId<VisitModel>>> GetVisits(DateTime timeFrom, DateTime timeTo)
        {
            return MergeSubRecords(async (srvc) => await srvc.GetVisits(timeFrom, timeTo));
        }
        #endregion

        #region IDBSingleProfileService
        /// <summary>
        /// Detaches the device from every profile in turn; a failure stops the ones after it.
        /// </summary>
        public async Task RemoveDeviceFromProfile()
        {
            foreach(var subDb in this.subDBs.Values)
            {
                await subDb.RemoveDeviceFromProfile();
            }
        }

        /// <summary>
        /// Event image data and display setup codes come from the primary.
        /// </summary>
        public Task<Stream> GetEventImageDataAsync(Guid imageId)
        {
            return ((IDBUserService)firstSubDB).GetEventImageDataAsync(imageId);
        }

        public Task<string> GetDisplaySetupCode(Guid profileId)
        {
            return firstSubDB.GetDisplaySetupCode(profileId);
        }

        public Task<bool> RequiresAuthenticationSetup(Guid? profileId) => throw new NotImplementedException();
        #endregion

        #region Organization events and tasks
        /// <summary>
        /// Organization schedule, event info, sounds and shared-profile counts are read through the
        /// primary.
        /// </summary>
        public Task<EventScheduleSegment> GetOrganizationEventScheduleDetailsAsync(Guid scheduleID)
        {
            return ((IDBUserService)firstSubDB).GetOrganizationEventScheduleDetailsAsync(scheduleID);
        }

        public Task<EventInfoModel> GetOrganizationEventInfoAsync(Guid eventScheduleId, DateTime eventDate)
        {
            return ((IDBUserService)firstSubDB).GetOrganizationEventInfoAsync(eventScheduleId, eventDate);
        }

        public Task<IEnumerable<EventSoundModel>> GetEventSoundsAsync(Guid? profileId)
        {
            return ((IDBUserService)firstSubDB).GetEventSoundsAsync(profileId);
        }

        public Task<int> GetNoOfSharedOrgProfiles(Guid eventScheduleId, DateTime eventDate)
        {
            return ((IDBUserService)firstSubDB).GetNoOfSharedOrgProfiles(eventScheduleId, eventDate);
        }

        /// <summary>
        /// To-do task calls go to the first sub-service whose UserId equals the primary's.
        /// </summary>
        public Task<IEnumerable<ToDoTaskWithAssignmentModel>> GetToDoTasksWithAssignment(Guid? profileId, DateTime? fromDate, DateTime? toDate, ToDoTaskQueryFilter filters)
            => GetDBServiceForUser(UserId).GetToDoTasksWithAssignment(profileId, fromDate, toDate, filters);

        public Task<ToDoTaskInfoModel> GetToDoTaskInfo(Guid? profileId, Guid taskInfoId)
            => GetDBServiceForUser(UserId).GetToDoTaskInfo(profileId, taskInfoId);

        public Task UpdateToDoTaskInfo(Guid? profileId, Guid taskInfoId, ToDoTaskInfoContract contract)
            => GetDBServiceForUser(UserId).UpdateToDoTaskInfo(profileId, taskInfoId, contract);

        public Task<AccountDeletionConflictContract> DeleteAccountPreviewConflict()
        {
            throw new System.NotImplementedException();
        }

        public Task DeleteMyAccount(string password)
        {
            throw new System.NotImplementedException();
        }

        public Task DeleteMyExternalAccount(string authCode)
        {
            throw new System.NotImplementedException();
        }

        public Task ValidateExternalAuthCode(string authCode)
        {
            throw new System.NotImplementedException();
        }
        #endregion

        #region Profile linking features
        public Task<IEnumerable<ProfileToLinkNotificationContract>> GetPendingProfilesToLink()
        {
            throw new System.NotImplementedException();
        }

        public Task DoNotShowProfileLinkNotificationAgain(int profileUserId)
        {
            throw new System.NotImplementedException();
        }

        public Task AddProfileToLinkedGroup(Guid profileToAddId, Guid? profileId = null)
        {
            throw new System.NotImplementedException();
        }

        public Task<IEnumerable<ProfileLinkOptionContract>> GetLinkedProfiles(Guid profileId)
        {
            throw new System.NotImplementedException();
        }

        public Task DeleteLinkedProfiles(Guid profileId)
        {
            throw new System.NotImplementedException();
        }

        public Task UpdateLinkedProfiles(Guid profileId, IEnumerable<Guid> subProfiles)
        {
            throw new System.NotImplementedException();
        }
        #endregion
        #region v.0.9.2
        /// <summary>
        /// Info cards and event image lists are joined across all profiles with the same profileId
        /// filter.
        /// </summary>
        public Task<IEnumerable<InfoCardModel>> GetInfoCardsAsync(Guid? profileId)
        {
            return MergeSubRecords(async (srvc) => await srvc.GetInfoCardsAsync(profileId));
        }

        public Task<IEnumerable<EventImageModel>> GetEventImageListAsync(Guid? profileId)
        {
            return MergeSubRecords(async (srvc) => await srvc.GetEventImageListAsync(profileId));
        }
        #endregion

        #region v.0.9.4
        /// <summary>
        /// Weekday colours come from the first sub-service belonging to the primary's user.
        /// </summary>
        public Task<IEnumerable<SystemColourContract>> GetWeekdayColoursAsync() => GetDBServiceForUser(UserId).GetWeekdayColoursAsync();
        #endregion

        /// <summary>
        /// Composite profile identity: a live view that reads the owning service on every access,
        /// so it needs service set before use.
        /// </summary>
        private class MultiUserProfileID : ProfileID
        {
            /// <summary>
            /// Filled by the object initializer in the MultiUserService constructor.
            /// </summary>
            public MultiUserService service;

            /// <summary>
            /// Follows the current primary, so it changes after SetFirstUserProfile or
            /// RemoveUserProfile.
            /// </summary>
            public override Guid SingleId => service.firstSubDB.ProfileID.SingleId;
            /// <summary>
            /// Joins every sub-service's Ids in dictionary order. Example: A with [a] and B with
            /// [b1, b2] give [a, b1, b2].
            /// </summary>
            public override List<Guid> Ids => service.subDBs.Values.SelectMany(mpdb => mpdb.ProfileID.Ids).ToList();
            public override Guid GroupId => throw new NotImplementedException();

            /// <summary>
            /// Any two MultiUserProfileID instances compare equal, whichever service they belong
            /// to.
            /// </summary>
            public override bool Equals(object obj)
            {
                return obj is MultiUserProfileID;
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }
    }
}
