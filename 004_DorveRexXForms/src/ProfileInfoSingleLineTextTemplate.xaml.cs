/*
 * Backs a data template whose layout comes from XAML compiled at build time and loaded on
 * construction.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileInfoSingleLineTextTemplate : DataTemplate
    {
        public ProfileInfoSingleLineTextTemplate()
        {
            // Builds the template's content from the XAML; without this call the template stays
            // empty.
            InitializeComponent();
        }
    }
}
