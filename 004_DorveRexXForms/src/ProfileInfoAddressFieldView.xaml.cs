/*
 * A Grid view built from its XAML markup, which is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileInfoAddressFieldView : Grid
    {
        public ProfileInfoAddressFieldView()
        {
            // Creates the child elements declared in the XAML.
            InitializeComponent();
        }
    }
}
