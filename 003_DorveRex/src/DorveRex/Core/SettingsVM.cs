/*
 * Holds the data and commands for the page where signed-in users edit their own details.
 * RefreshModel loads the user and the names the user is known as to each profile, and writes them
 * straight into the backing fields on the main thread. It then announces every property at once
 * and clears Modified. Edits stay in memory until Save writes the user record, a picked photo and
 * the language, in that order. Test messages, PIN setup and renaming run through RunAndReport,
 * which shows a toast. Prompts, dialogs and pages are requested through events that SettingsVC
 * handles.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Cyvimex;
using DorveRex.Core.LocalModel;
using static DorveRex.Core.Dependentor;

namespace DorveRex.Core
{
    /// <summary>
    /// The signed-in user's own details ("My details"): name, e-mail, phone, photo and language,
    /// the names the user is known as to each profile, PIN sign-in on this device, and deleting
    /// the account.
    /// </summary>
    public class SettingsVM : EditViewModel<IDBUserService>
    {
        /// <summary>
        /// One profile the user cares for, with the name the user is known as there.
        /// </summary>
        public class UserProfileNameVM
        {
            /// <summary>
            /// The name the user is known as within this profile.
            /// </summary>
            public string UserName { get; set; }
            /// <summary>
            /// Filled from the contract's ProfileName.
            /// </summary>
            public string ProfileNameWithWorksite { get; set; }
            public ICommand EditUserCommand { get; set; }
            public ICommand ShowEditCarerPageCommand { get; set; }
        }

        public class AffectedProfileVM
        {
            public string ProfileName { get; set; }
            public string Description { get; set; }
        }

        /// <summary>
        /// Raised by a row's EditUserCommand; the handler prompts for a name and passes the trimmed
        /// text to UpdateAction.
        /// </summary>
        public event EventHandler<EditUserEventArgs> EditUser;
        public event EventHandler<EditCarerEventArgs> ShowEditCarerPage;
        /// <summary>
        /// Raised only after DeleteMyAccount completes without throwing.
        /// </summary>
        public event EventHandler AccountDeleted;

        /// <summary>
        /// Stays null until RefreshModel loads it, which keeps CanSave false.
        /// </summary>
        private CarerModel user;
        /// <summary>
        /// An in-memory copy of the picked photo, uploaded by Save; null means no new photo.
        /// </summary>
        private Stream newPhoto;
        /// <summary>
        /// Set by ClearPhotoCommand so that Save clears HasImage; picking a new photo resets it.
        /// </summary>
        private bool clearPhoto;

        public SettingsVM(IDBUserService dbService) : base(dbService)
        {
            PageTitle = AppResources.MyDetails;
            Languages = CultureSettings.GetCarerLanguages().ToList();

            AddCameraPhotoCommand = new Command(p => PickPhoto(true));
            AddGalleryPhotoCommand = new Command(p => PickPhoto(false));
            // Drops any photo waiting to be uploaded and hides the current one; the notifications
            // update the image and the clear button.
            ClearPhotoCommand = new Command(p =>
            {
                clearPhoto = true;
                newPhoto = null;
                Photo = null;
                NotifyPropertyChanged(nameof(Photo));
                NotifyPropertyChanged(nameof(ClearPhotoBtnVisibility));
            });
            // Uses the e-mail as currently typed, even if it is unsaved; the Email setter
            // refreshes whether the command can run.
            TestEmailCommand = new Command(p => RunAndReport(() => dbService.SendTestEmail(Email), AppResources.EmailHasBeenSentTo + " " + Email), p => TestEmailEnabled);
            // The number sent is the country code joined to the number, e.g. "+1" and "5550100"
            // give "+15550100". The toast shows only the number.
            TestSmsCommand = new Command(p => RunAndReport(() => dbService.SendTestSMS(PhoneCountryCode + PhoneNumber), AppResources.SMSSentTo + " " + PhoneNumber), p => TestSmsEnabled);
            SetupPINDeviceCommand = new Command(p => RunAndReport(() => dbService.SetupPINDevice(), AppResources.SetupDeviceForPIN));
            // Sends the current state of the toggle; the command can run only when the loaded user
            // allows PIN logins.
            EnableDevicePINLoginCommand = new Command(p => RunAndReport(() => dbService.EnablePINLoginForDevice(EnableDevicePINLogin), AppResources.LoginPInOnDevice), p => CanEnablePINDevice);
            // Asks for the PIN first, and a cancel or a blank PIN stops before the password is
            // asked for. A cancelled password prompt sends nothing. The PIN is trimmed; the
            // password is sent as typed.
            SetPINCommand = new Command(async p =>
            {
                var pin = await UserDialogs.GlobalInstance.PromptNameAsync(AppResources.ChangePIN, AppResources.PIN, AppResources.Ok, AppResources.Cancel, AppResources.PIN, string.Empty);
                if (!pin.Ok || string.IsNullOrWhiteSpace(pin.Text))
                    return;
                var password = await UserDialogs.GlobalInstance.PromptNameAsync(AppResources.ChangePIN, AppResources.Password, AppResources.Ok, AppResources.Cancel, AppResources.Password, string.Empty);
                if (password.Ok)
                    RunAndReport(() => dbService.SetPIN(password.Text, pin.Text.Trim()), AppResources.ChangePIN);
            });
            // Can run for an external account, which has no password, or once any password has
            // been entered.
            ConfirmDeleteAccountCommand = new Command(async p =>
            {
                try
                {
                    await dbService.DeleteMyAccount(DeletePassword);
                    AccountDeleted?.Invoke(this, EventArgs.Empty);
                }
                catch (Exception e)
                {
                    // A 400 answer names the password's fault, as for a change of password.
                    var message = e.GetBaseException() is WebExceptionWithStatus we && we.StatusCode == System.Net.HttpStatusCode.BadRequest
                        ? Utility.PasswordValidationHelper.GetPasswordValidationErrorMessage(we.ErrorData) : e.GetBaseException().Message;
                    // No cancel text is given, so SettingsVC shows a plain alert.
                    ShowInfoDialog?.Invoke(this, new ShowInfoDialogEventArgs { Title = AppResources.DeleteAccount, Message = message, OkBtnText = AppResourcesDisplay._OK });
                }
            }, p => ExternalAccount || DeletePasswordValid);
        }

        #region Commands
        /// <summary>
        /// The settable commands navigate, so SettingsVC assigns them after construction.
        /// </summary>
        public ICommand CancelAndCloseCommand { get; set; }
        public ICommand InfoCommand { get; set; }
        public ICommand DeleteAccountCommand { get; set; }
        public ICommand ChangePasswordCommand { get; set; }
        public ICommand AddCameraPhotoCommand { get; }
        public ICommand AddGalleryPhotoCommand { get; }
        public ICommand ClearPhotoCommand { get; }
        public ICommand TestEmailCommand { get; }
        public ICommand TestSmsCommand { get; }
        public ICommand SetPINCommand { get; }
        public ICommand SetupPINDeviceCommand { get; }
        public ICommand EnableDevicePINLoginCommand { get; }
        public ICommand ConfirmDeleteAccountCommand { get; }
        #endregion

        #region Properties
        public string PageTitle { get; }
        public IList<string> Languages { get; }
        public object Photo { get; private set; }
        public string EmbeddedPhoto => "DorveRex.XForms.Images.User.png";
        public bool ClearPhotoBtnVisibility => Photo != null;
        /// <summary>
        /// False when no login is stored for this user.
        /// </summary>
        public bool ExternalAccount => Configuration.Current.GetUserLogin(dbService.UserId)?.ExternalUser ?? false;
        public bool DeleteAccountBtnVisibile => !dbService.UsingDeviceUser;
        public bool OrganizatonAccountInfoVisible => dbService.OrganizationUser;
        public bool UsesPIN => Configuration.Current.CurrentUserHasPINLogin(dbService.UserId);
        /// <summary>
        /// False until the user has been loaded.
        /// </summary>
        public bool CanEnablePINDevice => user?.EnablePINLogins ?? false;
        public bool TestEmailEnabled => !string.IsNullOrWhiteSpace(Email);
        public bool TestSmsEnabled => !string.IsNullOrWhiteSpace(PhoneNumber);
        public IList<UserProfileNameVM> UserProfileNames { get; private set; }
        public IList<AffectedProfileVM> AffectedProfiles { get; private set; } = new List<AffectedProfileVM>();
        public bool AffectedProfilesVisible => AffectedProfiles.Any();

        string _DisplayName;
        public string DisplayName { get => _DisplayName; set { _DisplayName = value; NotifyPropertyChanged(nameof(DisplayName), alsoFullUpdate: true); } }

        string _Email;
        public string Email
        {
            get => _Email;
            // Also refreshes TestEmailEnabled and the test command, so the button follows the
            // text.
            set { _Email = value; NotifyPropertyChanged(nameof(Email)); NotifyPropertyChanged(nameof(TestEmailEnabled), false); (TestEmailCommand as Command)?.CanActionInvalid(); }
        }

        string _PhoneNumber;
        public string PhoneNumber
        {
            get => _PhoneNumber;
            set { _PhoneNumber = value; NotifyPropertyChanged(nameof(PhoneNumber)); NotifyPropertyChanged(nameof(TestSmsEnabled), false); (TestSmsCommand as Command)?.CanActionInvalid(); }
        }

        string _PhoneCountryCode;
        public string PhoneCountryCode { get => _PhoneCountryCode; set { _PhoneCountryCode = value; NotifyPropertyChanged(nameof(PhoneCountryCode)); } }

        string _SelectedLanguageItem;
        public string SelectedLanguageItem { get => _SelectedLanguageItem; set { _SelectedLanguageItem = value; NotifyPropertyChanged(nameof(SelectedLanguageItem), alsoFullUpdate: true); } }

        bool _EnableDevicePINLogin;
        /// <summary>
        /// Only notifies; the change reaches the service through EnableDevicePINLoginCommand.
        /// </summary>
        public bool EnableDevicePINLogin { get => _EnableDevicePINLogin; set { _EnableDevicePINLogin = value; NotifyPropertyChanged(nameof(EnableDevicePINLogin), false); } }

        string _DeletePassword;
        public string DeletePassword
        {
            get => _DeletePassword;
            // Re-evaluates the delete command, which depends on DeletePasswordValid.
            set { _DeletePassword = value; NotifyPropertyChanged(nameof(DeletePassword), false); NotifyPropertyChanged(nameof(DeletePasswordValid), false); (ConfirmDeleteAccountCommand as Command)?.CanActionInvalid(); }
        }

        /// <summary>
        /// IsNullOrEmpty, so a password of only spaces such as " " counts as entered.
        /// </summary>
        public bool DeletePasswordValid => !string.IsNullOrEmpty(DeletePassword);
        #endregion

        /// <summary>
        /// Reads the user, the user's photo and the names the user is known as to the profiles.
        /// </summary>
        public async void RefreshModel()
        {
            // CanSave returns false while PageBusy is set.
            PageBusy = true;
            try
            {
                // Both reads are awaited in turn, and a failure in either goes to the catch block.
                user = await dbService.GetCurrentUser();
                var names = await dbService.GetUserProfileNames();
                var hasImage = user.HasImage;
                Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                {
                    // Backing fields are written directly, so the setters' per-property
                    // notifications and command refreshes do not run. The single empty-name
                    // notification then announces every property.
                    _DisplayName = user.Name;
                    _Email = user.Email;
                    _PhoneNumber = user.PhoneNumber;
                    _PhoneCountryCode = user.PhoneNumberCountryCode;
                    _SelectedLanguageItem = CultureSettings.GetLanguageNameByCode(Configuration.Current.UserPreferredLanguage);
                    _EnableDevicePINLogin = Configuration.Current.CurrentUserHasPINLogin(dbService.UserId);
                    // The image source gets a factory that calls the service and waits on its
                    // Result whenever the stream is opened.
                    Photo = hasImage ? ImageUtility.GlobalInstance.ImageSourceFromStream(() => dbService.GetCurrentUserImage().Result) : null;
                    UserProfileNames = names.Select(CreateProfileName).ToList();
                    NotifyPropertyChanged(string.Empty, false);
                    NotifyPropertyChanged(nameof(UserProfileNames), false);
                    PageBusy = false;
                    // Cleared last, so loaded values do not count as edits.
                    Modified = false;
                });
            }
            catch (Exception e)
            {
                Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                {
                    PageBusy = false;
                    // Shows the innermost exception's message in Status.
                    Status = e.GetBaseException().Message;
                });
            }
        }

        UserProfileNameVM CreateProfileName(JaltaLin.Contracts.ProfileUserInfoContract info)
        {
            // Each row's commands capture that row's info, so they act on that row's profile.
            var vm = new UserProfileNameVM { UserName = info.UserName, ProfileNameWithWorksite = info.ProfileName };
            // The carer id is the current user's own id, so the page shows the user's own entry in
            // that profile.
            vm.ShowEditCarerPageCommand = new Command(p => ShowEditCarerPage?.Invoke(this, new EditCarerEventArgs { ProfileId = info.ProfileId, CarerId = dbService.UserId }));
            vm.EditUserCommand = new Command(p => EditUser?.Invoke(this, new EditUserEventArgs
            {
                UserName = info.UserName,
                ProfileName = info.ProfileName,
                UpdateAction = name => RunAndReport(async () =>
                {
                    // Reads the current user's carer record in that profile, sets the new name and
                    // stores the record.
                    var profileService = dbService.SelectProfile(info.ProfileId);
                    var carer = await profileService.GetCarerAsync(dbService.UserId);
                    carer.ProfileName = name;
                    await profileService.UpdateCarerAsync(carer);
                    // Reloads the whole model to show the new name, which also replaces any
                    // unsaved edits on the page.
                    RefreshModel();
                }, AppResources.I_AM_KNOWN_AS + " " + name)
            }));
            return vm;
        }

        void PickPhoto(bool camera)
        {
            var picker = MediaPicker.Create();
            picker.MediaSelected = (s, e) =>
            {
                // A null stream means nothing was picked, and the current state is kept.
                if (e.MediaStream == null)
                    return;
                // The picked stream is copied into memory and rewound so that Save can upload it
                // from the start. Each preview builds a fresh stream from the copied bytes.
                var copy = new MemoryStream();
                e.MediaStream.CopyTo(copy);
                copy.Position = 0;
                newPhoto = copy;
                // A new photo cancels a pending clear.
                clearPhoto = false;
                Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                {
                    Photo = ImageUtility.GlobalInstance.ImageSourceFromStream(() => new MemoryStream(copy.ToArray()));
                    NotifyPropertyChanged(nameof(Photo));
                    NotifyPropertyChanged(nameof(ClearPhotoBtnVisibility), alsoFullUpdate: true);
                });
            };
            if (camera)
                picker.TakePhotoAsync("user_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".jpg", 256);
            else
                picker.SelectGalleryImageAsync(256);
        }

        /// <summary>
        /// Starts the action without awaiting it. The continuation switches to the main thread and
        /// shows doneText when the action succeeded; a faulted or cancelled action shows an error
        /// toast instead.
        /// </summary>
        void RunAndReport(Func<Task> action, string doneText)
        {
            action().ContinueWith(t => Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
            {
                if (t.Status == TaskStatus.RanToCompletion)
                    UserDialogs.GlobalInstance.SuccessToast(doneText);
                else
                    UserDialogs.GlobalInstance.ErrorToast(t.Exception?.GetBaseException().Message);
            }));
        }

        protected override bool CanSave()
        {
            // Also requires a non-blank name, so a name of "  " cannot be saved.
            return Modified && !PageBusy && user != null && !string.IsNullOrWhiteSpace(DisplayName);
        }

        /// <summary>
        /// Stores the details, the photo and the language.
        /// </summary>
        protected override async void Save()
        {
            PageBusy = true;
            try
            {
                // Only the name is trimmed; the other fields are stored as typed.
                user.Name = DisplayName.Trim();
                user.Email = Email;
                user.PhoneNumber = PhoneNumber;
                user.PhoneNumberCountryCode = PhoneCountryCode;
                if (clearPhoto)
                    user.HasImage = false;
                // The user record is written first, then the photo, then the language. A failure
                // stops the later steps, and the earlier ones stay stored.
                await dbService.UpdateCurrentUser(user);
                if (newPhoto != null)
                    await dbService.SetUserImageDataAsync(newPhoto);
                if (!string.IsNullOrEmpty(SelectedLanguageItem))
                {
                    await dbService.SetCurrentUserLanguage(CultureSettings.GetLanguageCodeByName(SelectedLanguageItem));
                    // The local preference changes only after the server has accepted the
                    // language.
                    Configuration.Current.UserPreferredLanguage = CultureSettings.GetLanguageCodeByName(SelectedLanguageItem);
                }
                Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                {
                    PageBusy = false;
                    OnSave();
                });
            }
            catch (Exception e)
            {
                Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                {
                    PageBusy = false;
                    // Errors appear in an alert, and PageBusy is cleared so the user can try
                    // again.
                    ShowInfoDialog?.Invoke(this, new ShowInfoDialogEventArgs { Title = AppResources.MyDetails, Message = e.GetBaseException().Message, OkBtnText = AppResourcesDisplay._OK });
                });
            }
        }
    }
}
