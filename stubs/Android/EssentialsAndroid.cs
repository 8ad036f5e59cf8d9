// Stand-in for Xamarin.Essentials' Android part: the members that take Android types, which the
// netstandard Xamarin.Essentials stand-in cannot see.
using System.Drawing;
using Android.Graphics;

namespace Xamarin.Essentials
{
	public static class PlatformRectangleExtensions
	{
		public static RectangleF ToSystemRectangleF(this RectF rect) => new RectangleF(rect.Left, rect.Top, rect.Right - rect.Left, rect.Bottom - rect.Top);

		public static RectF ToPlatformRectangleF(this RectangleF rect) => new RectF(rect.Left, rect.Top, rect.Right, rect.Bottom);
	}
}
