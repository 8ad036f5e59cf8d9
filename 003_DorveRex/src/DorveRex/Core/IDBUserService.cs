/*
 * Declares the asynchronous data-service contract for a signed-in user, built on the global and
 * video-signalling contracts. It exposes session facts as synchronous properties, a DataHasChanged
 * event, push registration and profile selection. It also offers Task-based calls for account and
 * PIN management, organization events and tasks, attendance, communication logs, consent,
 * purchases, weather, game state, to-do tasks and profile linking. SelectProfile is the entry
 * point for per-profile work and returns either a single-profile or a multi-profile service.
 * Several organization-level calls take a nullable profileId instead of being bound to one
 * profile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Cyvimex.Common.Video.Interfaces;
using DorveRex.Core.LocalModel;
using DorveRex.Core.Utility;
using JaltaLin.API.Contracts.ToDoTask;
using JaltaLin.API.Results;
using JaltaLin.Contracts;

namespace DorveRex.Core
{
    public interface IDBUserService : IDBGlobalService, IDBVideoSignallingService
    {
        /// <summary>
        /// Session facts are plain properties, unlike the rest of the contract, which is
        /// Task-based.
        /// </summary>
        string CountryCode { get; }
        bool OrganizationUser { get; }

        List<string> VideoAccounts { get; }

        bool UsingDeviceUser { get; }
        /// <summary>
        /// Plain EventHandler event: subscribers receive only the sender and EventArgs, with no
        /// detail of what changed.
        /// </summary>
        event EventHandler DataHasChanged;

        /// <summary>
        /// Push-notification trio keyed by handle and platform. Registration takes an existing
        /// registration id and completes with a string; unregistration reports a bool; clearing
        /// takes a handle and platform rather than a registration id.
        /// </summary>
        Task<String> PNGetRegistration(String handle, String platform, String existingRegistrationId);

        Task<bool> PNUnregistration(String registrationId, String platform);

        Task PNClearRegistrations(String handle, String platform);

        /// <summary>
        /// Overload resolution picks the result: SingleProfile or Guid give a single-profile
        /// service, while the ProfileID type gives a multi-profile one. All three return
        /// synchronously.
        /// </summary>
        IDBSingleProfileService SelectProfile(SingleProfile profile);

        IDBSingleProfileService SelectProfile(Guid profileId);

        IDBMultiProfileService SelectProfile(ProfileID profileId);

        IPermissionRepository PermissionRepository { get; }

        /// <summary>
        /// deleteLocalDBFile defaults to true, so a caller that keeps the local database file must
        /// pass false.
        /// </summary>
        Task Logout(
            bool deleteLocalDBFile = true);

        Task<IEnumerable<string>>
            GetUserGlobalPermissions(Guid userId);

        /// <summary>
        /// Completes with an IDBUserService rather than a bare Task, so the caller gets a user
        /// service back from the registration.
        /// </summary>
        Task<IDBUserService> RegisterDeviceForProfile(string deviceUserId, Guid profileId);

        Task<Guid> GetMyProfile(string displaySetupCode);

        Task SetUserImageDataAsync(Stream imageStream);

        Task<CarerModel> GetCurrentUser();        

        Task UpdateCurrentUser(CarerModel carer);

        Task<Stream> GetCurrentUserImage();

        Task ChangePassword(string oldPassword, string newPassword);

        /// <summary>
        /// A PIN can be set in two ways: with the old password, or with an auth code in its place.
        /// </summary>
        Task SetPIN(string oldPassword, string newPIN);

        Task SetPINWithCode(string authCode, string newPIN);

        Task SetupPINDevice();

        Task EnablePINLoginForDevice(bool enable);

        Task<IEnumerable<JaltaLin.Contracts.ProfileUserInfoContract>> GetUserProfileNames();

        Task<OrganizationEventInfoModel> GetOrganizationEventInfo(Guid eventScheduleId, DateTime eventDate, bool includeProfileEventInfos);

        Task<IEnumerable<EventInfoTaskContract>> GetEventInfoTasksAsync(Guid eventScheduleId, DateTime eventDate, Guid? profileId);        

        Task UpdateEventInfoTasks(Guid id, EventInfoContract eventInfoContract, Guid? profileId);

        /// <summary>
        /// Three organization event-info updates: the all-profiles form, which also takes an
        /// EventStatuses value, the per-profiles form, and the plain form.
        /// </summary>
        Task UpdateOrganizationEventInfoForAllProfiles(OrganizationEventInfoModel eventInfoModel, EventStatuses done);

        Task UpdateOrganizationEventInfoForProfiles(OrganizationEventInfoModel eventInfoModel);

        Task UpdateOrganizationEventInfo(OrganizationEventInfoModel eventInfoModel);

        Task<IEnumerable<ProfileOnlineInfoModel>> GetOnlineProfiles();

        Task<Stream> GetCallerImageAsync(Guid userId, string videoAccount);
        Task VideoCall(Guid profileId);
        Task<bool> CanVideoCall(Guid profileId);

        Task PostVideoOnline(string platform);

        Task PostVideoOffline();

        Task<UserStatusContract> GetProfileStatus(string profileVideoAccount, string platform);

        /// <summary>
        /// resetSerialNumber and fromBackgroundService default to false. The call completes with a
        /// UserStatusContract, the same type that GetProfileStatus returns.
        /// </summary>
        Task<UserStatusContract> PostDeviceOnlineStatus(Guid profileId, string platform, bool isActive, bool resetSerialNumber = false, bool fromBackgroundService = false);

        Task<Stream> GetOrganizationGalleryImageDataAsync(Guid imageId);

        Task<IEnumerable<ProfileModel>> GetProfilesAsync();

        Task<IEnumerable<ProfileModel>> GetLinkedProfilesWorksiteUser();
        Task<IEnumerable<ProfileWithPermissionsContract>> GetProfilesWithPermissionAsync();

        Task CreateProfileForCurrentUser(ProfileModel profile, string userDisplayNameForProfile, string profileConsentLanguage);

        Task SendTestSMS(string phoneNumber);

        Task SendTestEmail(string email);

        Task<IEnumerable<LicenceModel>> GetLicences();

        Task<IEnumerable<ProgramContract>> GetPrograms();

        Task<IEnumerable<LocationModel>> GetAttendanceLocations();

        Task<ScheduledAttendanceContract> GetAttendance(DateTime checkingDateTime, Guid? locationId, int type);

        Task PutInOut(InOutOccurenceContract contract);

        Task DeleteInOut(Guid id);

        Task<IEnumerable<EventModel>> GetOrganizationEvents(DateTime from, DateTime to, bool includeCarers, bool includeProfiles, bool includeProfileEvents);

        Task<IEnumerable<OrganizationUserModel>> GetOrganizationUsers();

        Task<IEnumerable<CarerPositionModel>> GetCarerPositionsAsync();

        Task<ProfileModel> GetProfileAsync(Guid profileId);

        Task SendCommunicationLogUserFeedback(string userMessage, string groupName = null);

        Task SetEventImageAsync(Guid? profileId, Guid imageId, Stream imageData);

        Task<IEnumerable<TagModel>> GetTagsAsync(Guid? profileID);

        Task<IEnumerable<TagModel>> GetOrganizationTagsAsync();

        Task<IEnumerable<LocationModel>> GetLocationsForPermission(string permission);

        Task<IEnumerable<LocationModel>> GetLocationsForUserRoles();

        /// <summary>
        /// Every filter is optional and defaults to null; pageNo and pageSize default to 0.
        /// </summary>
        Task<IEnumerable<CommunicationLogModel>> GetOrgCommunicationLogs(
            int pageNo = 0,
            int pageSize = 0,
            Guid? tagId = null,
            Guid? locationId = null,
            Guid? profileTagId = null,
            bool? isImportant = null,
            string remarks = null,
            DateTime? from = null,
            DateTime? to = null);

        Task<IEnumerable<CommunicationLogTextModel>> GetCommunicationLogTexts();

        /// <summary>
        /// Takes the caller's notion of now and completes with a map from Guid to lists of strings.
        /// </summary>
        Task<Dictionary<Guid, List<string>>> GetAvailableCommLogImportantEntries(DateTime now);

        Task<bool> IsProfileConsentAccepted(Guid profileId);

        /// <summary>
        /// The consent setters keep the Accepeted spelling. The parent variant adds the parent
        /// user's Guid, and SendProfileConsentToParent below takes a parent email.
        /// </summary>
        Task SetProfileConsentAccepeted(Guid profileId, string language);

        Task SetProfileParentConsentAccepeted(Guid profileId, string language, Guid parentUserId);

        Task SetUserConsentAccepeted();

        Task SendProfileConsentInfo(Guid profileId, string email, string phoneNumber, string userName);

        Task SendProfileConsentToParent(Guid profileId, string parentEmail, string profileName);

        Task<IEnumerable<ExternalProductModel>> GetProducts(string appReceipt, Guid? profileId);

        /// <summary>
        /// profileID is nullable here and in GetProducts, while GetCurrentPurchaseId requires one.
        /// </summary>
        Task PutSubscription(Guid? profileID, SubscriptionVerifyData subscriptionVerifyData, bool newInAppBillingClient);

        Task<string> GetCurrentPurchaseId(Guid profileId);

        Task<IEnumerable<WeatherCityModel>> GetWeatherCities(string countryCode);

        Task<IEnumerable<WeatherCountryModel>> GetWeatherCountries();

        Task<bool> IsUserConsentAccepted();

        Task UpdateGameStateAsync(Guid gameId, string gameState);

        Task<string> GetGameStateAsync(Guid gameId);

        Task SetCurrentUserLanguage(string userPreferredLanguage);

        Task<UserDeviceConfig> GetDeviceConfig();

        Task<OrganizationConfigModel> GetOrganizationConfig();

        Task<Stream> GetEventImageDataAsync(Guid imageId);

        Task<bool> RequiresAuthenticationSetup(Guid? profileId);

        Task<EventScheduleSegment> GetOrganizationEventScheduleDetailsAsync(Guid scheduleID);

        Task<EventInfoModel> GetOrganizationEventInfoAsync(Guid eventScheduleId, DateTime eventDate);

        Task<IEnumerable<EventSoundModel>> GetEventSoundsAsync(Guid? profileId);

        Task<int> GetNoOfSharedOrgProfiles(Guid eventScheduleId, DateTime eventDate);

        /// <summary>
        /// Every to-do call takes a nullable profileId. Only the listing call takes a date range
        /// and filters.
        /// </summary>
        Task<IEnumerable<LocalModel.ToDoTasks.ToDoTaskWithAssignmentModel>> GetToDoTasksWithAssignment(Guid? profileId, DateTime? fromDate, DateTime? toDate, ToDoTaskQueryFilter filters);

        Task<LocalModel.ToDoTasks.ToDoTaskInfoModel> GetToDoTaskInfo(Guid? profileId, Guid taskInfoId);

        Task UpdateToDoTaskInfo(Guid? profileId, Guid taskInfoId, ToDoTaskInfoContract contract);

        /// <summary>
        /// Account deletion offers a preview that returns conflicts, deletion by password, and
        /// deletion by external auth code. ValidateExternalAuthCode takes the same kind of auth
        /// code.
        /// </summary>
        Task<AccountDeletionConflictContract> DeleteAccountPreviewConflict();

        Task DeleteMyAccount(string password);

        Task DeleteMyExternalAccount(string authCode);

        Task ValidateExternalAuthCode(string authCode);

        Task<IEnumerable<ProfileToLinkNotificationContract>> GetPendingProfilesToLink();

        /// <summary>
        /// profileUserId is an int, unlike the Guid ids used elsewhere in this contract.
        /// </summary>
        Task DoNotShowProfileLinkNotificationAgain(int profileUserId);

        /// <summary>
        /// profileId is optional and null by default; only profileToAddId is required.
        /// </summary>
        Task AddProfileToLinkedGroup(Guid profileToAddId, Guid? profileId = null);

        Task<IEnumerable<ProfileLinkOptionContract>> GetLinkedProfiles(Guid profileId);

        Task DeleteLinkedProfiles(Guid profileId);

        Task UpdateLinkedProfiles(Guid profileId, IEnumerable<Guid> subProfiles);

        Task<IEnumerable<SystemColourContract>> GetWeekdayColoursAsync();
    }
}
