/*
 * Holds shared read-only font settings: a large system font, fixed point sizes and a scale factor.
 */
using Xamarin.Forms;

namespace DorveRex.XForms
{
	public static class FontParams
	{
		#region Font Size Parameters

		/// <summary>
		/// Built once on first use of the class; its actual size follows the platform's Large named
		/// size.
		/// </summary>
		public static readonly Font PageContnetLargeFontSize = Font.SystemFontOfSize(NamedSize.Large);

		public static readonly float RadioButtonFontsSize = 16;

		public static readonly float ProfileConsentLargeFontsSize = 20;

		public static readonly float ProfileScreenEventTitleFontScaleFactor = 1.35f;

		#endregion
	}
}
