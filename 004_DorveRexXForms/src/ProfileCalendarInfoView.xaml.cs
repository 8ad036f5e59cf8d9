/*
 * Stack layout whose child views are defined in its paired XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
	public partial class ProfileCalendarInfoView : StackLayout
	{
		public ProfileCalendarInfoView()
		{
			// Loads the XAML children; named elements are unset until this runs.
			InitializeComponent();
		}
	}
}
