/*
 * Code-behind for a Xamarin.Forms Frame whose children are defined in its build-time-compiled
 * XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using UsingResxLocalization;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileLinkCreatedView : Frame
    {
        public ProfileLinkCreatedView()
        {
            // Builds the XAML-declared children; until this runs the frame is empty.
            InitializeComponent();
        }
    }
}
