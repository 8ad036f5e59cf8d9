/*
 * A ScrollView with a plain IsDisposed flag that this class never sets or reads.
 */
using Xamarin.Forms;

namespace DorveRex.XForms
{
    public class FocusableScrollView : ScrollView
    {
        public bool IsDisposed { get; set; }
	}
}
