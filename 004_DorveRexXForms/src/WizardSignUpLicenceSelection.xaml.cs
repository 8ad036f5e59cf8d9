/*
 * Page that removes every way back from itself and, on compact screens only, holds portrait
 * orientation while it is shown.
 */
using DorveRex.Core;
using static DorveRex.Core.Dependentor;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using UsingResxLocalization;

namespace DorveRex.XForms
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class WizardSignUpLicenceSelection : ContentPage
	{

		public WizardSignUpLicenceSelection()
		{
			InitializeComponent();
			NavigationPage.SetHasBackButton(this, false);
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();

			// Same compact-screen check as in OnAppearing, so orientation is restored only where
			// it was forced.
			if (Configuration.Current.CurrentScreenSize == Configuration.ScreenSize.CompactScreen)
				DorveRex.Core.Dependentor.ScreenControl.GlobalInstance.SetDefaultOrientation();
		}

		protected override void OnAppearing()
		{
			// Set to Portrait
			base.OnAppearing();

			if ( Configuration.Current.CurrentScreenSize == Configuration.ScreenSize.CompactScreen )
				DorveRex.Core.Dependentor.ScreenControl.GlobalInstance.SetPotraitOrientation();
		}

		protected override bool OnBackButtonPressed()
		{
			// Returning true marks the hardware back press as handled, so the page is not popped.
			return true;
		}
	}
}
