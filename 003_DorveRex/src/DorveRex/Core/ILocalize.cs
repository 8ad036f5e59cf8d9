/*
 * Gets and sets the current CultureInfo used for localization.
 */
using System.Globalization;

namespace DorveRex.Core
{
	public interface ILocalize
	{
		CultureInfo GetCurrentCultureInfo();
		void SetCurrentCultureInfo(CultureInfo cultureInfo);
	}
}
