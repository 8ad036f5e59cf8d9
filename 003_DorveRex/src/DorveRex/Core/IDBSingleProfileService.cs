/*
 * Declares the asynchronous data-service contract for one profile, identified by ProfileId. It
 * inherits the user-level contract and the video-signalling contract, and adds calls for event
 * schedules, per-date event infos, reminders and screen messages, carers, sounds, images, gallery,
 * info cards, the profile record and its face images, payments, communication logs, questionnaires
 * and device settings. IDBUserService.SelectProfile returns an instance when given a SingleProfile
 * or a Guid. AsMultiProfile and the AuthenticateAdhocUserAsync overloads return an
 * IDBMultiProfileService. Binary content such as images and sounds is passed as Stream in both
 * directions.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using DorveRex.Core.LocalModel;
using System.Collections.Generic;
using JaltaLin.API.Results;
using JaltaLin.Contracts;
using DorveRex.Core.Utility;
using Cyvimex.Common.Video.Interfaces;

namespace DorveRex.Core
{
    /// <summary>
    /// Because it extends IDBUserService, a selected profile still offers every user-level call,
    /// SelectProfile included, as well as the profile-scoped calls below.
    /// </summary>
    public interface IDBSingleProfileService : IDBUserService, IDBVideoSignallingService
    {
        /// <summary>
        /// Identifies the profile this service is bound to. None of the methods below take a
        /// profile id of their own.
        /// </summary>
        Guid ProfileId { get; }
        /// <summary>
        /// Switches to the multi-profile contract synchronously. The AuthenticateAdhocUserAsync
        /// overloads also produce one, but only through an awaited call that takes credentials.
        /// </summary>
        IDBMultiProfileService AsMultiProfile();

        /// <summary>
        /// Three overloads, told apart by argument count and type: login, password and otp; code
        /// and PIN; or a single external token. Each completes with a multi-profile service.
        /// </summary>
        Task<IDBMultiProfileService> AuthenticateAdhocUserAsync(string login, string password, string otp);
        Task<IDBMultiProfileService> AuthenticateAdhocUserAsync(string code, string PIN);
        Task<IDBMultiProfileService> AuthenticateAdhocUserAsync(string externalToken);

        Task<LocalModel.EventScheduleSegment> GetEventScheduleDetailsAsync(Guid scheduleID);

        Task<bool> HasProfileEvents(DateTime? start, bool includeFuture, Guid eventScheduleId);

        Task<IEnumerable<String>> GetUserProfilePermissions();

        Task DeleteEventSchedule(Guid eventId);

        Task InsertEventSchedule(EventScheduleModel eventScheduleModel);
        /// <summary>
        /// ignoreReminders defaults to false, so a plain update leaves reminders in play unless the
        /// caller passes true.
        /// </summary>
        Task UpdateEventSchedule(EventScheduleModel eventScheduleModel, bool ignoreReminders = false);

        /// <summary>
        /// Reminders are passed as ScreenMessageModel items, the same type that the screen-message
        /// methods further down insert, update and delete.
        /// </summary>
        Task InsertEventScheduleAndReminders(EventScheduleModel model, List<ScreenMessageModel> reminders);

        /// <summary>
        /// This UpdateEventSchedule overload takes a whole business series.
        /// GetEventScheduleSeriesByEventScheduleId below returns the same series type.
        /// </summary>
        Task UpdateEventSchedule(Core.Business.EventScheduleSeries eventScheduleModel);

        Task<Core.Business.EventScheduleSeries> GetEventScheduleSeriesByEventScheduleId(Guid eventScheduleId);

        Task<LocalModel.EventInfoModel> GetEventInfo(Guid eventScheduleId, DateTime eventDate);

        /// <summary>
        /// Range form of GetEventInfo, bounded by from and to dates. Tasks come back only when
        /// withTasks is true, which is not the default.
        /// </summary>
        Task<IEnumerable<LocalModel.EventInfoModel>> GetEventInfos(Guid eventScheduleId, DateTime from, DateTime to, bool withTasks = false);

        /// <summary>
        /// In this single-item write the tasks argument may be omitted because it defaults to null,
        /// while the batch SetEventInfos requires it. In both methods the two skip flags default to
        /// false.
        /// </summary>
        Task SetEventInfo(
            EventInfoModel eventInfoModel,
            IEnumerable<EventInfoTaskModel> eventInfoTasks = null,
            bool skipJournalEntry = false, 
            bool skipReminders    = false);

        Task SetEventInfos(
            IEnumerable<EventInfoModel> eventInfoModel, 
            IEnumerable<EventInfoTaskModel> eventInfoTasks, 
            bool skipJournalEntry = false, 
            bool skipReminders    = false);

        /// <summary>
        /// A single journalEntry string covers the whole batch of contracts.
        /// </summary>
        Task CancelEventSchedulesBulk(
            string journalEntry,
            IEnumerable<EventInfoBaseContract> contracts);

        Task<int> CountUserVisits(Guid userId);

        Task InsertProfileViewAsync(ProfileViewModel profileViewModel);

        Task UpdateProfileViewAsync(ProfileViewModel profileViewModel);

        Task DeleteProfileViewAsync(Guid id);

        Task CreateDummyProfileDataAsync();

        Task<ProfileCarerModel> GetCarerAsync(Guid carerId);

        Task InviteCarerAsync(string email, string name, bool writeAccess, bool allowVideo);

        Task InviteExistingCarerAsync(ProfileCarerModel profileCarer, string email);

        Task InsertCarerAsync(ProfileCarerModel profileCarer);

        Task UpdateCarerAsync(ProfileCarerModel profileCarer);

        Task DeleteCarerAsync(Guid carerId);

        Task<bool> IsLastCarer();
        Task<Stream> GetCarerImageDataAsync(Guid carerId);

        Task<int> CountCarersAsync(bool onlyWriteAccess = false);

        Task<IEnumerable<EventSoundModel>> GetEventSoundsAsync();

        Task<Stream> GetEventSoundDataAsync(Guid id);

        Task InsertEventSoundAsync(EventSoundModel soundModel);

        Task UpdateEventSoundAsync(EventSoundModel soundModel);

        Task SetEventSoundDataAsync(Guid id, Stream stream);

        Task DeleteEventSoundAsync(Guid id);

        Task UpdateProfileGameAsync(ProfileGameModel profilegameModel);

        Task UpdateProfileStreamSourceAsync(ProfileStreamSourceModel profileStereamSourceModel);

        Task<Boolean> GetEventImageConflicts(Guid id);

        Task InsertEventImageAsync(EventImageModel carerModel);

        Task UpdateEventImageAsync(EventImageModel carerModel);

        Task DeleteEventImageAsync(Guid imageId);

        Task<InfoCardModel> GetInfoCardAsync(Guid infoCardId);

        Task<Stream> GetInfoCardDataAsync(Guid infoCardId, int? imageNumber = null);

        Task AddGalleryImageAsync(GalleryImageModel imageModel);

        Task<int> CountGalleryImagesAsync();

        Task DeleteGalleryImageAsync(Guid imageId);

        Task UpdateGalleryImageAsync(GalleryImageModel imageModel);

        Task<Stream> GetGalleryImageDataAsync(Guid imageId);

        Task<Stream> GetGalleryImageThumbnailDataAsync(Guid imageId);

        Task SetGalleryImageDataAsync(Guid imageId, Stream imageStream);

        Task UpdateProfile(ProfileModel profile);

        /// <summary>
        /// deleteDBEntries defaults to true, so a caller that wants the database entries kept must
        /// pass false.
        /// </summary>
        Task DeleteProfileAsync(bool deleteDBEntries = true);

        Task<Stream> GetProfileImageDataAsync();

        Task SetProfileImageDataAsync(Stream imageStream);

        /// <summary>
        /// Three face-image calls: Verify returns a verification result and needs a video account,
        /// session id and orientation. Validate and Set both return a detection result, and Set
        /// also takes an orientation and a confirmation contract. os is optional wherever it
        /// appears.
        /// </summary>
        Task<FaceRecognitionVerificationResult> VerifyProfileImageAsync(Stream imageStream, string toVideoAccount, string sessionId, int orientation, OSPlatform? os = null);

        Task<FaceRecognitionDetectionResult> ValidateProfileAuthImageAsync(Stream imageStream, OSPlatform? os = null);

        Task<FaceRecognitionDetectionResult> SetProfileAuthImageAsync(Stream imageStream, int orientation, ProfileAuthConfirmationContract authConfirmationContract);

        Task<VideoCallExternalUserAccountAuthResult> AuthenticateExternalUser(string code, string conferenceId, string toVideoAccount, string deviceSerialNumber = null);

        Task<IEnumerable<ScreenMessageModel>> GetScreenMessageByEventScheduleId(Guid eventScheduleId);

        Task<ScreenMessageModel> GetScreenMessageDetailsAsync(Guid screenMessageId);

        Task InsertScreenMessageAsync(ScreenMessageModel screenMessageContract);

        Task UpdateScreenMessageAsync(ScreenMessageModel screenMessageContract);

        Task DeleteScreenMessageAsync(Guid screenMessageId);

        Task RegenerateReminders(EventScheduleModel eventScheduleModel, bool deleted = false);

        Task<string> GetPaymentSetupUrl();

        Task CancelPayment();

        Task SendLicenceSupportRequest(string userMessage);

        Task SetPayment();

        Task UpdateCommunicationLog(Guid id, CommunicationLogModel communicationLogModel);

        Task InsertCommunicationLog(CommunicationLogModel communicationLogModel);

        /// <summary>
        /// [Obsolete] makes every call site compile with a warning. This method takes a
        /// CommunicationLogContract plus visit flags, unlike the CommunicationLogModel used by the
        /// methods around it.
        /// </summary>
        [Obsolete]
        Task InsertCommunicationLogWithVisit(CommunicationLogContract communicationLogContract, bool addVisit, string visitTitle);

        Task<IEnumerable<CommunicationLogOrganizationContract>> GetCommunicationLogExternalOrganizations();

        Task<IEnumerable<String>> GetCommunicationLogExternalUsers(int count);

        Task DeleteCommunicationLog(Guid id);

        Task<IEnumerable<ProfileInfoFieldValue>> GetProfileInfoFieldsValue();

        Task<IEnumerable<ProfileInfoFieldValue>> GetBasicInfoFields();

        Task<IEnumerable<ProfileInfoFieldValue>> GetADLFields();

        Task<IEnumerable<ProfileInfoFieldValue>> GetIndividualPlanFields();

        /// <summary>
        /// Takes an int setId and an optional value-set Guid. InsertQuestionnaire and
        /// UpdateQuestionnaire accept the same optional Guid, and LockQuestionnaire requires it.
        /// </summary>
        Task<IEnumerable<ProfileInfoFieldValue>> GetProgressFields(int setId, Guid? profileInfoValueSetId = null);

        Task<IEnumerable<Questionnaire>> GetProgress(int setId);

        Task LockQuestionnaire(Guid profileInfoValueSetId);

        Task InsertQuestionnaire(IEnumerable<ProfileInfoValueContract> contracts, Guid? profileInfoValueSetId = null);

        Task UpdateQuestionnaire(IEnumerable<ProfileInfoValueContract> contracts, Guid? profileInfoValueSetId = null);

        Task<IEnumerable<ProfileInfoSet>> GetQuestionnaireList();

        Task<Stream> GetGameImageAsync(Guid id);

        Task<Stream> GetStreamSourceImageAsync(Guid id);

        Task InsertLastSeen(DateTime timestamp);

        Task UpdateDeviceSettings(DeviceCurrentSettingsContract settings);

        /// <summary>
        /// Takes an int geonames id and completes with a URL as a string. Weather city and country
        /// lists come from IDBUserService.
        /// </summary>
        Task<string> GetWeatherDataSourceUrl(int geonamesId);
    }
}
