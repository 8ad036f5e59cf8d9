/*
 * Platform-neutral drawing factory. Rectangles and colours come back as object, so callers cast
 * them to the platform's types. Colours are built from an ARGB uint, a hex string or RGB values,
 * or read from named properties.
 */
namespace DorveRex.Core
{
	public interface IDrawing
	{
		object NewRectangle (double x, double y, double width, double height);

		object ColorFromUint(uint argb);

		object ColorFromHex(string hex);

		object ColorFromRgb(int r, int g, int b);

		object ColorGreen { get; }
		object ColorRed { get; }
		object ColorTransparent { get; }
		object ColorGray { get; }
		object ColorWhite { get; }
		object ColorLime { get; }

		object ColorSpecialEvent { get; }
		object ColorDisplayPrimaryTextColor { get; }
		object ColorDefaultCyvimexBlue { get; }
	}
}
