using System;

using DorveRex.Core;

using Xamarin.Forms;

namespace DorveRex.XForms
{
	/// <summary>
	/// Raises OnOrientationChanged when a newly allocated width differs from the last one. It
	/// reports Portrait when width is less than height, and Landscape otherwise.
	/// </summary>
	public class ScreenOrientationPage : NotifyContentPage, IPageOrientationChanged
	{
		double lastWidth;
		double lastHeight;
		public event EventHandler<PageOrientation> OnOrientationChanged;

		public ScreenOrientationPage ()
		{
            // Before layout these read -1, which is the marker OnSizeAllocated checks for.
            lastWidth = this.Width;
            lastHeight = this.Height;
		}

		protected override void OnSizeAllocated (double width, double height)
		{
			// The width is captured before the stored fields are overwritten, so the comparison
			// below uses the previous width.
			var oldWidth = lastWidth;
			base.OnSizeAllocated (width, height);

			if (object.Equals (lastWidth, width) && object.Equals (lastHeight, height)) return;

			lastWidth = width;
			lastHeight = height;

			// entering screen of unknown size, ignore
			if (object.Equals (oldWidth, -1d)) return;

			// A change only in height updates the fields but raises no event. For example, going
			// from 320x568 to 568x320 reports Landscape.
			if (!object.Equals (width, oldWidth))
				this.OnOrientationChanged?.Invoke (this, (width < height ? PageOrientation.Portrait : PageOrientation.Landscape));
		}

		protected PageOrientation CurrentOrientation {
			get { return lastWidth < lastHeight ? PageOrientation.Portrait : PageOrientation.Landscape; }
		}

	}
}
