/*
 * Page that hides the navigation bar, loads the hang-up image from an embedded resource and
 * ignores hardware back presses.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ProfileVideoCallAuthExternalPage : NotifyContentPage
	{
		public ProfileVideoCallAuthExternalPage()
		{
			InitializeComponent();

			NavigationPage.SetHasNavigationBar(this, false);

			// Position and width scale with the layout; height stays absolute.
			AbsoluteLayout.SetLayoutFlags(ExternalauthInfoLabel, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);

			HangUpImage.Source = ImageSource.FromResource("DorveRex.XForms.Images.CallReject.png");
		}

		protected override bool OnBackButtonPressed()
		{
			// Returning true consumes the press, so the page stays open.
			return true;
		}
	}
}
