/*
 * Login page whose view scans only while the page is on screen: scanning starts each time it
 * appears and stops when it disappears, with the navigation bar hidden.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdHocLoginPage : NotifyContentPage
    {
        public void UninitializeQRCodeScanner()
        {
            LoginView.IsScanning = false;
        }
        public AdHocLoginPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Set on every appearance, not once in the constructor, because disappearing switches
            // scanning off.
            LoginView.IsScanning = true;
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            UninitializeQRCodeScanner();
        }
    }
}
