/*
 * Code-behind for a XAML page whose markup is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ADLPagLarge : NotifyContentPage
	{
        public ADLPagLarge ()
		{
            // Builds the XAML-declared elements, which must exist before anything uses them.
            InitializeComponent ();
		}
    }
}
