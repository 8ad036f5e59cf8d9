using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangePasswordPage : ContentPage
    {
        public ChangePasswordPage()
        {
            // Bindings such as Pending stay unresolved until a BindingContext is assigned.
            InitializeComponent();
        }
    }
}
