using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Input;
using DorveRex.Core.Interfaces;
using DorveRex.Core.Utility;

namespace DorveRex.Core
{
    /// <summary>
    /// Base of the screens that take a face picture with the camera (video call authentication,
    /// authentication photo upload): drives the camera preview, keeps the detected faces and the
    /// status texts, and reports how the authentication ended.
    /// </summary>
    public abstract class VideoFaceAuthVM : INotifyPropertyChanged, ICameraPreview
    {
        /// <summary>
        /// Smallest face side (preview pixels) that counts as a usable face.
        /// </summary>
        public static readonly int MinFaceSizePixels = 150;
        protected static readonly int FaceDetectionDelaySeconds = 3;
        protected static readonly int AuthFailedInfoVisibleSeconds = 5;

        protected IDBSingleProfileService dbService;
        protected IFaceChecker faceChecker;
        protected ILogger logger;
        protected string conferenceId;
        protected string callWith;
        protected int authRetryCounter = 0;
        protected int faceDetectionDelay = FaceDetectionDelaySeconds;

        public event Action TakeCameraPicture;
        public event Action<bool> EnableCameraPreview;
        public Action AuthenticationSucceeded;
        public Action<AuthenticationResult> AuthenticationFinished;

        public ICommand AuthUserCancelCommand { get; set; }

        public VideoFaceAuthVM(IDBSingleProfileService dbService, IFaceChecker faceChecker, ILogger extLogger = null)
        {
            this.dbService = dbService;
            this.faceChecker = faceChecker;
            logger = extLogger ?? Logger.Current;

            AuthUserCancelCommand = new Cyvimex.Command(p =>
            {
                StartPreview(false);
                AuthenticationFinished?.Invoke(AuthenticationResult.Failed);
            });
        }

        string _FaceAuthenticationInfo;
        public string FaceAuthenticationInfo
        {
            get => _FaceAuthenticationInfo;
            set { _FaceAuthenticationInfo = value; NotifyPropertyChanged(nameof(FaceAuthenticationInfo)); }
        }

        string _AuthStatusInfo;
        public string AuthStatusInfo
        {
            get => _AuthStatusInfo;
            set { _AuthStatusInfo = value; NotifyPropertyChanged(nameof(AuthStatusInfo)); }
        }

        bool _AuthStatusInfoVisible;
        public bool AuthStatusInfoVisible
        {
            get => _AuthStatusInfoVisible;
            set { _AuthStatusInfoVisible = value; NotifyPropertyChanged(nameof(AuthStatusInfoVisible)); NotifyPropertyChanged(nameof(AuthUserInfoVisible)); }
        }

        /// <summary>
        /// The hint for the user shows while no status text does.
        /// </summary>
        public bool AuthUserInfoVisible => !AuthStatusInfoVisible;

        bool _AuthenticationInProgress;
        public bool AuthenticationInProgress
        {
            get => _AuthenticationInProgress;
            set { _AuthenticationInProgress = value; NotifyPropertyChanged(nameof(AuthenticationInProgress)); }
        }

        IEnumerable<CameraFace> _Faces;
        public IEnumerable<CameraFace> Faces
        {
            get => _Faces;
            set { _Faces = value; NotifyPropertyChanged(nameof(Faces)); }
        }

        bool _FaceDetectionSupported;
        /// <summary>
        /// Set by the camera view; without face detection the user takes the picture.
        /// </summary>
        public bool FaceDetectionSupported
        {
            get => _FaceDetectionSupported;
            set { _FaceDetectionSupported = value; NotifyPropertyChanged(nameof(FaceDetectionSupported)); }
        }

        public abstract void OnCameraPictureTaken(CameraPicture picture);

        public abstract void OnFacesDetected(IEnumerable<CameraFace> faces);

        public virtual void TakePicture()
        {
            TakeCameraPicture?.Invoke();
        }

        protected void StartPreview(bool enable)
        {
            EnableCameraPreview?.Invoke(enable);
        }

        /// <summary>
        /// The picture's bytes as a stream, or null for a failed or empty picture.
        /// </summary>
        protected Stream CreateImageStream(CameraPicture picture)
        {
            if (picture == null || !string.IsNullOrEmpty(picture.Error) || picture.PictureData == null || picture.PictureData.Length == 0)
            {
                if (picture?.Error != null)
                    logger.LogError("Camera picture failed: " + picture.Error);
                return null;
            }
            return new MemoryStream(picture.PictureData);
        }

        /// <summary>
        /// Shows the message and reports the result of the authentication.
        /// </summary>
        protected void ShowErrorMessageAndFinishAuthentiction(string message, AuthenticationResult result)
        {
            Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
            {
                AuthStatusInfo = message;
                AuthStatusInfoVisible = true;
            });
            AuthenticationFinished?.Invoke(result);
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
