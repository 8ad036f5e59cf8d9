/*
 * Sets up a page whose list drops each selection at once and which uses the app-wide resources on
 * iOS.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    public partial class ShareImagesPage : NotifyContentPage
    {
        public ShareImagesPage()
        {
            InitializeComponent();

            // This runs after InitializeComponent, so on iOS the app-wide dictionary replaces any
            // resources the XAML set on this page.
            if (Device.RuntimePlatform == Device.iOS)
                Resources = Application.Current.Resources;

            // Clearing the selection leaves no row highlighted, so tapping the same item again
            // raises ItemSelected again.
            List.ItemSelected += (sender, e) => { List.SelectedItem = null; };
        }
    }
}
