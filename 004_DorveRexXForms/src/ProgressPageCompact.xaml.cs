/*
 * Compact progress page whose only behaviour is loading its compiled XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ProgressPageCompact : NotifyContentPage
    {
        public ProgressPageCompact()
        {
            InitializeComponent();
        }
	}
}
