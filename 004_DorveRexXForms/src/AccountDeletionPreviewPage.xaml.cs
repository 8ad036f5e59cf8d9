/*
 * Xamarin.Forms page that turns off its navigation back button, then loads its compiled XAML
 * layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountDeletionPreviewPage : ContentPage
    {
        public AccountDeletionPreviewPage()
        {
            // A hosting NavigationPage reads this flag and omits the back button for this page.
            NavigationPage.SetHasBackButton(this, false);
            InitializeComponent();
        }
    }
}
