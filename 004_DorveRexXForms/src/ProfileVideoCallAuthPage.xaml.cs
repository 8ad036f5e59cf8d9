/*
 * Camera page for authenticating a profile video call. It hides the navigation bar, swallows the
 * back button, and stops the camera preview on hang-up or when the page disappears. A manual
 * take-picture button appears only while the camera view reports no face detection support, and
 * stays in sync through property-change notifications.
 */
using DorveRex.Core;

using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile )]
    public partial class ProfileVideoCallAuthPage : NotifyContentPage
    {

        // =============================================================================================================
        #region constructors
        // ------------------------------------------------------------
        public ProfileVideoCallAuthPage()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
            HangUpImage.Source = ImageSource.FromResource("DorveRex.XForms.Images.CallReject.png");
            // This sets the initial visibility; CameraViewPropertyChanged updates it if support is
            // reported later.
            TakePictureBtn.IsVisible = !CameraView.IsFaceDetectionSupported;
            CameraView.PropertyChanged += CameraViewPropertyChanged;
        }
        private void CameraViewPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Changes to any other property of the camera view are ignored.
            if (e.PropertyName == CustomCameraPreview.IsFaceDetectionSupportedProperty.PropertyName)
            {                                      
                TakePictureBtn.IsVisible = !CameraView.IsFaceDetectionSupported;
            }
        }

        #endregion constructors


        // =============================================================================================================
        #region overridden methods
        // ------------------------------------------------------------
        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the press, so the back button never pops this page.
            return true;
        }
        // ------------------------------------------------------------
        #endregion overridden methods

        void OnTakePictureClicked(object sender, EventArgs e)
        {
            // If the binding context does not implement ICameraPreview, the tap does nothing.
            if (BindingContext is ICameraPreview auxiliaryCaller)
            {                
                auxiliaryCaller.TakePicture();
            }
        }

        void HangUpClicked(object sender, EventArgs e)
        {
            CameraView.StartPreview(false);
        }


        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // This stops the preview however the page is left, not only through hang-up.
            CameraView.StartPreview(false);
        }



    }
}
