/*
 * Code-behind for a page whose XAML is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GenerateCodePage : NotifyContentPage
    {
        public GenerateCodePage()
        {
            // Builds the controls declared in XAML.
            InitializeComponent();
        }
    }
}
