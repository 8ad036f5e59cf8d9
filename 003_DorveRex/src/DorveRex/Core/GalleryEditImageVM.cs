/*
 * Runs the photo gallery's add, edit and delete flows, and talks to its view through the public
 * delegate fields rather than return values. TakePhoto and SelectImage check permission and may
 * run a LockDevice step first. They then start the picker without awaiting it, so the result
 * arrives later in MediaPickerResult or MediaSelectionCancelled. A picked photo becomes the shared
 * EditedImage, and its SaveImageCommand runs SaveNewImage. EditImage publishes a metadata copy of
 * an existing image at once and fills its Source later through GetEditedImageDataCompleted. Each
 * save, delete or load ends by raising an event for the view, and on the save and delete paths
 * that event fires whether or not the operation succeeded.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using System.IO;
using JaltaLin.Contracts;
using Xamarin.Essentials;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Net.Http.Headers;

namespace DorveRex.Core
{

    /// <summary>
    /// State shared by all flows: EditedImage is the one image the current commands act on,
    /// editInProgress guards EditImage, and lockBackDisplay ties each LockDevice step to one later
    /// LockBackDisplay call.
    /// </summary>
    class GalleryEditImageVM
	{
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// These delegate fields are invoked with ?. (or null-checked), so an unassigned handler is
		/// simply skipped; EditImage is the exception and does nothing unless EditGalleryPhoto is
		/// set.
		/// </summary>
		public EventHandler<ShowInfoDialogEventArgs> ShowInfoDialog;
        public EventHandler<bool> CancelEditPhoto;
        public EventHandler<bool> CameraAvailabilityChanged;
        public EventHandler<bool> GalleryAvailabilityChanged;
        public EventHandler<ImageSrcVM> EditGalleryPhoto;
        public EventHandler<ImageSrcVM> EditedPhotoSaved;
        public EventHandler<ImageSrcVM> NewPhotoAdded;
        public EventHandler<ImageSrcVM> DeletedEditedPhoto;
        public EventHandler ImageSelectionCancelled;

        /// <summary>
        /// Set true only when the LockDevice(false, false) task ran to completion before a picker
        /// launch; LockBackDisplay clears it, so the LockDevice(true, false) call happens once per
        /// launch.
        /// </summary>
        private bool lockBackDisplay = false;

        /// <summary>
        /// Set by EditImage and cleared on the main thread once image data has been handled, so a
        /// second EditImage while data is loading is ignored.
        /// </summary>
        private bool editInProgress = false;
        /// <summary>
        /// Captured in EditImage and used as the resize target in GetEditedImageDataCompleted,
        /// which runs later on another thread.
        /// </summary>
        private int screenWidth;
        private int screenHeight;
        IDBSingleProfileService dbService;
        MediaAvailability cameraAvailability;

        public ImageSrcVM EditedImage { get; private set; }
        public bool Modified { get; private set; }
        public bool CameraEnabled { get; private set; }
        public bool GalleryEnabled { get; private set; }

        public GalleryEditImageVM(IDBSingleProfileService dbService)
        {
            this.dbService = dbService;

            // This runs later on the main thread. Until it does, cameraAvailability holds the enum
            // default; TakePhoto refreshes it before use.
            Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
            {
                // Runs asynchronously on the main thread, so the field holds the enum default
                // until then; TakePhoto refreshes it itself and does not rely on this value.
                this.cameraAvailability = MediaUtility.CheckCameraAccessibility(Configuration.Current.LockTheDisplay);
            });
        }


		/// <summary>
		/// Completes once the picker has been launched, not when a photo is taken; the outcome
		/// arrives through the subscribed picker handlers.
		/// </summary>
		public async Task TakePhoto()
        {
            IMediaPicker mediaPicker = Dependentor.MediaPicker.Create();

            try
            {
                bool cameraPermissionGranted = await MediaUtility.RequestCameraPermission();
                

                if (cameraPermissionGranted)
                {
                    Task lockTask = null;

                    // Removing before adding keeps each handler attached to this picker at most
                    // once.
                    mediaPicker.MediaSelected -= MediaPickerResult;
                    mediaPicker.MediaSelectionCancelled -= MediaSelectionCancelled;

                    mediaPicker.MediaSelected += MediaPickerResult;
                    mediaPicker.MediaSelectionCancelled += MediaSelectionCancelled;

                    // Refreshed here because the constructor's main-thread check may not have run
                    // yet.
                    this.cameraAvailability = MediaUtility.CheckCameraAccessibility(Configuration.Current.LockTheDisplay);
                    if (Configuration.Current.LockTheDisplay && this.cameraAvailability == MediaAvailability.AvailableButDisplayLocked)
                    {
                        lockTask = Dependentor.ScreenControl.GlobalInstance.LockDevice(false, false);
                        // A faulted or cancelled task throws here, so the catch below detaches the
                        // handlers and no picker is launched.
                        await lockTask;
                    }

                    if (lockTask == null || lockTask.Status == TaskStatus.RanToCompletion)
                    {
                        // Records whether the LockDevice step ran so that MediaPickerResult or
                        // MediaSelectionCancelled can call LockBackDisplay; with no lock step this
                        // stays false and LockBackDisplay does nothing.
                        lockBackDisplay = lockTask?.Status == TaskStatus.RanToCompletion;
                        // Not awaited. The name uses local time to the minute
                        // (day_month_year_hour_minute), so two photos taken in the same minute get
                        // the same name.
                        mediaPicker.TakePhotoAsync(string.Format("CAM_IMG_{0}.jpg", DateTime.Now.ToString("dd_MM_yyyy_HH_mm")), 2560, true, true);
                    }

                }
                else
                {
                    // Posted to the main thread. The camera counts as enabled unless it is
                    // NotAvailable, and the permission dialog appears only in the
                    // AvailableNoPermisionGranted state.
                    Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                    {
                        MediaAvailability availability = MediaUtility.CheckCameraAccessibility(Configuration.Current.LockTheDisplay);
                        this.CameraEnabled = availability != MediaAvailability.NotAvailable;

                        this.CameraAvailabilityChanged?.Invoke(this, this.CameraEnabled);

                        // Show info dialog for permission request
                        if (availability == MediaAvailability.AvailableNoPermisionGranted)
                        {
                            ShowInfoDialog?.Invoke(this, MediaUtility.CreateActionDialogForCameraPermission(AppResourcesDisplay.PhotoGallery, null));
                        }
                    });
                }

            }
            catch (Exception)
            {
                // Any exception is swallowed here; the display is given back if needed and the
                // handlers are detached so a late picker result is not handled.
                this.LockBackDisplay();
                mediaPicker.MediaSelected -= MediaPickerResult;
                mediaPicker.MediaSelectionCancelled -= MediaSelectionCancelled;
            }
        }

        /// <summary>
        /// Same flow as TakePhoto for the gallery. It keeps no availability field, and its
        /// denied-permission branch runs on the calling thread instead of being posted to the main
        /// thread.
        /// </summary>
        public async Task SelectImage()
        {
            IMediaPicker mediaPicker = Dependentor.MediaPicker.Create();

            try
            {

            
                bool galleryPermissionGranted = await MediaUtility.RequestGalleryPermission();
                
                if (galleryPermissionGranted)
                {
                    Task lockTask = null;

                    mediaPicker.MediaSelected -= MediaPickerResult;
                    mediaPicker.MediaSelectionCancelled -= MediaSelectionCancelled;

                    mediaPicker.MediaSelected += MediaPickerResult;
                    mediaPicker.MediaSelectionCancelled += MediaSelectionCancelled;

                    if (Configuration.Current.LockTheDisplay && MediaUtility.CheckGalleryAccessibility(Configuration.Current.LockTheDisplay) == MediaAvailability.AvailableButDisplayLocked)
                    {
                        lockTask = Dependentor.ScreenControl.GlobalInstance.LockDevice(false, false);
                        await lockTask;
                    }

                    if (lockTask == null || lockTask.Status == TaskStatus.RanToCompletion)
                    {
                        lockBackDisplay = lockTask?.Status == TaskStatus.RanToCompletion;
                        // Not awaited; the result reaches MediaPickerResult through the handlers
                        // attached above.
                        mediaPicker.SelectGalleryImageAsync(2560, false);
                    }
                }
                else
                {
                    MediaAvailability galleryState = MediaUtility.CheckGalleryAccessibility(Configuration.Current.LockTheDisplay);
                    this.GalleryEnabled = galleryState != MediaAvailability.NotAvailable;

                    this.GalleryAvailabilityChanged?.Invoke(this, this.GalleryEnabled);

                    // Show info dialog for permission request
                    if (galleryState == MediaAvailability.AvailableNoPermisionGranted)
                    {
                        ShowInfoDialog?.Invoke(this, MediaUtility.CreateActionDialogForGalleryPermission(AppResourcesDisplay.PhotoGallery, null));
                    }
                }

            }
            catch (Exception)
            {
                this.LockBackDisplay();
                mediaPicker.MediaSelected -= MediaPickerResult;
                mediaPicker.MediaSelectionCancelled -= MediaSelectionCancelled;
            }
        }

        /// <summary>
        /// Does nothing when the image is null, EditGalleryPhoto is unassigned or an edit is still
        /// loading. Otherwise it publishes a copy of the metadata at once and loads the pixels in
        /// the background.
        /// </summary>
        public void EditImage(ImageSrcVM image)
        {
            if (image != null && EditGalleryPhoto != null && !editInProgress)
            {
                Dependentor.UserDialogs.GlobalInstance.ShowLoading(AppResources.LoadingPhoto);

                screenWidth = (int)Dependentor.DeviceDisplay.GlobalInstance.GetPixelWidth();
                screenHeight = (int)Dependentor.DeviceDisplay.GlobalInstance.GetPixelHeight();

                editInProgress = true;
                // The CanExecute lambdas read the EditedImage property when they are evaluated, so
                // if MediaPickerResult later replaces EditedImage these commands consult the new
                // image's EditCommandsEnabled.
                EditedImage = new ImageSrcVM()
                {
                    CancelCommand = new Cyvimex.Command((object p) =>
                      {
                          CancelEdit();
                      }, p => EditedImage.EditCommandsEnabled),
                    SaveImageCommand = new Cyvimex.Command((object p) =>
                    {
                        SaveEditedImage();
                    }, p => EditedImage.EditCommandsEnabled),
                    DeleteCommand = new Cyvimex.Command((object p) =>
                    {
                        // The command parameter must be a boxed Guid; any other value makes the
                        // cast throw before DeleteImage starts.
                        DeleteImage((Guid)p).ContinueWith((Task t) => 
                        {
                        });
                    }, p => EditedImage.EditCommandsEnabled),
                    Id = image.Id,
                    Title = image.Title,
                    ProfileId = image.ProfileId,
                    TimeStampUploaded = image.TimeStampUploaded,
                    Readonly = image.Readonly
                };

                // The view receives the image before Source is set; EditCommandsEnabled is
                // assigned only after loading, in GetEditedImageDataCompleted.
                EditGalleryPhoto(this, EditedImage);

                // The continuation runs on a thread-pool thread, and the Task it returns is not
                // awaited here.
                dbService.GetGalleryImageDataAsync(image.Id).ContinueWith(GetEditedImageDataCompleted);
            }
        }

        /// <summary>
        /// The connectivity check runs once and only decides on the toasts and the offline dialog;
        /// the update is attempted either way.
        /// </summary>
        void SaveEditedImage()
        {
            bool online = IsOnline(AppResources.SavePhotoOffline);

            Dependentor.UserDialogs.GlobalInstance.ShowLoading(AppResourcesDisplay.Saving);

            EditedImage.Loading = true;

            GalleryImageModel image = new GalleryImageModel()
            {
                Id = EditedImage.Id,
                ProfileId = EditedImage.ProfileId,
                Title = EditedImage.Title,
                TimeStampUploaded = EditedImage.TimeStampUploaded,
                Modified = true,
            };
            // The continuation is posted to the main thread whatever the task's outcome, so the
            // loading overlay is always hidden.
            dbService.UpdateGalleryImageAsync(image).ContinueWith((Task task) => Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
            {
                if (task.Status == TaskStatus.RanToCompletion)
                {
                    // Tell user that change has been saved (if online)
                    if (online)
                    {
                        Dependentor.UserDialogs.GlobalInstance.SuccessToast(AppResources.PhotoChanged, 3000);
                    }
                }
                else
                {
                    // Photo was not saved. Possibly logged out. Tell user that something is wrong (if online)
                    if (online)
                    {
                        Dependentor.UserDialogs.GlobalInstance.ErrorToast(AppResourcesDisplay.NetworkError, 3000);
                    }
                }

                Dependentor.UserDialogs.GlobalInstance.HideLoading();

                // Clearing Source drops the shown image. EditedPhotoSaved is raised on failure
                // too, so handlers cannot tell success from this event.
                EditedImage.Source = null;
                EditedImage.Loading = false;

                EditedPhotoSaved?.Invoke(this, EditedImage);
            }));
        }

        async Task GetEditedImageDataCompleted(Task<Stream> t)
        {
            // Result is read only after the RanToCompletion check, because reading it on a faulted
            // task would throw.
            bool taskSucceeded = t.Status == TaskStatus.RanToCompletion && t.Result != null;

            Stream resizedStream = null;
            try
            {
                // If the resizer returns null, the original stream is used. If it throws,
                // taskSucceeded turns false; since Result is non-null, ok404 is false too and the
                // network-error branch is taken.
                resizedStream = taskSucceeded ? await Dependentor.ImageUtility.Create().ResizeImageAsStream(t.Result, screenWidth, screenHeight, false) ?? t.Result : null;
            }
            catch (Exception)
            {
                taskSucceeded = false;
            }

            Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
            {
                // A null result from a completed fetch is treated as not found: the page is
                // dismissed instead of showing an error about the network.
                bool ok404 = t.Status == TaskStatus.RanToCompletion && t.Result == null;

                if (taskSucceeded)
                {
                    // The factory rewinds the same stream on every call so each read starts at
                    // byte 0.
                    EditedImage.Source = Dependentor.ImageUtility.GlobalInstance.ImageSourceFromStream(() => { resizedStream.Position = 0; return resizedStream; });
                }
                else if (ok404)
                {
                    ApplicationController.viewLoader.DissmisCurrentPage();

                    Dependentor.UserDialogs.GlobalInstance.ErrorToast(AppResources.Error404Message, 3000);
                }
                else
                {
                    if(IsOnline(AppResources.GalleryPreviewOffline))
                        Dependentor.UserDialogs.GlobalInstance.ErrorToast(AppResourcesDisplay.NetworkError, 3000);
                }

                // Runs on every outcome, failures included: commands are enabled only with modify
                // permission for Photos and when the image is not Readonly.
                EditedImage.EditCommandsEnabled = dbService.PermissionRepository.HasModifyPermission(dbService.ProfileId, ProfileAccessModules.Photos) && !EditedImage.Readonly;

                editInProgress = false;
                EditedImage.Modified = false;
                Dependentor.UserDialogs.GlobalInstance.HideLoading();
            });
        }

        /// <summary>
        /// LockBackDisplay runs first so the display state is restored on both success and error. A
        /// result with no error and no stream does nothing more.
        /// </summary>
        void MediaPickerResult(object sender, MediaPickerArgs args)
        {
            LockBackDisplay();

            if (string.IsNullOrEmpty(args.Error))
            {
                if (args.MediaStream != null)
                {
                    args.MediaStream.Position = 0;

                    // OrigStream is a separate copy kept for upload, and the Source factory hands
                    // out a fresh copy per call so the viewer never shares OrigStream's position.
                    ImageSrcVM newImg = new ImageSrcVM()
                    {
                        OrigStream = FileStorage.CopyStream(args.MediaStream),
                        Source = Dependentor.ImageUtility.GlobalInstance.ImageSourceFromStream(() => { args.MediaStream.Position = 0; return FileStorage.CopyStream(args.MediaStream); }), // Do not pass stream but retrieve a new one each time it is needed because stream is seekable and parallel access to it damages it. 
                        Id = Guid.NewGuid(),
                        CancelCommand = new Cyvimex.Command((object p) =>
                        {
                            // This command has no CanExecute, so cancel is always available for a
                            // new photo; DeleteCommand below is never executable because the image
                            // is not stored yet.
                            CancelEdit();
                        }),
                        ProfileId = dbService.ProfileId,
                        DeleteCommand = new Cyvimex.Command((object p) => { }, p=> false)
                    };

                    // bind save command as async command. It is needed to close editor first, then save 
                    newImg.SaveImageCommand = new Cyvimex.Command((object p) =>
                    {
                        SaveNewImage(newImg).ConfigureAwait(false);
                    });

                    EditedImage = newImg;

                    EditGalleryPhoto?.Invoke(this, newImg);
                }
            }
            else
            {
                // Picture taking was cancelled or failed
                Dependentor.UserDialogs.GlobalInstance.ErrorToast(args.Error, 3000);
            }
        }

        /// <summary>
        /// The flag is cleared before the call, so the catch blocks and both picker handlers can
        /// all call this and LockDevice(true, false) runs at most once per lock. The returned task
        /// is not awaited.
        /// </summary>
        private void LockBackDisplay()
        {
            if (Configuration.Current.LockTheDisplay && lockBackDisplay)
            {
                lockBackDisplay = false;
                Dependentor.ScreenControl.GlobalInstance.LockDevice(true, false).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Saves in two steps: first the metadata record, then the image bytes. If the bytes fail,
        /// the record is deleted again so no entry is left without data.
        /// </summary>
        async Task SaveNewImage(ImageSrcVM newImage)
        {
            bool success = false;
            bool online = IsOnline(AppResources.AddPhotoOffline);

            GalleryImageModel image = new GalleryImageModel()
            {
                ProfileId = dbService.ProfileId,
                Id = newImage.Id,
                Title = newImage.Title,
                TimeStampUploaded = (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds,
                Modified = true
            };

            if (online)
            {
                Dependentor.UserDialogs.GlobalInstance.ShowLoading(AppResourcesDisplay.Saving);
            }

            try
            {
                Task result = dbService.AddGalleryImageAsync(image);

                await result;

                if (result.Status == TaskStatus.RanToCompletion)
                {
                    newImage.OrigStream.Position = 0;
                    result = dbService.SetGalleryImageDataAsync(image.Id, newImage.OrigStream);

                    // The exception is swallowed so that the status check below decides between
                    // success and rollback.
                    try
                    {
                        await result;
                    }
                    catch (Exception)
                    {
                        // Handled below through the task status.
                    }

                    if (result.Status == TaskStatus.RanToCompletion)
                    {
                        success = true;
                        newImage.Source = null;

                        if (online)
                        {
                            Dependentor.UserDialogs.GlobalInstance.SuccessToast(AppResources.PhotoSaved, 3000);
                        }
                    }
                    else
                    {
                        // Rollback of the metadata record; if this delete throws, the outer catch
                        // shows the Failed toast.
                        await dbService.DeleteGalleryImageAsync(image.Id);

                        Dependentor.UserDialogs.GlobalInstance.ErrorToast(AppResources.Failed, 3000);
                    }
                }
                else
                {
                    if (online)
                    {
                        Dependentor.UserDialogs.GlobalInstance.ErrorToast(AppResourcesDisplay.NetworkError, 3000);
                    }
                    else
                    {
                        Dependentor.UserDialogs.GlobalInstance.ErrorToast(AppResources.Failed, 3000);
                    }
                }
            }
            catch (Exception)
            {
                Dependentor.UserDialogs.GlobalInstance.ErrorToast(AppResources.Failed, 3000);
            }
            finally
            {
                // The stream is disposed on every outcome, so this ImageSrcVM cannot be uploaded
                // again.
                if (newImage.OrigStream != null)
                {
                    newImage.OrigStream.Dispose();
                    newImage.OrigStream = null;
                }

                newImage.Modified = false;
                Dependentor.UserDialogs.GlobalInstance.HideLoading();
                // Null signals failure to the handler; on success Source has already been cleared.
                NewPhotoAdded?.Invoke(this, success ? newImage : null);
            }
        }

        void CancelEdit()
        {
            // Reports whether the edited image was changed. GetEditedImageDataCompleted resets
            // Modified to false after loading, so only later edits count.
            CancelEditPhoto?.Invoke(this, EditedImage != null && EditedImage.Modified);
        }


        async Task DeleteImage(Guid imageId)
        {
            // Does nothing for an empty id or while commands are disabled; disabling them below
            // keeps a second delete from starting during this one.
            if (Guid.Empty != imageId && EditedImage.EditCommandsEnabled)
            {
                bool success = false;
                bool online = IsOnline(AppResources.DeletePhotoOffline);

                if (online)
                {
                    Dependentor.UserDialogs.GlobalInstance.ShowLoading(null);
                }

                EditedImage.Loading = true;
                // Not re-enabled in finally, so after any delete attempt the delete, save and
                // cancel commands on this image stay disabled.
                EditedImage.EditCommandsEnabled = false;

                try
                {
                    Task res = dbService.DeleteGalleryImageAsync(imageId);
                    await res;

                    if (res.Status == TaskStatus.RanToCompletion)
                    {
                        EditedImage.DeletedByUser = true;
                        success = true;

                        // Tell user that change has been saved (if online)
                        if (online)
                        {
                            Dependentor.UserDialogs.GlobalInstance.SuccessToast(AppResources.PhotoDeleted, 3000);
                        }
                    }
                    else
                    {
                        // Photo was not deleted, possibly logged out
                        // Tell user that something is wrong (if online)
                        if (online)
                        {
                            Dependentor.UserDialogs.GlobalInstance.ErrorToast(AppResources.Failed, 3000);
                        }
                    }
                }
                catch (Exception)
                {
                    Dependentor.UserDialogs.GlobalInstance.ErrorToast(AppResources.Failed, 3000);
                }
                finally
                {
                    Dependentor.UserDialogs.GlobalInstance.HideLoading();
                    EditedImage.Loading = false;

                    // Null signals failure; on success the image also carries DeletedByUser so
                    // handlers can tell why it is gone.
                    DeletedEditedPhoto?.Invoke(this, success ? EditedImage : null);
                }
            }
        }

        /// <summary>
        /// Shows the offline dialog with the given message only when disconnected and a handler is
        /// set. Callers go ahead with their operation either way and use the result only to choose
        /// toasts.
        /// </summary>
        bool IsOnline(string message)
        {
            bool connected = Dependentor.NetworkControl.GlobalInstance.Connected();

            if (!connected && ShowInfoDialog != null)
            {
                ShowInfoDialog(this, new ShowInfoDialogEventArgs() { Title = AppResourcesDisplay.PhotoGallery, Message = message,
                    OkBtnText = AppResourcesDisplay._OK });
            }
            return connected;
        }

        void NotifyPropertyChanged(string propertyName)
        {
            // Modified is set before the event is raised, so handlers already see the changed
            // flag.
            Modified = true;

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Gives the display back before telling the view, the same order as in MediaPickerResult.
        /// </summary>
        void MediaSelectionCancelled(object sender, System.EventArgs e)
        {
            this.LockBackDisplay();

            ImageSelectionCancelled?.Invoke(this, EventArgs.Empty);
        }
    }
}
