/*
 * The controller creates the login page with a nested view model that holds a back-reference to
 * it. The model authenticates through the controller's single-profile service and reports back
 * through the protected virtual LoginCompleted and LoginCancelled, which subclasses override to
 * open or close their own pages after raising the events. One page serves two modes, a scanned
 * code with PIN and email with password and an optional SMS code, and switching modes drops any
 * scanned code. recentEmails is static, so every instance shares it and it grows for the life of
 * the process. profile and loginPage are set only in InitializeScreen, which therefore must run
 * before a login completes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Cyvimex;
using DorveRex.Core.DBWrappper;

namespace DorveRex.Core
{
    /// <summary>
    /// On a display, a carer signs in for a moment to reach what the display user may not: with a
    /// scanned card code and a PIN, or with the account's email and password (and SMS code when
    /// asked). The signed-in service is handed on through OnLoginCompleted; the display's own
    /// login is left as it was.
    /// </summary>
    public class ProfileAdHocLoginVC
    {
        /// <summary>
        /// Emails that signed in on this display while the app runs, offered again when
        /// references are shown.
        /// </summary>
        static readonly List<string> recentEmails = new List<string>();

        protected IViewLoader viewLoader;
        protected IDBSingleProfileService dbService;
        /// <summary>
        /// Set by InitializeScreen and read by subclasses once a login completes.
        /// </summary>
        protected SingleProfile profile;
        /// <summary>
        /// Subclasses remove or pop back past this page once their own page is shown.
        /// </summary>
        protected object loginPage;

        public event EventHandler<IDBMultiProfileService> OnLoginCompleted;
        public event EventHandler OnLoginCancelled;

        public ProfileAdHocLoginVC(IViewLoader viewLoader, IDBSingleProfileService dbService)
        {
            this.viewLoader = viewLoader;
            this.dbService = dbService;
        }

        /// <summary>
        /// Shows the login page and returns it. Unless skipAutoLogin is set, the page starts with
        /// the code scanner, which signs in as soon as a card is read and its PIN given.
        /// </summary>
        public object InitializeScreen(SingleProfile profile, bool showReferences, bool skipAutoLogin)
        {
            this.profile = profile;
            var model = new AdHocLoginVM(this, showReferences, !skipAutoLogin);
            loginPage = viewLoader.CreateAdhocLoginPage();
            viewLoader.BindModel(loginPage, model);
            viewLoader.NavigateTo(loginPage);
            return loginPage;
        }

        /// <summary>
        /// Called on the main thread by the model after a successful login; the shown overrides
        /// call this base first, so OnLoginCompleted listeners run before the new page opens.
        /// </summary>
        protected virtual void LoginCompleted(IDBMultiProfileService adHocDbService)
        {
            OnLoginCompleted?.Invoke(this, adHocDbService);
        }

        /// <summary>
        /// Raised by the model's back-to-calendar command; it closes nothing, so subclasses pop
        /// their own pages after calling it.
        /// </summary>
        protected virtual void LoginCancelled()
        {
            OnLoginCancelled?.Invoke(this, EventArgs.Empty);
        }

        class AdHocLoginVM : INotifyPropertyChanged
        {
            readonly ProfileAdHocLoginVC controller;
            /// <summary>
            /// The last scanned code, null until a scan and again after a mode switch; PINNeeded
            /// depends on it.
            /// </summary>
            string code;
            /// <summary>
            /// True for the length of a login call; LoginCommand's can-execute reads it, so a
            /// second tap cannot start a parallel login.
            /// </summary>
            bool busy;

            public AdHocLoginVM(ProfileAdHocLoginVC controller, bool showReferences, bool withQRCode)
            {
                this.controller = controller;
                WithQRCode = withQRCode;
                // A copy of the static list is taken, so emails added later do not appear on this
                // page.
                UserEmails = showReferences ? recentEmails.ToArray() : new string[0];

                BackToCalendarCommand = new Command(p => controller.LoginCancelled());
                // PINNeeded and EmailsVisible are derived from code and mode and have no setters,
                // so their change notices are raised here by hand.
                ToggleEmailLoginCommand = new Command(p =>
                {
                    WithQRCode = !WithQRCode;
                    code = null;
                    Status = string.Empty;
                    NotifyPropertyChanged(nameof(PINNeeded));
                    NotifyPropertyChanged(nameof(EmailsVisible));
                });
                UserSelectedCommand = new Command(p =>
                {
                    UserName = p as string;
                    NotifyPropertyChanged(nameof(UserName));
                });
                // Only a non-empty scan result is accepted; storing it turns PINNeeded on, so the
                // PIN field shows and takes focus.
                QRCodeFoundCommand = new Command(p =>
                {
                    code = p as string;
                    Status = string.Empty;
                    NotifyPropertyChanged(nameof(PINNeeded));
                    NotifyPropertyChanged(nameof(PINFocused));
                }, p => !string.IsNullOrEmpty(p as string));
                LoginCommand = new Command(async p => await Login(), p => !busy);
                // Finishing the password field runs the same command, with the same busy guard.
                PasswordCompletedCommand = LoginCommand;
            }

            public string Title => AppResources.Login;
            public bool CalendarButtonVisible => true;
            public bool LoginWithCyvimexButtonVisible => true;

            bool _WithQRCode;
            public bool WithQRCode
            {
                get => _WithQRCode;
                set
                {
                    _WithQRCode = value;
                    NotifyPropertyChanged();
                    NotifyPropertyChanged(nameof(LoginDetailsNeeded));
                    NotifyPropertyChanged(nameof(PasswordVisisble));
                }
            }

            public bool LoginDetailsNeeded => !WithQRCode;
            public bool PasswordVisisble => !WithQRCode;
            /// <summary>
            /// In code mode the PIN is asked for only after a code has been scanned.
            /// </summary>
            public bool PINNeeded => WithQRCode && code != null;
            public bool PINFocused => PINNeeded;
            public bool UserEntryFocused => LoginDetailsNeeded && string.IsNullOrEmpty(UserName);
            public bool EmailsVisible => LoginDetailsNeeded && UserEmails.Length > 0;

            public string[] UserEmails { get; }
            public string UserName { get; set; }
            public string Password { get; set; }
            public string OTP { get; set; }
            public string PIN { get; set; }

            bool _OTPNeeded;
            public bool OTPNeeded
            {
                get => _OTPNeeded;
                set { _OTPNeeded = value; NotifyPropertyChanged(); }
            }

            string _Status;
            public string Status
            {
                get => _Status;
                set { _Status = value; NotifyPropertyChanged(); }
            }

            public ICommand BackToCalendarCommand { get; }
            public ICommand ToggleEmailLoginCommand { get; }
            public ICommand UserSelectedCommand { get; }
            public ICommand QRCodeFoundCommand { get; }
            public ICommand LoginCommand { get; }
            public ICommand PasswordCompletedCommand { get; }

            /// <summary>
            /// Wrong details give no service and leave the page open with a message; an SMS code
            /// request shows the code field.
            /// </summary>
            async Task Login()
            {
                // In code mode nothing is sent until a card has been scanned.
                if (WithQRCode && code == null)
                    return;

                // busy is set before the first await and cleared in finally, so the command stays
                // disabled for the whole call on every exit path.
                busy = true;
                ((Command)LoginCommand).CanActionInvalid();
                Status = AppResourcesDisplay.Authenticating;
                try
                {
                    // Code mode sends the code and PIN; email mode sends user name and password,
                    // plus the OTP only once the server has asked for one.
                    var adHocDbService = WithQRCode
                        ? await controller.dbService.AuthenticateAdhocUserAsync(code, PIN)
                        : await controller.dbService.AuthenticateAdhocUserAsync(UserName, Password, OTPNeeded ? OTP : null);
                    if (adHocDbService == null)
                    {
                        Status = AppResources.ThePasswordIsIncorrect;
                    }
                    else
                    {
                        Status = string.Empty;
                        // Only email logins are remembered, and an address already in the list is
                        // not added twice.
                        if (!WithQRCode && !recentEmails.Contains(UserName))
                            recentEmails.Add(UserName);
                        // Completion is posted to the main thread, where the subclasses'
                        // navigation then runs.
                        Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() => controller.LoginCompleted(adHocDbService));
                    }
                }
                catch (AuthService.AuthenticationError e) when (e.Error == AuthService.AuthResult.Need2FA)
                {
                    // The Need2FA error turns on the OTP field, and the next login sends the
                    // entered code.
                    OTPNeeded = true;
                    Status = AppResources.SMSCode;
                }
                catch (Exception e)
                {
                    // Any other failure shows its message after the generic failed text, and the
                    // page stays open.
                    Status = AppResources.Failed + ": " + e.Message;
                }
                finally
                {
                    busy = false;
                    ((Command)LoginCommand).CanActionInvalid();
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
