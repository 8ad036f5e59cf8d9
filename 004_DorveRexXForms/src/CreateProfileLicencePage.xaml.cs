/*
 * Xamarin.Forms page with no logic beyond loading its XAML-declared layout.
 */
using Xamarin.Forms;

namespace DorveRex.XForms
{
    public partial class CreateProfileLicencePage : ContentPage
	{
		public CreateProfileLicencePage()
		{
			InitializeComponent();
		}
	}
}
