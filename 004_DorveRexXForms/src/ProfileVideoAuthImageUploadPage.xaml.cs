/*
 * Shows a camera page with no back button or navigation bar, keeps InfoLayout pinned across the
 * top, takes a picture from CameraView on button click, and passes false to StartPreview when the
 * page leaves view.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorveRex.Core;
using System.Runtime.CompilerServices;
using Xamarin.Forms.Internals;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileVideoAuthImageUploadPage : ContentPage
    {

        public ProfileVideoAuthImageUploadPage()
        {
            InitializeComponent();
            NavigationPage.SetHasBackButton(this, false);
            NavigationPage.SetHasNavigationBar(this, false);

            // With proportional position and width, (0, 0, 1, AutoSize) anchors InfoLayout
            // top-left at full page width, its height sized to content.
            AbsoluteLayout.SetLayoutBounds(InfoLayout, new Rectangle(0, 0, 1, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(InfoLayout, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);
        }

        private void OnTakePictureClicked(object sender, EventArgs e)
        {
            CameraView.TakPicture();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            CameraView.StartPreview(false);
        }

	}
}
