/*
 * Builds the list of carers a profile can video call and starts a call when one is tapped.
 * RefreshModel marks the page busy and fetches carers. On the UI thread the completion handler
 * collapses carers that share a video account, then picks who to show: with VideoAlwaysOnline,
 * registered carers who allow video, sorted by name; otherwise only carers whose account is in the
 * listener's online contacts. It loads photos one by one, then publishes the list and the empty
 * and offline labels. Tapping a carer asks the service whether a call is possible, then raises
 * CarerSelected or shows the not-possible notice.
 */
using DorveRex.Core;
using static DorveRex.Core.Dependentor;
using DorveRex.Core.LocalModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Dependentor = DorveRex.Core.Dependentor;

namespace Cyvimex
{
    public class ProfileVideoChooseCarerVM : ProfileModuleVM<Profile, IDBMultiProfileService>
    {
        private Action<Action> uiThreadRunner;

        private string _Status;

        private IList<CarerItemVM> _Carers;

        public event EventHandler<ProfileCarerModel> CarerSelected;

        private bool _VideoCallNotPossible;
        public bool VideoCallNotPossible 
        {
            get => _VideoCallNotPossible;
            set
            {
                if (_VideoCallNotPossible != value)
                {
                    _VideoCallNotPossible = value;
                    NotifyPropertyChanged(nameof(VideoCallNotPossible), true);
                }
            }
        }

        private bool _NoCarersLabelVisible;
        public bool NoCarersLabelVisible 
        {
            get => _NoCarersLabelVisible;
            set
            {
                if (_NoCarersLabelVisible != value)
                {
                    _NoCarersLabelVisible = value;
                    NotifyPropertyChanged(nameof(NoCarersLabelVisible), true);
                } 
            }
        }

        /// <summary>
        /// Computed on each read, with no backing field. It is true only when offline and no carers
        /// are listed. Its change is raised by hand once loading finishes.
        /// </summary>
        public bool NoInternetLabelVisible => !Dependentor.NetworkControl.GlobalInstance.Connected()
            && (Carers == null || Carers.Count == 0);

        public ICommand VideoCallNotPossibleInfoCommand { get; set; }

        public ProfileVideoChooseCarerVM(Action<Action> uiThreadRunner, Profile profile, IDBMultiProfileService dbService) : base(dbService)
        {
            Profile = profile;
            this.uiThreadRunner = uiThreadRunner;
            // Dismissing the notice just resets the flag that shows it.
            VideoCallNotPossibleInfoCommand = new Command(p =>
            {
                VideoCallNotPossible = false;
            });
        }

        public override void RefreshModel()
        {
            Status = AppResourcesDisplay.Loading;
            PageBusy = true;
            NotifyPropertyChanged(nameof(PageBusy), true);
            dbService.GetCarersAsync().ContinueWith(srvc_GetCarersCompleted);
        }

        private void CallToCarer(ProfileCarerModel carer)
        {
            // Checks call availability for the carer's own profile. CarerSelected fires only for a
            // completed task that returned true. A false result, a fault or a cancellation all
            // show the not-possible notice instead.
            dbService.CanVideoCall(carer.ProfileId).ContinueWith((task) =>
            {
                uiThreadRunner.Invoke(() =>
                {
                    if (task.Status == TaskStatus.RanToCompletion && task.Result == true)
                        CarerSelected?.Invoke(this, carer);
                    else
                        VideoCallNotPossible = true;
                });
            });
        }

        private void srvc_GetCarersCompleted(Task<IEnumerable<ProfileCarerModel>> task)
        {
            // The async lambda becomes an async void Action, so the runner returns at the first
            // await. The rest, including publishing Carers, resumes after each photo fetch.
            uiThreadRunner.Invoke(async () =>
            {
                PageBusy = false;
                NotifyPropertyChanged(nameof(PageBusy), true);

                if (task.Status != TaskStatus.RanToCompletion)
                    Status = task.Exception?.Message;
                else
                {
                    var onlineContacts = VideoContactListener.Instance.GetOnlineContacts().ToList();
                    onlineContacts = onlineContacts.ToList();
                    // Entries that share a video account become one carer, and a non-organization
                    // entry wins. For example, two entries for one account with OrganizationUser
                    // true and false leave the false one. If all are organization users, the first
                    // one is kept.
                    var allCarers = task.Result.GroupBy(c => c.VideoAccount)
                        .Select(group => 
                            (
                                (group.FirstOrDefault(ou => ou.OrganizationUser == false) ??
                                group.First())
                            ))
                        .ToList();
                    var carers = new List<CarerItemVM>();
                    // The always-online branch ignores the online-contact list. The join branch
                    // keeps only accounts present in onlineContacts, with no AllowVideo or
                    // Registered check, in the order of allCarers.
                    carers = Configuration.Current.VideoAlwaysOnline
                        ? allCarers.Where(c => c.AllowVideo && c.Registered).OrderBy(c => c.ProfileName).Select(
                            c => new CarerItemVM() {
                                CarerId = c.CarerId,
                                ProfileId = c.ProfileId,
                                HasImage = c.HasImage,
                                Name = c.ProfileName,
                                VideoAccount = c.VideoAccount,
                                profileCarer = c
                            }
                        ).ToList()
                        : allCarers.Join(
                            onlineContacts, 
                            ac => ac.VideoAccount,
                            oc => oc,
                            (ac, oc) => new CarerItemVM
                            {
                                CarerId = ac.CarerId, 
                                ProfileId = ac.ProfileId, 
                                HasImage = ac.HasImage, 
                                Name = ac.ProfileName,
                                VideoAccount = oc,
                                profileCarer = ac
                            }).ToList();

                    // Commands are wired before photos load, so a tap works even while images are
                    // still being fetched.
                    foreach (var carer in carers)
                        carer.CarerTappedCommand = new Command(p =>
                        {
                            CallToCarer(carer.profileCarer);
                        }, (p) => true);
                    Status = string.Empty;
                    // Photos are awaited one carer at a time, in list order.
                    foreach (var carer in carers)
                    {
                        Stream image = null;
                        if (carer.HasImage)
                        {
                            try
                            {
                                // Any exception while fetching is swallowed, so a failed fetch
                                // falls through to the default photo.
                                image = await dbService
                                    .SelectProfile(carer.ProfileId).GetCarerImageDataAsync(carer.CarerId);
                            }
                            catch (Exception)
                            {
                            }
                            finally
                            {
                                // Every carer with HasImage ends with either raw photo data or the
                                // bundled default picture.
                                if (image != null)
                                    carer.RawPhotoData = image;
                                else
                                    carer.DefaultPhoto = "User.png";
                            } 
                        }
                        else
                            carer.DefaultPhoto = "User.png";
                        image = null;
                    }
                    
                    Carers = carers;
                    // This is shown only when online. The offline case is covered by
                    // NoInternetLabelVisible, so the two labels do not both appear for the same
                    // connectivity reading.
                    NoCarersLabelVisible = Carers.Count == 0 && Dependentor.NetworkControl.GlobalInstance.Connected();
                    NotifyPropertyChanged("NoInternetLabelVisible", true);
                }
            });
        }

        public string Status
        {
            get { return _Status; }
            set { if (_Status != value) { _Status = value; NotifyPropertyChanged(nameof(Status), true); } }
        }

        public bool PageBusy { get; set; }

        public IList<CarerItemVM> Carers
        {
            get { return _Carers; }
            set { if (_Carers != value) { _Carers = value; NotifyPropertyChanged(nameof(Carers), true); } }
        }


        /// <summary>
        /// List entry for one carer. It raises its own PropertyChanged for the photo fields that
        /// change after it is created.
        /// </summary>
        public class CarerItemVM : INotifyPropertyChanged
        {
            private string _DefaultPhoto;
            public Guid CarerId { get; set; }
            public string VideoAccount { get; set; }
            public string Name { get; set; }
            public Guid ProfileId { get; set; }
            public bool HasImage { get; set; }

            public string DefaultPhoto
            {
                get { return _DefaultPhoto; }
                set
                {
                    if (_DefaultPhoto != value)
                    {
                        _DefaultPhoto = value;
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DefaultPhoto)));
                    }
                }
            }
            private Stream _RawPhotoData;

            public Stream RawPhotoData
            {
                get { return _RawPhotoData; }
                set 
                {
                    if (_RawPhotoData != value)
                    {
                        _RawPhotoData = value;
                        // The data is rewound on assignment. The event names Photo rather than
                        // RawPhotoData, because Photo is derived from it.
                        _RawPhotoData.Position = 0;
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Photo)));
                    } 
                }
            }

            public object Photo
            {
                get
                {
                    // Every read builds a new image source. Its factory rewinds the stored data
                    // and passes it to FileStorage.CopyStream, so repeated loads start at position
                    // 0.
                    return RawPhotoData != null ? 
                        ImageUtility.GlobalInstance.ImageSourceFromStream
                        (() => 
                            {
                                RawPhotoData.Position = 0;
                                return FileStorage.CopyStream(RawPhotoData); 
                            }) : null;
                }
            }
            /// <summary>
            /// The underlying model, handed to CallToCarer when the entry is tapped.
            /// </summary>
            public ProfileCarerModel profileCarer { get; set; }
            public ICommand CarerTappedCommand { get; set; }

            public event PropertyChangedEventHandler PropertyChanged;
        }
    }
}
