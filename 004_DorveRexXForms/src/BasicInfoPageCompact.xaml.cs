/*
 * Page whose layout comes from XAML compiled at build time, extending NotifyContentPage.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BasicInfoPageCompact : NotifyContentPage
    {
        public BasicInfoPageCompact()
        {
            // Builds the controls declared in the page's XAML.
            InitializeComponent();
        }
    }
}
