/*
 * Code-behind for an AbsoluteLayout view whose content comes from its compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DaySelectionView : AbsoluteLayout
    {
        public DaySelectionView()
        {
            // Builds the children declared in the XAML; they don't exist before this call.
            InitializeComponent();
        }
    }
}
