/*
 * XAML-compiled page that, on iOS, uses the application's resource dictionary and, whenever it
 * appears, asks its binding context to refresh its model.
 */
using DorveRex.Core;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShareWithPageCompact : ContentPage
    {
        public ShareWithPageCompact()
        {
            InitializeComponent();
            if (Device.RuntimePlatform == Device.iOS)
            {
                // Runs after InitializeComponent, so it replaces any page-level resources the XAML
                // set.
                Resources = Application.Current.Resources;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            (BindingContext as IModelRefresher)?.RefreshModel();
        }
    }
}
