/*
 * Content page built from compiled XAML, shown with no navigation bar or back button.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ProfileVideoAuthImageConfirmPage : ContentPage
	{

		public ProfileVideoAuthImageConfirmPage ()
		{
			InitializeComponent ();
            // These calls only take effect while a NavigationPage hosts this page.
            NavigationPage.SetHasBackButton(this, false);
            NavigationPage.SetHasNavigationBar(this, false);
		}

	}
}
