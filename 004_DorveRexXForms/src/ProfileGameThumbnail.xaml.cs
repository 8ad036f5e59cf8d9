/*
 * Frame view whose contents are defined in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ProfileGameThumbnail : Frame
	{
		public ProfileGameThumbnail()
		{
			// Builds the XAML-declared children, so it must run first.
			InitializeComponent();
		}
	}
}
