/*
 * Defines a Xamarin.Forms page whose layout is compiled from its XAML at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResetPasswordConfirmationPage : ContentPage
    {
        public ResetPasswordConfirmationPage()
        {
            // Builds the XAML-defined controls; without this call the page stays empty.
            InitializeComponent();
        }
    }
}
