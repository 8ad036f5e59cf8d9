/*
 * A plain mutable holder for a scale factor and an X/Y translation, with no validation.
 */
namespace DorveRex.Core
{
	public class GesturesParams
	{
		#region CTOR

		public GesturesParams()
		{
		}

		#endregion

		#region Properties

		public double Scale
		{ get; set; }

		public double TranslationX
		{ get; set; }

		public double TranslationY
		{ get; set; }

		#endregion
	}
}
