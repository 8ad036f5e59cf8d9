/*
 * Offers PIN login to the signed-in user and sets it up. AskUserPinLoginSetup checks the device
 * configuration and asks in a dialog. After a yes, it opens the setup page bound to this
 * controller, whose SetPINCommand runs SetPIN. SetPIN validates the entered fields, then sets the
 * PIN, registers the device and adds the current user to the configuration's PIN users. Pending
 * disables the command while those calls run, and the public setters announce their changes on the
 * main thread. The page field ties the page that was opened to the one that is closed on success.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Cyvimex;

namespace DorveRex.Core
{
    /// <summary>
    /// Offers a signed-in user PIN login on this device: asks first, then shows the PIN page
    /// (the controller is its model), sets the PIN, registers the device for PIN login and adds
    /// the user to the device's PIN users.
    /// </summary>
    public class SetupPINDeviceController : INotifyPropertyChanged
    {
        /// <summary>
        /// Shortest PIN that SetPIN accepts after trimming: a 3-digit PIN is rejected, and a
        /// 4-digit one passes if every character is a digit.
        /// </summary>
        public const int MinPINLength = 4;

        readonly IViewLoader viewLoader;
        readonly IDBUserService dbService;
        /// <summary>
        /// Page created by AskUserPinLoginSetup. SetPIN dismisses it only while it is still the
        /// current page, so a user who has already moved on is not popped off some other page.
        /// </summary>
        object page;

        public SetupPINDeviceController(IViewLoader viewLoader, IDBUserService dbService)
        {
            this.viewLoader = viewLoader;
            this.dbService = dbService;
            // A user with no login record counts as not external. An external user is not asked
            // for the old password: this drives PasswordVisible and relaxes SetPIN's validation.
            ExternalUser = Configuration.Current.GetUserLogin(dbService.UserId)?.ExternalUser ?? false;
            // The can-execute check reads Pending, so the save button is disabled while a save
            // runs; Pending's setter triggers the re-check.
            SetPINCommand = new Command(async p => await SetPIN(), p => !Pending);
            CloseCommand = new Command(p => viewLoader.DissmisCurrentPage());
        }

        /// <summary>
        /// Asks only while no user of this device has PIN login (fromAppUnlock: the unlock screen
        /// asked for the reminder) and never on a display-only device.
        /// </summary>
        public async Task AskUserPinLoginSetup(bool fromAppUnlock)
        {
            // Skips on a display-only device or when this user already has PIN login. Unless the
            // unlock screen asked, it also skips when any user of the device has PIN login.
            if (Configuration.Current.DisplayOnly || Configuration.Current.CurrentUserHasPINLogin(dbService.UserId) ||
                (!fromAppUnlock && Configuration.Current.PINUsers.Any()))
                return;

            var setup = await Dependentor.UserDialogs.GlobalInstance.ConfirmAsync(AppResources.IWantLoginWithPIN, AppResources.SetupDeviceForPIN, AppResources.Ok, AppResources.Cancel);
            if (!setup)
                return;
            // Page creation and navigation are posted to the main thread because the dialog's
            // continuation may resume elsewhere.
            Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
            {
                page = viewLoader.CreateSetupPINDevicePage();
                viewLoader.BindModel(page, this);
                viewLoader.NavigateTo(page);
            });
        }

        async Task SetPIN()
        {
            var pin = PIN?.Trim();
            // Rejects an empty trimmed PIN, one shorter than MinPINLength, any non-digit (e.g.
            // "12a4"), a confirmation that differs after trimming, or a missing old password for a
            // non-external user.
            if (string.IsNullOrEmpty(pin) || pin.Length < MinPINLength || !pin.All(char.IsDigit) || pin != PIN2?.Trim()
                || (!ExternalUser && string.IsNullOrEmpty(OldPassword)))
            {
                IsValidStatus = false;
                Status = AppResources.InvalidData;
                return;
            }
            Pending = true;
            try
            {
                // The order matters: the PIN is set before the device is registered, and the user
                // is added locally only after both calls succeed. A failure in either skips the
                // rest and goes to the catch.
                await dbService.SetPIN(OldPassword, pin);
                await dbService.SetupPINDevice();
                var user = await dbService.GetCurrentUser();
                // A missing user is stored with an empty name rather than null.
                Configuration.Current.AddPINUser(user?.Name ?? string.Empty, dbService);
                IsValidStatus = true;
                Status = string.Empty;
                Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                {
                    Dependentor.UserDialogs.GlobalInstance.SuccessToast(AppResources.LoginPInOnDevice);
                    if (viewLoader.IsCurrentPage(page))
                        viewLoader.DissmisCurrentPage();
                });
            }
            catch (Exception e)
            {
                IsValidStatus = false;
                // Shows the innermost exception's message, so the service's own error reaches the
                // user.
                Status = e.GetBaseException().Message;
            }
            // Reached after both success and failure, which re-enables the command.
            Pending = false;
        }

        #region Page properties

        public string PageTitle => AppResources.SetupDeviceForPIN;
        public string PINSetupInfo => AppResources.LoginPInOnDevice;
        public string CloseButonText => AppResources.Cancel;
        public string SetPinButtonText => AppResources.Save;
        public bool ExternalUser { get; }
        /// <summary>
        /// The old-password field is shown only to users who must enter one.
        /// </summary>
        public bool PasswordVisible => !ExternalUser;

        string _OldPassword;
        public string OldPassword { get => _OldPassword; set => Set(ref _OldPassword, value, nameof(OldPassword)); }

        string _PIN;
        public string PIN { get => _PIN; set => Set(ref _PIN, value, nameof(PIN)); }

        string _PIN2;
        public string PIN2 { get => _PIN2; set => Set(ref _PIN2, value, nameof(PIN2)); }

        bool _ShowPassword;
        public bool ShowPassword { get => _ShowPassword; set => Set(ref _ShowPassword, value, nameof(ShowPassword)); }

        string _Status;
        public string Status { get => _Status; set => Set(ref _Status, value, nameof(Status)); }

        bool _IsValidStatus = true;
        public bool IsValidStatus { get => _IsValidStatus; set => Set(ref _IsValidStatus, value, nameof(IsValidStatus)); }

        bool _Pending;
        /// <summary>
        /// Private and raises no change notice; only the command's can-execute state depends on it.
        /// </summary>
        bool Pending
        {
            get => _Pending;
            set
            {
                _Pending = value;
                Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() => ((Command)SetPINCommand).CanActionInvalid());
            }
        }

        public ICommand SetPINCommand { get; }
        public ICommand CloseCommand { get; }

        #endregion

        /// <summary>
        /// Stores without comparing, so every set raises PropertyChanged, even when the value is
        /// the same. The event is posted to the main thread.
        /// </summary>
        void Set<T>(ref T field, T value, string propertyName)
        {
            field = value;
            Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
