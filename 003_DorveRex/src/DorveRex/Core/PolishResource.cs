/*
 * Supplies Polish inflected day, month and interval words, overriding base-class hooks selected by
 * ModificationRule or IntervalTypes. The constructor fills the inherited weekDays stems and
 * genitive months tables, which the protected Generate helpers read; other rules fall back to
 * CultureSettings names. Wednesday, Saturday and Sunday take feminine forms throughout, so day
 * words and ordinal counters agree.
 */
using System;
using System.Collections.Generic;
using JaltaLin.Contracts;

namespace DorveRex.Core
{
	public class PolishResource: CultureSpecificResources
	{
		public PolishResource()
		{
			weekDays = new Dictionary<DayOfWeek, string>
			{
				{ DayOfWeek.Monday, "poniedział" },
				{ DayOfWeek.Tuesday, "wtor" },
				{ DayOfWeek.Wednesday, "środ" },
				{ DayOfWeek.Thursday, "czwart" },
				{ DayOfWeek.Friday, "piąt" },
				{ DayOfWeek.Saturday, "sobot" },
				{ DayOfWeek.Sunday, "niedziel" }
			};

			months = new Dictionary<int, string>
			{
				{ 1, "stycznia" },
				{ 2, "lutego" },
				{ 3, "marca" },
				{ 4, "kwietnia" },
				{ 5, "maja" },
				{ 6, "czerwca" },
				{ 7, "lipca" },
				{ 8, "sierpnia" },
				{ 9, "września" },
				{ 10, "października" },
				{ 11, "listopada" },
				{ 12, "grudnia" }
			};
		}

		/// <summary>
		/// Only WeekDayValidTo and WeekOfMonth build an inflected word here. Other rules return
		/// early, because CultureSettings applies firstUpperCase itself.
		/// </summary>
		public override string GetDayOfWeekForRule(ModificationRule rule, DayOfWeek day, bool firstUpperCase = false)
		{	
			string result = string.Empty;

			switch (rule) {
				case ModificationRule.WeekDayValidTo:
					result = GenerateDayOfWeekValidTo(day);
					break;
				case ModificationRule.WeekOfMonth:
					result = GenerateDayForWeekOfMonth(day);
					break;
				default:
					return CultureSettings.GetCultureFullDayName(day, firstUpperCase);
			}

			return firstUpperCase ? CultureSettings.GetFirstCharUpperCase(result) : result;
		}

		/// <summary>
		/// firstUpperCase is not read on either path. MonthOf gives the genitive form, e.g. 3 gives
		/// "marca".
		/// </summary>
		public override string GetMonthForRule(ModificationRule rule, int monthNumber, bool firstUpperCase = false)
		{
			string result = string.Empty;

			switch (rule) {
				case ModificationRule.MonthOf:
					result = GenerateMonthOf(monthNumber);
					break;
				default:
					result = CultureSettings.GetCultureMonthName(monthNumber);
					break;
			}

			return result;
		}

		public override IEnumerable<string> GetWeekOfMonthCountersForDay(DayOfWeek day)
		{
			IEnumerable<string> result = null;

			switch (day) {
				case DayOfWeek.Monday:
				case DayOfWeek.Tuesday:
				case DayOfWeek.Thursday:
				case DayOfWeek.Friday:
					result = new List<string> { AppResources.First, AppResources.Second, AppResources.Third, AppResources.Fourth, AppResources.Last };
					break;
				case DayOfWeek.Wednesday:
				case DayOfWeek.Saturday:
				case DayOfWeek.Sunday:
					// Feminine accusative ordinals, matching the day forms returned by
					// GenerateDayForWeekOfMonth.
					result = new List<string> { "pierwszą", "drugą", "trzecią", "czwartą", "ostatnią" };
					break;
				default:
					result =  new List<string> { AppResources.First, AppResources.Second, AppResources.Third, AppResources.Fourth, AppResources.Last };
					break;
			}


			return result;
		}

		/// <summary>
		/// The count picks the plural: 1 takes the singular, up to 4 the paucal form, and above
		/// that the genitive plural, e.g. Weekly 3 gives "tygodnie" and 7 gives "tygodni". Yearly
		/// also sends 22 to 24 to "lata", so 23 gives "lata" and 25 gives "lat". Zero takes the
		/// &lt;= 4 branch.
		/// </summary>
		public override string GetIntervalTypeForNumber(IntervalTypes interval, uint number)
		{
			string result = string.Empty;

			switch (interval) {
				case IntervalTypes.Daily:
					result = number == 1 ? "dzień" : "dni";
					break;
				case IntervalTypes.Weekly:
					result = number == 1 ? "tydzień" : number <= 4  ? "tygodnie" : "tygodni";
					break;
				case IntervalTypes.Monthly:
					result = number == 1 ? "miesiąc" : number <= 4  ? "miesiące" : "miesięcy";
					break;
				case IntervalTypes.Yearly:
					result = number == 1 ? "rok" : number <= 4 || (number >= 22 && number <= 24)  ? "lata" : "lat";
					break;
				default:
					result = string.Empty;
					break;				
			}

			return result;
		}

		protected string GenerateDayOfWeekValidTo(DayOfWeek day)
		{
			var result = string.Empty;

			// All seven days are filled in the constructor; a missing day would leave result null
			// and return only the ending. Example: Monday gives "poniedział" + "ku" =
			// "poniedziałku".
			weekDays.TryGetValue(day, out result);

			switch (day) {
				case DayOfWeek.Monday:
				case DayOfWeek.Tuesday:
				case DayOfWeek.Thursday:
				case DayOfWeek.Friday:
					result += "ku";
					break;
				case DayOfWeek.Sunday:
					result += "i";
					break;
				case DayOfWeek.Wednesday:
				case DayOfWeek.Saturday:
					result += "y";
					break;
				default:
					break;
			}

			return result;
		}

		protected string GenerateDayForWeekOfMonth(DayOfWeek day)
		{
			string result =  string.Empty;

			switch (day) {
				case DayOfWeek.Sunday:
					result = "niedzielę";
					break;
				case DayOfWeek.Wednesday:
					result = "środę";
					break;
				case DayOfWeek.Saturday:
					result = "sobotę";
					break;
				default:
					result = CultureSettings.GetCultureFullDayName(day, false);
					break;
			}

			return result;
		}

		protected string GenerateMonthOf(int monthNumber)
		{
			string result = string.Empty;
			// Months outside 1 to 12 are not in the table, so TryGetValue leaves null and null is
			// returned.
			months.TryGetValue(monthNumber, out result);

			return result;
		}
	}
}
