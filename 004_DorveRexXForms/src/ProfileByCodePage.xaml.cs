/*
 * Content page that loads its XAML, uses the application's resources on iOS, hides a test label in
 * live configuration, and refreshes its binding context's model whenever it appears.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DorveRex.Core;

namespace DorveRex.XForms
{
    public partial class ProfileByCodePage : NotifyContentPage
    {
        public ProfileByCodePage()
        {
            InitializeComponent();

            if (Device.RuntimePlatform == Device.iOS) Resources = Application.Current.Resources;

            if (Configuration.Current.Live) TestLabel.IsVisible = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // A binding context that does not implement IModelRefresher, or is null, is left
            // alone; the refresh runs after the base handler on every appearance.
            if (BindingContext is IModelRefresher refreshable)
            {
                refreshable.RefreshModel();
            }
        }
    }
}
