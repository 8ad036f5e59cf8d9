/*
 * Password and PIN sign-ins each check their input and then go through RunLogin. RunLogin sets
 * LogInPending, which disables the four sign-in commands, awaits the chosen AuthenticateUserAsync
 * overload and then updates state on the UI thread: success raises LoginCompleted with the user
 * service, and failure sets Status or asks for a one-time code. For the external login,
 * ExternalLoginCommand sets the page address and arms a flag. The page then reports every address
 * it visits to ExternalPageUrl, whose setter pulls a token or code out of the query and signs in
 * once with it. The remaining buttons only raise events for the host to handle. The constructor
 * reads the device's PIN users first because which login sections start expanded depends on them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Cyvimex;
using DorveRex.Core.DBWrappper;
using static DorveRex.Core.Dependentor;

namespace DorveRex.Core
{
    /// <summary>
    /// Model of the login screens: sign in with e-mail and password (with a one-time code when
    /// the account asks for it), with a PIN of a user who set one up on this device, or through
    /// the external (Island.is) login page; a display is set up with its setup code. In app-lock
    /// mode it unlocks the signed-in user's session.
    /// </summary>
    public class LoginVM : INotifyPropertyChanged
    {
        public event EventHandler<LoginCompleteResult> LoginCompleted;
        public event EventHandler<IDBGlobalService> CreateProfileForDisplayClicked;
        /// <summary>
        /// Carries the global service together with the trimmed setup code the user entered.
        /// </summary>
        public event EventHandler<(IDBGlobalService, string)> SetDesktopViewByCodeClicked;
        public event EventHandler SignUpClicked;
        /// <summary>
        /// Carries the current UserName, so the host can prefill it; it may be null or blank.
        /// </summary>
        public event EventHandler<string> ForgotPasswordClicked;
        /// <summary>
        /// Arguments are the link address and the page title, both taken from resources.
        /// </summary>
        public event Action<string, string> WebpageLinkClicked;
        public event EventHandler ExternalLoginClicked;
        public event EventHandler ExternalLoginFinished;
        public event EventHandler ProfileByCodeClicked;
        public event EventHandler<IDBUserService> DiscardUserConsentClicked;
        public event EventHandler OtherLoginOptionsClicked;
        public event EventHandler RegisterInstructionsClicked;
        /// <summary>
        /// Carries AppLockViewMode, so the handler can tell a plain logout from leaving the app
        /// lock.
        /// </summary>
        public event EventHandler<bool> LogoutClicked;

        private readonly IDBGlobalService dbService;
        /// <summary>
        /// Every state change made after an await in this class is posted through this runner,
        /// because the properties it changes raise PropertyChanged for the bound views.
        /// </summary>
        private readonly Action<Action> uiThreadRunner;
        /// <summary>
        /// Only read by AdditionalTasksAvailable.
        /// </summary>
        private readonly bool attachNextProfile;
        /// <summary>
        /// Armed by ExternalLoginCommand and disarmed when ExternalPageUrl yields a token.
        /// Redirects that come after that point only store the address and do not sign in again.
        /// </summary>
        private bool externalLoginRunning;

        public LoginVM(IDBGlobalService dbService, Action<Action> uiThreadRunner, bool attachNextProfile)
        {
            this.dbService = dbService;
            this.uiThreadRunner = uiThreadRunner;
            this.attachNextProfile = attachNextProfile;

            // The password, PIN, external and setup-code commands can only run while no sign-in is
            // pending; the LogInPending setter re-evaluates all four.
            LoginCommand = new Command(p => Login(), p => !LogInPending);
            // Finishing the password field runs the same command as the login button.
            PasswordCompletedCommand = LoginCommand;
            LoginPINCommand = new Command(p => LoginWithPIN(), p => !LogInPending);
            PINCompletedCommand = LoginPINCommand;
            ExternalLoginCommand = new Command(p =>
            {
                // The source address is set before the event is raised, so a page bound to it
                // already has the address to load when the host shows it.
                ExternalLoginSource = Configuration.Current.IslandIsLoginUrl;
                externalLoginRunning = true;
                ExternalLoginClicked?.Invoke(this, EventArgs.Empty);
            }, p => !LogInPending);
            ForgottenPasswordCommand = new Command(p => ForgotPasswordClicked?.Invoke(this, UserName));
            SignUpCommand = new Command(p => SignUpClicked?.Invoke(this, EventArgs.Empty), p => SignUpAllowed);
            LogoutCommand = new Command(p => LogoutClicked?.Invoke(this, AppLockViewMode));
            ToggleEmailLoginCommand = new Command(p => EmailLoginExpanded = !EmailLoginExpanded);
            // Opens every section at once. The PIN section opens only when the device has PIN
            // users, so with none it is closed even here.
            ExpandAllLoginsCommand = new Command(p =>
            {
                EmailLoginExpanded = true;
                IslandLoginExpanded = true;
                PINLoginExpanded = PINUsers.Any();
                OtherLoginOptionsClicked?.Invoke(this, EventArgs.Empty);
            });
            NavigateToDeviceSettingsCommand = new Command(p => Platform.GlobalInstance.NavigateToDeviceSettings(Types.DeviceSettingsType.Security));
            TermsOfUseLinkCommand = new Command(p => WebpageLinkClicked?.Invoke(Constants.TermsOfUseLink, AppResources.TermsOfUse));
            PrivacyPolicyLinkCommand = new Command(p => WebpageLinkClicked?.Invoke(Constants.PrivacyPolicyLink, AppResources.PrivacyPolicy));
            SetDesktopViewByCodeCommand = new Command(p =>
            {
                // A blank or whitespace-only code shows an alert without awaiting it, and returns
                // before the event is raised.
                if (string.IsNullOrWhiteSpace(SetupDisplayCode))
                {
                    UserDialogs.GlobalInstance.AlertAsync(AppResources.TheDisplaySetupCodeIsIncorrect, AppResources.NoPermission, AppResourcesDisplay._OK);
                    return;
                }
                Status = string.Empty;
                // The loading indicator is shown before the event is raised and this command does
                // not hide it again.
                UserDialogs.GlobalInstance.ShowLoading(AppResourcesDisplay.Loading);
                // The code is trimmed, so " AB12 " is sent as "AB12".
                SetDesktopViewByCodeClicked?.Invoke(this, (dbService, SetupDisplayCode.Trim()));
            }, p => !LogInPending);
            HelpCommand = new Command(p => HelpVisible = true);
            HideHelpCommand = new Command(p => HelpVisible = false);

            // RefreshModel must run first, because the expanded flags below depend on PINUsers.
            // With PIN users, only the PIN section starts open; with none, the email and external
            // sections start open instead.
            RefreshModel();
            PINLoginExpanded = PINUsers.Any();
            EmailLoginExpanded = IslandLoginExpanded = !PINLoginExpanded;
        }

        #region Commands

        public ICommand LoginCommand { get; }
        public ICommand PasswordCompletedCommand { get; }
        public ICommand LoginPINCommand { get; }
        public ICommand PINCompletedCommand { get; }
        public ICommand ExternalLoginCommand { get; }
        public ICommand ForgottenPasswordCommand { get; }
        public ICommand SignUpCommand { get; }
        public ICommand LogoutCommand { get; }
        public ICommand ToggleEmailLoginCommand { get; }
        public ICommand ExpandAllLoginsCommand { get; }
        public ICommand NavigateToDeviceSettingsCommand { get; }
        public ICommand TermsOfUseLinkCommand { get; }
        public ICommand PrivacyPolicyLinkCommand { get; }
        public ICommand SetDesktopViewByCodeCommand { get; }
        public ICommand HelpCommand { get; }
        public ICommand HideHelpCommand { get; }

        #endregion

        #region Login

        async void Login()
        {
            // The user name must contain more than whitespace, but the password only has to be
            // non-empty, so a password made of spaces is sent unchanged.
            if (string.IsNullOrWhiteSpace(UserName) || string.IsNullOrEmpty(Password))
            {
                Status = AppResources.ThePasswordIsIncorrect;
                return;
            }
            // The one-time code is sent only after the server has asked for it (OTPNeeded), and
            // null otherwise. OrganizationId may also be null.
            await RunLogin(() => dbService.AuthenticateUserAsync(UserName.Trim(), Password, OTPNeeded ? OTP : null, OrganizationId));
        }

        /// <summary>
        /// PIN sign-in for the account chosen in the picker.
        /// </summary>
        async void LoginWithPIN()
        {
            // PINAccountName holds the display name (Item2), while Item1 is the value the PIN
            // sign-in is called with.
            var user = Configuration.Current.PINUsers.FirstOrDefault(u => u.Item2 == PINAccountName);
            if (user.Item1 == null || string.IsNullOrEmpty(PIN))
            {
                Status = AppResources.ThePasswordIsIncorrect;
                return;
            }
            await RunLogin(() => dbService.AuthenticateUserAsync(user.Item1, PIN, OrganizationId));
        }

        /// <summary>
        /// Runs one sign-in and reports it; a refused sign-in leaves a status text, and an account
        /// that needs a one-time code shows the code field.
        /// </summary>
        async Task RunLogin(Func<Task<IDBUserService>> authenticate, string externalToken = null)
        {
            // Status is cleared so a message from an earlier attempt does not stay on screen while
            // this one runs.
            LogInPending = true;
            Status = string.Empty;
            try
            {
                var service = await authenticate();
                // Both outcomes are handled on the UI thread, and LogInPending is cleared first so
                // the commands become usable again.
                uiThreadRunner(() =>
                {
                    LogInPending = false;
                    // A null service counts as refused credentials. The entered password, PIN and
                    // code are kept so the user can correct them.
                    if (service == null)
                    {
                        Status = AppResources.ThePasswordIsIncorrect;
                        return;
                    }
                    // On success the entered secrets and the one-time code state are cleared
                    // before LoginCompleted is raised. The external token is passed along, and it
                    // is null for password and PIN sign-ins.
                    Password = string.Empty;
                    PIN = string.Empty;
                    OTP = string.Empty;
                    OTPNeeded = false;
                    LoginCompleted?.Invoke(this, new LoginCompleteResult { DBService = service, ExternalAuthToken = externalToken });
                });
            }
            catch (Exception e)
            {
                // GetBaseException unwraps nested and aggregate exceptions so the authentication
                // error type can be tested.
                var error = e.GetBaseException();
                uiThreadRunner(() =>
                {
                    LogInPending = false;
                    // A request for a second factor shows the code field and a prompt, so the next
                    // Login call sends OTP along. Wrong credentials give the usual text, and any
                    // other error shows its own message.
                    if (error is AuthService.AuthenticationError authError && authError.Error == AuthService.AuthResult.Need2FA)
                    {
                        OTPNeeded = true;
                        Status = AppResources.SMSCode;
                    }
                    else if (error is AuthService.AuthenticationError denied && denied.Error == AuthService.AuthResult.WrongCredentials)
                        Status = AppResources.ThePasswordIsIncorrect;
                    else
                        Status = error.Message;
                });
            }
        }

        /// <summary>
        /// Called by the host around an automatic sign-in, so the login commands stay disabled
        /// while it runs.
        /// </summary>
        public void AutoLoginPending()
        {
            LogInPending = true;
        }

        public void AutoLoginCompleded()
        {
            LogInPending = false;
            Status = string.Empty;
        }

        public void AutoLoginFailed(AggregateException e)
        {
            LogInPending = false;
            // A null exception leaves Status null.
            Status = e?.GetBaseException().Message;
        }

        /// <summary>
        /// Ends the session of the app lock: the PIN users are read again when asked and the
        /// entered secrets are cleared.
        /// </summary>
        public void SetSessionEnd(bool updatePinUsers)
        {
            Password = string.Empty;
            PIN = string.Empty;
            OTP = string.Empty;
            OTPNeeded = false;
            LogInPending = false;
            // Without updatePinUsers, the PIN picker keeps its current list and selection.
            if (updatePinUsers)
                RefreshModel();
        }

        /// <summary>
        /// Reads the PIN users of this device again.
        /// </summary>
        public void RefreshModel()
        {
            // Only the display names are kept for the picker.
            PINUsers = Configuration.Current.PINUsers.Select(u => u.Item2).ToList();
            // The selection is kept while that name still exists. Otherwise the first name is
            // chosen, or null when the device has no PIN users.
            if (PINAccountName == null || !PINUsers.Contains(PINAccountName))
                PINAccountName = PINUsers.FirstOrDefault();
            // PINUsers has a private setter that raises no notification, and the two visibility
            // flags read configuration and device state that no setter tracks, so all three are
            // announced here.
            NotifyPropertyChanged(nameof(PINUsers));
            NotifyPropertyChanged(nameof(OtherLoginOptionsButtonVisible));
            NotifyPropertyChanged(nameof(ScreenLockMissingmessageVisible));
        }

        public void RefreshTextProperties()
        {
            // An empty property name tells bindings that every property changed, so all labels are
            // read again from the resources.
            NotifyPropertyChanged(string.Empty);
        }

        #endregion

        #region External login

        string _ExternalLoginSource;
        public string ExternalLoginSource { get => _ExternalLoginSource; set => Set(ref _ExternalLoginSource, value); }
        public string ExternalCookies { get; set; }

        string _ExternalPageUrl;
        /// <summary>
        /// Set by the login page as it navigates. The page that comes back with a token (or code)
        /// ends the external login and signs the user in with it.
        /// </summary>
        public string ExternalPageUrl
        {
            get => _ExternalPageUrl;
            set
            {
                _ExternalPageUrl = value;
                // "token" wins over "code". For example, "...?code=ab%2Fc" yields "ab/c", while
                // "...?token=" yields nothing because empty values are skipped.
                var token = ReadQueryValue(value, "token") ?? ReadQueryValue(value, "code");
                // Without the armed flag, or without a token, the address is only stored.
                if (externalLoginRunning && token != null)
                {
                    // The flag is disarmed before the event and the sign-in, so later navigations
                    // that carry the same token do not start a second sign-in.
                    externalLoginRunning = false;
                    ExternalLoginFinished?.Invoke(this, EventArgs.Empty);
                    // The task is discarded on purpose. RunLogin catches its own exceptions and
                    // reports them through Status, and the token also travels on to
                    // LoginCompleteResult.
                    _ = RunLogin(() => dbService.AuthenticateUserAsync(token, OrganizationId), token);
                }
            }
        }

        /// <summary>
        /// Returns the decoded value of the first query parameter whose name matches
        /// case-insensitively, or null when the URL has no '?' or no non-empty value for that name.
        /// </summary>
        static string ReadQueryValue(string url, string name)
        {
            if (string.IsNullOrEmpty(url) || url.IndexOf('?') < 0)
                return null;
            foreach (var pair in url.Substring(url.IndexOf('?') + 1).Split('&'))
            {
                // The split stops at the first '=', so a value that contains '=' is kept whole:
                // "t=a=b" gives "a=b".
                var parts = pair.Split(new[] { '=' }, 2);
                if (parts.Length == 2 && parts[0].Equals(name, StringComparison.OrdinalIgnoreCase) && parts[1].Length > 0)
                    return WebUtility.UrlDecode(parts[1]);
            }
            return null;
        }

        #endregion

        #region State

        /// <summary>
        /// Passed to every sign-in call. It may be null.
        /// </summary>
        public Guid? OrganizationId { get; set; }
        object _ProfileConsentViewContext;
        /// <summary>
        /// Setting a non-null context shows the consent view, and null hides it again.
        /// </summary>
        public object ProfileConsentViewContext { get => _ProfileConsentViewContext; set { Set(ref _ProfileConsentViewContext, value); NotifyPropertyChanged(nameof(UserConsentViewVisible)); } }
        public bool UserConsentViewVisible => ProfileConsentViewContext != null;
        bool _SignUpAllowed = true;
        /// <summary>
        /// The sign-up command's CanExecute is re-evaluated, so its button follows this flag.
        /// </summary>
        public bool SignUpAllowed { get => _SignUpAllowed; set { Set(ref _SignUpAllowed, value); (SignUpCommand as Command)?.CanActionInvalid(); } }
        bool _AppLockViewMode;
        public bool AppLockViewMode { get => _AppLockViewMode; set => Set(ref _AppLockViewMode, value); }
        bool _EmailLoginExpanded;
        public bool EmailLoginExpanded { get => _EmailLoginExpanded; set { Set(ref _EmailLoginExpanded, value); NotifyPropertyChanged(nameof(EmailLoginButtonVisible)); } }
        bool _IslandLoginExpanded;
        public bool IslandLoginExpanded { get => _IslandLoginExpanded; set => Set(ref _IslandLoginExpanded, value); }
        bool _PINLoginExpanded;
        public bool PINLoginExpanded { get => _PINLoginExpanded; set => Set(ref _PINLoginExpanded, value); }
        public bool EmailLoginButtonVisible => !EmailLoginExpanded;
        /// <summary>
        /// Never shown in app-lock mode. PINUsers is null only before RefreshModel has run.
        /// </summary>
        public bool OtherLoginOptionsButtonVisible => !AppLockViewMode && PINUsers != null && PINUsers.Any();
        public bool AdditionalTasksAvailable => !AppLockViewMode && !attachNextProfile;
        public bool LoginPageVisible => !HelpVisible;
        bool _HelpVisible;
        public bool HelpVisible { get => _HelpVisible; set { Set(ref _HelpVisible, value); NotifyPropertyChanged(nameof(LoginPageVisible)); } }
        /// <summary>
        /// True when any stored login allows only secure devices while this device has no screen
        /// lock.
        /// </summary>
        public bool ScreenLockMissingmessageVisible => Configuration.Current.GetUserLogins().Any(l => l.OnlySecureDeviceAllowed) && !Platform.GlobalInstance.IsDeviceSecure();

        bool _LogInPending;
        /// <summary>
        /// The four dependent commands are re-evaluated on every set, even when the value does not
        /// change.
        /// </summary>
        public bool LogInPending
        {
            get => _LogInPending;
            set
            {
                Set(ref _LogInPending, value);
                (LoginCommand as Command)?.CanActionInvalid();
                (LoginPINCommand as Command)?.CanActionInvalid();
                (ExternalLoginCommand as Command)?.CanActionInvalid();
                (SetDesktopViewByCodeCommand as Command)?.CanActionInvalid();
            }
        }

        string _Status;
        public string Status { get => _Status; set => Set(ref _Status, value); }
        string _UserName;
        public string UserName { get => _UserName; set => Set(ref _UserName, value); }
        string _Password;
        public string Password { get => _Password; set => Set(ref _Password, value); }
        string _OTP;
        public string OTP { get => _OTP; set => Set(ref _OTP, value); }
        bool _OTPNeeded;
        public bool OTPNeeded { get => _OTPNeeded; set => Set(ref _OTPNeeded, value); }
        bool _ShowPassword;
        public bool ShowPassword { get => _ShowPassword; set => Set(ref _ShowPassword, value); }
        string _PIN;
        /// <summary>
        /// PINValidated is re-announced because the PIN confirm button depends on it.
        /// </summary>
        public string PIN { get => _PIN; set { Set(ref _PIN, value); NotifyPropertyChanged(nameof(PINValidated)); } }
        public IList<string> PINUsers { get; private set; }
        string _PINAccountName;
        public string PINAccountName { get => _PINAccountName; set { Set(ref _PINAccountName, value); NotifyPropertyChanged(nameof(PINUserSelected)); } }
        public bool PINUserSelected => !string.IsNullOrEmpty(PINAccountName);
        public bool PINValidated => !string.IsNullOrEmpty(PIN);
        bool _EnablePINLoginReminder;
        public bool EnablePINLoginReminder { get => _EnablePINLoginReminder; set => Set(ref _EnablePINLoginReminder, value); }
        /// <summary>
        /// The offer to sign in with a PIN next time is made to a user without a PIN on this device.
        /// </summary>
        public bool PINLoginReminderVisible => !Configuration.Current.DisplayOnly && (PINUsers == null || !PINUsers.Any());
        string _SetupDisplayCode;
        public string SetupDisplayCode { get => _SetupDisplayCode; set => Set(ref _SetupDisplayCode, value); }
        /// <summary>
        /// An alias of SetupDisplayCode; a change through it is announced under the name
        /// SetupDisplayCode.
        /// </summary>
        public string Code { get => SetupDisplayCode; set => SetupDisplayCode = value; }

        #endregion

        #region Texts

        public string EmailLabel => AppResources.Email;
        public string UserNameLabel => AppResources.EnterSSNOrEmail;
        public string PasswordLabel => AppResources.Password;
        public string ShowPasswordLabel => AppResources.ShowPassword;
        public string ForgottenPasswordLabel => AppResources.ForgottenPassword_;
        public string LoginLabel => AppResources.Login;
        public string LoginWithCyvimexLabel => AppResources.LoginWithCyvimexAccount;
        public string LoginWithIslandLabel => AppResources.LoginWithIslandIs;
        public string OrLabel => AppResources.SignUp;
        public string OtherLoginOptionsLabel => AppResources.LoginPInOnDevice;
        public string PINLabel => AppResources.PIN;
        public string PleaseEnterACodeLabel => AppResources.SMSCode;
        public string PrivacyPolicyLabel => AppResources.PrivacyPolicy;
        public string TermsOfUseLabel => AppResources.TermsOfUse;
        public string CloseLabel => AppResources.Close;
        public string CodeLabel => AppResources.DisplayCode;
        public string UseSetupCodeLabel => AppResources.SetupDisplayCode;
        public string HelpLabel => AppResources.DisplayCodeUseCase;
        public string HelpTitle => AppResources.SetupDisplayCode;
        public string HelpText => AppResources.DisplayCodeUseCase;
        public string StartDisplayText => AppResourcesDisplay.ToUseAllFeaturesDisplayScreen;
        public string DisplayRegistrationInstructionsText => AppResources.DisplayCodeUseCase;

        #endregion

        /// <summary>
        /// Stores the value and raises PropertyChanged for the calling property only when the value
        /// differs. Object.Equals is used, so null is compared without throwing.
        /// </summary>
        void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = "")
        {
            if (!Equals(field, value))
            {
                field = value;
                NotifyPropertyChanged(propertyName);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
