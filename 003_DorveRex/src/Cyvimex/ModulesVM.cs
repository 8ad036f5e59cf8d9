/*
 * Drives the per-profile modules screen: it exposes commands, visibility flags and licence state
 * to a bound view, and it navigates by raising events that the view handles. The constructor reads
 * login, desktop and platform state, hooks PermissionsUpdated, and builds every command in
 * Initialize. If a profile is given, it then runs SetProfile and may start a consent check.
 * RefreshModel either reloads the profile or only rechecks the licence, depending on the
 * profileRead flag. Permission, image, video and licence results arrive from background tasks and
 * are moved to the main thread before bindable state is notified.
 */
using System.Globalization;
using DorveRex.Core;
using System.Linq;
using System.Windows.Input;
using System.Threading.Tasks;
using System;
using System.ComponentModel;
using static DorveRex.Core.Dependentor;
using JaltaLin.Contracts;
using Xamarin.Essentials;
using DorveRex.Core.Utility;
using CyvimexUtility = DorveRex.Core.Utility;
using Dependentor = DorveRex.Core.Dependentor;

namespace Cyvimex
{
    /// <summary>
    /// Most bindable properties here are computed on every read and have no setter, so a view sees
    /// a new value only when one of the explicit NotifyPropertyChanged calls below names that
    /// property.
    /// </summary>
    public class ModulesVM : ProfileToolbarCommands<Profile, IDBMultiProfileService>, INotifyPropertyChanged, IModelRefresher
	{
		/// <summary>
		/// A public delegate field rather than an event. The terms-of-use and privacy-policy
		/// commands invoke it with the link first and the title second, and nothing happens when it
		/// is unset.
		/// </summary>
		public Action<string, string> WebpageLinkClicked;
		public event EventHandler ShowPhotoGalleryScreen;
		public event EventHandler<ProfileEventArgs> ShowGuestbookScreen;
		public Command SystemMessageBannerCommand { get; internal set; }
		public event EventHandler<ProfileEventArgs> ShowProfileCalendar;
		public event EventHandler<ProfileEventArgs> ShowProfileMessages;
		public event EventHandler SwitchLockMode;
        /// <summary>
        /// Raised only from the main-thread callback in VideoCallClicked, after
        /// dbService.CanVideoCall has completed with true.
        /// </summary>
        public event EventHandler<SingleProfileEventArgs> VideoCallScreen;
        public event EventHandler<ProfileEventArgs> ShowInfoCards;
        public event EventHandler<SingleProfileEventArgs> GoToPaymentClicked;
		public event EventHandler<ProfileEventArgs> ShowCommLogClicked;
        public event EventHandler<SingleProfileEventArgs> ShowLifeStoryClicked;
        public event EventHandler<SingleProfileEventArgs> ShowBasicInfoClicked;
        public event EventHandler<SingleProfileEventArgs> ShowADLClicked;
        public event EventHandler<SingleProfileEventArgs> ShowIndividualPlanClicked;
        public event EventHandler<SingleProfileEventArgs> OnShowProgress;
        public event EventHandler<ProfileEventArgs> ShowEventImagesClicked;
		/// <summary>
		/// The payload is the ready-made message text. CheckLicenceValidity raises this at most
		/// once per instance, guarded by ExpiringTrialPeriodInfoShown.
		/// </summary>
		public event EventHandler<string> ShowExpiringTrialPeriodInfo;
        /// <summary>
        /// The payload type varies: a PaymentVM on non-Windows when online, the result of
        /// GenerateAppStoreSubscriptionLink, or Configuration.Current.WebAppPath on Windows.
        /// Handlers must inspect what they receive.
        /// </summary>
        public event EventHandler<object> ShowLicencePaymentScreen;
		public event EventHandler CloseLicenceExpiredView;
		public event EventHandler ProfilesHomeClicked;
        public event EventHandler ProfilesConsentRejected;
        public event EventHandler ShowGenerateCodeScreen;

        /// <summary>
        /// Initialize has to run before SetProfile, because SetProfile ends in
        /// CheckLicenceValidity, and that casts GoToLicenceWebPageCommand and CloseViewCommand,
        /// which Initialize creates. Initialize also reads Profile, which the base constructor has
        /// already received.
        /// </summary>
        public ModulesVM(IDBMultiProfileService dbService, Profile profile) : base(dbService, profile)
		{
			// The backing field is written directly, so no UserLoggedIn change notification is
			// raised during construction. UserNotLoggedIn is set once here as its inverse.
			_UserLoggedIn = !dbService.UsingDeviceUser;
			UserNotLoggedIn = !_UserLoggedIn;

            // Desktop mode is captured once here. CanVideoCall, HasVideoFeatureOrNotInstitution
            // and the lock flags read Configuration.Current.DesktopView live instead.
            _DesktopModeOn = Configuration.Current.DesktopView;

            isIOS = Dependentor.Platform.GlobalInstance.IsIOS;

            // In the code shown, GetPermissions is started only from this handler, so every
            // permission flag keeps its default false until the base class raises
            // PermissionsUpdated.
            PermissionsUpdated += ProfilePermissionsUpdated;

            Initialize();

			// With a null profile, SetProfile and the consent check are skipped, and profileRead
			// stays false, so the first RefreshModel loads the profile through RefreshProfile.
			if (profile != null)
			{
                // This tells the next RefreshModel that SetProfile has just run, so that call
                // skips the reload and only rechecks the licence.
                profileRead = true;
                SetProfile();

                // On a new instance consentAcceptanceChecked is still false, so this check
                // effectively depends on display-only mode and connectivity. The boolean result is
                // handled on the main thread in IsProfileConsentAcceptedCompleted.
                if (Configuration.Current.DisplayOnly && !consentAcceptanceChecked && Dependentor.NetworkControl.GlobalInstance.Connected())
                {
                    dbService.IsProfileConsentAccepted(Profile.DefaultSingleProfile.Id)
                             .ContinueWith(IsProfileConsentAcceptedCompleted);
                }
							
			}
        }

        /// <summary>
        /// The Task returned by GetPermissions is not awaited here. Its continuation does all the
        /// notifying on its own.
        /// </summary>
        private void ProfilePermissionsUpdated()
        {
            GetPermissions();
        }

        /// <summary>
        /// This is a one-shot flag: set after a constructor-time SetProfile, consumed and cleared
        /// by the next RefreshModel.
        /// </summary>
        private bool profileRead = false;

        /// <summary>
        /// Example: a first call after constructing with a profile only runs CheckLicenceValidity
        /// and clears profileRead, and a second call then reloads via RefreshProfile. The banner
        /// and hint notifications are raised every time, because they read Configuration.Current
        /// directly.
        /// </summary>
        public void RefreshModel()
        {
            NotifyPropertyChanged("BannerText");
            NotifyPropertyChanged("ShowBanner");
            NotifyPropertyChanged(nameof(LockedDisplayHint));

            // VideoCallClicked leaves CanNavigate false after a successful call request, so this
            // reset is what re-enables VideoCallCommand when the screen is refreshed.
            CanNavigate = true;

			// Example: Android in desktop view, not MDM, with LockTheDisplay false gives
			// CanLockDisplay true and CanUnlockDisplay false, and LockTheDisplay true swaps them.
			// On iOS CanUnlockDisplay is always false, while CanLockDisplay is true whenever
			// desktop view is on and MDM is off.
			CanLockDisplay = (!Configuration.Current.LockTheDisplay || isIOS) && Configuration.Current.DesktopView && !Configuration.Current.DisplayMDM;
			CanUnlockDisplay = !isIOS && Configuration.Current.LockTheDisplay && Configuration.Current.DesktopView && !Configuration.Current.DisplayMDM;

			if (!profileRead)
			{
				// srv_GetProfileAsyncCompleted replaces Profile on the main thread and calls
				// SetProfile, which also rechecks the licence, so the else branch is not needed on
				// this path.
				Profile.RefreshProfile(dbService).ContinueWith(srv_GetProfileAsyncCompleted);
			}
			else
			{
				CheckLicenceValidity();
			}

			// Cleared on both paths, so only the first refresh after construction can skip the
			// reload.
			profileRead = false;
		}

        /// <summary>
        /// The account whose presence is being watched. For a group master profile this is a
        /// sub-profile's account, not Profile.VideoAccount. It stays null in desktop view or
        /// without a video account, and GetVideoCallStatus then falls back to
        /// Profile?.VideoAccount.
        /// </summary>
        private string VideoAccountToListen { get; set; }

        /// <summary>
        /// A presence listener is registered only outside desktop view and only when the profile
        /// has a non-blank video account. The commands are created on every path, along with the
        /// ProfileOnlineChanged subscription at the end.
        /// </summary>
        void Initialize()
        {
            contacts = VideoContactListener.Instance;
            videoService = Dependentor.VideoService.GlobalInstance;

            if (!Configuration.Current.DesktopView && !string.IsNullOrWhiteSpace(Profile?.VideoAccount))
            {
                var instProfile = Profile as MultiProfile;
                if (instProfile != null && instProfile.GroupMasterProfile)
                {
                    // Example: sub-profile A, a private profile, and sub-profile B, an institution
                    // profile, share the same LastContacted. ThenByDescending sorts true first, so
                    // B is chosen. Sub-profiles without a ProfileModel are dropped, and if none
                    // remain, no account is listened to.
                    var activeScopeProfile = instProfile.SubProfiles
                        .Where(p => p.ProfileModel != null)
                        .OrderByDescending(p => p.ProfileModel.LastContacted)
                        .ThenByDescending(p => p.InstitutionProfile)
                        .FirstOrDefault();
                    if (activeScopeProfile != null)
                    {
                        VideoAccountToListen = activeScopeProfile.VideoAccount;
                        contacts.ListenToProfilesContacts(activeScopeProfile.Id, VideoAccountToListen);
                    }                   
                }
                else
                {
                    VideoAccountToListen = Profile?.VideoAccount;
                    // The non-blank Profile?.VideoAccount check above guarantees that Profile is
                    // not null here.
                    contacts.ListenToProfilesContacts(Profile.DefaultSingleProfile.Id, VideoAccountToListen);
                }

            }
            // Predicates that read state need CanActionInvalid to be called after that state
            // changes. This class does so for VideoCallCommand, VideoCallInfoCommand,
            // QuickAddCommand, GoToLicenceWebPageCommand and CloseViewCommand.
            PhotGalleryCommand = new Command(p => { ShowGalleryPreviewScreen(); }, p => true);
            GuestBookCommand = new Command(p => { ShowGuestbook(); }, p => true);
            CalendarCommand = new Command(p => { ShowProfileCalendarClicked(); }, p => true);
            MessagesCommand = new Command(p => { ShowProfileMessagesClicked(); }, p => true);
            SwitchLockModeCommand = new Command(p => { SwitchLockModeClicked(); }, p => true);
            // VideoCall and VideoCallInfo split on CanVideoCall, but CanNavigate gates only
            // VideoCall. While a call request is pending with CanVideoCall true, both commands are
            // disabled.
            VideoCallCommand = new Command(p => { VideoCallClicked(); }, p => CanVideoCall && CanNavigate);
            VideoCallInfoCommand = new Command(p => { VideoCallInfoClicked(); }, p => !CanVideoCall);
            ShowInfoCardsCommand = new Command(p => { InfoCardsClicked(); }, p => true);
            NotPurchasedCommand = new Command(p => { ShowNotPurchasedInfo(); }, p => true);
            GoToLicenceWebPageCommand = new Command(p => { SetupLicence(); });
            GoToAppStoreSubscritpionSettings = new Command(p => { SetupAppStorePayment(); });
            // Enabled only while LicenceExpired is true. CheckLicenceValidity calls
            // CanActionInvalid on this command after updating that flag.
            CloseViewCommand = new Command(p => { CloseLicenceExpiredView?.Invoke(this, EventArgs.Empty); }, p => LicenceExpired);
            ProfilesHomeCommand = new Command(p => { ProfilesHomeClicked?.Invoke(this, EventArgs.Empty); });

            ShowCommLogCommand = new Command(p => { ShowCommLogClicked?.Invoke(this, new ProfileEventArgs { Profile = Profile }); });
            // This command and the basic-info, ADL, individual-plan and progress commands share
            // one pattern. When online, they raise their event for Profile.DefaultSingleProfile.
            // When offline, they show a popup titled with the module name and raise nothing.
            ShowLifeStoryCommand = new Command(p => {
                if (Dependentor.NetworkControl.GlobalInstance.Connected())
                {
                    ShowLifeStoryClicked?.Invoke(this, new SingleProfileEventArgs { Profile = Profile.DefaultSingleProfile });
                }
                else
                {
                    ShowPopupMessage(new ShowInfoDialogEventArgs { Title = AppResourcesDisplay.LifeStory, Message = AppResources.YouAreOffline + ". " + AppResources.PleaseSwitchOnInternetConnection, OkBtnText = AppResourcesDisplay._OK });
                }
            });
            ShowBasicInfoCommand = new Command(p => {
                if (Dependentor.NetworkControl.GlobalInstance.Connected())
                {
                    ShowBasicInfoClicked?.Invoke(this, new SingleProfileEventArgs { Profile = Profile.DefaultSingleProfile });
                }
                else
                {
                    ShowPopupMessage(new ShowInfoDialogEventArgs { Title = AppResources.BasicInfo, Message = AppResources.YouAreOffline + ". " + AppResources.PleaseSwitchOnInternetConnection, OkBtnText = AppResourcesDisplay._OK });
                }
            }); ;
            ShowADLCommand = new Command(p => {
                if (Dependentor.NetworkControl.GlobalInstance.Connected())
                {
                    ShowADLClicked?.Invoke(this, new SingleProfileEventArgs { Profile = Profile.DefaultSingleProfile });
                }
                else
                {
                    ShowPopupMessage(new ShowInfoDialogEventArgs { Title = AppResources.ADL, Message = AppResources.YouAreOffline + ". " + AppResources.PleaseSwitchOnInternetConnection, OkBtnText = AppResourcesDisplay._OK });
                }
            }); ;
            ShowIndividualPlanCommand = new Command(p => {
                if (Dependentor.NetworkControl.GlobalInstance.Connected())
                {
                    ShowIndividualPlanClicked?.Invoke(this, new SingleProfileEventArgs { Profile = Profile.DefaultSingleProfile });
                }
                else
                {
                    ShowPopupMessage(new ShowInfoDialogEventArgs { Title = AppResources.IndividualPlan, Message = AppResources.YouAreOffline + ". " + AppResources.PleaseSwitchOnInternetConnection, OkBtnText = AppResourcesDisplay._OK });
                }
            });
            ShowProgressCommand = new Command(p =>
            {
                if (Dependentor.NetworkControl.GlobalInstance.Connected())
                {
                    OnShowProgress?.Invoke(this, new SingleProfileEventArgs { Profile = Profile.DefaultSingleProfile });
                }
                else
                {
                    ShowPopupMessage(new ShowInfoDialogEventArgs { Title = AppResources.Progress, Message = AppResources.YouAreOffline + ". " + AppResources.PleaseSwitchOnInternetConnection, OkBtnText = AppResourcesDisplay._OK });
                }
            });
            // Does nothing when Profile is null. Otherwise it passes Profile to
            // InteractiveProfileSelector and raises the event with whatever profile that callback
            // supplies.
            ShowEventImagesCommand = new Command(p =>
            {
                if (Profile != null)
                {
                    Dependentor.InteractiveProfileSelector.GlobalInstance.RunOnSelectedProfile(Profile, selectedProfile =>
                    {
                        ShowEventImagesClicked?.Invoke(this, new ProfileEventArgs { Profile = selectedProfile });
                    });
                }
            });
            // Enabled only while the consent view is shown. OnCloseProfileConsentView does the
            // network check and records the acceptance.
            AcceptProfileConsentCommand = new Command(p => { OnCloseProfileConsentView(); }, p => ProfileConsentViewVisible);
            DiscardUserConsentViewCommand = new Command(p => { OnDiscardConsent(); });
            TermsOfUseLinkCommand = new Command(p => { WebpageLinkClicked?.Invoke(Constants.TermsOfUseLink, AppResources.TermsOfUse); });
			PrivacyPolicyLinkCommand = new Command(p => { WebpageLinkClicked?.Invoke(Constants.PrivacyPolicyLink, AppResources.PrivacyPolicy); });
            // A toggle. The SendContentDetails setter notifies on every assignment.
            ConsentCheckBoxClicked = new Command(p => { SendContentDetails = !SendContentDetails; });

            // QuickAddActionVisible combines five modify permissions, and GetPermissions calls
            // CanActionInvalid on this command once those permissions are known.
            QuickAddCommand = new Command(p => { QuickAddActionViewVisible = true; }, p => this.QuickAddActionVisible);
            CloseQuickAddViewCommand = new Command(p => { QuickAddActionViewVisible = false; });
            ShowGenerateCodeScreenCommand = new Command(p => 
            {
                if (Dependentor.NetworkControl.GlobalInstance.Connected())
                { 
                    ShowGenerateCodeScreen?.Invoke(this, EventArgs.Empty);
                }
                else 
                {
                    // The alert task is not awaited, so the command returns at once.
                    UserDialogs.GlobalInstance.AlertAsync(AppResources.ConnectToInternet);
                }
            }, p => true);

            ShowProfileLinkInfoCommand = new Command(p => 
            {
                ShowPopupMessage(
                    new ShowInfoDialogEventArgs
                    {
                        Message = AppResources.ThisPrivateProfileIsShared,
                        OkBtnText = AppResourcesDisplay._OK
                    });
            }, p => ProfileSharedInfoVisible);

            // ProfileOnlineChanged is marshalled to the main thread before the two video commands
            // are invalidated and CanVideoCall is re-announced, because CanVideoCall includes
            // contacts.IsProfileOnline().
            contacts.ProfileOnlineChanged += (s, e) =>
            {
                Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                {
                    ((Command)VideoCallCommand).CanActionInvalid();
                    ((Command)VideoCallInfoCommand).CanActionInvalid();
                    NotifyPropertyChanged(nameof(CanVideoCall));
                });             
            };
		}

        /// <summary>
        /// Hides the consent view and lets the view react through ProfilesConsentRejected.
        /// consentAcceptanceChecked is left unchanged.
        /// </summary>
        private void OnDiscardConsent()
        {
            ProfileConsentViewVisible = false;
            ProfilesConsentRejected?.Invoke(this, EventArgs.Empty);
        }

        #region Commands
        /// <summary>
        /// The setters are public, but this class casts VideoCallCommand, VideoCallInfoCommand,
        /// QuickAddCommand, GoToLicenceWebPageCommand and CloseViewCommand to Command. Anything
        /// assigned to those must remain a Command, or the casts will throw.
        /// </summary>
        public ICommand PhotGalleryCommand { get; set; }
		public ICommand GuestBookCommand { get; set; }
		public ICommand CalendarCommand { get; set; }
		public ICommand MessagesCommand { get; set; }
		public ICommand SwitchLockModeCommand { get; set; }
        public ICommand VideoCallCommand { get; set; }
        public ICommand VideoCallInfoCommand { get; set; }
		public ICommand CloseViewCommand { get; set; }
        public ICommand GoToLicenceWebPageCommand { get; set; }
        public ICommand GoToAppStoreSubscritpionSettings { get; set; }
        public ICommand ShowInfoCardsCommand { get; set; }
        public ICommand ProfilesHomeCommand { get; set; }
        public ICommand NotPurchasedCommand { get; set; }
        public ICommand ShowCommLogCommand { get; set; }
        public ICommand ShowLifeStoryCommand { get; set; }
        public ICommand ShowBasicInfoCommand { get; set; }
        public ICommand ShowADLCommand { get; set; }
        public ICommand ShowIndividualPlanCommand { get; set; }
        public ICommand ShowEventImagesCommand { get; set; }
        public ICommand AcceptProfileConsentCommand { get; set; }
        public ICommand DiscardUserConsentViewCommand { get; set; }
        public ICommand TermsOfUseLinkCommand { get; set; }
        public ICommand PrivacyPolicyLinkCommand { get; set; }
        public ICommand ConsentCheckBoxClicked { get; set; }

        public ICommand QuickAddCommand { get; set; }
        public ICommand CloseQuickAddViewCommand { get; set; }

        public ICommand ShowGenerateCodeScreenCommand { get; set; }
        public ICommand ShowProfileLinkInfoCommand { get; set; }

        public ICommand ShowProgressCommand { get; set; }

        #endregion

        #region INotifyPropertyChanged Members
        /// <summary>
        /// Callers pass a mix of string literals and nameof. A misspelled literal raises an event
        /// that no binding matches, and nothing reports the error. Does nothing when there are no
        /// subscribers.
        /// </summary>
        void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Bindable Properties
        /// <summary>
        /// These flags are written inside the GetPermissions background task and announced later in
        /// one batch on the main thread. HasNoInfoCards and HasNoGuestbook are the exceptions:
        /// SetProfile sets and notifies them.
        /// </summary>
        public bool HasInfoCardsOrNotInstitution { get; private set; }
		public bool HasNoInfoCards { get; private set; }
		public bool HasGuestbookOrNotInstitution { get; private set; }
		public bool HasNoGuestbook { get; private set; }
		public bool HasVideoFeatureOrNotInstitution { get; private set; }
		public bool HasNoVideoFeature { get; private set; }
		public bool HasEventsPermission { get; private set; }
		public bool HasMessagesPermission { get; private set; }
		public bool HasPhotosPermission { get; private set; }
		public bool HasCarersPermission { get; private set; }
		public bool HasLifeStoryPermission { get; private set; }
        public bool HasBasicInfoPermission { get; private set; }
        public bool HasADLPermission { get; private set; }
        public bool HasIndividualPlanPermission { get; private set; }
		public bool HasProgressPermission { get; private set; }
		/// <summary>
		/// Computed on each read. GetPermissions re-announces it after HasEventsPermission changes.
		/// </summary>
		public bool EventImagesVisible => !Configuration.Current.DisplayOnly && HasEventsPermission;
		/// <summary>
		/// Example: a message that exists and is not deleted, with no entry for this user, gives
		/// true, and an entry mapping this user to false gives false. A null or deleted message
		/// always gives false.
		/// </summary>
		public bool ShowBanner {
			get
			{
				if (Configuration.Current.SystemMessage != null && !Configuration.Current.SystemMessage.Deleted)
				{
                    if (Configuration.Current.SystemMessage.ShowBanner.ContainsKey(dbService.UserId))
                    {
                        return Configuration.Current.SystemMessage.ShowBanner[dbService.UserId];
                    }
                    else 
					    return true;
				}
				else
					return false;
			}
		}
		public string BannerText => Configuration.Current.SystemMessage?.Title;
		/// <summary>
		/// Notifies only when the value actually changes.
		/// </summary>
		public bool UserLoggedIn
		{
			get
			{
				return _UserLoggedIn;
			}
            private set
            {
                if (value != _UserLoggedIn)
                {
                    _UserLoggedIn = value;
                    NotifyPropertyChanged("UserLoggedIn");
                }
            }
		}
        /// <summary>
        /// Set once in the constructor, with no change notification.
        /// </summary>
        public bool UserNotLoggedIn 
		{ 
			get; 
			private set; 
		}
        public bool DesktopModeOn
        {
            get
            {
                return _DesktopModeOn;
            }
			private set
			{
				if (value != _DesktopModeOn)
				{
					_DesktopModeOn = value;
					NotifyPropertyChanged("DesktopModeOn");
                    NotifyPropertyChanged("DesktopModeOff");
                }
			}
        }
        /// <summary>
        /// Derived from DesktopModeOn, which is why the DesktopModeOn setter also raises
        /// DesktopModeOff.
        /// </summary>
        public bool DesktopModeOff
        {
            get
            {
                return !DesktopModeOn;
            }
        }
        public bool CanLockDisplay
        {
            get
            {
                return _CanLockDisplay;
            }
            private set
            {
                if (value != _CanLockDisplay)
                {
                    _CanLockDisplay = value;
                    NotifyPropertyChanged("CanLockDisplay");
                }
            }
        }
        public bool CanUnlockDisplay
        {
            get
            {
                return _CanUnlockDisplay;
            }
            private set
            {
                if (value != _CanUnlockDisplay)
                {
                    _CanUnlockDisplay = value;
                    NotifyPropertyChanged("CanUnlockDisplay");
                }
            }
        }
        /// <summary>
        /// SetProfile first shows the embedded placeholder. When real image data arrives, assigning
        /// Photo clears EmbeddedPhoto, so the two are not shown together. Setting Photo to null
        /// leaves EmbeddedPhoto as it is.
        /// </summary>
        public object Photo
        {
            get
            {
                return _Photo;
            }
            set
            {
                if (_Photo != value)
                {
                    _Photo = value;
                    if (_Photo != null)
                    {
                        EmbeddedPhoto = null;
                    }
                    NotifyPropertyChanged("Photo");
                }
            }
        }
        public string EmbeddedPhoto {
            get
            {
                return _EmbeddedPhoto;
            }
            set
            {
                if (_EmbeddedPhoto != value)
                {
                    _EmbeddedPhoto = value;
                    NotifyPropertyChanged("EmbeddedPhoto");
                }

            }
        }
        /// <summary>
        /// Every condition is read live. Example: with VideoAlwaysOnline true, the contact's
        /// presence is ignored, so a connected, non-desktop, video-allowed profile can always be
        /// called. Connectivity changes are not announced here; the value refreshes through
        /// ProfileOnlineChanged, SetAllowVideo and GetPermissions.
        /// </summary>
        public bool CanVideoCall
        {
            get
            {
                return !Configuration.Current.DesktopView && allowVideo && Dependentor.NetworkControl.GlobalInstance.Connected() &&
                        (
                          Configuration.Current.VideoAlwaysOnline || contacts.IsProfileOnline()
                        );
            }
        }
        public string PageTitle
        {
            get
            {
                return AppResources.DisplayProfile;
            }
        }
        /// <summary>
        /// Example: on iOS this is ToGoBackToLockedDisplay alone. Elsewhere it is
        /// ToGoBackToLockedDisplayArrow, followed by ToUnlockDisplay when LockTheDisplay is on.
        /// </summary>
        public string LockedDisplayHint
        {
            get
            {
				return isIOS ? AppResourcesDisplay.ToGoBackToLockedDisplay 
								 : AppResourcesDisplay.ToGoBackToLockedDisplayArrow + 
									(Configuration.Current.LockTheDisplay ? AppResourcesDisplay.ToUnlockDisplay : "");
            }
        }
        public bool LockedDisplayHintVisible
        {
            get
            {
				return Configuration.Current.DisplayOnly;
            }
        }
		/// <summary>
		/// These are plain auto-properties. Setting them raises no notification, so
		/// CheckLicenceValidity announces them explicitly.
		/// </summary>
		public string TrialPeriodMessage { get; set; }
		public bool TrialPeriodMessageVisible { get; set; }
		public bool LicenceExpired { get; set; }	
		public SubscriptionState? LicenceStatus { get; set; }
		public bool IsTrialLicence { get; set; }

		/// <summary>
		/// Hidden in display-only mode or without a profile. A private profile depends only on
		/// HasCommunicationLog. An institution profile also needs Journal view permission, checked
		/// synchronously.
		/// </summary>
		public bool CommLogVisible 
		{ 
			get
			{
                if (Profile == null || Configuration.Current.DisplayOnly)
                {
                    return false;
                }
                else if (!Profile.InstitutionProfile)
				{
                    return Profile.HasCommunicationLog;
				}
				else
				{
                    return Profile.HasCommunicationLog && dbService.PermissionRepository.HasViewPermission(Profile.ID, ProfileAccessModules.Journal);
				}
			}
		}
        public bool ProfileInfoBIOVisible
        {
            get => !Configuration.Current.DisplayOnly && Profile != null && Profile.HasLifeStory && HasLifeStoryPermission;
        }
        public bool BasicInfoVisible
        {
            get => !Configuration.Current.DisplayOnly && Profile != null && HasBasicInfoPermission;
        }
        /// <summary>
        /// Example: an organization user on a non-master institution profile gets true, while a
        /// non-organization user on the same profile gets false. Any non-master private profile
        /// qualifies outside display-only mode.
        /// </summary>
        public bool CanGenerateDisplayCode
        {
            get => !Configuration.Current.DisplayOnly && Profile != null && !IsMasterProfile &&
                    (dbService.OrganizationUser || !Profile.InstitutionProfile);
        }
        public bool ADLVisible
        {
            get => !Configuration.Current.DisplayOnly && Profile != null && Profile.HasADL && HasADLPermission;
        }
        public bool IndividualPlanVisible
        {
            get => !Configuration.Current.DisplayOnly && Profile != null && Profile.HasIndividualPlan && HasIndividualPlanPermission;
        }
        
        public bool ProgressVisible
        {
            get => !Configuration.Current.DisplayOnly && Profile != null && HasProgressPermission;
        }

        /// <summary>
        /// HasModifyProfilesPermission is not declared in this class, and GetPermissions
        /// re-announces it on every permission refresh.
        /// </summary>
        public bool ProfileSettingsVisible
        {
            get => HasModifyProfilesPermission && !IsMasterProfile;
        }

        public bool CarerSettingsVisible
        {
            get => HasCarersPermission && !IsMasterProfile;
        }

        bool IsMasterProfile
        {
            get => Profile != null && Profile.GroupMasterProfile;
        }

        /// <summary>
        /// Notifies on every assignment, including unchanged values. In this class only
        /// ConsentCheckBoxClicked writes it.
        /// </summary>
        public bool SendContentDetails 
        { 
            get => _SendContentDetails;
            set
            {
                _SendContentDetails = value;
                NotifyPropertyChanged(nameof(SendContentDetails));
            }
        }

        /// <summary>
        /// Notifies on every set. AcceptProfileConsentCommand's predicate reads this value.
        /// </summary>
        public bool ProfileConsentViewVisible
        {
            get => _ProfileConsentViewVisible;
            set
            {
                _ProfileConsentViewVisible = value;
                NotifyPropertyChanged(nameof(ProfileConsentViewVisible));
            }
        }

        public string ProfileConsentViewTitle => $"{AppResources.TermsOfUse} {AppResources.and} {AppResources.PrivacyPolicy}";
        /// <summary>
        /// Formatted with ProfileName, which SetProfile fills. IsProfileConsentAcceptedCompleted
        /// re-announces this text whenever it shows the view.
        /// </summary>
        public string ProfileConsentViewContent => string.Format(AppResourcesDisplay.WeHaveUpdatedOurTerms, this.ProfileName);

        public string CloseLabel => AppResourcesDisplay.Close;
        public string IAgreeLabel => AppResources.IAgree;
        public string SendLabel => AppResources.Send;
        public string TermsOfUseLabel => AppResources.TermsOfUse;
        public string PrivacyPolicyLabel => AppResources.PrivacyPolicy;

        public bool QuickAddActionViewVisible
        {
            get => _QuickAddActionViewVisible;
            set
            {
                _QuickAddActionViewVisible = value;
                NotifyPropertyChanged(nameof(QuickAddActionViewVisible));
            }
        }

        /// <summary>
        /// True if any of the five modify permissions is granted. Both this and QuickAddCommand's
        /// predicate are refreshed at the end of GetPermissions.
        /// </summary>
        public bool QuickAddActionVisible
        { 
            get => HasModifyCalendarPermission || HasModifyNotesPermission || HasModifyGalleryPermission || HasModifyCarersPermission || HasModifyCommLogPermission;
        }

        /// <summary>
        /// The comparisons with false mean a null Profile yields false. Example: a private,
        /// non-master profile that is Linked, or has any ProfileLinkId, gives true.
        /// </summary>
        public bool ProfileSharedInfoVisible 
        {
            get =>  Profile?.InstitutionProfile == false && 
                    Profile?.GroupMasterProfile == false && 
                    (Profile?.Linked == true || Profile?.ProfileLinkId != null);
        }
        #endregion

        /// <summary>
        /// On non-Windows and online, a PaymentVM is built for the default single profile. Offline,
        /// a confirm dialog is shown and not awaited. On Windows, WebAppPath is sent without
        /// checking connectivity.
        /// </summary>
        private void SetupLicence()
        { 
            if (!Dependentor.Platform.GlobalInstance.IsWindows)
            {
                if (Dependentor.NetworkControl.GlobalInstance.Connected())
                {
                    ShowLicencePaymentScreen?.Invoke(this, new PaymentVM(dbService.SelectDefaultSingleProfile()));

                }
                else
                {
                    UserDialogs.GlobalInstance.ConfirmAsync(AppResources.PleaseSwitchOnInternetConnection, AppResourcesDisplay.LicenceSetup, AppResourcesDisplay._OK);
                }

            }
            else
            {
                //open web page 
                ShowLicencePaymentScreen?.Invoke(this, Configuration.Current.WebAppPath);
            }
        }

        /// <summary>
        /// The link is generated with null for both arguments. Unlike SetupLicence, there is no
        /// connectivity check on either platform.
        /// </summary>
        private void SetupAppStorePayment()
        {
            if (!Dependentor.Platform.GlobalInstance.IsWindows)
            {
                ShowLicencePaymentScreen?.Invoke(this, InAppBilling.GenerateAppStoreSubscriptionLink(null, null));
            }
            else
            {
                //open web page 
                ShowLicencePaymentScreen?.Invoke(this, Configuration.Current.WebAppPath);
            }
        }

        /// <summary>
        /// Offline, a warning toast appears for profiles other than the user's own, but the gallery
        /// event is still raised. Only a null Profile stops it.
        /// </summary>
        private void ShowGalleryPreviewScreen()
        {
			if (Profile != null)
			{
				if (!Dependentor.NetworkControl.GlobalInstance.Connected() && !Configuration.Current.IsCurrentOwnProfile(Profile.ID))
				{
					UserDialogs.GlobalInstance.WarnToast(AppResources.WithNoInternetSomePhotos, 4000);
				}
				if (ShowPhotoGalleryScreen != null)
				{
					ShowPhotoGalleryScreen(this, EventArgs.Empty);
				}
			}
		}
		/// <summary>
		/// Raised only when there is a subscriber and a profile. The same guard is used by the
		/// calendar, messages and lock-mode handlers below.
		/// </summary>
		private void ShowGuestbook()
		{
			if (ShowGuestbookScreen != null && Profile != null)
			{
                // No interactive profile selector: not available in Settings section
                ShowGuestbookScreen(this, new ProfileEventArgs { Profile = Profile });
			}
		}
		private void ShowProfileCalendarClicked()
		{
			if (ShowProfileCalendar != null && Profile != null)
			{
                // No interactive profile selector: not available in Settings section
                ShowProfileCalendar(this, new ProfileEventArgs { Profile = Profile });
			}
		}
        private void ShowProfileMessagesClicked()
        {
            if (ShowProfileMessages != null && Profile != null)
            {
                // No interactive profile selector: not available in Settings section
                ShowProfileMessages(this, new ProfileEventArgs { Profile = Profile });
			}
		}
		/// <summary>
		/// The event carries no profile, but a non-null Profile is still required before it is
		/// raised.
		/// </summary>
		private void SwitchLockModeClicked()
		{
			if (SwitchLockMode != null && Profile != null)
			{
				SwitchLockMode(this, EventArgs.Empty);
			}
		}

        /// <summary>
        /// VideoCallCommand's predicate reads this flag. The setter notifies on every assignment.
        /// </summary>
        private bool _canNavigate = true;
        public bool CanNavigate
        {
            get => _canNavigate;
            set
            {
                _canNavigate = value;
                NotifyPropertyChanged(nameof(CanNavigate));
            }
        }
		/// <summary>
		/// Navigation is blocked first, so repeated taps are ignored. Example: VideoAlwaysOnline is
		/// on and the service is not signed in. A status message is produced and shown, the else
		/// branch restores CanNavigate, and no call is attempted. When VideoAlwaysOnline is off,
		/// presence was already required by CanVideoCall, so the status is skipped.
		/// </summary>
		private void VideoCallClicked()
        {
            CanNavigate = false;
            var videoCallStatus = Configuration.Current.VideoAlwaysOnline ? GetVideoCallStatus() : null; //means online video call

            if (videoCallStatus != null)
            {
                UserDialogs.GlobalInstance.AlertAsync(videoCallStatus, AppResources.VideoCallNotPossible, AppResourcesDisplay._OK).ConfigureAwait(false);
            }

			// On success, CanNavigate stays false, and RefreshModel later resets it. The
			// limit-reached and failure paths restore it in the callback.
			if (videoCallStatus == null && VideoCallScreen != null && Profile != null)
			{
                // No interactive profile selector: not available in Settings section
                dbService.CanVideoCall(Profile.DefaultSingleProfile.Id).ContinueWith(task => Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() => {
                    // A faulted or cancelled check gives the rejected-or-failed toast instead of
                    // reading task.Result, which would rethrow.
                    if (task.Status == TaskStatus.RanToCompletion)
                    {
                        if (task.Result)
                        {
                            VideoCallScreen?.Invoke(this, new SingleProfileEventArgs { Profile = Profile.DefaultSingleProfile });
                        }
                        else
                        {
                            UserDialogs.GlobalInstance.AlertAsync(string.Format(AppResources.VideoCallsLimitReached, ProfileName), AppResources.VideoCalls, AppResourcesDisplay._OK);
                            CanNavigate = true;
                        }
                    }
                    else
                    {
                        UserDialogs.GlobalInstance.InfoToast(AppResources.VideoCallRejectedOrFailed, 4000);
                        CanNavigate = true;
                    }
                }));
			}
            else
            {
                CanNavigate = true;
            }
        }
		/// <summary>
		/// Reached when CanVideoCall is false, so the dialog shows the first failing reason from
		/// GetVideoCallStatus.
		/// </summary>
		private void VideoCallInfoClicked()
		{
            var videoCallStatus = GetVideoCallStatus();

            UserDialogs.GlobalInstance.AlertAsync(videoCallStatus, AppResources.VideoCallNotPossible, AppResourcesDisplay._OK).ConfigureAwait(false);
        }

        /// <summary>
        /// Checks run in a fixed order and the first failure wins: video not allowed, then not
        /// signed in, then contact offline, then the device offline. Example: a device that is both
        /// offline and has its contact offline reports the contact message. Returns null when every
        /// check passes.
        /// </summary>
        private string GetVideoCallStatus()
        {
            string videoCallStatus = null;
            if (!allowVideo)
            {
                videoCallStatus = dbService.OrganizationUser ? AppResources.VideoCallNotAllowed_OrgUser : AppResources.VideoCallNotAllowed;
            }
            else if (!videoService.SignedIn)
            {
                videoCallStatus = AppResources.VideoCallNotSignedToService;
            }
            else if (!contacts.IsOnline(VideoAccountToListen ?? Profile?.VideoAccount))
            {
                videoCallStatus = AppResources.DisplayProfileYouTryingCall;
            }
            else if (!Dependentor.NetworkControl.GlobalInstance.Connected())
            {
                videoCallStatus = AppResources.YouAreOffline + " " + AppResources.ConnectToInternet;
            }

            return videoCallStatus;
        }

        /// <summary>
        /// Does nothing when Profile is null. The event carries the profile supplied by the
        /// selector callback, not Profile itself.
        /// </summary>
        private void InfoCardsClicked()
        {
			if (Profile != null)
			{
                Dependentor.InteractiveProfileSelector.GlobalInstance.RunOnSelectedProfile(Profile, selectedProfile =>
				{
				    ShowInfoCards?.Invoke(this, new ProfileEventArgs { Profile = selectedProfile });
                });
			}
        }
        /// <summary>
        /// The continuation runs off the main thread and reads t.Result, so a failed dialog task
        /// would throw there. Only an Upgrade answer hops to the main thread to raise
        /// GoToPaymentClicked.
        /// </summary>
        private void ShowNotPurchasedInfo()
        {
			UserDialogs.GlobalInstance.ConfirmAsync(AppResources.YouCanUpgradeYourSubscriptionToUseThis, AppResources.NotAvailableOnYourSubscription, AppResources.Upgrade, AppResources.Cancel).ContinueWith(t =>
			{
				if (t.Result)
				{
					Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
					{
                        GoToPaymentClicked?.Invoke(this, new SingleProfileEventArgs { Profile = Profile.DefaultSingleProfile });
                    });
				}
			});
        }

        #region Private members
        /// <summary>
        /// Written by SetAllowVideo, sometimes from a permission-task continuation rather than the
        /// main thread.
        /// </summary>
        private bool allowVideo;
        private VideoContactListener contacts;
        private IVideoService videoService;
        private bool isIOS;
        /// <summary>
        /// Set once consent is known to be accepted, either from the server check or from
        /// OnCloseProfileConsentView.
        /// </summary>
        private bool consentAcceptanceChecked;

        public bool _UserLoggedIn = false;
        private bool _DesktopModeOn = false;
        private bool _CanLockDisplay = false;
        private bool _CanUnlockDisplay = false;
        /// <summary>
        /// Ensures that the trial-expiry event fires only once per instance, however often the
        /// licence is rechecked.
        /// </summary>
        private bool ExpiringTrialPeriodInfoShown;
        private object _Photo = null;
        public string _EmbeddedPhoto;
        private bool _SendContentDetails;
        private bool _ProfileConsentViewVisible;
        private bool _QuickAddActionViewVisible;

        /// <summary>
        /// A faulted, cancelled or null result leaves the current Profile in place, and SetProfile
        /// is not called.
        /// </summary>
        private void srv_GetProfileAsyncCompleted(Task<Profile> task)
        {
            if (task.Status == TaskStatus.RanToCompletion &&
                task.Result != null)
            {
				Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
				{
					Profile = task.Result;
					SetProfile();
				});
            }
            else
            {
                AggregateException ex = task.Exception;
            }
        }

        /// <summary>
        /// Reset to false first, so a profile without video, or a pending organization permission
        /// query, disables calling. For organization users, the permission answer arrives later and
        /// triggers its own command invalidation and CanVideoCall notification. Other users take
        /// Profile.AllowVideo directly.
        /// </summary>
        private void SetAllowVideo()
        {
            allowVideo = false;
            if (Profile.VideoEnabled())
            {
                if (dbService.OrganizationUser)
                {
                    dbService.PermissionRepository.HasPermissionAsync(Profile.ID.SingleId, LocationPermissions.HasVideo).ContinueWith(t =>
                    {
                        if (t.Status == TaskStatus.RanToCompletion)
                        {
                            allowVideo = t.Result;
                            Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                            {
                                ((Command)VideoCallCommand).CanActionInvalid();
                                NotifyPropertyChanged(nameof(CanVideoCall));
                            });
                        }
                    });
                }
                else
                {
                    allowVideo = Profile.AllowVideo;
                }
            } 
        }

		/// <summary>
		/// The image is requested through dbService.SelectDefaultSingleProfile(), not Profile. It
		/// is assigned on the main thread only if the load succeeded with data. SetProfile does not
		/// refresh permissions; that happens only through PermissionsUpdated.
		/// </summary>
		private void SetProfile()
		{
			EmbeddedPhoto = "DorveRex.XForms.Images.ProfileScreen.png"; // wrong naming, but now coming from PCL assembly; cannot use just the directory, as "." home dir is the device root
			if (Profile.HasImage)
			{
				dbService.SelectDefaultSingleProfile().GetProfileImageDataAsync().ContinueWith(t =>
				{
					if (t.Status == TaskStatus.RanToCompletion && t.Result != null)
					{
						Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
						{
							Photo = Dependentor.ImageUtility.GlobalInstance.ImageSourceFromStream(() => t.Result);
						});
					}
				});
			}
			ProfileName = Profile.ShortName;
			HasNoInfoCards = !Profile.InfoCards;
			HasNoGuestbook = !Profile.HasGuestbook;

			NotifyPropertyChanged("ProfileName");
			NotifyPropertyChanged("HasNoInfoCards");
			NotifyPropertyChanged("HasNoGuestbook");

			CheckLicenceValidity();
		}
        
        /// <summary>
        /// Queries run one after another on a background thread. Thanks to &amp;&amp;,
        /// non-organization users skip the organization-only queries entirely. Example: an
        /// institution profile with InfoCards false gets HasInfoCardsOrNotInstitution false without
        /// any query, and a private profile gets true. The continuation has no options, so it also
        /// runs if a query faulted, announcing whatever values were set up to that point.
        /// </summary>
        private Task GetPermissions()
        {
            return Task.Run(async () =>
                {
                    HasEventsPermission = await dbService.PermissionRepository.HasViewPermissionAsync(Profile.ID, ProfileAccessModules.Calendar);
					HasMessagesPermission = await dbService.PermissionRepository.HasViewPermissionAsync(Profile.ID, ProfileAccessModules.Notes);
                    HasPhotosPermission = await dbService.PermissionRepository.HasViewPermissionAsync(Profile.ID, ProfileAccessModules.Photos);
                    HasCarersPermission = await dbService.PermissionRepository.HasViewPermissionAsync(Profile.ID, ProfileAccessModules.FamilyCarers);
                    HasLifeStoryPermission = dbService.OrganizationUser && await dbService.PermissionRepository.HasViewPermissionAsync(Profile.ID, ProfileAccessModules.LifeStory);
                    HasBasicInfoPermission = dbService.OrganizationUser && await dbService.PermissionRepository.HasViewPermissionAsync(Profile.ID, ProfileAccessModules.Profiles);
                    HasADLPermission = dbService.OrganizationUser && await dbService.PermissionRepository.HasViewPermissionAsync(Profile.ID, ProfileAccessModules.ADL);
                    HasIndividualPlanPermission = dbService.OrganizationUser && await dbService.PermissionRepository.HasViewPermissionAsync(Profile.ID, ProfileAccessModules.IndividualPlan);
                    HasInfoCardsOrNotInstitution = !Profile.InstitutionProfile || (Profile.InfoCards && await dbService.PermissionRepository.HasViewPermissionAsync(Profile.ID, ProfileAccessModules.InfoCards));
					HasGuestbookOrNotInstitution = !Profile.InstitutionProfile || (Profile.HasGuestbook && await dbService.PermissionRepository.HasViewPermissionAsync(Profile.ID, ProfileAccessModules.Guestbook));
                    // Progress comes from the user's global permissions rather than a per-profile
                    // module check.
                    HasProgressPermission = dbService.OrganizationUser && (await dbService.PermissionRepository.CurrentUserGlobalPermissions()).Contains(GlobalPermissions.Progress);
                }).ContinueWith((t) =>
                {
                    Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                    {
                        // Example: a private profile without video outside desktop view gets
                        // HasVideoFeatureOrNotInstitution true and HasNoVideoFeature true. In
                        // desktop view the first flag is always false.
                        HasNoVideoFeature = !Profile.VideoEnabled();
                        HasVideoFeatureOrNotInstitution = !Configuration.Current.DesktopView && (Profile.VideoEnabled() || !Profile.InstitutionProfile);
                        // SetAllowVideo runs before CanVideoCall is announced below. For
                        // organization users the real answer may still be pending, and it
                        // announces CanVideoCall again when it arrives.
                        SetAllowVideo();
                        NotifyPropertyChanged(nameof(HasEventsPermission));
                        NotifyPropertyChanged(nameof(HasMessagesPermission));
                        NotifyPropertyChanged(nameof(HasPhotosPermission));
                        NotifyPropertyChanged(nameof(HasCarersPermission));
						NotifyPropertyChanged(nameof(HasModifyProfilesPermission));
						NotifyPropertyChanged(nameof(HasModifyCalendarPermission));
						NotifyPropertyChanged(nameof(HasModifyCarersPermission));
						NotifyPropertyChanged(nameof(HasModifyNotesPermission));
						NotifyPropertyChanged(nameof(HasModifyGalleryPermission));
						NotifyPropertyChanged(nameof(HasLifeStoryPermission));
						NotifyPropertyChanged(nameof(EventImagesVisible));
                        NotifyPropertyChanged(nameof(HasInfoCardsOrNotInstitution));
                        NotifyPropertyChanged(nameof(HasGuestbookOrNotInstitution));
                        NotifyPropertyChanged(nameof(HasVideoFeatureOrNotInstitution));
                        NotifyPropertyChanged(nameof(HasNoVideoFeature));
                        NotifyPropertyChanged(nameof(CommLogVisible));
                        NotifyPropertyChanged(nameof(LockedDisplayHint));
                        NotifyPropertyChanged(nameof(ADLVisible));
                        NotifyPropertyChanged(nameof(ProfileInfoBIOVisible));
                        NotifyPropertyChanged(nameof(IndividualPlanVisible));
                        NotifyPropertyChanged(nameof(BasicInfoVisible));
                        NotifyPropertyChanged(nameof(QuickAddActionVisible));
                        NotifyPropertyChanged(nameof(CanVideoCall));
                        NotifyPropertyChanged(nameof(ProfileSettingsVisible));
                        NotifyPropertyChanged(nameof(CarerSettingsVisible));
                        NotifyPropertyChanged(nameof(HasProgressPermission));
                        NotifyPropertyChanged(nameof(ProgressVisible));
                        ((Command)VideoCallCommand).CanActionInvalid();
                        ((Command)VideoCallInfoCommand).CanActionInvalid();
                        ((Command)QuickAddCommand).CanActionInvalid();
                    });
                });
        }
        
		/// <summary>
		/// Skipped for a null profile or an institution profile. Once the MobileSubscriptions
		/// result is built, a null LicenceEndDate changes nothing except IsTrialLicence, which is
		/// then not announced. Branch order matters: expiry or pending payment wins over grace
		/// period, and grace period wins over trial.
		/// </summary>
		private void CheckLicenceValidity()
		{
            if (Profile != null && !Profile.InstitutionProfile)
            {
                Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                {
                    DateTime now = DateTime.UtcNow;
                    var info = new MobileSubscriptions(Profile.TrialEndDate, Profile.LicenceEndDate, Profile.LicenceStatus, now);
                    IsTrialLicence = info.IsTrialLicence;

                    var licenceEndDate = info.LicenceEndDate;
                    if (licenceEndDate != null)
                    {
                        string expiringPeriod = string.Empty;

                        if ((now >= licenceEndDate ||
                             info.IsPaymentPendingState))
                        {
                            LicenceExpired = true;
                            LicenceStatus = Profile.LicenceStatus;
                        }
                        else if (info.IsInGracePeriod)
                        {
                            int days = info.CalculateDaysBeforeExpiry();
                            // Example: 5 days left gives the days message filled with 5, and 0 or
                            // fewer gives the expires-today message.
                            expiringPeriod = days > 0 ? string.Format(AppResources.PaymentIssueGracePeriodeDays, days) : AppResources.PaymentIssueGracePeriodeExpiredToday;
                            TrialPeriodMessageVisible = true;
                        }
                        else if (IsTrialLicence)
                        {
                            int days = info.CalculateDaysBeforeExpiry();
                            expiringPeriod = info.Create30DaysTrailExpiryMessage(days);
                            // Example: a trial with 2 days left raises the event once. Later
                            // rechecks still update the message text but do not raise the event
                            // again.
                            if (!ExpiringTrialPeriodInfoShown && days <= 3)
                            {
                                ShowExpiringTrialPeriodInfo?.Invoke(this, expiringPeriod + ". " + AppResources.PleaseSetupPayment);
                                ExpiringTrialPeriodInfoShown = true;
                            }
                            TrialPeriodMessageVisible = true;
                        }
                        else
                        {
                            LicenceExpired = false;
                        }

                        // expiringPeriod stays empty in the expired and paid branches, so those
                        // clear any earlier message.
                        TrialPeriodMessage = expiringPeriod;
                        NotifyPropertyChanged(nameof(TrialPeriodMessage));
                        NotifyPropertyChanged(nameof(LicenceExpired));
                        NotifyPropertyChanged(nameof(TrialPeriodMessageVisible));
                        NotifyPropertyChanged(nameof(IsTrialLicence));
                        NotifyPropertyChanged(nameof(LicenceStatus));
                        ((Command)GoToLicenceWebPageCommand).CanActionInvalid();
                        ((Command)CloseViewCommand).CanActionInvalid();
                    }
                });
            }
		}

        /// <summary>
        /// A faulted or cancelled check changes nothing. False shows the consent view and refreshes
        /// its text. True hides the view and marks consent as checked.
        /// </summary>
        private void IsProfileConsentAcceptedCompleted(Task<bool> task)
        {
            if (task.Status == TaskStatus.RanToCompletion)
            {
                Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() => 
                { 
                    if (!task.Result)
                    {
                        ProfileConsentViewVisible = true;
                        NotifyPropertyChanged(nameof(ProfileConsentViewContent));
                    }
                    else
                    {
                        ProfileConsentViewVisible = false;
                        consentAcceptanceChecked = true;
                    }
                });
            }
        }

        /// <summary>
        /// Offline, only a toast is shown and the view stays open. Online, consent is marked, the
        /// view hidden, and the acceptance sent with the two-letter language code, for example "en"
        /// for English cultures. The returned task is not awaited.
        /// </summary>
        private void OnCloseProfileConsentView()
        {
            if (!Dependentor.NetworkControl.GlobalInstance.Connected())
            {
                UserDialogs.GlobalInstance.InfoToast(AppResources.ConnectToInternet, 3000);
            }
			else
			{
				consentAcceptanceChecked = true;
				ProfileConsentViewVisible = false;
				dbService.SetProfileConsentAccepeted(Profile.DefaultSingleProfile.Id, Localize.GlobalInstance.GetCurrentCultureInfo().TwoLetterISOLanguageName).ConfigureAwait(false);
            }
        }

        #endregion
    }

}
