/*
 * Shows the last sign-up wizard page, holds compact screens in portrait only while the page is
 * visible, and stops the user from going back.
 */
using DorveRex.Core;
using static DorveRex.Core.Dependentor;
using Xamarin.Forms;

namespace DorveRex.XForms
{
	public partial class WizardSignUpCompletePage : ContentPage
	{
		public WizardSignUpCompletePage()
		{
			InitializeComponent();
			// Hides the navigation-bar back arrow; the hardware back button is handled separately
			// in OnBackButtonPressed.
			NavigationPage.SetHasBackButton(this, false);
		}
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Mirrors the check in OnAppearing, so only compact screens that were forced to
            // portrait get the default orientation back.
            if (Configuration.Current.CurrentScreenSize == Configuration.ScreenSize.CompactScreen)
            {
                ScreenControl.GlobalInstance.SetDefaultOrientation();
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
           
            if (Configuration.Current.CurrentScreenSize == Configuration.ScreenSize.CompactScreen)
            {
                ScreenControl.GlobalInstance.SetPotraitOrientation();
            }

        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the page is not popped.
            return true;
        }
    }
}
