using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Threading.Tasks;
using static DorveRex.Core.Dependentor;
using Cyvimex;
using DorveRex.Core.LocalModel;
using JaltaLin.Contracts;
using Xamarin.Essentials;

namespace DorveRex.Core.ViewModels.ProfileLinks
{

    /// <summary>
    /// ViewModel of main wizard view
    /// </summary>
    public class ProfileLinksWizardVM : ProfileToLinkNotificationContract, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        public Action? OnCloseWizard;
        public Action<String>? OnShowUserinfo;
        private readonly IDBUserService dbService;

        #region Bindings
        /// <summary>
        /// Wheter show again this popup
        /// </summary>
        public bool DoNotShowAgain { get; set; }
        /// <summary>
        /// Invited to colaboration text based on International Language Definitions
        /// </summary>
        public String InvitedToColaborationText => String.Format(AppResources.YouHaveBeenInvitedToCollaborationInXProfileByYWorksite, SharedProfile?.ShortName, SharedProfile?.OrganizationName);
        /// <summary>
        /// Description of options presented to user based on conditions
        /// </summary>
        public String InvitedToColaborationOptionsText => LinkPossible ? (SSNMatch ? AppResources.LinkThisProfileWithMatchingProfile : String.Empty) + " " + ((SSNMatch || !AnyProfilesToLink) ? String.Empty : AppResources.LinkThisProfileWithOneOfMatchingProfiles) + " " + (!AnyProfilesToLink ? AppResources.CreateNewPrivateProfileToHaveWriteAccess : String.Empty) : (NotAccessiblePrivateProfileAlreadyLinked ? AppResources.ContactFamilyToHaveWriteAccess : String.Empty) + " " + (CurrentUserNotPermittedToPerformLink ? AppResources.YouAreNotAllowedToLinkProfiles : String.Empty);
        /// <summary>
        /// Shown when link created description
        /// </summary>
        public String LinkedSuccessfullyText => String.Format(AppResources.LinkedSuccessfully, SharedProfile?.ShortName, SharedProfile?.OrganizationName);
        /// <summary>
        /// Array with profiles available to link
        /// </summary>
        public IEnumerable<ProfileLinkVM> AvailableProfilesToLink { get; set; }
        /// <summary>
        /// Shared profile photo
        /// </summary>
        public Object? SharedProfilePhoto => (SharedProfile?.Photo == null || SharedProfile?.Photo?.Length <= 0) ? null : ImageUtility.GlobalInstance.ImageSourceFromStream(() => { return new MemoryStream(SharedProfile.Photo!) { Position = 0 }; });
        /// <summary>
        /// Shared profile photo shown on popup
        /// </summary>
        public Object? SharedProfilePhotoPopup => (SharedProfile?.Photo == null || SharedProfile?.Photo?.Length <= 0) ? null : ImageUtility.GlobalInstance.ImageSourceFromStream(() => { return new MemoryStream(SharedProfile.Photo!) { Position = 0 }; });

        /// <summary>
        /// Wheter list of profiles available to link visible
        /// </summary>
        public bool AvailableLinkListVisible => LinkPossible && AnyProfilesToLink;

        /// <summary>
        /// Wheter create link button visible
        /// </summary>
        public bool CreateProfileLinkButtonVisible => !SSNMatch && LinkPossible;
        /// <summary>
        /// Embedded image resource used when there is no photo
        /// </summary>
        public String? EmbeddedPhoto { get; set; }
        /// <summary>
        /// Wheter show popup when linked
        /// </summary>
        public bool LinkCreatedPopupVisible { get; set; }

        // Command to close wizard
        public ICommand CloseWizardCommand { get; set; }
        // Command to create new profile link
        public ICommand CreateNewProfileLinkCommand { get; set; }
        // Command to close popup
        public ICommand CloseLinkCreatedPopupCommand { get; set; }
        #endregion


        public ProfileLinksWizardVM()
        {
            this.CloseWizardCommand = new Command(p => CloseWizardView(), p => true);
            // A null profile sends a null Id, which is the create-new path. The command can run
            // only when CreateProfileLinkButtonVisible is true, meaning no SSN match and linking
            // is possible.
            this.CreateNewProfileLinkCommand = new Command(p => CreateNewPrivateProfileToLink(null), p => CreateProfileLinkButtonVisible);
            // This can run only while the success popup is shown. CloseWizardView then sets the
            // flag false and raises the notification.
            this.CloseLinkCreatedPopupCommand = new Command(p =>
            {
                LinkCreatedPopupVisible = !LinkCreatedPopupVisible;
                CloseWizardView();
            }, p => LinkCreatedPopupVisible);
        }

        /// <summary>
        /// Chains to the parameterless constructor so the wizard commands exist before the contract
        /// values are copied in.
        /// </summary>
        public ProfileLinksWizardVM(IDBUserService dbService, ProfileToLinkNotificationContract contract) : this()
        {
            this.dbService = dbService;
            this.ProfileUserId = contract.ProfileUserId;
            this.NotAccessiblePrivateProfileAlreadyLinked = contract.NotAccessiblePrivateProfileAlreadyLinked;
            this.CurrentUserNotPermittedToPerformLink = contract.CurrentUserNotPermittedToPerformLink;
            this.SharedProfile = contract.SharedProfile;
            this.AvailableLinks = contract.AvailableLinks;
            // ToArray builds the ProfileLinkVM instances once, so the commands assigned below stay
            // on the same objects the view binds to. A null AvailableLinks leaves this null.
            this.AvailableProfilesToLink = AvailableLinks?.Select(p => new ProfileLinkVM(p)).ToArray();
            // The placeholder resource is used only when the shared profile has no photo bytes.
            // Otherwise it stays null and the view shows SharedProfilePhoto.
            this.EmbeddedPhoto = (SharedProfile?.Photo != null && SharedProfile?.Photo?.Length > 0) ? null : "DorveRex.XForms.Images.Profile.png";
            if (AvailableProfilesToLink != null)
            {
                foreach (var profile in AvailableProfilesToLink)
                {
                    // Choosing a listed profile links the shared profile to that profile's Id.
                    // Each closure captures its own loop variable.
                    profile.ProfileSelectedCommand = new Command(p => CreateNewPrivateProfileToLink(profile), p => true);
                }
            }
        }

        protected void NotifyPropertyChanged(String propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Link to existing private profile
        /// </summary>
        private void CreateNewPrivateProfileToLink(ProfileLinkVM? profile)
        {
            //If we are online we need to notify server
            if (!Dependentor.NetworkControl.GlobalInstanceIfExists.Connected())
            {
                OnShowUserinfo?.Invoke(AppResources.PleaseSwitchOnInternetConnection);
                return;
            }
            // The spinner is shown only after the connectivity check, so the offline return never
            // leaves it open without a matching HideLoading.
            Dependentor.UserDialogs.GlobalInstance.ShowLoading(AppResourcesDisplay.Saving);
            this.dbService.AddProfileToLinkedGroup(this.SharedProfile.Id, profile?.Id).ContinueWith(t =>
            {
                // The continuation runs off the UI thread, so the dialogs and property
                // notifications are posted to the main thread. HideLoading runs whether the call
                // succeeded or not.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    Dependentor.UserDialogs.GlobalInstance.HideLoading();
                    // Faulted and canceled tasks both show the failure message. Only a completed
                    // call shows the success popup.
                    if (t.Status == System.Threading.Tasks.TaskStatus.RanToCompletion)
                    {
                        LinkCreatedPopupVisible = true;
                        NotifyPropertyChanged(nameof(LinkCreatedPopupVisible));
                    }
                    else
                    {
                        OnShowUserinfo?.Invoke(AppResources.FailedtoLinkProfiles);
                    }
                });
            });
        }

        /// <summary>
        /// Close wizard view and notify if user created profile or created popup
        /// </summary>
        private void CloseWizardView()
        {
            // The do-not-show preference is sent only while connected; offline the choice is not
            // stored. The call is not awaited, so the wizard closes without waiting for it.
            if (this.DoNotShowAgain && Dependentor.NetworkControl.GlobalInstanceIfExists.Connected())
            {
                this.dbService.DoNotShowProfileLinkNotificationAgain(this.ProfileUserId).ContinueWith(t => { }).ConfigureAwait(false);
            }
            LinkCreatedPopupVisible = false;
            NotifyPropertyChanged(nameof(LinkCreatedPopupVisible));
            OnCloseWizard?.Invoke();
        }
    }

    /// <summary>
    /// View model use for profile on left column
    /// </summary>
    public class ProfileLinkVM : ProfileLinkOptionContract, INotifyPropertyChanged
    {
        /// <summary>
        /// Wheter selected - some actions are done  depends on this value
        /// </summary>
        private bool _Selected;
        /// <summary>
        /// Embedded image resource used when there is no photo
        /// </summary>
        public String? ProfileToLinkEmbeddedPhoto { get; set; }
        /// <summary>
        /// A new stream at position 0 is created on each load, so repeated image loads never read
        /// from a consumed stream.
        /// </summary>
        public Object? ProfileToLinkPhoto => (Photo == null || Photo?.Length == 0) ? null : ImageUtility.GlobalInstance.ImageSourceFromStream(() => { return new MemoryStream(Photo!) { Position = 0 }; });
        public bool Enabled { get; set; }
        public bool Visible { get; set; }
        /// <summary>
        /// The setter raises OnProfileSelected on every assignment, even when the value is
        /// unchanged, and does so before PropertyChanged.
        /// </summary>
        public bool Selected
        {
            get { return _Selected; }
            set
            {
                _Selected = value;
                OnProfileSelected?.Invoke(this, this);
                NotifyPropertyChanged(nameof(Selected));
            }
        }
        public ICommand? ProfileSelectedCommand { get; set; }

        public event PropertyChangedEventHandler? PropertyChanged;
        public EventHandler<ProfileLinkVM>? OnProfileSelected;

        public ProfileLinkVM()
        {
        }

        public ProfileLinkVM(ProfileLinkOptionContract contract)
        {
            ModelHelper.CopySimpleProperties<ProfileLinkOptionContract, ProfileLinkVM>(contract, this);
            // Same rule as the wizard: the placeholder is used only when Photo is null or empty.
            this.ProfileToLinkEmbeddedPhoto = (Photo != null && Photo?.Length > 0) ? null : "DorveRex.XForms.Images.Profile.png";
        }

        public void NotifyPropertyChanged(String propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
