/*
 * Partial ScrollView whose constructor builds its content from paired XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    public partial class MessageDetails : ScrollView
    {
        public MessageDetails()
        {
            // Without this call, the view stays empty.
            InitializeComponent();
        }
    }
}
