/*
 * Presents a choice between carer mode and display mode, with back navigation turned off. The
 * constructor loads embedded images, attaches tap recognizers to the two inner frames, and derives
 * an image size from device metrics. It then places the frames side by side on tablets or stacked
 * on other devices. Each tap tints its frame and runs a command that is looked up by name on the
 * binding context. Appearing and disappearing lock and unlock portrait orientation on compact
 * screens.
 */
using System;
using System.Reflection;
using System.Windows.Input;
using DorveRex.Core;
using static DorveRex.Core.Dependentor;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    public partial class AppModeSelectionPage : ContentPage
    {
        public AppModeSelectionPage()
        {
            InitializeComponent();

            // Together with OnBackButtonPressed returning true, this keeps the user on the page
            // until a mode is picked.
            NavigationPage.SetHasBackButton(this, false);
            PhoneImg.Source = ImageSource.FromResource("DorveRex.XForms.Images.WizardPhoneModulesSmall.png");
            DisplayModeImg.Source = ImageSource.FromResource("DorveRex.XForms.Images.WizardDisplayScreenSmall.png");

            CheckBox.TextColor = FormsParams.AppPrimaryInputTextColor;

            //Setting Tap Gesture on Carer Mode and Display Mode Frames
            TapGestureRecognizer carerTapGesture = new TapGestureRecognizer();
            carerTapGesture.Tapped += CarerModeTapped;
            InnerCarerFrame.GestureRecognizers.Add(carerTapGesture);

            TapGestureRecognizer displayTapGesture = new TapGestureRecognizer();
            displayTapGesture.Tapped += DisplayTapped;
            InnerDisplyaFrame.GestureRecognizers.Add(displayTapGesture);

            bool isTablet = DeviceDisplay.GlobalInstance.isTablet();
            double FontSize = 0;

            // FontSize is the base edge length for the carer image, taken from density on non-iOS
            // and from pixel size on iOS. For example, a non-iOS phone with width density 300
            // gives 90.
            if (Device.RuntimePlatform != "iOS")
            {
                if (isTablet)
                {
                    FontSize = DeviceDisplay.GlobalInstance.GetHeightDensity() * 0.36;
                }
                else
                {
                    FontSize = DeviceDisplay.GlobalInstance.GetWidthDensity() * 0.3;
                }
            }
            else
            {
                if (isTablet)
                {
                    FontSize = DeviceDisplay.GlobalInstance.GetPixelHeight() * 0.34;
                }
                else
                {
                    FontSize = DeviceDisplay.GlobalInstance.GetPixelWidth() * 0.3;
                }
            }
            // The phone image is 60% of FontSize tall and half as wide as it is tall, so a
            // FontSize of 90 gives 54 by 27.
            double phoneimgHeight = FontSize * 0.6;
            double phoneimgWidth = phoneimgHeight * 0.5;

            //Setting Image sizes
            CarerImage.WidthRequest = (int)FontSize;
            CarerImage.HeightRequest = (int)FontSize;
            // Sizes are truncated to whole numbers before they are applied.
            AbsoluteLayout.SetLayoutBounds(CarerImage, new Rectangle(0.5, 0.0, (int)FontSize, (int)FontSize));
            AbsoluteLayout.SetLayoutBounds(PhoneImg, new Rectangle(0, 1, (int)phoneimgWidth, (int)phoneimgHeight));


            // Setting Positions of Items
            if (isTablet)
            {
                // With AbsoluteLayoutFlags.All, position and size are all fractions of the layout.
                // On tablets, two frames 40% wide and 90% tall sit at the left and right, with the
                // Or label centred between them.
                AbsoluteLayout.SetLayoutFlags(CarerFrame, AbsoluteLayoutFlags.All);
                AbsoluteLayout.SetLayoutBounds(CarerFrame, new Rectangle(.1, 0.5, 0.4, .9));

                AbsoluteLayout.SetLayoutFlags(DisplayFrame, AbsoluteLayoutFlags.All);
                AbsoluteLayout.SetLayoutBounds(DisplayFrame, new Rectangle(.9, 0.5, 0.4, .9));

                AbsoluteLayout.SetLayoutFlags(OrLabel, AbsoluteLayoutFlags.All);
                AbsoluteLayout.SetLayoutBounds(OrLabel, new Rectangle(.5, 0.5, .05, .1));

            }
            else
            {
                // On phones, the frames are stacked near the top and bottom, each 90% wide and 41%
                // tall.
                AbsoluteLayout.SetLayoutFlags(CarerFrame, AbsoluteLayoutFlags.All);
                AbsoluteLayout.SetLayoutBounds(CarerFrame, new Rectangle(.5, 0.1, 0.9, 0.41));

                AbsoluteLayout.SetLayoutFlags(DisplayFrame, AbsoluteLayoutFlags.All);
                AbsoluteLayout.SetLayoutBounds(DisplayFrame, new Rectangle(.5, 0.9, 0.9, 0.41));

                AbsoluteLayout.SetLayoutFlags(OrLabel, AbsoluteLayoutFlags.All);
                AbsoluteLayout.SetLayoutBounds(OrLabel, new Rectangle(.5, 0.5, .2, .1));
            }
        }

        void DisplayTapped(object sender, EventArgs e)
        {
            InnerDisplyaFrame.BackgroundColor = FormsParams.ProfileScreenPrimaryBackgroundColor;
            // The command property is resolved by name at runtime. With no binding context or no
            // property of that name, the tap only changes the colour.
            if (this.BindingContext != null)
            {
                PropertyInfo prop = this.BindingContext.GetType().GetRuntimeProperty("RunInDesktopMode");
                if (prop != null)
                {
                    ICommand command = (ICommand)prop.GetValue(this.BindingContext);
                    // Passing null as the parameter means the command decides from its own state
                    // whether it can run.
                    if (command.CanExecute(null))
                    {
                        command.Execute(null);
                    }
                }
            }
        }


        void CarerModeTapped(object sender, EventArgs e)
        {
            // The tint is not reset here, so the frame stays highlighted after the tap.
            InnerCarerFrame.BackgroundColor = FormsParams.AppAccentColor;
            if (this.BindingContext != null)
            {
                PropertyInfo prop = this.BindingContext.GetType().GetRuntimeProperty("RunCarerModeCommand");
                if (prop != null)
                {
                    ICommand command = (ICommand)prop.GetValue(this.BindingContext);
                    if (command.CanExecute(null))
                    {
                        command.Execute(null);
                    }
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The portrait lock applies only to compact screens. OnDisappearing restores the
            // default orientation under the same condition, so the two checks must stay in step.
            if (Configuration.Current.CurrentScreenSize == Configuration.ScreenSize.CompactScreen)
                ScreenControl.GlobalInstance.SetPotraitOrientation();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (Configuration.Current.CurrentScreenSize == Configuration.ScreenSize.CompactScreen)
                ScreenControl.GlobalInstance.SetDefaultOrientation();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the page is never popped by the
            // hardware back button.
            return true;
        }
    }
}
