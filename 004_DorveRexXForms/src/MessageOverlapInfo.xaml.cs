/*
 * Code-behind for an AbsoluteLayout view whose content is declared in XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using static DorveRex.XForms.FormsParams;
using static DorveRex.XForms.FontParams;

namespace DorveRex.XForms{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MessageOverlapInfo : AbsoluteLayout {

		public MessageOverlapInfo (){
			// Builds the XAML-declared children; the layout stays empty until this runs.
			InitializeComponent();
		}

	}
}
