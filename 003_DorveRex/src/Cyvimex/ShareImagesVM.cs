/*
 * Stages shared images for upload into a profile's gallery while keeping within a photo limit.
 * Initialize stores the limit and heading text, and Images must be assigned before RefreshModel,
 * which reads Images.Count. RefreshModel counts the gallery images already stored, then either
 * sets a limit message or builds 512-pixel thumbnails for the page. OKCommand runs OK, which
 * resizes each image to at most 2560 pixels, stores it through the profile service, shows a
 * cancellable progress dialog and raises OKPressed at the end. CanAdd and LimitReached are
 * recomputed from the photo limit, the stored count and Images.Count whenever they are read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DorveRex.Core;

namespace Cyvimex
{
    public class ShareImagesVM : System.ComponentModel.INotifyPropertyChanged, IModelRefresher
    {
        int photosLimit;
        IDBSingleProfileService dbService;

        public ShareImagesVM(IDBSingleProfileService dbService)
        {
            this.dbService = dbService;

            // The command is always executable and starts OK without awaiting it, so the UI call
            // returns at once and failures surface only through Status.
            OKCommand = new Command(p =>
            {
                OK().ContinueWith(t =>
                {

                });
            }, p => true);
        }

        /// <summary>
        /// Must run before RefreshModel, because photosLimit drives both the limit messages and
        /// CanAdd.
        /// </summary>
        public void Initialize(int photosLimit, string profileName)
        {
            this.photosLimit = photosLimit;
            AddPhotosText = string.Format(AppResources.AddFollowingImagesToGallery, profileName);
        }



        //Determined
        public bool LimitReached => !CanAdd;
        /// <summary>
        /// True when the limit is 0 or Images is null; otherwise true only if the free slots cover
        /// every staged image. Example: limit 10 with 7 stored gives 3 free, so 3 images pass and 4
        /// fail.
        /// </summary>
        public bool CanAdd => !(photosLimit != 0 && Images != null) || !(((this.photosLimit - this.existingImagesCount) < this.Images.Count));
        public string PhotosLimitText { get; set; }

        public string AddPhotosText { get; set; }

        /// <summary>
        /// Stays 0 until RefreshModel's count finishes, so CanAdd reads as if the gallery were
        /// empty until then.
        /// </summary>
        int existingImagesCount = 0;
        public void RefreshModel()
        {
            PageBusy = true;
            dbService.CountGalleryImagesAsync().ContinueWith(task =>
            {
                // A faulted or cancelled count leaves the count, the text and the thumbnails
                // unchanged and raises no notifications.
                if (task.Status == TaskStatus.RanToCompletion)
                {
                    existingImagesCount = task.Result;
                    var remaining = photosLimit - existingImagesCount;
                    // With limit 10 and 8 stored, 2 remain, so 3 staged images give the partial
                    // message naming 2 images. Thumbnails are built only when neither message
                    // applies.
                    if (remaining < Images.Count && remaining > 0)
                    {
                        PhotosLimitText = string.Format(AppResources.ThisGalleryHasLimitOfPhotos, photosLimit, remaining, remaining == 1 ? AppResources._image : AppResources.images);
                    }
                    else if (remaining <= 0 && photosLimit != 0)
                    {
                        PhotosLimitText = string.Format(AppResources.ThisGalleryHasReachedLimitOfPhotos, photosLimit);
                    }
                    else
                    {
                        CreateThumbnails(this.Images).ContinueWith(t =>
                        {

                        });
                    }

                    // The derived properties are announced once the stored count is known, because
                    // CanAdd depends on it.
                    NotifyPropertyChanged(nameof(CanAdd));
                    NotifyPropertyChanged(nameof(LimitReached));
                    NotifyPropertyChanged(nameof(PhotosLimitText));
                }
            });

            PageBusy = false;
        }

        async Task CreateThumbnails(IList<SharedImageSrcVM> images)
        {
            foreach (var item in images)
            {
                // Rewinds the raw stream, which may already have been read by an earlier pass.
                item.RawData.Position = 0;
                var resizedStream = await Dependentor.ImageUtility.Create().ResizeImageAsStream(item.RawData, 512, 512, true);
                // An equal length or the same instance is treated as "not resized", so the raw
                // data is copied and the thumbnail never shares the raw stream.
                if (resizedStream.Length == item.RawData.Length || resizedStream == item.RawData)
                {
                    item.RawData.Position = 0;
                    resizedStream = FileStorage.CopyStream(item.RawData);
                }
                item.ThumbnailData = resizedStream;
                // The factory rewinds and copies the thumbnail on each call, so every consumer
                // gets its own stream and the stored thumbnail is left unread.
                item.Source = Dependentor.ImageUtility.GlobalInstance.ImageSourceFromStream(() =>
                {
                    item.ThumbnailData.Position = 0;
                    return FileStorage.CopyStream(item.ThumbnailData);
                }
                   );
            }
        }


        public event EventHandler OKPressed;
        async Task OK()
        {

            object progressDialog = null;
            try
            {
                // Set by the dialog's cancel callback and checked only after the current image is
                // stored, so the upload in progress always finishes first.
                bool cancel = false;
                float countImgs = Images.Count();
                float imgCtr = 0f;
                if (countImgs > 0)
                {
                    progressDialog = Dependentor.UserDialogs.GlobalInstance.Progress(AppResources.UploadingImages, () =>
                    {
                        cancel = true;
                        Dependentor.UserDialogs.GlobalInstance.HideProgress(progressDialog);
                    }, AppResources.Cancel);
                }



                foreach (var image in Images)
                {
                    // Progress is posted to the main thread as imgCtr out of countImgs. Example:
                    // after 2 of 4 images it shows 50.
                    Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                    {
                        Dependentor.UserDialogs.GlobalInstance
                            .SetProgress(progressDialog, (int)((imgCtr / countImgs) * 100));
                    });

                    image.RawData.Position = 0;
                    var imageModel = new GalleryImageModel()
                    {
                        ProfileId = dbService.ProfileId,
                        Title = image.Title,
                        TimeStampUploaded = image.TimeStampUploaded,
                    };

                    var resizedImg = await Dependentor.ImageUtility.GlobalInstance.ResizeImageAsStream(image.RawData, 2560, 2560, true);
                    // The model is added before its data is written, and the data call uses
                    // imageModel.Id afterwards.
                    await dbService.AddGalleryImageAsync(imageModel);
                    resizedImg.Position = 0;
                    await dbService.SetGalleryImageDataAsync(imageModel.Id, resizedImg);

                    // A stream whose length matches the raw data is treated as the raw stream
                    // itself and is not disposed here.
                    if (resizedImg != null && resizedImg.Length != image.RawData.Length)
                        resizedImg.Dispose();

                    if (cancel)
                        break;

                    imgCtr++;
                }
            }
            catch (Exception ex)
            {
                // A failure stops the loop. Images already stored stay stored, and the message is
                // shown through Status.
                Status = AppResources.Failed + " " + ex.Message;
            }
            finally
            {
                if (progressDialog != null)
                    Dependentor.UserDialogs.GlobalInstance.HideProgress(progressDialog);
            }
            // Raised after success, cancellation and failure alike, once the dialog is hidden.
            OKPressed?.Invoke(this, EventArgs.Empty);
        }







        #region | INotifyPropertyChanged |

        private string _Status;
        public string Status
        {
            get { return _Status; }
            set
            {
                // Notifies only on a real change.
                if (_Status != value)
                {
                    _Status = value;
                    NotifyPropertyChanged(nameof(Status));
                }
            }
        }

        private bool _PageBusy;
        public bool PageBusy
        {
            get { return _PageBusy; }
            set
            {
                if (_PageBusy != value)
                {
                    _PageBusy = value;
                    NotifyPropertyChanged(nameof(PageBusy));
                }
            }
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;


        public IList<SharedImageSrcVM> Images
        {
            get;
            set;
        }

        public ICommand OKCommand
        {
            get; set;
        }
        #endregion

    }
}
