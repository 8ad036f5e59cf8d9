/*
 * Offers the user a choice between camera and gallery, asks for the matching permission, and hands
 * the picked image to subscribers of OnImagePicked as an in-memory copy of the stream. Pick drives
 * the flow: it shows the action sheet and runs one of the two add paths. Each add path attaches
 * OnImageSelected and OnImageNotSelected to a freshly created media picker. When the display-lock
 * setting and an AvailableButDisplayLocked status both apply, it calls LockDevice(false) before
 * opening the picker. LockBackDisplay later calls LockDevice(true) under the same condition, from
 * the selected handler, the cancelled handler or the catch blocks.
 */
using JaltaLin.Contracts;
using System;
using System.IO;
using System.Threading.Tasks;

namespace DorveRex.Core.Utility
{
    class ImagePicker
    {
        /// <summary>
        /// Refreshed on every Pick call, whereas the gallery status is read only once in the
        /// constructor; both feed the lock condition.
        /// </summary>
        private MediaAvailability cameraAccessibility;
        private MediaAvailability galleryAccessibility;
        public Action<Stream, AppPermissionType?> OnImagePicked;

        public ImagePicker()
        {
            galleryAccessibility = MediaUtility.CheckGalleryAccessibility(Configuration.Current.LockTheDisplay);    
        }

        public async Task Pick()
        {
            // Camera status is checked again here so that a change since construction is seen by
            // the lock checks in both add paths and in LockBackDisplay.
            cameraAccessibility = MediaUtility.CheckCameraAccessibility(Configuration.Current.LockTheDisplay);
            string clicked = await Dependentor.UserDialogs.GlobalInstance.ActionSheetAsync(AppResources.Photos,
                                                                  AppResources.Cancel, null, null, new string[] { AppResources.AddFromCamera,
                                                                   AppResources.AddFromGallery});
            // Any other result, such as the Cancel button, matches neither branch, so Pick returns
            // without doing anything.
            if (clicked == AppResources.AddFromCamera)
            {
                await AddPhotoFromCamera();
            }
            else if (clicked == AppResources.AddFromGallery)
            {
                await AddPhotoFromGallery();
            }
        }
        private async Task AddPhotoFromGallery()
        {
            var mediaPicker = Dependentor.MediaPicker.Create();
            try
            {
                if (await MediaUtility.RequestGalleryPermission())
                {
                    Task lockTask = null;
                    // Removing the handlers before adding them keeps each one attached only once,
                    // even if the picker instance already carries them.
                    mediaPicker.MediaSelected -= OnImageSelected;
                    mediaPicker.MediaSelectionCancelled -= OnImageNotSelected;
                    mediaPicker.MediaSelected += OnImageSelected;
                    mediaPicker.MediaSelectionCancelled += OnImageNotSelected;
                    if (Configuration.Current.LockTheDisplay &&
                        (cameraAccessibility == MediaAvailability.AvailableButDisplayLocked || galleryAccessibility == MediaAvailability.AvailableButDisplayLocked))
                    {
                        lockTask = Dependentor.ScreenControl.GlobalInstance.LockDevice(false);
                        await lockTask;
                    }
                    // A faulted lock call throws at the await and lands in the catch block, so the
                    // picker opens only when no lock was needed or the lock call completed.
                    if (lockTask == null || lockTask.Status == TaskStatus.RanToCompletion)
                    {
                        // The returned task is not awaited; the image reaches the caller later
                        // through OnImageSelected.
                        mediaPicker.SelectGalleryImageAsync(512, true);
                    }
                }
                else
                {
                    // When permission is not granted, the status is checked again on the main
                    // thread, and subscribers get a null stream only if it reads
                    // AvailableNoPermisionGranted.
                    Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                    {
                        if (MediaUtility.CheckGalleryAccessibility(Configuration.Current.LockTheDisplay) == MediaAvailability.AvailableNoPermisionGranted)
                        {
                            OnImagePicked?.Invoke(null, AppPermissionType.PhotoGallery);
                        }
                    });
                }
            }
            catch (Exception)
            {
                // Exceptions are swallowed here, so a caller awaiting Pick sees no failure; the
                // display is locked back and the handlers are detached.
                LockBackDisplay();
                mediaPicker.MediaSelected -= OnImageSelected;
                mediaPicker.MediaSelectionCancelled -= OnImageNotSelected;
            }
        }
        private async Task AddPhotoFromCamera()
        {
            var mediaPicker = Dependentor.MediaPicker.Create();
            try
            {
                if (await MediaUtility.RequestCameraPermission())
                {
                    Task lockTask = null;
                    mediaPicker.MediaSelected -= OnImageSelected;
                    mediaPicker.MediaSelectionCancelled -= OnImageNotSelected;
                    mediaPicker.MediaSelected += OnImageSelected;
                    mediaPicker.MediaSelectionCancelled += OnImageNotSelected;
                    if (Configuration.Current.LockTheDisplay &&
                        (cameraAccessibility == MediaAvailability.AvailableButDisplayLocked || galleryAccessibility == MediaAvailability.AvailableButDisplayLocked))
                    {
                        lockTask = Dependentor.ScreenControl.GlobalInstance.LockDevice(false);
                        await lockTask;
                    }
                    if (lockTask == null || lockTask.Status == TaskStatus.RanToCompletion)
                    {
                        // The file name carries the local time down to the minute.
                        mediaPicker.TakePhotoAsync(
                            $"EventImage_CAM_IMG_{ DateTime.Now.ToString("dd_MM_yyyy_HH_mm") }.jpg",
                            512, true, true);
                    }
                }
                else
                {
                    Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                    {
                        if (MediaUtility.CheckCameraAccessibility(Configuration.Current.LockTheDisplay) == MediaAvailability.AvailableNoPermisionGranted)
                        {
                            OnImagePicked?.Invoke(null, AppPermissionType.Camera);
                        }
                    });
                }
            }
            catch (Exception)
            {
                LockBackDisplay();
                mediaPicker.MediaSelected -= OnImageSelected;
                mediaPicker.MediaSelectionCancelled -= OnImageNotSelected;
            }
        }
        private void OnImageSelected(object sender, MediaPickerArgs args)
        {
            LockBackDisplay();
            // A stream is delivered only when there is no error text and a stream exists;
            // otherwise the toast shows args.Error, which may be null or empty.
            if (string.IsNullOrEmpty(args.Error) && args.MediaStream != null)
            {
                // Rewinding before the copy means the whole stream is copied, wherever an earlier
                // reader left its position; the copy is then rewound so the subscriber reads it
                // from the start.
                args.MediaStream.Position = 0;
                Stream memCopy = FileStorage.CopyStream(args.MediaStream);
                memCopy.Position = 0;
                OnImagePicked?.Invoke(memCopy, null);
            }
            else
            {
                Dependentor.UserDialogs.GlobalInstance.ErrorToast(args.Error, 3000);
            }
        }

        private void OnImageNotSelected(object sender, EventArgs e)
        {
            LockBackDisplay();
        }
        private void LockBackDisplay()
        {
            if (Configuration.Current.LockTheDisplay &&
                (cameraAccessibility == MediaAvailability.AvailableButDisplayLocked || galleryAccessibility == MediaAvailability.AvailableButDisplayLocked))
            {
                // The returned task is not awaited, so the handlers return without waiting for the
                // lock to finish.
                Dependentor.ScreenControl.GlobalInstance.LockDevice(true).ConfigureAwait(false);
            }
        }
    }
}
