/*
 * Relays camera commands and results between this Xamarin.Forms layout's bound view model, when it
 * implements ICameraPreview, and subscribers to the layout's own events. Pictures and detected
 * faces passed to OnCameraPictureTaken and OnFacesDetected are forwarded to the view model. The
 * view model's TakeCameraPicture and EnableCameraPreview events are re-raised as
 * TakePictureClicked and EnableCameraPreview. These handlers are attached each time the binding
 * context changes.
 */
using System;
using System.Collections.Generic;
using DorveRex.Core;
using Xamarin.Forms;

namespace DorveRex.XForms
{
    public class CustomCameraPreview : AbsoluteLayout
    {
        public static readonly BindableProperty CameraProperty =
            BindableProperty.Create(nameof(Camera), typeof(CameraOptions), typeof(CustomCameraPreview), default(CameraOptions), BindingMode.OneWay);

        public CameraOptions Camera
        {
            get => (CameraOptions)GetValue(CameraProperty);
            set => SetValue(CameraProperty, value);
        }

        public static readonly BindableProperty FacesProperty =
            BindableProperty.Create(nameof(Faces), typeof(IEnumerable<CameraFace>), typeof(CustomCameraPreview), default(IEnumerable<CameraFace>), BindingMode.OneWay);

        public IEnumerable<CameraFace> Faces
        {
            get => (IEnumerable<CameraFace>)GetValue(FacesProperty);
            set => SetValue(FacesProperty, value);
        }

        /// <summary>
        /// OneWayToSource pushes this value to the bound source, so the source sees the default
        /// true until the control sets it false.
        /// </summary>
        public static readonly BindableProperty IsFaceDetectionSupportedProperty =
            BindableProperty.Create(nameof(IsFaceDetectionSupported), typeof(bool), typeof(CustomCameraPreview), true, BindingMode.OneWayToSource);

        public bool IsFaceDetectionSupported
        {
            get => (bool)GetValue(IsFaceDetectionSupportedProperty);
            set => SetValue(IsFaceDetectionSupportedProperty, value);
        }

        public event Action TakePictureClicked;

        public void OnCameraPictureTaken(CameraPicture picture)
        {
            // A binding context that is not ICameraPreview makes the picture be dropped without
            // error.
            if (this.BindingContext is ICameraPreview viewModel)
                viewModel.OnCameraPictureTaken(picture);
        }

        public void TakPicture()
        {
            // Does nothing when no handler is subscribed.
            TakePictureClicked?.Invoke();
        }

     

        public void OnFacesDetected(IEnumerable<CameraFace> faces)
        {
            if (BindingContext is ICameraPreview viewModel)
                viewModel.OnFacesDetected(faces);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Removing before adding keeps a repeated assignment of the same view model from
            // attaching each handler twice.
            if (BindingContext is ICameraPreview viewModel)
            {             
                viewModel.TakeCameraPicture -= TakPicture;
                viewModel.EnableCameraPreview -= EnablePreview;
                viewModel.TakeCameraPicture += TakPicture;
                viewModel.EnableCameraPreview += EnablePreview;
            }
        }

        public event Action<bool> EnableCameraPreview;

        private void EnablePreview(bool enable) 
        {
            EnableCameraPreview?.Invoke(enable);
        }

        /// <summary>
        /// Raises the same event as EnablePreview, so code holding the control can toggle the
        /// preview without going through the view model.
        /// </summary>
        public void StartPreview(bool enable)
        {
            EnableCameraPreview?.Invoke(enable);
        }
    }
}
