/*
 * An Image with a plain, non-bindable RootView property that nothing here reads.
 */
using Xamarin.Forms;

namespace DorveRex.XForms
{
    public class FocusableImage : Image
    {
        public View RootView { get; set; }
	}
}
