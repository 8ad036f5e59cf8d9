/*
 * Edits an invitation that gives another user access to a profile, built on the shared edit view
 * model. The constructor prefills Name from an existing carer, if one is given, and loads the
 * profile so HasVideoFeature can be shown. Save chooses between inviting that existing carer and
 * inviting a new person by email. It then hands the result to InviteCarerCompleted, which on the
 * UI thread either maps known server errors to info dialogs or shows a success toast and calls
 * OnSave. Email and Name edits re-evaluate CanSave through SaveCommand, and PageBusy blocks a
 * second save while one is running.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Input;
using DorveRex.Core;
using DorveRex.Core.LocalModel;
using JaltaLin.Contracts;

namespace Cyvimex
{
    public class UserInviteNewVM : EditViewModel<IDBSingleProfileService>
    {
        Action<Action> uiThreadRunner;


        string profileName;
        ProfileCarerModel profileCarer;
        ProfileModel profile;
        public UserInviteNewVM(IDBSingleProfileService dbService,Action<Action> uiThreadRunner, string profileName, ProfileCarerModel carer, bool writeAccess)
           : base(dbService)
        {
            this.profileName = profileName;
            this.uiThreadRunner = uiThreadRunner;

            WriteAccess = writeAccess;

            // The backing field is set directly so the setter does not copy true into the existing
            // carer's AllowVideo.
            _AllowVideo = true;
            Modified = false;

            profileCarer = carer;
            // Name is set through the UI runner because its setter raises notifications. It stays
            // null when no carer is passed.
            uiThreadRunner(() =>
            {
                Name = carer?.ProfileName;
            });

            VideoCallAccess = string.Format(AppResources.VideoCallAccessForThisUser, profileName);

            ReadMoreCommand = new Command(p =>
            {
                MoreTextVisible = !_MoreTextVisible;
            });

            ((IDBUserService)dbService).GetProfileAsync(dbService.ProfileId).ContinueWith((Task<ProfileModel> t) =>
            {
                if (t.Status == TaskStatus.RanToCompletion)
                    profile = t.Result;
                // Raised even when loading fails; HasVideoFeature then stays false because profile
                // is null.
                NotifyPropertyChanged(nameof(HasVideoFeature), isLocal: false);
            });
        }

        protected override void Save()
        {
            Dependentor.UserDialogs.GlobalInstance.ShowLoading(AppResources.Inviting);
            PageBusy = true;
            if (profileCarer != null)
            {
                // An existing carer is invited with only the typed email. Name, WriteAccess and
                // AllowVideo are not passed, and AllowVideo reaches the carer through its setter
                // instead.
                dbService.InviteExistingCarerAsync(profileCarer, Email).ContinueWith(InviteCarerCompleted);
            }
            else
            {
                dbService.InviteCarerAsync(Email, Name, WriteAccess,AllowVideo).ContinueWith(InviteCarerCompleted);
            }
        }

        /// <summary>
        /// Hides the loading indicator and clears PageBusy first, so Save is enabled again whether
        /// the invite succeeded or failed.
        /// </summary>
        void InviteCarerCompleted(Task task)
        {
            uiThreadRunner(() =>
            {
                Dependentor.UserDialogs.GlobalInstance.HideLoading();
                PageBusy = false;

                if (task.Status != TaskStatus.RanToCompletion)
                {
                    // Status gets the outer exception's message. The base exception is checked for
                    // the two server replies that have their own dialogs.
                    Status = task.Exception?.Message;
                    var e = task.Exception?.GetBaseException();
                    // A Forbidden reply for a user who already has a lite profile, or a BadRequest
                    // reply for an organization carer, opens an info dialog. Any other failure
                    // shows only Status.
                    if (e is WebExceptionWithStatus status && status.StatusCode== HttpStatusCode.Forbidden && status.ErrorData == ResponseErrorUserData.InvitedUserHasAlreadyLiteProfile)
                    {
                        ShowInfoDialog?.Invoke(this, new ShowInfoDialogEventArgs() { Title = AppResources.AddaUser, Message = AppResources.InviteUserNotAllowedLite, OkBtnText = AppResourcesDisplay._OK });
                    }
                    else if (e is WebExceptionWithStatus webStatus && webStatus.StatusCode == HttpStatusCode.BadRequest && webStatus.ErrorData == ResponseErrorUserData.OrganizationCarersCannotBeAddedOrRemovedManually)
                    {
                        ShowInfoDialog?.Invoke(this, new ShowInfoDialogEventArgs() { Title = AppResources.AddaUser, Message = AppResources.PleaseContactAdministratorForAllowingCarerAccess, OkBtnText = AppResourcesDisplay._OK });
                    }
                }
                else
                {
                    Status = string.Empty;
                    Dependentor.UserDialogs.GlobalInstance.SuccessToast(AppResources.InvitationSentTo + " " + Name, 3000);
                    // OnSave runs only after a confirmed invite, after the toast, which shows for
                    // 3000 ms.
                    OnSave();
                }
            });
        }

        /// <summary>
        /// PageBusy is included so a second invite cannot start while one is pending.
        /// </summary>
        protected override bool CanSave()
        {
            return !string.IsNullOrWhiteSpace(Email) &&
                   !string.IsNullOrWhiteSpace(Name) && !PageBusy;
        }

        public string UserAllowedText => string.Format(AppResources.ThisUserWillBeAllowed, this.profileName);

        #region | Properties |

        string _Email;
        public string Email
        {
            get { return _Email; }
            set
            {
                if (_Email != value)
                {
                    _Email = value;
                    // Clears any earlier error once the user edits the address, then asks
                    // SaveCommand to re-check CanSave.
                    Status = string.Empty;
                    ((Command)SaveCommand).CanActionInvalid();
                    NotifyPropertyChanged(nameof(Email));
                    NotifyPropertyChanged(nameof(EmailValidated));
                }
            }
        }

        string _Name;
        public string Name
        {
            get { return _Name; }
            set
            {
                if (_Name != value)
                {
                    _Name = value;
                    Status = string.Empty;
                    ((Command)SaveCommand).CanActionInvalid();
                    NotifyPropertyChanged(nameof(Name));
                    NotifyPropertyChanged(nameof(NameValidated));
                }
            }
        }

        bool _WriteAccess;
        public bool WriteAccess
        {
            get { return _WriteAccess; }
            set
            {
                if (_WriteAccess != value)
                {
                    _WriteAccess = value;
                    Status = string.Empty;
                    NotifyPropertyChanged(nameof(WriteAccess));
                }
            }
        }

        public bool EmailValidated => !string.IsNullOrWhiteSpace(Email);

        public bool NameValidated => !string.IsNullOrWhiteSpace(Name);

        bool _AllowVideo;
        /// <summary>
        /// Raises no change notification. When an existing carer is edited, the value is written
        /// straight into that carer's model.
        /// </summary>
        public bool AllowVideo
        {
            get { return _AllowVideo; }
            set
            {
                if (_AllowVideo != value)
                {
                    _AllowVideo = value;
                    if (profileCarer != null)
                    {
                        profileCarer.AllowVideo = _AllowVideo;
                    }
                }
            }
        }

        public string VideoCallAccess { get; private set; }

        private bool _MoreTextVisible;
        public bool MoreTextVisible
        {
            get { return _MoreTextVisible; }
            set
            {
                if (_MoreTextVisible != value)
                {
                    _MoreTextVisible = value;
                    NotifyPropertyChanged(nameof(MoreTextVisible));
                }
            }
        }

        /// <summary>
        /// Stays false until the profile load completes.
        /// </summary>
        public bool HasVideoFeature => profile != null && profile.VideoEnabled();

        public ICommand ReadMoreCommand { get; set; }

        #endregion
    }
}
