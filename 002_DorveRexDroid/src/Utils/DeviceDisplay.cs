using System;
using Android.Content;
using DorveRex.Core;

namespace DorveRex.Droid.Utils
{
	/// <summary>
	/// The screen's size and density as the display metrics give them.
	/// </summary>
	public class DeviceDisplay : IDeviceDisplay
	{
		readonly Context context;

		public DeviceDisplay(Context context)
		{
			this.context = context;
		}

		public double GetPixelWidth()
		{
			return context.Resources.DisplayMetrics.WidthPixels;
		}

		public double GetWidthDensity()
		{
			return context.Resources.DisplayMetrics.Xdpi;
		}

		public double GetPixelHeight()
		{
			return context.Resources.DisplayMetrics.HeightPixels;
		}

		public double GetHeightDensity()
		{
			return context.Resources.DisplayMetrics.Ydpi;
		}

		/// <summary>
		/// A tablet has at least 600 dp on its shorter side, as Android's own sw600dp split.
		/// </summary>
		public bool isTablet()
		{
			var metrics = context.Resources.DisplayMetrics;
			return Math.Min(metrics.WidthPixels, metrics.HeightPixels) / metrics.Density >= 600;
		}
	}
}
