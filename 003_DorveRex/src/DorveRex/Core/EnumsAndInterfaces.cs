/*
 * Shared enumerations and interfaces that the core layer uses to reach platform services, such as
 * permissions, camera, audio and app info, and the database service, without platform code of its
 * own. Most interfaces are small contracts. IDBMultiProfileService combines the user, global and
 * video-signalling services and adds queries whose results are often wrapped in WithProfileId.
 */
using DorveRex.Core.LocalModel;
using JaltaLin.Contracts;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DorveRex.Core
{
    /// <summary>
    /// Undefined is the first value, so it is default(AppPermissionType).
    /// </summary>
    public enum AppPermissionType
	{
		Undefined,
        Camera,
        Accounts,
        Microphone,
        Storage,
        PhotoGallery,
        Location,
        Notifications,
        Contacts,
        CyvimexHandoverGeoLocation
	}

    /// <summary>
    /// This is the value that IApplicationInfo.GetBuildConfig returns.
    /// </summary>
    public enum BuildConfig
    {
        Debug,
        Release,
        ReleaseTest,
        ReleaseTestDisplayBRAMETRO
    }

    public enum CameraOptions
    {
        Rear,
        Front
    }

    public enum CommunicationLogEntryStatus
    {
        /// <summary>
        /// NotConfimred is pinned to 0 so that it is the default value; Confimred follows as 1.
        /// </summary>
        NotConfimred = 0,
        Confimred
    }
    /// <summary>
    /// This is the result type of IViewLoader.DissmisCurrentPageWithConfirmSheet.
    /// </summary>
    public enum DismissModifiedDataActionType
    {
        Stay, Leave, Save
    }

    public enum DisplayQuickAddViewType
    {
        SelectOption, // die ursprünliche quick addView
        AddCarer, // add carer ohne video enabled
        AddCarerWithVideoEnabled, // add carer with video enabled
        AddPhoto, // add photo
    }

    public enum EventDoneStatus
    {
        NotDone,
        NotDoneWithConfirmation,
        Done,
        Future,
        Cancelled
    }

    /// <summary>
    /// None is the first value and therefore the default; All is the last.
    /// </summary>
    public enum EventFilterType
    {
        None,
        Tags,
        Units,
        AssistingUser,
        Positions,
        All
    }

	/// <summary>
	/// GetEmailAccountsAsync returns void, so results reach the caller only through
	/// AccountsRetrieved. Subscribe to the event before calling it.
	/// </summary>
	public interface IAccountPicker
	{
		event EventHandler<AccountsEventArgs> AccountsRetrieved;

		void GetEmailAccountsAsync();
	}

	/// <summary>
	/// Both methods map a sequence of permission types to a sequence of AppPermissionResult.
	/// CheckPermission returns synchronously, while RequestPermission must be awaited.
	/// </summary>
	public interface IAppPermission
	{
		/// <summary>
		/// AppPermissionResult.Denied is returned if the permission has not yet been requested
		/// </summary>
		/// <returns>
		/// if the permission has not yet been requested Denied is returned,
		/// even if the user has explicitly allowed the permission
		/// </returns>
		IEnumerable<AppPermissionResult> CheckPermission(IEnumerable<AppPermissionType> permission);

		/// <summary>
		/// requests permissions
		/// </summary>
		/// <param name="permissionExlpanation">
		/// Optional string that will be shown when an explanation for the permission request is required,
		/// both iOS and Android recommend to show this
		/// </param>
		/// <returns></returns>
		Task<IEnumerable<AppPermissionResult>> RequestPermission(IEnumerable<AppPermissionType> permission, string permissionExlpanation = null);
	}

	public interface IAppStore
	{
		void DirectToAppStore();
	}

	public interface IApplicationInfo
	{
		string GetVersion();
        string GetBuildVersion();
		BuildConfig GetBuildConfig();
		string GetPackageName();
	}

	public interface IApplicationState
	{
		void SendAppToBackground();
		void SendAppToFront();
	}

	public interface IAudioVolume
	{
		int GetRingVolume();
		int GetVoiceVolume();
		void SetRingVolume(int volume);
		void SetVoiceVolume(int volume);
		/// <summary>
		/// dbService is optional and defaults to null.
		/// </summary>
		void VolumeChanged(IDBUserService dbService = null);
	}
	/// <summary>
	/// Pairs two events, for taking a picture and for switching the preview on or off, with
	/// callback methods that deliver the taken picture or the detected faces.
	/// </summary>
	public interface ICameraPreview
	{
		event Action TakeCameraPicture;
		event Action<bool> EnableCameraPreview;
		void OnCameraPictureTaken(CameraPicture picture);
		void OnFacesDetected(IEnumerable<CameraFace> faces);
		void TakePicture();
	}

	public interface IDBGlobalService
    {
		Task<IDBUserService> RegisterDevice(string deviceId);
        Task<DbUserServiceWithProfile> RegisterDeviceByCode(string deviceUserId, string code);

		/// <summary>
		/// Despite its name, this returns IDBUserService directly rather than a Task, so callers do
		/// not await it.
		/// </summary>
		IDBUserService AutoAuthenticateAsync(UserLogin data);

		bool CheckRefreshToken();

		/// <summary>
		/// There are three overloads: login with password and otp, login with PIN, or an external
		/// code alone. Each takes a nullable organizationId.
		/// </summary>
		Task<IDBUserService> AuthenticateUserAsync(string login, string password, string otp, Guid? organizationId);
		Task<IDBUserService> AuthenticateUserAsync(string login, string PIN, Guid? organizationId);
		Task<IDBUserService> AuthenticateUserAsync(string externalCode, Guid? organizationId);
		Task ForgottenPassword(string email);
        Task ResetForgottenPassword(ResetPasswordBindingModel model);
        Task RegisterUser(string email, string password, string displayName, string phoneNumber, string preferredLanguage, string promoCode);
        Task RegisterInvitedUser(string email, string password, string displayName, string phoneNumber, string token, string preferredLanguage, string promoCode);
		bool IsLoggedIn();
	}

    /// <summary>
    /// A single object serves the user, global and video-signalling contracts, and also exposes the
    /// ProfileID it works for.
    /// </summary>
    public interface IDBMultiProfileService : IDBUserService, IDBGlobalService, Cyvimex.Common.Video.Interfaces.IDBVideoSignallingService
	{
		ProfileID ProfileID { get; }

		IDBSingleProfileService SelectDefaultSingleProfile();

		/// <summary>
		/// setProfile defaults to true, and each occurrence comes wrapped in WithProfileId.
		/// </summary>
		Task<IEnumerable<WithProfileId<LocalModel.EventModel>>> GetAllCalendarOccurrencesAsync(DateTime timeFrom, DateTime timeTo, bool setProfile = true);

		Task<IEnumerable<GalleryImageModel>> GetGalleryImagesAsync();

		Task<IEnumerable<OrganizationGalleryImageModel>> GetOrganizationGalleryImagesAsync();

		/// <summary>
		/// Both time bounds are nullable, so either end of the range may be left open.
		/// </summary>
		Task<IEnumerable<WithProfileId<LocalModel.ScreenMessageModel>>> GetScreenMessagesAsync(DateTime? timeFrom, DateTime? timeTo);

        Task<IEnumerable<WithProfileId<VisitModel>>> GetVisits(DateTime timeFrom, DateTime timeTo);

        /// <summary>
        /// Every paging and filter argument has a default: pageNo and pageSize are 0, and the
        /// filters are null.
        /// </summary>
        Task<IEnumerable<CommunicationLogModel>> GetCommunicationLogs(int pageNo = 0, int pageSize = 0, Guid? tagId = null, bool? isImportant = null, string remarks = null, DateTime? from = null, DateTime? to = null);

        Task<CommunicationLogModel> GetCommunicationLog(Guid profileId, Guid entryId); // works for both profile and organization user

		Task RemoveDeviceFromProfile();

		Task<IEnumerable<WithProfileId<ProfileStreamSourceModel>>> GetProfileStreamSourcesAsync();

		Task<IEnumerable<WithProfileId<ProfileGameModel>>> GetProfileGamesAsync();

		/// <summary>
		/// profileId is optional and defaults to null.
		/// </summary>
		Task<IEnumerable<ProfileCarerModel>> GetCarersAsync(Guid? profileId = null);

		Task<IEnumerable<ProfileViewModel>> GetProfileViewsAsync();

		Task<string> GetDisplaySetupCode(Guid profileId);

		Task<IEnumerable<InfoCardModel>> GetInfoCardsAsync(Guid? profileId);

		Task<IEnumerable<EventImageModel>> GetEventImageListAsync(Guid? profileId);
	}
}
