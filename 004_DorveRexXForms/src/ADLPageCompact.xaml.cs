/*
 * Code-behind for a page whose XAML is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DorveRex.XForms;
using UsingResxLocalization;
using DorveRex.Core;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ADLPageCompact : NotifyContentPage
    {
        public ADLPageCompact()
        {
            // Builds the elements declared in the page's XAML; named elements exist only after
            // this call.
            InitializeComponent();
        }
    }
}
