/*
 * Confirms a new account's registration as soon as the view model is built. The constructor starts
 * the web call with the user id and token and shows a loading indicator. The callback moves back
 * to the UI thread through the runner passed in, hides the indicator and turns
 * ConfirmationProgress into either ConfirmationDone or ConfirmationFailed. The page binds to these
 * flags and to Status, and ContinueCommand forwards the user's tap through ContiuneClicked.
 */
using System;
using System.Threading.Tasks;
using DorveRex.Core;
using DorveRex.Core.DBWrappper;
using DorveRex.Core.LocalModel;

namespace Cyvimex
{
    public class SignUpConfirmationVM : System.ComponentModel.INotifyPropertyChanged
    {
        Action<Action> uiThreadRunner;
        public event EventHandler ContiuneClicked;
        public System.Windows.Input.ICommand ContinueCommand { get; set; }

        private bool _ConfirmationDone;
        private bool _ConfirmationProgress;
        private bool _ConfirmationFailed;

        /// <summary>
        /// Shows the in-progress text until a failure replaces it. Success leaves it unchanged.
        /// </summary>
        private string _Status = AppResources.EmailConfirmationProgress;

        public SignUpConfirmationVM(Action<Action> uiThreadRunner, string userId, string token)
        {
            this.uiThreadRunner = uiThreadRunner;

            Initialize(userId, token);
        }

        private void Initialize(string userId, string token)
        {
            // Only raises ContiuneClicked. Navigation is left to whoever handles that event.
            ContinueCommand = new Command(p =>
            {
                ContiuneClicked?.Invoke(this, EventArgs.Empty);
            });


            // Exactly one of the three flags is true at a time: progress now, then done or failed
            // in the callback.
            ConfirmationProgress = true;
            ConfirmationDone = false;
            ConfirmationFailed = false;

            var srvc = new WebAPIService();
            Dependentor.UserDialogs.GlobalInstance.ShowLoading();
            srvc.ConfirmRegistration(userId, token)
                .ContinueWith(srvc_ConfirmRegistrationCallback);
        }

        /// <summary>
        /// Runs on whatever thread completes the task, so every UI change is sent through
        /// uiThreadRunner.
        /// </summary>
        void srvc_ConfirmRegistrationCallback(Task task)
        {
            uiThreadRunner(() =>
            {
                Dependentor.UserDialogs.GlobalInstance.HideLoading();
                ConfirmationProgress = false;
                // Any status other than RanToCompletion, whether faulted or cancelled, counts as a
                // failed confirmation.
                if (task.Status == TaskStatus.RanToCompletion)
                {
                    ConfirmationDone = true;
                }
                else
                {
                    ConfirmationFailed = true;
                    Status = AppResources.RegistrationConfirmationFailed;
                }
            });
        }

        public bool ConfirmationDone
        {
            get { return _ConfirmationDone; }
            set
            {
                // Like the other setters, raises PropertyChanged only when the value actually
                // changes.
                if (_ConfirmationDone != value)
                {
                    _ConfirmationDone = value;
                    NotifyPropertyChanged(nameof(ConfirmationDone));
                }
            }
        }

        public bool ConfirmationProgress
        {
            get { return _ConfirmationProgress; }
            set
            {
                if (_ConfirmationProgress != value)
                {
                    _ConfirmationProgress = value;
                    NotifyPropertyChanged(nameof(ConfirmationProgress));
                }
            }
        }

        public bool ConfirmationFailed
        {
            get { return _ConfirmationFailed; }
            set
            {
                if (_ConfirmationFailed != value)
                {
                    _ConfirmationFailed = value;
                    NotifyPropertyChanged(nameof(ConfirmationFailed));
                }
            }
        }

        public string Status
        {
            get { return _Status; }
            set
            {
                if (_Status != value)
                {
                    _Status = value;
                    NotifyPropertyChanged(nameof(Status));
                }
            }
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
