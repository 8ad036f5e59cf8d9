/*
 * Holds the data for one forecast slot; IsPeriodStart is true when the UTC start hour is 0, 6, 12
 * or 18.
 */
using System;

namespace DorveRex.Core
{
	public class TimeForecast
	{
		public DateTime fromDate;
		public DateTime uTCFrom;
		public DateTime uTCTo;
		public int? period;
		public double temperature;
		public double windSpeed;
		public string symbol;
		public double windDirection;

		public bool IsPeriodStart() => uTCFrom.Hour % 6 == 0;
	}
}
