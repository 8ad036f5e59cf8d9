/*
 * Reports pixel width and height, per-axis density, and whether the device is a tablet.
 */
namespace DorveRex.Core
{
	public interface IDeviceDisplay
	{
		double GetPixelWidth();
		double GetWidthDensity();
		double GetPixelHeight();
		double GetHeightDensity();
        bool isTablet();
	}
}
