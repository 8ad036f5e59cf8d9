/*
 * A StackLayout whose children come from compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileListInfoView : StackLayout
    {
        public ProfileListInfoView()
        {
            // Builds the XAML-declared children.
            InitializeComponent();
        }
    }
}
