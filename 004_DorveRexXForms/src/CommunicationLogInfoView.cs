/*
 * A scrolling view whose content is defined in its paired XAML markup.
 */
namespace DorveRex.XForms
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;


    public partial class CommunicationLogInfoView: ScrollView
	{
		public CommunicationLogInfoView ()
		{
			// Child controls from the XAML exist only after this call.
			InitializeComponent ();
		}
	}
}
