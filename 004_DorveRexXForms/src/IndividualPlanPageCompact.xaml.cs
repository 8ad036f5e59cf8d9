/*
 * Code-behind for a XAML page whose markup is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IndividualPlanPageCompact : NotifyContentPage
    {
        public IndividualPlanPageCompact()
        {
            // Creates the controls declared in the page's XAML markup.
            InitializeComponent();
        }
    }
}
