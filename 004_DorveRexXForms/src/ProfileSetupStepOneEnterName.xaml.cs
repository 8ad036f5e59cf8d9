/*
 * Builds a name-entry layout from compiled XAML, then makes the entry's position and width
 * proportional to the layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ProfileSetupStepOneEnterName : AbsoluteLayout
	{
		public ProfileSetupStepOneEnterName()
		{
			InitializeComponent();
			// Runs after InitializeComponent, which assigns NameEntry; the entry's height stays
			// absolute.
			AbsoluteLayout.SetLayoutFlags(NameEntry, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);
		}
	}
}
