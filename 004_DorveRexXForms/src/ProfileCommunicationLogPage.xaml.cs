/*
 * Sets up a compiled-XAML page that hides its navigation bar and back button and shows an embedded
 * image on a button.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ProfileCommunicationLogPage : NotifyContentPage
	{
		public ProfileCommunicationLogPage ()
		{
			// Must run first, so that CalendarBtn exists before its Source is set below.
			InitializeComponent ();

			this.SetValue (NavigationPage.HasNavigationBarProperty, false);
			NavigationPage.SetHasBackButton(this, false);

			CalendarBtn.Source = ImageSource.FromResource("DorveRex.XForms.Images.ModulesButtonDisplay.png");
		}
	}
}
