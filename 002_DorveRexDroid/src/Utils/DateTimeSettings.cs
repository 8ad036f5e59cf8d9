/*
 * Answers from the device's system setting whether times use the 24-hour clock.
 */
using DorveRex.Core;

namespace DorveRex.Droid.Utils
{
	public class DateTimeSettings : IDateTimeSettings
	{
		public bool Is24HTimeFormat()
		{
			return Android.Text.Format.DateFormat.Is24HourFormat(Android.App.Application.Context);
		}
	}
}
