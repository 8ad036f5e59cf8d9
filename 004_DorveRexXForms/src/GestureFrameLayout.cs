/*
 * A Frame exposing a public IGestureListener field that nothing here invokes.
 */
using Xamarin.Forms;
using DorveRex.Core;

namespace DorveRex.XForms
{
    public class GestureFrameLayout : Frame
    {
        public IGestureListener listener;

		public GestureFrameLayout()
		{
		}
    }
}
