/*
 * Compiled XAML page that builds its UI, then on iOS only uses the application's resource
 * dictionary.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EventRecurrencePageCompact : ContentPage
	{
		public EventRecurrencePageCompact()
		{
			InitializeComponent();
			if (Device.RuntimePlatform == "iOS")
			{
				// This replaces any resources InitializeComponent loaded into the page.
				Resources = Application.Current.Resources;
			}
		}
	}
}
