/*
 * Code-behind for a Xamarin.Forms page whose content comes entirely from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignUpConfirmationPage : ContentPage
    {
        public SignUpConfirmationPage()
        {
            // Builds the XAML-declared elements, so it must run before they are used.
            InitializeComponent();
        }
    }
}
