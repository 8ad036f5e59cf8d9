/*
 * Shows a wizard page with an embedded phone image and no way to go back. On compact screens it
 * locks portrait orientation while visible and restores the default orientation when it leaves.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static DorveRex.Core.Dependentor;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WizardProfileCreatedPage : ContentPage
    {
        public WizardProfileCreatedPage()
        {
            InitializeComponent();

            PhoneImg.Source = ImageSource.FromResource("DorveRex.XForms.Images.WizardPhoneModulesSmall.png");

			// Hides the navigation bar's back button; the hardware back button is blocked
			// separately below.
			NavigationPage.SetHasBackButton(this, false);
		}

		protected override bool OnBackButtonPressed()
		{
			// Returning true marks the back press as handled, so the page stays put.
			return true;
		}

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (Core.Configuration.Current.CurrentScreenSize == Core.Configuration.ScreenSize.CompactScreen)
            {
                ScreenControl.GlobalInstance.SetPotraitOrientation();

            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (Core.Configuration.Current.CurrentScreenSize == Core.Configuration.ScreenSize.CompactScreen)
            {
                // Undoes the portrait lock from OnAppearing under the same screen-size check.
                ScreenControl.GlobalInstance.SetDefaultOrientation();

            }
        }
    }
}
