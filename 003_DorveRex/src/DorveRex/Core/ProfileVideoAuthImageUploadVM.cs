/*
 * Runs a camera screen that captures a profile authentication photo and validates it. The camera
 * callback turns the captured picture into a stream. A second stream from FileStorage.CopyStream
 * feeds the on-screen image, while the original stream is kept for validation. Accepting sends the
 * original stream to the database service in a background task, and its continuation makes every
 * bound property change on the main thread. A Success result raises PhotoConfirmed, multiple
 * detected faces are outlined in red, and retaking clears the streams and restarts the preview.
 * AuthenticationInProgress gates the predicates of all three commands.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Cyvimex;

namespace DorveRex.Core
{
    public class ProfileVideoAuthImageUploadVM : VideoFaceAuthVM
    {
        /// <summary>
        /// Built from origPhotoStream by FileStorage.CopyStream and used only as the display
        /// image's source; origPhotoStream goes to validation and PhotoConfirmed.
        /// </summary>
        Stream copiedPhotoStream;
        Stream origPhotoStream;

        private bool _TakePhotoBtnEnabled = true;
        public bool TakePhotoBtnEnabled
        {
            get => _TakePhotoBtnEnabled;
            set { _TakePhotoBtnEnabled = value; NotifyPropertyChanged("TakePhotoBtnEnabled"); }
        }

        private bool _AcceptBtnVisible = true;
        public bool AcceptBtnVisible
        {
            // The getter reports false whenever DoneBtnVisible is true, whatever the backing flag
            // holds, which is why DoneBtnVisible's setter also raises a change for this property.
            get => _AcceptBtnVisible && !DoneBtnVisible;
            // Makes AcceptPhotoCommand re-evaluate its can-execute state after the visibility
            // change.
            set { _AcceptBtnVisible = value; NotifyPropertyChanged("AcceptBtnVisible"); ((Command)AcceptPhotoCommand).CanActionInvalid(); }
        }

        private bool _PhotoVisible = false;
        public bool PhotoVisible
        {
            get => _PhotoVisible;
            set { _PhotoVisible = value; NotifyPropertyChanged("PhotoVisible"); }
        }

        private object _Photo;
        public object Photo
        {
            get => _Photo;
            set { _Photo = value; NotifyPropertyChanged("Photo"); }
        }

        public int Orientation { get; set; }
        public IEnumerable<FaceRectangle> PhotoFaces { get; set; }

        private bool _DoneBtnVisible;
        public bool DoneBtnVisible
        {
            get => _DoneBtnVisible;
            set { _DoneBtnVisible = value; NotifyPropertyChanged("DoneBtnVisible"); NotifyPropertyChanged("AcceptBtnVisible"); }
        }

        private bool _AuthenticationInProgress = false;
        public bool AuthenticationInProgress
        {
            get => _AuthenticationInProgress;
            // Re-evaluates the retake and accept commands so they stop or resume accepting input
            // as validation starts or ends.
            set { _AuthenticationInProgress = value; NotifyPropertyChanged("AuthenticationInProgress"); ((Command)ReTakePhotoCommand).CanActionInvalid(); ((Command)AcceptPhotoCommand).CanActionInvalid(); }
        }

        public event Action Cancel;
        public event Action<Stream, int> PhotoConfirmed;

        public Size OrigPhotoSize { get; set; }

        public ProfileVideoAuthImageUploadVM(IDBSingleProfileService dbService, Interfaces.IFaceChecker faceChecker, Interfaces.ILogger extLogger = null) : base(dbService, faceChecker, extLogger)
        {
            CancelCommand = new Command(p => OnCancel(), p => !AuthenticationInProgress);
            ReTakePhotoCommand = new Command(p => ReTakePhoto(), p => !AuthenticationInProgress);
            AcceptPhotoCommand = new Command(p => UploadPhoto(), p => !AuthenticationInProgress);
        }
        void OnCancel()
        {
            StartPreview(false);
            Cancel?.Invoke();
        }

        public ICommand CancelCommand { get; set; }
        public ICommand ReTakePhotoCommand { get; set; }
        public ICommand AcceptPhotoCommand { get; set; }

        void ReTakePhoto()
        {
            PhotoVisible = false;
            AuthStatusInfoVisible = false;

            // Dropping the streams and the face rectangles keeps the old photo's red outlines from
            // showing over the next capture. PhotoFaces is an auto-property, so its change is
            // raised by hand.
            copiedPhotoStream = null;
            origPhotoStream = null;
            PhotoFaces = null;
            NotifyPropertyChanged("PhotoFaces");

            StartPreview(true);
        }
        void UploadPhoto()
        {
            string errorMessage;
            bool success = false;

            copiedPhotoStream = null;

            // Set before the asynchronous call so the retake and accept commands are already
            // blocked while validation runs.
            AuthenticationInProgress = true;
            AuthStatusInfo = AppResources.ValidatingPhoto;
            AuthStatusInfoVisible = true;

            // The button stays hidden until the task fails. A completed validation that is neither
            // Success nor MultipleFacesDetected leaves it hidden, so the user must retake.
            AcceptBtnVisible = false;

            dbService.ValidateProfileAuthImageAsync(origPhotoStream, ProfileVideoAuthImageWizardVC.GetOSPlatform()).ContinueWith(task => 
            {
                // task.Result is read only when the task ran to completion; a faulted or cancelled
                // task falls through to the generic upload-failure message.
                if (task.Status == TaskStatus.RanToCompletion)
                {
                    System.Diagnostics.Trace.WriteLine(string.Format("Face image validate result: detection: {0}, numOfFaces: {1}, errorCode: {2}, errorMsg: {3}",
                        task.Result.Status, task.Result.Faces?.Count() ?? 0, task.Result.ErrorCode, task.Result.ErrorMessage));
                    logger.LogInfo(string.Format("Face image validate result: detection: {0}, numOfFaces: {1}, errorCode: {2}, errorMsg: {3}",
                        task.Result.Status, task.Result.Faces?.Count() ?? 0, task.Result.ErrorCode, task.Result.ErrorMessage));

                    // success and errorMessage are locals captured by the main-thread lambda
                    // below. They are assigned before that lambda is queued.
                    success = task.Result.Status == JaltaLin.API.Results.FaceDetectionStatuses.Success;

                    errorMessage = ProfileVideoAuthImageWizardVC.CreateFaceDetectionResultMessage(task.Result.Status, true, task.Result.ErrorMessageKey);
                }
                else
                {
                    errorMessage = AppResourcesDisplay.FailedToUploadAuthImage;
                }

                Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                {
                    // A true value also hides the accept button through the AcceptBtnVisible
                    // getter.
                    DoneBtnVisible = success;
                    AuthStatusInfo = errorMessage;
                    AuthStatusInfoVisible = true;
                    AuthenticationInProgress = false;

                    if (task.Status == TaskStatus.RanToCompletion)
                    {
                        if (task.Result.Status == JaltaLin.API.Results.FaceDetectionStatuses.MultipleFacesDetected && task.Result.Faces != null)
                        {
                            // Each returned face becomes a red frame. For example, Left 10, Top
                            // 20, Width 100, Height 120 gives RectangleF(10, 20, 100, 120). The
                            // Select query is lazy, so it runs when the view enumerates
                            // PhotoFaces.
                            PhotoFaces = task.Result.Faces.Select(f => new FaceRectangle() { FrameColor = Color.Red.ToArgb(), Rectangle = new RectangleF(f.FaceRectangle.Left, f.FaceRectangle.Top, f.FaceRectangle.Width, f.FaceRectangle.Height) });
                            NotifyPropertyChanged("PhotoFaces");
                        }
                        else if (task.Result.Status == JaltaLin.API.Results.FaceDetectionStatuses.Success)
                        {
                            PhotoConfirmed?.Invoke(origPhotoStream, Orientation);
                        }
                    }
                    else
                    {
                        AcceptBtnVisible = true;
                    }
                });
            });

        }

        public override void OnCameraPictureTaken(CameraPicture picture)
        {
            // A null stream is treated as a cancel: the preview stops and the Cancel event fires.
            origPhotoStream = CreateImageStream(picture);
            if (origPhotoStream == null)
            {
                OnCancel();
                return;
            }
            OrigPhotoSize = picture.Size;

            if (origPhotoStream != null)
            {
                copiedPhotoStream = FileStorage.CopyStream(origPhotoStream);

                Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                {
                    // Orientation and OrigPhotoSize are auto-properties, so their changes are
                    // raised explicitly at the end of this block.
                    Photo = Dependentor.ImageUtility.GlobalInstance.ImageSourceFromStream(() => copiedPhotoStream);
                    Orientation = picture.Orientation;
                    StartPreview(false);

                    PhotoVisible = true;
                    AcceptBtnVisible = true;

                    NotifyPropertyChanged("OrigPhotoSize");
                    NotifyPropertyChanged("Orientation");
                });

                // Rewinds the original stream to its start so the later validation upload reads it
                // from the beginning. This runs on the camera callback's thread, not inside the
                // queued main-thread block.
                origPhotoStream.Position = 0;
            }
        }


        public override void OnFacesDetected(IEnumerable<CameraFace> faces)
        {
            // Faces are filtered on the calling thread, and only the bound properties are set on
            // the main thread.
            var allowedFaces = faceChecker.FilterFaces(faces);

            Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() => {

                Faces = allowedFaces;

                // More than one allowed face shows the single-face warning. Zero or one face
                // clears the status to null, and the next line then hides it.
                AuthStatusInfo = allowedFaces.Count() > 1 ? AppResourcesDisplay.PleaseMakeSureSingleFace : null;
                AuthStatusInfoVisible = AuthStatusInfo != null;

            });

        }        
    }
}
