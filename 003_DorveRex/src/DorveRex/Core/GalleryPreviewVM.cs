/*
 * Shows a profile's gallery photos for viewing, adding, editing and deleting. Initialize reads the
 * modify permission for the default single profile, then RefreshModel loads the images
 * asynchronously and replaces the bound Images collection on the main thread. Adding and editing
 * are handed to the view through events that carry a callback, and the callback only reloads the
 * list. Selection lives in each image's SelectionVisible flag. The derived flags and command
 * states are raised together by NotifyListChanged when the list or a selection changes. Deletes go
 * through a confirmation dialog whose OK action runs DeleteImages, which also ends with a reload.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Cyvimex;
using JaltaLin.Contracts;
using static DorveRex.Core.Dependentor;

namespace DorveRex.Core
{
    /// <summary>
    /// A carer's view of a profile's photo gallery: the photos with their titles, adding (up to
    /// the profile's limit), editing, and deleting the selected photos or all of them.
    /// </summary>
    public class GalleryPreviewVM : INotifyPropertyChanged, IModelRefresher
    {
        /// <summary>
        /// The view gets the image and the PhotoEdited callback to call once the edit is done.
        /// </summary>
        public event EventHandler<Tuple<ImageSrcVM, Action<ImageSrcVM>>> EditGalleryPhoto;
        public event EventHandler<ShowInfoDialogEventArgs> ShowInfoDialog;
        public event EventHandler InfoScreen;
        public event EventHandler<ShowInfoDialogEventArgs> ToolbarMoreSelected;
        public event EventHandler<Action<ImageSrcVM>> AddPhotoSelected;
        public event EventHandler<Action<ImageSrcVM>> AddPGalleryPhotoSelected;

        private readonly IDBMultiProfileService dbService;
        private readonly Profile profile;
        /// <summary>
        /// When set, Initialize starts the camera or gallery add flow right away.
        /// </summary>
        private readonly QuickAddActionType? quickAddAction;

        public GalleryPreviewVM(IDBMultiProfileService dbService, Profile profile, QuickAddActionType? quickAddAction)
        {
            this.dbService = dbService;
            this.profile = profile;
            this.quickAddAction = quickAddAction;
            PageTitle = AppResources.PhotoGallery;

            // The view gets PhotoAdded as the callback to call after a photo is stored.
            AddPhotoCommand = new Command(p => AddPhotoSelected?.Invoke(this, PhotoAdded), p => CanAdd);
            InfoCommand = new Command(p => InfoScreen?.Invoke(this, EventArgs.Empty));
            // Confirms deleting all photos; the list given to DeleteImages is taken when OK is
            // pressed, readonly images in it are skipped, and the returned task is discarded.
            MoreToolbarCommand = new Command(p => ToolbarMoreSelected?.Invoke(this, new ShowInfoDialogEventArgs
            {
                Title = AppResources.DeleteAllPhotos,
                Message = AppResources.DeleteAllPhotos + "?",
                OkBtnText = AppResources.Delete,
                CancelText = AppResources.Cancel,
                OkAction = () => _ = DeleteImages(Images.ToList())
            }));
            // The dialog shows the selection count at the moment the command runs; OK deletes the
            // selection as it stands when pressed.
            DeleteCommand = new Command(p => ShowInfoDialog?.Invoke(this, new ShowInfoDialogEventArgs
            {
                Title = AppResources.Delete,
                Message = string.Format(AppResources.SelectedColon, SelectedImages.Count()),
                OkBtnText = AppResources.Delete,
                CancelText = AppResources.Cancel,
                OkAction = () => _ = DeleteImages(SelectedImages.ToList())
            }), p => DeleteVisible);
            // Selects every editable image unless all are already selected, in which case it
            // clears them; with 3 editable images of which 2 are selected, AllSelected is false
            // and all 3 get selected.
            ToggleSelectAllCommand = new Command(p =>
            {
                var select = !AllSelected;
                foreach (var image in Images.Where(i => !i.Readonly))
                    image.SelectionVisible = select;
            });
        }

        public Cyvimex.Command CancelCommand { get; set; }
        public Cyvimex.Command CancelInfoScreenCommand { get; set; }
        public ICommand AddPhotoCommand { get; }
        public ICommand InfoCommand { get; }
        public ICommand MoreToolbarCommand { get; }
        public ICommand DeleteCommand { get; }
        public ICommand ToggleSelectAllCommand { get; }

        string _PageTitle;
        public string PageTitle
        {
            get => _PageTitle;
            set { _PageTitle = value; NotifyPropertyChanged(nameof(PageTitle)); }
        }

        public bool HasModifyPermission { get; private set; }
        public bool CameraEnabled { get; set; } = true;
        public bool GalleryEnabled { get; set; } = true;

        public ObservableCollection<ImageSrcVM> Images { get; } = new ObservableCollection<ImageSrcVM>();

        /// <summary>
        /// SelectionVisible serves as the selected flag; readonly images never count as selected.
        /// </summary>
        IEnumerable<ImageSrcVM> SelectedImages => Images.Where(i => i.SelectionVisible && !i.Readonly);
        /// <summary>
        /// With no editable images, All over an empty sequence is true.
        /// </summary>
        bool AllSelected => Images.Where(i => !i.Readonly).All(i => i.SelectionVisible);

        public bool Readonly => !HasModifyPermission;
        public bool DeleteVisible => HasModifyPermission && SelectedImages.Any();
        public bool SelectAllButtonVisible => HasModifyPermission && Images.Any(i => !i.Readonly);
        public string SelectAllButtonText => AllSelected ? AppResources.DeselectAll : AppResources.SelectAll;
        public string SelectedImagesText => string.Format(AppResources.SelectedColon, SelectedImages.Count());
        /// <summary>
        /// A limit of 0 or less means no limit; with a limit of 10, the tenth image reaches it.
        /// </summary>
        public bool LimitReached => profile.PhotosLimit > 0 && Images.Count >= profile.PhotosLimit;
        bool CanAdd => HasModifyPermission && !LimitReached && CameraEnabled && GalleryEnabled;

        public string PhotosUsedText
        {
            get
            {
                // With a limit of 10 and 9 images, remaining is 1 and the singular word is used;
                // with 12 images it stays 0. There is no text when there is no limit.
                var remaining = Math.Max(0, profile.PhotosLimit - Images.Count);
                return profile.PhotosLimit > 0 ? string.Format(AppResources.ThisGalleryHasLimitOfPhotos, profile.PhotosLimit, remaining, remaining == 1 ? AppResources._image : AppResources.images) : null;
            }
        }

        public string PhotosLimitText => string.Format(AppResources.ThisGalleryHasReachedLimitOfPhotos, profile.PhotosLimit);
        public string InfoText => AppResources.PhotosInformation;

        string _ImageStatus;
        public string ImageStatus
        {
            get => _ImageStatus;
            // ImgStatusVisibility depends on this text, so both are raised.
            private set { _ImageStatus = value; NotifyPropertyChanged(nameof(ImageStatus)); NotifyPropertyChanged(nameof(ImgStatusVisibility)); }
        }

        public bool ImgStatusVisibility => !string.IsNullOrEmpty(ImageStatus);

        public void Initialize()
        {
            // Set before RefreshModel's results are built, since CreateImageVM marks every image
            // readonly without this permission.
            HasModifyPermission = dbService.PermissionRepository.HasModifyPermission(profile.DefaultSingleProfile.Id, ProfileAccessModules.Photos);
            RefreshModel();
            // The quick add starts at once, without waiting for the load, and only when the
            // profile may be modified.
            if (quickAddAction == QuickAddActionType.AddCameraPhoto && HasModifyPermission)
                AddPhotoSelected?.Invoke(this, PhotoAdded);
            else if (quickAddAction == QuickAddActionType.AddGalleryPhoto && HasModifyPermission)
                AddPGalleryPhotoSelected?.Invoke(this, PhotoAdded);
        }

        public void RefreshModel()
        {
            ImageStatus = AppResources.LoadingPhoto;
            // The continuation can run on any thread, so its work is posted to the main thread,
            // where the bound collection and status are changed.
            dbService.GetGalleryImagesAsync().ContinueWith(task => Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
            {
                if (task.Status != TaskStatus.RanToCompletion)
                {
                    // On a failed or cancelled load the current images stay; online the status
                    // shows the error message (null for a cancelled task, which hides it), offline
                    // a fixed offline text.
                    ImageStatus = NetworkControl.GlobalInstance.Connected() ? task.Exception?.GetBaseException().Message : AppResources.GalleryPreviewOffline;
                    return;
                }
                Images.Clear();
                // Deleted images are left out and the newest upload comes first.
                foreach (var model in task.Result.Where(i => !i.Deleted).OrderByDescending(i => i.TimeStampUploaded))
                    Images.Add(CreateImageVM(model));
                ImageStatus = Images.Any() ? null : AppResourcesDisplay.NoPhotosInGallery;
                NotifyListChanged();
            }));
        }

        ImageSrcVM CreateImageVM(GalleryImageModel model)
        {
            // Readonly when the model says so or the profile lacks modify permission; the image
            // data is fetched only when the source asks for it, blocking on the task's Result.
            var vm = new ImageSrcVM
            {
                Id = model.Id,
                Title = model.Title,
                Readonly = model.Readonly || !HasModifyPermission,
                ProfileId = model.ProfileId,
                TimeStampUploaded = model.TimeStampUploaded,
                Source = ImageUtility.GlobalInstance.ImageSourceFromStream(() => model.GetData().Result)
            };
            // The edit command is enabled only for an image that is not readonly; its callback
            // reloads the list.
            vm.EditCommand = new Command(p => EditGalleryPhoto?.Invoke(this, Tuple.Create(vm, (Action<ImageSrcVM>)PhotoEdited)), p => !vm.Readonly);
            // Runs when an image is selected, so the derived flags and command states are raised
            // again.
            vm.ImageSelectedCommand = new Command(p => NotifyListChanged());
            vm.Modified = false;
            return vm;
        }

        void PhotoAdded(ImageSrcVM image)
        {
            RefreshModel();
        }

        void PhotoEdited(ImageSrcVM image)
        {
            RefreshModel();
        }

        async Task DeleteImages(IList<ImageSrcVM> images)
        {
            // Offline nothing is deleted and the list is not reloaded.
            if (!NetworkControl.GlobalInstance.Connected())
            {
                UserDialogs.GlobalInstance.ErrorToast(AppResources.DeletePhotoOffline);
                return;
            }
            try
            {
                // Deletes run one at a time, each through the image's own profile; the first
                // failure stops the rest and shows its message as a toast.
                foreach (var image in images.Where(i => !i.Readonly))
                    await dbService.SelectProfile(image.ProfileId).DeleteGalleryImageAsync(image.Id);
                Platform.GlobalInstance.BeginInvokeOnMainThread(() => UserDialogs.GlobalInstance.SuccessToast(AppResources.PhotoDeleted));
            }
            catch (Exception e)
            {
                Platform.GlobalInstance.BeginInvokeOnMainThread(() => UserDialogs.GlobalInstance.ErrorToast(e.GetBaseException().Message));
            }
            // Reloads after success and after failure, so the list shows what was actually
            // deleted.
            RefreshModel();
        }

        /// <summary>
        /// These properties are all computed from Images and the selection, so they have no setter
        /// of their own to raise them.
        /// </summary>
        void NotifyListChanged()
        {
            NotifyPropertyChanged(nameof(DeleteVisible));
            NotifyPropertyChanged(nameof(SelectAllButtonVisible));
            NotifyPropertyChanged(nameof(SelectAllButtonText));
            NotifyPropertyChanged(nameof(SelectedImagesText));
            NotifyPropertyChanged(nameof(LimitReached));
            NotifyPropertyChanged(nameof(PhotosUsedText));
            NotifyPropertyChanged(nameof(PhotosLimitText));
            (DeleteCommand as Command)?.CanActionInvalid();
            (AddPhotoCommand as Command)?.CanActionInvalid();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
