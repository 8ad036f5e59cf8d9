/*
 * Android button renderer that only forwards its Context to the stock ButtonRenderer.
 */
using Android.Content;
using Android.Views;
using DorveRex.XForms;
using Xamarin.Forms.Platform.Android;
using Android.Text;
using Android.Widget;

namespace DorveRex.Droid
{
	public class NoShadowButtonRenderer : ButtonRenderer
	{
		public NoShadowButtonRenderer(Context context) : base(context)
		{
		}
	}
}
