/*
 * Drives user sign-up. SignUpCommand validates the form, checks the age and consent boxes, then
 * registers either an invited user (token set) or a new user. An invited user is signed in at once
 * and passed to OnSignupVerified; other users get a success status saying a mail was sent. The
 * external route opens a login page at the configured register URL. That page reports each URL
 * through ExternalPageUrl, and the first URL carrying a token or code ends the flow and signs the
 * user in. SignUpPending disables both sign-up commands while a call runs, and property changes
 * are announced on the main thread.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Input;
using Cyvimex;
using DorveRex.Core.Utility;
using JaltaLin.API.Business;

namespace DorveRex.Core
{
    /// <summary>
    /// Sign-up of a new user by email (or of an invited user with the invitation's token) or with
    /// an Island.is login. The controller is also the pages' model. A user who can sign in at once
    /// (invited or Island.is) is reported through OnSignupVerified.
    /// </summary>
    public class SignUpVC : INotifyPropertyChanged
    {
        readonly IViewLoader viewLoader;
        readonly IDBGlobalService dbService;
        /// <summary>
        /// Password rules used by Validate; a non-null result is an error code that is turned into
        /// a message.
        /// </summary>
        readonly IPasswordValidationRules validator = new PasswordValidationRules();
        /// <summary>
        /// Invitation token; when it is non-null, Register and IsUserInvited treat the user as
        /// invited.
        /// </summary>
        string token;
        /// <summary>
        /// True from StartExternalSignUp until the first URL with a token or code arrives, so later
        /// navigations of the same page cannot finish the sign-up twice.
        /// </summary>
        bool externalSignUpRunning;

        /// <summary>
        /// Raised with a signed-in user service. For an invited user it fires only if someone
        /// listens; otherwise the success status is shown instead.
        /// </summary>
        public event EventHandler<IDBUserService> OnSignupVerified;
        public event Action<string> OnExternalSignUpFailed;
        public event Action ShowLoginScreen;

        public SignUpVC(IViewLoader viewLoader, IDBGlobalService dbService)
        {
            this.viewLoader = viewLoader;
            this.dbService = dbService;

            SignUpCommand = new Command(async p => await Register(), p => !SignUpPending);
            RegisterViaEmailCommand = new Command(p => RegisterViaEmail = true);
            // The consent view stays visible until both boxes are ticked; with consent ticked but
            // age not, it stays shown.
            CloseUserConsentViewCommand = new Command(p => UserConsentViewVisible = !(AboveEighteenYears && UserConsent));
            RegisterViaIslandIsCommand = new Command(p => StartExternalSignUp(), p => !SignUpPending);
            LoadLoginScreenCommand = new Command(p =>
            {
                // A host subscribed to ShowLoginScreen decides how the login screen appears;
                // without one, the view loader navigates to it.
                if (ShowLoginScreen != null)
                    ShowLoginScreen();
                else
                    viewLoader.NavigateToLoginScreen();
            });
            // Discarding the consent view leaves sign-up for the login screen.
            DiscardUserConsentViewCommand = LoadLoginScreenCommand;
            PasswordCompletedCommand = new Command(p => Validate());
            Password2CompletedCommand = new Command(p => Validate());
            TermsOfUseLinkCommand = new Command(p => WebUrlNavigator.NavigateToLink(Constants.TermsOfUseLink, viewLoader, AppResources.TermsOfUse, () => viewLoader.DissmisCurrentPage()));
            PrivacyPolicyLinkCommand = new Command(p => WebUrlNavigator.NavigateToLink(Constants.PrivacyPolicyLink, viewLoader, AppResources.PrivacyPolicy, () => viewLoader.DissmisCurrentPage()));
            // Opens another page bound to this same controller, so its fields share the sign-up
            // state.
            SetupDisplayProfileCommand = new Command(p =>
            {
                var page = viewLoader.CreateSignUpDisplayProfilePage();
                viewLoader.BindModel(page, this);
                viewLoader.NavigateTo(page);
            });
        }

        /// <summary>
        /// Opens the sign-up page; on first use the page has no way back.
        /// </summary>
        public void InitializeScreen(bool disableBackAction)
        {
            CanChangeEmail = true;
            var page = viewLoader.CreateSignUpScreen(disableBackAction);
            viewLoader.BindModel(page, this);
            viewLoader.NavigateTo(page);
        }

        /// <summary>
        /// Opens the sign-up page for an invited user: the invited address is kept and the
        /// invitation's token confirms it.
        /// </summary>
        public Task InitializeScreen(string email, string token)
        {
            this.token = token;
            Email = email;
            // An invitation without an address lets the user type one; when it has one, the field
            // is locked.
            CanChangeEmail = string.IsNullOrEmpty(email);
            var page = viewLoader.CreateSignUpScreen(false);
            viewLoader.BindModel(page, this);
            return viewLoader.NavigateTo(page);
        }

        /// <summary>
        /// Checks name, email, password rules, then the confirmation, and reports only the first
        /// failure; a blank name hides a weak-password message. It also clears the success flag, so
        /// an earlier success style is dropped.
        /// </summary>
        bool Validate()
        {
            var error = validator.ValidatePassword(Password);
            StatucSuccess = false;
            if (string.IsNullOrWhiteSpace(DisplayName))
                Status = AppResources.EnterName;
            else if (string.IsNullOrWhiteSpace(Email))
                Status = AppResources.EnterSSNOrEmail;
            else if (error != null)
                Status = PasswordValidationHelper.GetPasswordValidationErrorMessage(error.Value);
            else if (Password != Password2)
                Status = AppResources.PasswordDoNotMatch;
            else
            {
                Status = string.Empty;
                return true;
            }
            return false;
        }

        async Task Register()
        {
            if (!Validate())
                return;
            // Age and consent are checked only after the form passes, so their messages appear
            // only on a valid form.
            if (!AboveEighteenYears)
            {
                Status = AppResources.YouMustBe18YearsOrOlder;
                return;
            }
            if (!UserConsent)
            {
                Status = AppResources.SignUpCertifyText;
                return;
            }
            SignUpPending = true;
            // Validate has ensured Email is not blank, so Trim cannot meet null here. The password
            // is sent exactly as typed.
            var email = Email.Trim();
            var language = CultureSettings.CurrentCulture.Name;
            try
            {
                if (token != null)
                    await dbService.RegisterInvitedUser(email, Password, DisplayName.Trim(), null, token, language, null);
                else
                    await dbService.RegisterUser(email, Password, DisplayName.Trim(), null, language, null);

                // An invited address is confirmed by the invitation, so that user can sign in at
                // once; others confirm through the mail first.
                if (token != null && OnSignupVerified != null)
                {
                    // Signs in with the credentials just registered. SignUpPending is cleared
                    // before the event is raised.
                    var userService = await dbService.AuthenticateUserAsync(email, Password, null, null);
                    SignUpPending = false;
                    OnSignupVerified(this, userService);
                }
                else
                {
                    SignUpPending = false;
                    StatucSuccess = true;
                    // An invited user needs no confirmation mail, so only other users are told the
                    // address the mail went to.
                    Status = token != null ? AppResources.YouHaveSuccessfullyRegistered
                        : AppResources.YouHaveSuccessfullyRegistered + " " + string.Format(AppResources.EmailHasBeenSentTo, email);
                }
            }
            catch (Exception e)
            {
                SignUpPending = false;
                StatucSuccess = false;
                // Shows the innermost exception's message.
                Status = e.GetBaseException().Message;
            }
        }

        void StartExternalSignUp()
        {
            externalSignUpRunning = true;
            // The external login page is bound to this controller and loads ExternalLoginSource.
            ExternalLoginSource = Configuration.Current.IslandIsRegisterUrl;
            var page = viewLoader.CreateExternalLoginPage();
            viewLoader.BindModel(page, this);
            viewLoader.NavigateTo(page);
        }

        /// <summary>
        /// Signs in with the token the Island.is page comes back with.
        /// </summary>
        async Task FinishExternalSignUp(string externalToken)
        {
            SignUpPending = true;
            try
            {
                // Authenticates with the external token instead of an email and password.
                var userService = await dbService.AuthenticateUserAsync(externalToken, null);
                SignUpPending = false;
                OnSignupVerified?.Invoke(this, userService);
            }
            catch (Exception e)
            {
                SignUpPending = false;
                // The detailed error goes to the log, while the user gets a fixed not-registered
                // message through OnExternalSignUpFailed.
                Dependentor.Log("SignUpVC: external sign-up failed, error: " + e.GetBaseException().Message, true);
                OnExternalSignUpFailed?.Invoke(AppResources.UserNotRegisteredWith_island_is);
            }
        }

        /// <summary>
        /// Returns the URL-decoded value of the first query parameter whose name matches
        /// case-insensitively and whose value is non-empty, or else null. For
        /// "x?a=1&amp;Token=ab%20c" and name "token" the result is "ab c"; "x?token=" gives null.
        /// </summary>
        static string ReadQueryValue(string url, string name)
        {
            if (string.IsNullOrEmpty(url) || url.IndexOf('?') < 0)
                return null;
            foreach (var pair in url.Substring(url.IndexOf('?') + 1).Split('&'))
            {
                // Splits only at the first '=', so a value that contains '=' stays whole.
                var parts = pair.Split(new[] { '=' }, 2);
                if (parts.Length == 2 && parts[0].Equals(name, StringComparison.OrdinalIgnoreCase) && parts[1].Length > 0)
                    return WebUtility.UrlDecode(parts[1]);
            }
            return null;
        }

        #region Page properties

        string _Email;
        public string Email { get => _Email; set => Set(ref _Email, value, nameof(Email)); }

        string _DisplayName;
        public string DisplayName { get => _DisplayName; set => Set(ref _DisplayName, value, nameof(DisplayName)); }

        string _Password;
        public string Password { get => _Password; set => Set(ref _Password, value, nameof(Password)); }

        string _Password2;
        public string Password2 { get => _Password2; set => Set(ref _Password2, value, nameof(Password2)); }

        bool _ShowPassword;
        public bool ShowPassword { get => _ShowPassword; set => Set(ref _ShowPassword, value, nameof(ShowPassword)); }

        bool _AboveEighteenYears;
        public bool AboveEighteenYears { get => _AboveEighteenYears; set => Set(ref _AboveEighteenYears, value, nameof(AboveEighteenYears)); }

        bool _UserConsent;
        public bool UserConsent { get => _UserConsent; set => Set(ref _UserConsent, value, nameof(UserConsent)); }

        bool _UserConsentViewVisible = true;
        public bool UserConsentViewVisible { get => _UserConsentViewVisible; set => Set(ref _UserConsentViewVisible, value, nameof(UserConsentViewVisible)); }

        bool _RegisterViaEmail;
        public bool RegisterViaEmail { get => _RegisterViaEmail; set => Set(ref _RegisterViaEmail, value, nameof(RegisterViaEmail)); }

        bool _CanChangeEmail;
        public bool CanChangeEmail { get => _CanChangeEmail; set => Set(ref _CanChangeEmail, value, nameof(CanChangeEmail)); }

        /// <summary>
        /// Derived from the token, so it raises no change notice of its own.
        /// </summary>
        public bool IsUserInvited => token != null;

        bool _SignUpPending;
        public bool SignUpPending
        {
            get => _SignUpPending;
            set
            {
                // Both sign-up commands share this flag, so a running email sign-up also disables
                // the external one, and the reverse.
                Set(ref _SignUpPending, value, nameof(SignUpPending));
                Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                {
                    ((Command)SignUpCommand).CanActionInvalid();
                    ((Command)RegisterViaIslandIsCommand).CanActionInvalid();
                });
            }
        }

        string _Status;
        public string Status { get => _Status; set => Set(ref _Status, value, nameof(Status)); }

        bool _StatucSuccess;
        public bool StatucSuccess { get => _StatucSuccess; set => Set(ref _StatucSuccess, value, nameof(StatucSuccess)); }

        string _ExternalLoginSource;
        public string ExternalLoginSource { get => _ExternalLoginSource; set => Set(ref _ExternalLoginSource, value, nameof(ExternalLoginSource)); }

        public string ExternalCookies { get; set; }

        string _ExternalPageUrl;
        /// <summary>
        /// Set by the Island.is page as it navigates; the page that carries a token (or code)
        /// ends the external sign-up.
        /// </summary>
        public string ExternalPageUrl
        {
            get => _ExternalPageUrl;
            set
            {
                _ExternalPageUrl = value;
                // A "token" parameter takes priority over "code".
                var externalToken = ReadQueryValue(value, "token") ?? ReadQueryValue(value, "code");
                if (externalSignUpRunning && externalToken != null)
                {
                    externalSignUpRunning = false;
                    // The flag is cleared and the page removed before sign-in starts, so any
                    // further URL changes are ignored.
                    viewLoader.RemoveExternalLoginPage();
                    // Started without awaiting; FinishExternalSignUp catches its own failures and
                    // reports them through events.
                    _ = FinishExternalSignUp(externalToken);
                }
            }
        }

        public ICommand RegisterViaEmailCommand { get; }
        public ICommand SignUpCommand { get; }
        public ICommand CloseUserConsentViewCommand { get; }
        public ICommand DiscardUserConsentViewCommand { get; }
        public ICommand RegisterViaIslandIsCommand { get; }
        public ICommand LoadLoginScreenCommand { get; }
        public ICommand PasswordCompletedCommand { get; }
        public ICommand Password2CompletedCommand { get; }
        public ICommand TermsOfUseLinkCommand { get; }
        public ICommand PrivacyPolicyLinkCommand { get; }
        public ICommand SetupDisplayProfileCommand { get; }

        #endregion

        /// <summary>
        /// Service replies come back on worker threads, so changes are announced on the main
        /// thread.
        /// </summary>
        void Set<T>(ref T field, T value, string propertyName)
        {
            // Stores without comparing, so setting an equal value still raises a notice.
            field = value;
            Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
