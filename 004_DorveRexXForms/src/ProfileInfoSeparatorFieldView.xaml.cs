/*
 * Code-behind for a Grid separator view whose XAML is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ProfileInfoSeparatorFieldView : Grid
	{
		public ProfileInfoSeparatorFieldView()
		{
			InitializeComponent();
		}
	}
}
