/*
 * Code-behind for a Grid field view whose layout comes from its XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
	public partial class ProfileInfoSectionFieldView : Grid
	{
		public ProfileInfoSectionFieldView()
		{
			InitializeComponent();
		}
	}
}
