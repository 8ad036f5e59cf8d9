/*
 * Holds the state of a password-change form for data binding: the old password, the new password
 * and its confirmation, a status message and flags. Each password setter clears the status, and
 * the two new-password setters then rerun local validation, which can mark the status invalid. The
 * change command is enabled only while CanChangePassword holds. Running it sets Pending and calls
 * the user service, whose continuation goes through uiThreadRunner before it updates the status,
 * shows a toast and, on success, raises PasswordChanged. The Status and IsValidStatus setters cast
 * ChangePasswordCommand to Command, so the command must exist before either is set.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Windows.Input;
using DorveRex.Core;
using DorveRex.Core.Utility;
using JaltaLin.API.Business;
using JaltaLin.Contracts;

namespace Cyvimex
{
    public class ChangePasswordVM : INotifyPropertyChanged
    {
        private IPasswordValidationRules validator;

        /// <summary>
        /// Receives every UI update the service callback makes, wrapped as a delegate; the caller
        /// decides on which thread that delegate runs.
        /// </summary>
        private Action<Action> uiThreadRunner;
        private IDBUserService dbService;

        public ChangePasswordVM(IDBUserService dbService, Action<Action> uiThreadRunner, IPasswordValidationRules validator)
        {
            this.validator = validator;
            this.uiThreadRunner = uiThreadRunner;
            this.dbService = dbService;

            Initialize();
        }

        private void Initialize()
        {
            // The command is created before any property is assigned, because the Status and
            // IsValidStatus setters call CanActionInvalid on it and would throw on a null command.
            ChangePasswordCommand = new Command(p =>
            {
                ChangePassword();
            }, p => CanChangePassword);

            // The backing fields start null, so each of these assignments passes its setter's
            // change check, clearing the status and sending notifications; CheckPasswords returns
            // early because Password is empty.
            OldPassword = string.Empty;
            Password = string.Empty;
            Password2 = string.Empty;
            Pending = false;
        }

        private void ChangePassword()
        {
            // Pending makes CanChangePassword false so a second submit is blocked; the Status
            // assignment below re-raises CanExecuteChanged, which the Pending setter does not do.
            Pending = true;

            Status = AppResources.ChangingPassword;
            IsValidStatus = true;
            // The continuation runs whatever the task's outcome and on whatever thread the task
            // completes.
            dbService.ChangePassword(OldPassword, Password).ContinueWith(srvc_ChangePasswordCallback);
        }

        private void srvc_ChangePasswordCallback(System.Threading.Tasks.Task task)
        {
            uiThreadRunner.Invoke(() =>
            {
                Pending = false;
                // Any outcome other than RanToCompletion counts as failure, including
                // cancellation, where task.Exception is null and Status becomes null.
                if (task.Status != System.Threading.Tasks.TaskStatus.RanToCompletion)
                {
                    var baseException = task.Exception?.GetBaseException();
                    if (baseException is WebExceptionWithStatus we)
                    {
                        // A 400 response carries validation error data, which becomes the same
                        // kind of message as a local validation failure; any other status shows
                        // the exception message.
                        if (we.StatusCode == HttpStatusCode.BadRequest)
                        {
                            Status = PasswordValidationHelper.GetPasswordValidationErrorMessage(we.ErrorData);
                        }
                        else
                        {
                            Status = task.Exception?.Message;
                        }
                    }
                    else
                    {
                        Status = task.Exception?.Message;
                    }
                    // The command stays disabled until a password field is edited, since each
                    // password setter resets IsValidStatus to true.
                    IsValidStatus = false;
                    Dependentor.UserDialogs.GlobalInstance.ErrorToast(AppResources.Failed, 3000);
                }
                else
                {
                    Status = string.Empty;
                    IsValidStatus = true;
                    Dependentor.UserDialogs.GlobalInstance.SuccessToast(AppResources.PasswordChangedSuccessfully, 3000);

                    // Raised only after a successful change.
                    PasswordChanged?.Invoke(this, EventArgs.Empty);
                }
            });
        }

        public bool CanChangePassword
        {
            get
            {
                // Old "a", Password "Abc1", Password2 "Abc1", valid status and not pending gives
                // true; changing Password2 to "Abc2" gives false.
                return !string.IsNullOrWhiteSpace(OldPassword) &&
                       !string.IsNullOrWhiteSpace(Password) &&
                       !string.IsNullOrWhiteSpace(Password2) &&
                       Password2 == Password &&
                       IsValidStatus &&
                       !Pending;
            }
        }

        private void CheckPasswords()
        {
            // An empty new password skips validation, so clearing the field leaves the status
            // blank rather than showing an error.
            if (string.IsNullOrWhiteSpace(_Password)) { return; }

            // A null result means the rules accepted the password; otherwise its value selects the
            // error message.
            var res = validator.ValidatePassword(Password);
            if (res != null)
            {
                IsValidStatus = false;
                Status = PasswordValidationHelper.GetPasswordValidationErrorMessage(res.Value);
            }
            else if (Password != Password2)
            {
                IsValidStatus = false;
                Status = AppResources.PasswordDoNotMatch;
            }

            ((Command)ChangePasswordCommand).CanActionInvalid();
        }

        public event EventHandler PasswordChanged;

        public ICommand ChangePasswordCommand { get; set; }

        private string _OldPassword;

        public string OldPassword
        {
            get { return _OldPassword; }
            set
            {
                if (_OldPassword != value)
                {
                    _OldPassword = value;
                    Status = string.Empty;
                    IsValidStatus = true;
                    NotifyPropertyChanged("OldPassword");
                    NotifyPropertyChanged("CanChangePassword");
                }

            }
        }

        private string _Password;

        public string Password
        {
            get { return _Password; }
            set
            {
                if (_Password != value)
                {

                    _Password = value;
                    Status = string.Empty;
                    IsValidStatus = true;
                    NotifyPropertyChanged("Password");
                    NotifyPropertyChanged("CanChangePassword");
                    // Runs after Status and IsValidStatus were reset, so any error CheckPasswords
                    // sets is what remains.
                    CheckPasswords();
                }
            }
        }

        private string _Password2;

        public string Password2
        {
            get { return _Password2; }
            set
            {
                if (_Password2 != value)
                {
                    _Password2 = value;
                    Status = string.Empty;
                    IsValidStatus = true;
                    NotifyPropertyChanged("Password2");
                    NotifyPropertyChanged("CanChangePassword");
                    // The confirmation reruns the same check because whether the passwords match
                    // depends on both fields.
                    CheckPasswords();
                }

            }
        }

        private string _Status;

        public string Status
        {
            get { return _Status; }
            set
            {
                // CanExecuteChanged is raised below even when the text is unchanged, so assigning
                // Status also makes the command re-query.
                if (_Status != value)
                {
                    _Status = value;
                    NotifyPropertyChanged("Status");
                }
                ((Command)ChangePasswordCommand).CanActionInvalid();
            }
        }

        private bool _Pending;
        private bool _ShowPassword;
        private bool _IsValidStatus = true;

        public bool Pending
        {
            get { return _Pending; }
            set
            {
                if (_Pending != value)
                {
                    _Pending = value;
                    NotifyPropertyChanged("Pending");
                    NotifyPropertyChanged("CanChangePassword");
                }
            }
        }

        public bool ShowPassword
        {
            get { return _ShowPassword; }
            set
            {
                // There is no change check here, so every assignment notifies.
                _ShowPassword = value;
                NotifyPropertyChanged("ShowPassword");
            }
        }

        public bool IsValidStatus
        {
            get { return _IsValidStatus; }
            set
            {
                // This setter always notifies and re-queries the command, even when the value is
                // unchanged.
                _IsValidStatus = value;
                NotifyPropertyChanged("IsValidStatus");
                ((Command)ChangePasswordCommand).CanActionInvalid();
            }
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
