/*
 * Shows a wizard screen with a display image, three phone images and two checkmarks, and places
 * three carer images. On iOS their sizes come from the device's pixel dimensions and only their
 * positions are proportional; elsewhere both size and position are proportional. On appearing,
 * compact screens are locked to portrait and the checkmarks fade in. Once the second fade ends,
 * two columns pulse until the page disappears. The animate field links the two: OnAppearing sets
 * it and OnDisappearing clears it, which stops the PulseElement loops.
 */
using UsingResxLocalization;
using System;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;

using static DorveRex.Core.Dependentor;

using Configuration = DorveRex.Core.Configuration;
using CircleImage = DorveRex.XForms.CircleImage;


namespace DorveRex.XForms
{
    public partial class WizardProfileCarerGroupPage : ContentPage
	{
        /// <summary>
        /// Stop flag shared by the pulse loops. Each loop checks it only between full scale cycles,
        /// so a loop can finish its current up/down pair after the flag is cleared.
        /// </summary>
        bool animate;

        public WizardProfileCarerGroupPage ()
		{
			InitializeComponent ();

            DisplayImg.Source = ImageSource.FromResource("DorveRex.XForms.Images.WizardDisplayScreenSmall.png");
            PhoneImg1.Source = ImageSource.FromResource("DorveRex.XForms.Images.WizardPhoneModulesSmall2.png");
            PhoneImg2.Source = ImageSource.FromResource("DorveRex.XForms.Images.WizardPhoneModulesSmall2.png");
            PhoneImg3.Source = ImageSource.FromResource("DorveRex.XForms.Images.WizardPhoneModulesSmall2.png");
            CheckedImg.Source = ImageSource.FromResource("DorveRex.XForms.Images.WizardChecked.png");
            CheckedDisplyaImg.Source = ImageSource.FromResource("DorveRex.XForms.Images.WizardChecked.png");


            // Checkmarks start invisible so the fades in OnAppearing reveal them from 0 to 1.
            CheckedImg.Opacity = 0;
            CheckedDisplyaImg.Opacity = 0;

            Box1.Rotation = -45;
            Box2.Rotation = 90;
            Box3.Rotation = 45;

            NavigationPage.SetHasBackButton(this, false);

            if (Device.RuntimePlatform == "iOS")
            {

                var isIpad = DeviceDisplay.GlobalInstance.isTablet();
                // A tablet uses 13% of pixel height, a phone 22% of pixel width. For example, a
                // width of 1170 gives 257.4, which the int casts below truncate to 257.
                var widthReq =  isIpad ? DeviceDisplay.GlobalInstance.GetPixelHeight() * 0.13 : DeviceDisplay.GlobalInstance.GetPixelWidth() * 0.22;

                Carer2Img.WidthRequest = (int)widthReq;
                Carer2Img.HeightRequest = (int)widthReq;

                AbsoluteLayout.SetLayoutFlags(Carer2Img, AbsoluteLayoutFlags.PositionProportional);
                // With PositionProportional, x and y are fractions of the layout (centred, near
                // the top), while width and height stay absolute.
                AbsoluteLayout.SetLayoutBounds(Carer2Img, new Rectangle(0.5, 0.085, (int)widthReq, (int)widthReq));


                var sWidthReq = isIpad ? DeviceDisplay.GlobalInstance.GetPixelHeight() * 0.15 : DeviceDisplay.GlobalInstance.GetPixelWidth() * 0.23;


                Carer1Img.WidthRequest = (int)sWidthReq;
                Carer1Img.HeightRequest = (int)sWidthReq;
                AbsoluteLayout.SetLayoutFlags(Carer1Img, AbsoluteLayoutFlags.PositionProportional);
                AbsoluteLayout.SetLayoutBounds(Carer1Img, new Rectangle(0.5, 0.92, (int)sWidthReq, (int)sWidthReq));

                Carer3Img.WidthRequest = (int)sWidthReq;
                Carer3Img.HeightRequest = (int)sWidthReq;
                AbsoluteLayout.SetLayoutFlags(Carer3Img, AbsoluteLayoutFlags.PositionProportional);
                // Carer1Img and Carer3Img get identical bounds, so they occupy the same spot.
                AbsoluteLayout.SetLayoutBounds(Carer3Img, new Rectangle(0.5, 0.92, (int)sWidthReq, (int)sWidthReq));


                AbsoluteLayout.SetLayoutFlags(ProfileLabel, AbsoluteLayoutFlags.PositionProportional);
                AbsoluteLayout.SetLayoutBounds(ProfileLabel, new Rectangle(0.5, 0.96, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            }
            else
            {

                // With All flags, width and height are also fractions of the layout, here 0.99 by
                // 0.22.
                AbsoluteLayout.SetLayoutFlags(Carer2Img, AbsoluteLayoutFlags.All);
                AbsoluteLayout.SetLayoutBounds(Carer2Img, new Rectangle(0.5, 0.17, 0.99, 0.22));

                AbsoluteLayout.SetLayoutFlags(Carer1Img, AbsoluteLayoutFlags.All);
                AbsoluteLayout.SetLayoutBounds(Carer1Img, new Rectangle(0.5, 0.87, 0.8, 0.24));

                AbsoluteLayout.SetLayoutFlags(Carer3Img, AbsoluteLayoutFlags.All);
                AbsoluteLayout.SetLayoutBounds(Carer3Img, new Rectangle(0.5, 0.87, 0.8, 0.24));

                AbsoluteLayout.SetLayoutFlags(ProfileLabel, AbsoluteLayoutFlags.PositionProportional);
                AbsoluteLayout.SetLayoutBounds(ProfileLabel, new Rectangle(0.5, 0.92, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            }



		}

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Clearing the flag ends both pulse loops after their current cycle.
            animate = false;

            // Restores the default orientation only on compact screens, undoing the portrait lock
            // set in OnAppearing.
            if (Configuration.Current.CurrentScreenSize == Configuration.ScreenSize.CompactScreen)
            {
                ScreenControl.GlobalInstance.SetDefaultOrientation();
            }

        }

        /// <summary>
        /// Scales to 1.1 and back to 1 over 800 ms each, a 1.6 s cycle that repeats while animate
        /// is true.
        /// </summary>
        async Task PulseElement(VisualElement element)
        {
            while (animate)
            {
                await element.ScaleTo(1.1, 800, Easing.Linear);
                await element.ScaleTo(1, 800, Easing.Linear);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (Configuration.Current.CurrentScreenSize == Configuration.ScreenSize.CompactScreen)
            {
                ScreenControl.GlobalInstance.SetPotraitOrientation();
            }

            // The empty continuation discards the task, so the fade runs without being awaited.
            CheckedImg.FadeTo(1, 2000, Easing.Linear).ContinueWith(ts => { });

            // The pulsing starts only after this two-second fade. The continuation may run off the
            // UI thread, so setting the flag and starting the animations are sent back to the main
            // thread.
            CheckedDisplyaImg.FadeTo(1, 2000, Easing.BounceIn).ContinueWith(t => {
                Device.BeginInvokeOnMainThread(() => {

                    animate = true;

                    PulseElement(LeftColumn).ContinueWith(tsk => { });
                    PulseElement(RightColumn).ContinueWith(tsk => { });


                });
            });


        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so hardware back cannot leave this
            // page, matching the hidden navigation back button.
            return true;
        }
	}
}
