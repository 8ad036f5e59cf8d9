/*
 * Code-behind for a build-time-compiled XAML page whose constructor only loads its XAML-declared
 * layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using UsingResxLocalization;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LifeStoryPageCompact : NotifyContentPage
    {
        public LifeStoryPageCompact()
        {
            // Builds the XAML-declared controls; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
