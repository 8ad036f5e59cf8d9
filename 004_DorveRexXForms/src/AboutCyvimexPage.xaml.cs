/*
 * Builds a compiled XAML page and sets its logo from an image embedded in the assembly.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AboutCyvimexPage : NotifyContentPage
	{
		public AboutCyvimexPage()
		{
			InitializeComponent();

			// LogoImg is set only once InitializeComponent has loaded the XAML.
			LogoImg.Source = ImageSource.FromResource("DorveRex.XForms.Images.CyvimexLogo.png");
		}
	}
}
