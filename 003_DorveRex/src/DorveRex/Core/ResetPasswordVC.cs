/*
 * Runs the forgotten-password flow in two steps, with this controller bound as the model of both
 * pages. InitializeScreen(email) opens the request page, and SendResetPassword mails a reset link
 * to the trimmed user name. InitializeScreen(userId, token) stores the link's values and opens the
 * confirmation page, where ChangePassword checks the new password against the rules and the
 * confirmation and then sends it with that id and token. The EmailSending and ChangePwdPending
 * flags turn their commands off while a request is running. Every property change is announced on
 * the main thread.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Cyvimex;
using DorveRex.Core.DBWrappper;
using DorveRex.Core.Utility;
using JaltaLin.API.Business;
using JaltaLin.Contracts;

namespace DorveRex.Core
{
    /// <summary>
    /// Forgotten password: asks the server to mail a reset link, and, opened from that link with
    /// the user id and token, sets the new password. The controller is also the pages' model.
    /// </summary>
    public class ResetPasswordVC : INotifyPropertyChanged
    {
        /// <summary>
        /// Creates each page, binds this controller to it as the model, and navigates to it.
        /// </summary>
        readonly IViewLoader viewLoader;
        /// <summary>
        /// Each controller makes its own WebAPIService, which handles both the request for the
        /// reset mail and the password reset.
        /// </summary>
        readonly IDBGlobalService service = new WebAPIService();
        readonly IPasswordValidationRules validator = new PasswordValidationRules();
        /// <summary>
        /// Set only by the two-argument InitializeScreen, and ChangePassword sends them unchanged,
        /// so they stay null on the request-page path.
        /// </summary>
        string userId;
        string token;

        public ResetPasswordVC(IViewLoader viewLoader)
        {
            this.viewLoader = viewLoader;
            // The command is off while EmailSending is true, and the EmailSending setter
            // re-queries it, so a second tap during a request does nothing.
            SendResetPasswordCommand = new Command(async p => await SendResetPassword(), p => !EmailSending);
            ChangePasswordCommand = new Command(async p => await ChangePassword(), p => !ChangePwdPending);
            // Runs when the password entry is completed; Validate also writes the rule message
            // into Status.
            PasswordCompletedCommand = new Command(p => PasswordValidated = Validate(Password));
            // An exact comparison: "abc" against "abd" gives false.
            Password2CompletedCommand = new Command(p => ConfirmPasswordValidated = Password2 == Password);
        }

        /// <summary>
        /// Opens the page that sends the reset link to the given address.
        /// </summary>
        public void InitializeScreen(string email)
        {
            UserName = email;
            Show(viewLoader.CreateForgottenPasswordPage());
        }

        /// <summary>
        /// Opens the page that sets the new password for the reset link's user and token.
        /// </summary>
        public Task InitializeScreen(string userId, string token)
        {
            this.userId = userId;
            this.token = token;
            // The navigation task is returned so that a caller opening the page from the link can
            // await it.
            return Show(viewLoader.CreateResetPasswordConfirmationPage());
        }

        Task Show(object page)
        {
            // The model is bound before navigation, so the page's bindings point at this
            // controller when it appears.
            viewLoader.BindModel(page, this);
            return viewLoader.NavigateTo(page);
        }

        async Task SendResetPassword()
        {
            // A blank or whitespace name shows a prompt and sends nothing; EmailSending is left
            // untouched.
            if (string.IsNullOrWhiteSpace(UserName))
            {
                Status = AppResources.EnterSSNOrEmail;
                return;
            }
            EmailSending = true;
            try
            {
                await service.ForgottenPassword(UserName.Trim());
                Status = string.Format(AppResources.EmailHasBeenSentTo, UserName.Trim());
            }
            catch (Exception e)
            {
                // The innermost exception's message is shown, not the wrapper's.
                Status = e.GetBaseException().Message;
            }
            // Cleared after both success and failure, so the send button is always enabled again.
            EmailSending = false;
        }

        async Task ChangePassword()
        {
            // Both checks run again in case the user tapped the button without completing either
            // field.
            PasswordValidated = Validate(Password);
            ConfirmPasswordValidated = Password2 == Password;
            if (!PasswordValidated || !ConfirmPasswordValidated)
            {
                StatucSuccess = false;
                // A failed rule check keeps the message Validate wrote; only a valid password that
                // does not match its confirmation shows the mismatch text.
                Status = PasswordValidated ? AppResources.PasswordDoNotMatch : Status;
                return;
            }
            // Turns the command off until the request has finished.
            ChangePwdPending = true;
            try
            {
                // The stored link id and token go with both password entries.
                await service.ResetForgottenPassword(new ResetPasswordBindingModel
                {
                    UserId = userId,
                    Token = token,
                    Password = Password,
                    ConfirmPassword = Password2
                });
                StatucSuccess = true;
                Status = AppResources.PasswordChangedSuccessfully;
                ChangePwdPending = false;
                // Navigation runs through the main thread because the code after the await may
                // continue on a worker thread.
                Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() => viewLoader.NavigateToLoginScreen());
            }
            catch (Exception e)
            {
                StatucSuccess = false;
                Status = e.GetBaseException().Message;
                ChangePwdPending = false;
            }
        }

        bool Validate(string password)
        {
            // A null result means the password passed every rule.
            var error = validator.ValidatePassword(password);
            // A pass empties Status, which removes any earlier rule message.
            Status = error == null ? string.Empty : PasswordValidationHelper.GetPasswordValidationErrorMessage(error.Value);
            return error == null;
        }

        #region Page properties

        string _UserName;
        public string UserName { get => _UserName; set => Set(ref _UserName, value, nameof(UserName)); }

        string _Status;
        public string Status { get => _Status; set => Set(ref _Status, value, nameof(Status)); }

        bool _StatucSuccess;
        public bool StatucSuccess { get => _StatucSuccess; set => Set(ref _StatucSuccess, value, nameof(StatucSuccess)); }

        bool _EmailSending;
        public bool EmailSending
        {
            get => _EmailSending;
            // After the value is stored, the command's can-execute is evaluated again so the
            // button follows the flag.
            set { Set(ref _EmailSending, value, nameof(EmailSending)); ((Command)SendResetPasswordCommand).CanActionInvalid(); }
        }

        string _Password;
        public string Password { get => _Password; set => Set(ref _Password, value, nameof(Password)); }

        string _Password2;
        public string Password2 { get => _Password2; set => Set(ref _Password2, value, nameof(Password2)); }

        bool _ShowPassword;
        public bool ShowPassword { get => _ShowPassword; set => Set(ref _ShowPassword, value, nameof(ShowPassword)); }

        /// <summary>
        /// Starts as true, so no error is shown before the first check.
        /// </summary>
        bool _PasswordValidated = true;
        public bool PasswordValidated { get => _PasswordValidated; set => Set(ref _PasswordValidated, value, nameof(PasswordValidated)); }

        bool _ConfirmPasswordValidated = true;
        public bool ConfirmPasswordValidated { get => _ConfirmPasswordValidated; set => Set(ref _ConfirmPasswordValidated, value, nameof(ConfirmPasswordValidated)); }

        bool _ChangePwdPending;
        public bool ChangePwdPending
        {
            get => _ChangePwdPending;
            set { Set(ref _ChangePwdPending, value, nameof(ChangePwdPending)); ((Command)ChangePasswordCommand).CanActionInvalid(); }
        }

        public ICommand SendResetPasswordCommand { get; }
        public ICommand ChangePasswordCommand { get; }
        public ICommand PasswordCompletedCommand { get; }
        public ICommand Password2CompletedCommand { get; }

        #endregion

        /// <summary>
        /// Service replies come back on worker threads, so changes are announced on the main
        /// thread.
        /// </summary>
        void Set<T>(ref T field, T value, string propertyName)
        {
            // The field changes at once on the calling thread, so getters see the new value right
            // away; only the notification is queued.
            field = value;
            Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
