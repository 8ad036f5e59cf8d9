/*
 * A Frame whose content comes entirely from its XAML through InitializeComponent.
 */
using DorveRex.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    public partial class CallendarEventCell : Frame
    {
        public CallendarEventCell()
        {
            InitializeComponent();
        }
    }
}
