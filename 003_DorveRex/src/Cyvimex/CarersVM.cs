/*
 * View model for the page that lists the carers connected to a profile. The constructor records
 * the profile and calls Initialize, which builds the add command, listens for connectivity changes
 * and queues a UI refresh from the profile. RefreshModel starts the loads. Each completion handler
 * runs its work through uiThreadRunner, where it fills the row list, updates status text and
 * raises change notifications. Adding is gated by modify permission and by the carer limits copied
 * from the profile.
 */
using DorveRex.Core;
using static DorveRex.Core.Dependentor;
using DorveRex.Core.LocalModel;
using JaltaLin.Contracts;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Cyvimex
{
    public class CarersVM : ProfileToolbarCommands<Profile, IDBMultiProfileService>, INotifyPropertyChanged, IModelRefresher
    {
        public event EventHandler<ProfileCarerModel> CarerSelected;
        public event EventHandler<string> AddNewClicked;
        private Action<Action> uiThreadRunner;
        private INetworkControl networkControl;
        /// <summary>
        /// Carer limit copied from the profile in RefreshUIForProfile; it is used only when
        /// carersUnlimited is false.
        /// </summary>
        private int carersLimit = 0;
        private bool carersUnlimited = false;
        /// <summary>
        /// True only between construction and the first RefreshModel, so the first refresh skips
        /// reloading the profile that was just passed in; later refreshes reload it.
        /// </summary>
        private bool profileRead = false;
        private bool hasModifyPermission;
        private QuickAddActionType? quickAddAction;
        public bool CanAddCarers
        {
            get
            {
                // Needs a loaded list and counts only non-guest carers. With a limit of 3, two
                // non-guests plus any number of guests allows adding, and three non-guests blocks
                // it. In display-only mode, an institution profile never allows adding.
                return (!Configuration.Current.DisplayOnly || !Profile.InstitutionProfile) && Carers != null && (carersUnlimited || Carers.Count(c => !c.Guest) < carersLimit);
            }
        }
        public CarersVM(Action<Action> uiThreadRunner, IDBMultiProfileService dbService, Profile profile, QuickAddActionType? quickAddAction = null) : base(dbService, profile)
        {
            profileRead = true;
            this.quickAddAction = quickAddAction;
            this.uiThreadRunner = uiThreadRunner;
            _ProfileName = profile.Name;
            PageTitle = AppResources.UsersConnectedTo;
            Initialize();
        }

        private void Initialize()
        {
            // Permission is read once here, so a change of rights is seen only by a new view
            // model.
            hasModifyPermission = dbService.PermissionRepository.HasModifyPermission(Profile.DefaultSingleProfile.Id, JaltaLin.Contracts.ProfileAccessModules.FamilyCarers);

            // CanActionInvalid is called whenever ProfileName, the profile data or the carer list
            // changes, so the command's can-execute result is re-evaluated.
            AddNewCommand = new Command((p) =>
            {
                AddNewClicked?.Invoke(this, ProfileName);
            }, (p) => hasModifyPermission && ProfileName != null);

            networkControl = NetworkControl.GlobalInstance;
            networkControl.ConnectedChangedSingle = () =>
            {
                NotifyPropertyChanged("Online");
            };

            // Pushes the passed profile's name, limits and texts to the UI before any load has
            // finished.
            Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
            {
                RefreshUIForProfile(Profile);
            });
        }

        public void RefreshModel()
        {
            // PageBusy has a plain setter, so its change is raised by hand here and in the carers
            // completion.
            Status = AppResourcesDisplay.Loading;
            PageBusy = true;
            NotifyPropertyChanged("PageBusy");

            // When the profile is reloaded, its completion requests the carers again after
            // applying the fresh profile, so carers are requested both here and from there.
            if (!profileRead)
            {
                Profile.RefreshProfile(dbService).ContinueWith(srvc_GetProfileCompleted);
            }
            dbService.GetCarersAsync(Profile.ID.SingleId).ContinueWith(srvc_GetCarersCompleted);
            profileRead = false;
        }

        private void srvc_GetCarersCompleted(Task<IEnumerable<ProfileCarerModel>> task)
        {
            uiThreadRunner(() =>
            {
                PageBusy = false;
                NotifyPropertyChanged("PageBusy");
                // A faulted or canceled task ends up here; a canceled one has no exception, so
                // Status becomes null.
                if (task.Status != TaskStatus.RanToCompletion)
                {
                    Status = task.Exception?.Message;
                }
                else
                {
                    // The new list is written to the backing field without notification; "Carers"
                    // is raised once below after the list is filled and sorted.
                    _Carers = new List<CarerItemVM>();

                    foreach (var c in task.Result)
                    {
                        // In display-only configurations, organization users are left out of the
                        // list.
                        if (Configuration.Current.DisplayOnly && c.OrganizationUser)
                            continue;

                        var item = new CarerItemVM()
                        {
                            Name = c.Name,
                            ProfileName = c.ProfileName ?? string.Empty,
                            Registered = c.Registered,
                            Guest = c.Guest,
                            ProfileId = c.ProfileId,
                            model = c,
                            HasImage = c.HasImage,
                            EmbeddedPhoto = "DorveRex.XForms.Images.User.png"
                        };
                        Carers.Add(item);
                    }

                    // ProfileName was coalesced to an empty string above, so CompareTo is never
                    // called on null.
                    Carers.Sort((x, y) => x.ProfileName.CompareTo(y.ProfileName));

                    Status = string.Empty; // Complete Status

                    foreach (var carer in Carers)
                    {
                        if (carer.HasImage)
                        {
                            // The factory blocks on the async image fetch with Result, whenever
                            // the image utility invokes it. A non-null Photo replaces the embedded
                            // placeholder.
                            carer.Photo = ImageUtility.GlobalInstance.ImageSourceFromStream(() =>
                            {
                                return dbService.SelectProfile(carer.ProfileId).GetCarerImageDataAsync(carer.model.CarerId).Result;
                            });
                        }
                    }

                    ((Command)AddNewCommand).CanActionInvalid();
                }
                // The hint is also shown after a failed first load, when Carers is still null.
                HintTextVisible = Carers == null || Carers.Count == 0 ? true : false;
                NotifyPropertyChanged("Carers");
                // Fires the quick-add request after the first completed load, whether it succeeded
                // or failed.
                if (quickAddAction != null && quickAddAction == QuickAddActionType.AddCarer)
                {
                    quickAddAction = null; // reset so only called once
                    AddNewClicked?.Invoke(this, ProfileName);
                }
            });
        }
        private void srvc_GetProfileCompleted(Task<Profile> task)
        {
            uiThreadRunner(() =>
            {
                if (task.Status != TaskStatus.RanToCompletion)
                {
                    var exception = task.Exception;
                    // A profile that no longer exists sends the user back to the profiles list
                    // with a toast shown for 3000. Other errors only update Status.
                    if (exception != null && (exception.InnerExceptions.Any(ex => ex is WebExceptionWithStatus && ((WebExceptionWithStatus)ex).ErrorData == ResponseErrorUserData.ProfileDoesNotExist)))
                    {
                        ApplicationController.viewLoader.PopToProfilesList();
                        UserDialogs.GlobalInstance.ErrorToast(AppResources.Error404Message, 3000);
                    }
                    else
                    {
                        Status = task.Exception?.Message;
                    }
                }
                else
                {
                    // A null profile result changes nothing and does not reload carers.
                    if (task.Result != null)
                    {
                        RefreshUIForProfile(task.Result);
                        dbService.GetCarersAsync(Profile.ID.SingleId).ContinueWith(srvc_GetCarersCompleted);
                    }
                }
            });
        }

        private void RefreshUIForProfile(Profile profile)
        {
            // The limits copied here are what CanAddCarers reads.
            ProfileName = profile.ShortName;
            carersLimit = profile.CarersLimit;
            carersUnlimited = profile.CarersUnlimited;
            PageTitle = AppResources.UsersConnectedTo;
            InfoText = string.Format(AppResources.InfoUsers, profile.ShortName);
            NotifyPropertyChanged("PageTitle");
            NotifyPropertyChanged("InfoText");
            ((Command)AddNewCommand).CanActionInvalid();
        }

        protected override void ShowInfoScreen()
        {
            // RefreshUIForProfile sets the title back to the normal one.
            PageTitle = AppResources.InfoUsersTitle;
            base.ShowInfoScreen();
            NotifyPropertyChanged("PageTitle");
        }

        private string _Status;
        public string Status
        {
            get { return _Status; }
            set
            {
                if (_Status != value)
                {
                    _Status = value;
                    NotifyPropertyChanged("Status");
                }
            }
        }
        private string _PageTitle;
        /// <summary>
        /// This setter raises PageTitle on every set, so the explicit notifications after it raise
        /// the event a second time.
        /// </summary>
        public string PageTitle { get => _PageTitle; set { _PageTitle = value; NotifyPropertyChanged("PageTitle"); } }

        public string Online
        {
            // Evaluated on each read; the connectivity callback raises "Online" so bindings read
            // it again.
            get { return networkControl.Connected() ? AppResources.Online : AppResources.Offline; }
        }
        public bool PageBusy { get; set; }

        private string _ProfileName;
        public string ProfileName
        {
            get { return _ProfileName; }
            set
            {
                if (_ProfileName != value)
                {
                    _ProfileName = value;
                    ((Command)AddNewCommand).CanActionInvalid();
                    NotifyPropertyChanged("ProfileName");
                }
            }
        }
        #region Internal Methods
        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion Internal Methods

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion INotifyPropertyChanged Members


        /// <summary>
        /// Row wrapper for one carer. Flags are copied from the model, while Email and AccessText
        /// read the model directly, so model must be set before those are read.
        /// </summary>
        public class CarerItemVM : INotifyPropertyChanged
        {
            private Object _Photo;
            public string _EmbeddedPhoto;
            public Guid ProfileId { get; set; }
            public string Name { get; set; }
            public string ProfileName { get; set; }
            public string Email => model.Email;
            public bool HasImage { get; set; }

            public Object Photo
            {
                get { return this._Photo; }
                set
                {
                    if (this._Photo != value)
                    {
                        this._Photo = value;
                        if (this._Photo != null)
                        {
                            // Setting a null Photo does not bring the embedded placeholder back.
                            EmbeddedPhoto = null;
                        }
                        this.NotifyPropertyChanged("Photo");
                    }
                }
            }
            public string EmbeddedPhoto
            {
                get { return this._EmbeddedPhoto; }
                set
                {
                    if (_EmbeddedPhoto != value)
                    {
                        _EmbeddedPhoto = value;
                        this.NotifyPropertyChanged("EmbeddedPhoto");
                    }
                }
            }

            public string AccessText
            {
                get
                {
                    // Checked in order: organization user gives no text, then guest, then write
                    // access, and read-only otherwise.
                    return model.OrganizationUser ? string.Empty : Guest ? AppResources.Guest : model.WriteAccess ? AppResources.FullAccess : AppResources.ReadOnly;
                }
            }
            public bool Registered { get; set; }
            public bool Guest { get; set; }
            public string LoginInfo
            {
                get
                {
                    // Only non-guest carers who are not registered show the not-registered text.
                    return (!Guest && !Registered) ? AppResources.NotRegistered : string.Empty;
                }
            }

            public ProfileCarerModel model { get; set; }

            public event PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// An empty name means, by the INotifyPropertyChanged convention, that all properties
            /// may have changed.
            /// </summary>
            private void NotifyPropertyChanged(String propertyName = "")
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private List<CarerItemVM> _Carers;

        public List<CarerItemVM> Carers
        {
            get { return _Carers; }
            set
            {
                if (_Carers != value)
                {
                    _Carers = value;
                    this.NotifyPropertyChanged("Carers");
                }
            }
        }
        private CarerItemVM _SelectedCarer;
        public CarerItemVM SelectedCarer {
            get => _SelectedCarer;
            // Picking the same item again raises nothing; a new item raises CarerSelected with its
            // underlying model.
            set
            {
                if(_SelectedCarer != value)
                {
                    _SelectedCarer = value;
                    CarerSelected?.Invoke(this, value.model);
                }
            }
        }
        /// <summary>
        /// Plain property; its change is raised by hand in RefreshUIForProfile.
        /// </summary>
        public string InfoText { get; set; }
        private bool _HintTextVisible;
        public bool HintTextVisible { get { return _HintTextVisible; } set { if (_HintTextVisible != value) { _HintTextVisible = value; NotifyPropertyChanged("HintTextVisible"); } } }
        public ICommand AddNewCommand { get; set; }
    }
}
