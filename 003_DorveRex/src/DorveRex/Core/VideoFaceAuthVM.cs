using System;
using System.Collections.Generic;
using System.ComponentModel;
using DorveRex.Core.Interfaces;

namespace DorveRex.Core
{
    public abstract class VideoFaceAuthVM : INotifyPropertyChanged, ICameraPreview
    {
        public static readonly int MinFaceSizePixels = 300;
        protected IDBSingleProfileService dbService;
        protected IFaceChecker faceChecker;

        public VideoFaceAuthVM(IDBSingleProfileService dbService, IFaceChecker faceChecker, ILogger extLogger = null)
        {
            this.dbService = dbService;
            this.faceChecker = faceChecker;
        }

        public event Action TakeCameraPicture;
        public event Action<bool> EnableCameraPreview;
        public abstract void OnCameraPictureTaken(CameraPicture picture);
        public abstract void OnFacesDetected(IEnumerable<CameraFace> faces);
        public virtual void TakePicture()
        {
            TakeCameraPicture?.Invoke();
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
