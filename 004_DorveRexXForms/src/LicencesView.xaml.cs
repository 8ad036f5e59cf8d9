/*
 * Defines a StackLayout whose child views are declared in its paired XAML.
 */
using Xamarin.Forms;

namespace DorveRex.XForms
{
    public partial class LicencesView : StackLayout
    {
        public LicencesView()
        {
            // Loads the XAML-declared children, so they exist once construction ends.
            InitializeComponent();
        }
    }
}
