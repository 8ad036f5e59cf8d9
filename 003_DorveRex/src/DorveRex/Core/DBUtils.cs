/*
 * Computes occurrence dates for recurring schedules and screen messages from an interval type, an
 * interval count, optional weekday flags, week-of-month rules and exception dates. GetAdvance
 * turns a schedule into a step function that skips exception dates, and the generators call that
 * step repeatedly from the first occurrence. The Generate7 overloads keep the recent steps in a
 * six-slot ring buffer to build two windows, one around the requested date and one around today.
 * GenerateMessagesOccurrences builds its own step function, without exception skipping, and
 * filters exceptions when it yields.
 */
using DorveRex.Core.LocalModel;
using JaltaLin.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorveRex.Core
{
	/// <summary>
	/// Утилиты
	/// </summary>
	public static class DBUtils
	{
		/// <summary>
		/// Ring buffer of the six latest dates; adding a seventh overwrites the oldest. Last must
		/// not be called before the first Add, while index is still -1.
		/// </summary>
		private class Date6Buffer
		{
			public void Add(DateTime date)
			{
				index++;
				if (index >= size)
					index = 0;
				dates[index] = date;

				if (count < size)
					count++;
			}

			public DateTime Last()
			{
				return dates[index];
			}

			/// <summary>
			/// Returns the stored dates oldest first. While not full, index is count-1, so the
			/// first loop is empty. Once full, after eight adds index is 1, and the result is slots
			/// 2..5 then 0..1, which are adds 3 through 8.
			/// </summary>
			public List<DateTime> Dates()
			{
				List<DateTime> list = new List<DateTime>();
				for(int i = index + 1; i < count; i++)
				{
					list.Add(dates[i]);
				}
				for (int i = 0; i <= index; i++)
				{
					list.Add(dates[i]);
				}

				return list;
			}

			private int size = 6;
			private DateTime[] dates = new DateTime[6];
			private int index = -1;
			private int count = 0;
		}

		/// <summary>
		/// Генерирует 3 вразрывные последние даты и две следующие,
		/// одна из которых предыдущее значение от текущей даты
		/// </summary>
		/// <param name="schedules">Расписания</param>
		/// <param name="date">Поверхняя граница или текущая дата</param>
		public static IEnumerable<DateTime> Generate7OccurrencesAroundDateandToday(List<EventScheduleModel> schedules, DateTime date)
		{
			// Repeaters are ordered by FirstOccurrence, but schedules[index] and schedules[0]
			// below still refer to the caller's list order.
			var repeaters = schedules.OrderBy(s=>s.FirstOccurrence).Select(s => GetAdvance(s)).ToList();
			int index = 0;
			// Index stays 0, so every candidate is checked against the ValidTo of the first
			// schedule in the list. When that ValidTo is null, the lifted comparison is false for
			// every candidate, and the step of the earliest-starting schedule is used.
			var advanceNext = new Func<DateTime, DateTime>(d => {
				List<DateTime> store = new List<DateTime>();
				for (int i = 0; i < repeaters.Count; i++)
				{
					var adv = repeaters[i](d);
					if (adv <= schedules[index].ValidTo)
					{
						store.Add(adv);
					}
				}
				if (store.Any())
					return store.Min();
				else
					return repeaters[0](d);
			});
			// One open-ended schedule makes the whole set end at the current moment instead of at
			// the latest ValidTo.
			var maxDate = schedules.Any(s => s.ValidTo == null) ? DateTime.Now : schedules.Max(s => s.ValidTo.Value.Date);

			return Generate7OccurrencesAroundDateandToday(advanceNext, schedules[0].FirstOccurrence, date, maxDate);
		}

		/// <summary>
		/// Генерирует 3 вразрывные последние даты и две следующие,
		/// одна из которых предыдущее значение от текущей даты
		/// </summary>
		/// <param name="schedule">Расписание</param>
		/// <param name="date">Поверхняя граница или текущая дата</param>
		public static IEnumerable<DateTime> Generate7OccurrencesAroundDateandToday(EventScheduleModel schedule, DateTime date)
		{
			var advanceNext = GetAdvance(schedule);
			var maxDate = schedule.ValidTo == null ? DateTime.Now : schedule.ValidTo.Value.Date;

			return Generate7OccurrencesAroundDateandToday(advanceNext, schedule.FirstOccurrence, date, maxDate);
		}

		private static IEnumerable<DateTime> Generate7OccurrencesAroundDateandToday(Func<DateTime, DateTime> advanceNext, DateTime firstOccurrence, DateTime date, DateTime maxDate)
		{
			// A requested date in the future is clamped to today, so both windows end at or before
			// today.
			date = date.Date;
			var today = DateTime.Now.Date;
			if (date > today)
				date = today;
			Date6Buffer buffer = new Date6Buffer();
			buffer.Add(firstOccurrence.Date);
			// Steps past the requested date. The loop stops at the first occurrence after it, once
			// today is reached, or when the next step would pass maxDate.
			while(buffer.Last() <= date && buffer.Last() < today)
			{
				var d = advanceNext(buffer.Last());
				if (d > maxDate)
					break;
				buffer.Add(d);
			}
			
			// The last three dates up to that first later occurrence. previous is the one before
			// the last, or the only date if there is just one.
			List<DateTime> left = buffer.Dates().OrderByDescending(d => d).Take(3).OrderBy(d => d).ToList();
			var previous = left.Count() > 1 ? left[left.Count() - 2] : left[0];
			// Keeps stepping from where the first loop stopped until today is reached, so the
			// buffer now holds the latest six dates.
			while (buffer.Last() < today)
			{
				var d = advanceNext(buffer.Last());
				if (d > maxDate)
					break;
				buffer.Add(d);
			}
			List <DateTime> second = buffer.Dates();
			// If previous is still in the buffer, the two windows overlap and the buffer is
			// returned as is. Example: daily from day 1, date day 10, today day 20 gives left
			// 9,10,11, buffer 15..20, so the result is 9,10,11, gap, 18,19,20.
			if(second.Contains(previous))
				 return second;
			else
			{
				// DateTime.MinValue marks the break between the two windows for the caller.
				left.Add(DateTime.MinValue); // разрыв
				left.AddRange(second.OrderByDescending(d=>d).Take(3).OrderBy(d=>d));
				return left;
			}
		}

		/// <summary>
		/// Генерирует даты событий расписания в заданном интервале времени
		/// </summary>
		/// <param name="schedule">Расписание</param>
		/// <param name="timeFrom">Начало интервала</param>
		/// <param name="timeTo">Конец интервала</param>
		public static IEnumerable<DateTime> GenerateOccurrences(EventScheduleModel schedule, DateTime timeFrom, DateTime timeTo)
		{
			var occurrenceStart = schedule.FirstOccurrence;
			// The end is the earlier of ValidTo and timeTo. Occurrences must be strictly before
			// it, but a Single occurrence is checked against timeTo inclusively.
			var stopDate = schedule.ValidTo.HasValue && schedule.ValidTo.Value < timeTo ? schedule.ValidTo.Value : timeTo;

			if (schedule.IntervalType == IntervalTypes.Single)
			{
				if (schedule.FirstOccurrence >= timeFrom && schedule.FirstOccurrence <= timeTo)
				{
					yield return schedule.FirstOccurrence;
				}
				yield break;
			}

			if (schedule.IntervalType == IntervalTypes.WeekDays)
			{
				// Starts from the later of timeFrom and the first occurrence, as a date only. The
				// weekday walk is bounded by stopDate so that an empty flag set cannot loop
				// forever.
				var date = timeFrom.Date > occurrenceStart ? timeFrom.Date : occurrenceStart.Date;
				while (!IsInSchedule(schedule.WeekDays, date.DayOfWeek) && date <= stopDate)
				{
					date = date.AddDays(1);
				}

				// Adds back the time of day of FirstOccurrence in hours and minutes only, so its
				// seconds are lost.
				occurrenceStart = date.AddHours(schedule.FirstOccurrence.Hour).AddMinutes(schedule.FirstOccurrence.Minute);
			}

			var advanceByInterval = GetAdvance(schedule);
			// For other interval types, stepping starts at FirstOccurrence and passes through
			// every earlier occurrence, yielding only those from timeFrom on. The step skips
			// exception dates, but the starting value itself is not checked against them.
			while (occurrenceStart < stopDate)
			{
				if (occurrenceStart >= timeFrom)
				{
					yield return occurrenceStart;
				}

				var occurrenceStartNew = advanceByInterval(occurrenceStart);
				// A WeekDays schedule with no selected days gets an identity step, and this check
				// ends the loop instead of repeating forever.
				if (occurrenceStartNew == occurrenceStart)
					break;
				occurrenceStart = occurrenceStartNew;
			}
		}

		/// <summary>
		/// Рассчитывает приближение
		/// </summary>
		/// <param name="schedule">Расписание</param>
		/// <param name="reverse">Знак шага</param>
		/// <returns>Приближенная дата</returns>
		static Func<DateTime, DateTime> GetAdvance(EventScheduleModel schedule, bool reverse = false)
		{
			// reverse flips the direction of each step.
			int sign = reverse ? -1 : 1;

			Func<DateTime, DateTime> advanceByInterval = null;
			// A null Interval is written back to the schedule itself, so the model is changed as a
			// side effect.
			if (schedule.Interval == null) schedule.Interval = sign;

			switch (schedule.IntervalType)
			{
				case IntervalTypes.Daily:
					advanceByInterval = (dt) => dt.AddDays(schedule.Interval.Value * sign);
					break;

				case IntervalTypes.Weekly:
					advanceByInterval = (dt) => dt.AddDays(schedule.Interval.Value * 7 * sign);
					break;

				case IntervalTypes.Monthly:
					// In week-of-month mode, the step moves by whole months and then snaps to the
					// Nth weekday of FirstOccurrence's day of week in that month.
					if (schedule.WeekOfMonthMode)
					{
						advanceByInterval = (dt) => {
							dt = dt.AddMonths(schedule.Interval.Value * sign);
							return FindWeekDayOfTheMonth(schedule.WeekOfMonthNumber, dt, schedule.FirstOccurrence.DayOfWeek);
						};
					}
					else
					{
						advanceByInterval = (dt) => dt.AddMonths(schedule.Interval.Value * sign);
					}
					break;

				case IntervalTypes.Yearly:
					if (schedule.WeekOfMonthMode)
					{
						advanceByInterval = (dt) => {
							dt = dt.AddYears(schedule.Interval.Value * sign);
							return FindWeekDayOfTheMonth(schedule.WeekOfMonthNumber, dt, schedule.FirstOccurrence.DayOfWeek);
						};
					}
					else
					{
						advanceByInterval = (dt) => dt.AddYears(schedule.Interval.Value * sign);
					}
					break;

				case IntervalTypes.WeekDays:
					// Walks one day at a time to the next selected weekday. The year cap stops the
					// walk before it reaches DateTime.MaxValue.
					if (schedule.WeekDays > 0)
					{
						advanceByInterval = (dt) => {
							do
							{
								dt = dt.AddDays(sign);
							} while (!IsInSchedule(schedule.WeekDays, dt.DayOfWeek) && dt.Year < DateTime.MaxValue.Year - 2);
							return dt;
						};
					}
					else
					{
						advanceByInterval = (dt) => dt;
					}
					break;
			}
			
			// Wraps the step so that results landing on an exception date, compared by date only,
			// are stepped over again. IntervalTypes.Single gets no step, so callers must not
			// advance a Single schedule.
			return (dt) =>
			{
				do
				{
					dt = advanceByInterval(dt);
				} while (schedule.Exceptions.Any(e => e.Date == dt.Date)); // до даты не входят исключения
				return dt;
			};
		}

		/// <summary>
		/// Находит число месяца соответствующее порядковому номеру буднего дня
		/// </summary>
		/// <param name="weekOfMonthNumber">Порядковый номер будней/выходных дней</param>
		/// <param name="dt">дата опорного месяца</param>
		/// <param name="weekDay">Числовое обозначение дня недели</param>
		/// <returns>Число месяца, совпадающее с порядковым номером буднего/выходного дня опорного месяца</returns>
		public static DateTime FindWeekDayOfTheMonth(WeekOfMonth? weekOfMonthNumber, DateTime dt, DayOfWeek weekDay)
		{
			// Moves to day 1 of the month and keeps the time of day. weekOfMonthNumber must have a
			// value, or .Value throws.
			dt = dt.AddDays(1 - dt.Day);
			if (weekOfMonthNumber.Value == WeekOfMonth.Last)
			{
				// Last: goes to the month's last day and walks back. If day 31 is a Sunday and
				// weekDay is Friday, the result is day 29.
				dt = dt.AddMonths(1).AddDays(-1);
				while (!(dt.DayOfWeek == weekDay))
				{
					dt = dt.AddDays(-1);
				}
				return dt;
			}

			// Finds the first matching weekday, then adds whole weeks. If the month starts on a
			// Thursday and weekDay is Tuesday, the walk reaches day 6, and Third gives day 20.
			while (!(dt.DayOfWeek == weekDay))
			{
				dt = dt.AddDays(1);
			}

			switch (weekOfMonthNumber.Value)
			{
				case WeekOfMonth.First:
					break;
				case WeekOfMonth.Second:
					dt = dt.AddDays(7);
					break;
				case WeekOfMonth.Third:
					dt = dt.AddDays(14);
					break;
				case WeekOfMonth.Fourth:
					dt = dt.AddDays(21);
					break;
			}
			return dt;
		}

		/// <summary>
		/// Tests whether the flag for the given day is set in the weekday bitmask. A null mask
		/// always gives false.
		/// </summary>
		private static bool IsInSchedule(WeekDaysInterval? weekDays, DayOfWeek dayOfWeek)
		{
			if (weekDays != null)
				switch (dayOfWeek)
				{
					case DayOfWeek.Monday:
						return (weekDays & WeekDaysInterval.Monday) == WeekDaysInterval.Monday;

					case DayOfWeek.Tuesday:
						return (weekDays & WeekDaysInterval.Tuesday) == WeekDaysInterval.Tuesday;

					case DayOfWeek.Wednesday:
						return (weekDays & WeekDaysInterval.Wednesday) == WeekDaysInterval.Wednesday;

					case DayOfWeek.Thursday:
						return (weekDays & WeekDaysInterval.Thursday) == WeekDaysInterval.Thursday;

					case DayOfWeek.Friday:
						return (weekDays & WeekDaysInterval.Friday) == WeekDaysInterval.Friday;

					case DayOfWeek.Saturday:
						return (weekDays & WeekDaysInterval.Saturday) == WeekDaysInterval.Saturday;

					case DayOfWeek.Sunday:
						return (weekDays & WeekDaysInterval.Sunday) == WeekDaysInterval.Sunday;
				}
			return false;
		}

        /// <summary>
        ///  Получить следущюу(последующую) дату события в зависимости от интервала(типа интервала)
        /// </summary>
        /// <param name="intervalType">Тип интервала</param>
        /// <param name="interval">Интервал</param>
        /// <param name="startDate">Начальная дата для которой является первой</param>
        /// <returns></returns>
        public static DateTime GetNextPossibleEventDateForIntervalType(IntervalTypes intervalType, int? interval, DateTime startDate)
        {
            // For the count-based types, interval must not be null, because the (int) cast throws.
            // Single and unknown types step one day, and WeekDays steps a full week.
            switch (intervalType)
            {
                case IntervalTypes.Single:
                    //Для повторения события - не одноразового
                    return startDate.AddDays(1);
                case IntervalTypes.Daily:
                    return startDate.AddDays((int)interval);
                case IntervalTypes.Weekly:
                    return startDate.AddDays((int)interval * 7);
                case IntervalTypes.Monthly:
                    return startDate.AddMonths((int)interval);
                case IntervalTypes.Yearly:
                    return startDate.AddYears((int)interval);
                case IntervalTypes.WeekDays:
                    return startDate.AddDays(7);
                default:
                    return startDate.AddDays(1);
            }

        }

        public static IEnumerable<DateTime> GenerateMessagesOccurrences(ScreenMessageModel message, DateTime? queryTimeFrom, DateTime? queryTimeTo, bool singleOcurrence)
        {
            // Query bounds that are missing fall back to the message's own validity range.
            var timeFrom = queryTimeFrom == null ? message.ValidFrom : queryTimeFrom;
            var timeTo = queryTimeTo == null ? message.ValidTo : queryTimeTo;

            var occurrenceStart = message.ValidFrom;

            Func<DateTime, DateTime> advanceByInterval = null;
            switch(message.IntervalType)
            {
                case IntervalTypes.Daily:
                    advanceByInterval = (dt) => dt.AddDays((double)message.Interval);
                    break;

                case IntervalTypes.Weekly:
                    advanceByInterval = (dt) => dt.AddDays((double)message.Interval * 7);
                    break;

                case IntervalTypes.Monthly:
                    if (message.WeekOfMonthMode)
                    {
                        advanceByInterval = (dt) => {
                            dt = dt.AddMonths(message.Interval.Value);
                            return FindWeekDayOfTheMonth(message.WeekOfMonthNumber, dt, message.ValidFrom.DayOfWeek);
                        };
                    }
                    else
                    {
                        advanceByInterval = (dt) => dt.AddMonths(message.Interval.Value);
                    }
                    break;

                case IntervalTypes.Yearly:
                    if (message.WeekOfMonthMode)
                    {
                        advanceByInterval = (dt) => {
                            dt = dt.AddYears(message.Interval.Value);
                            return FindWeekDayOfTheMonth(message.WeekOfMonthNumber,dt, message.ValidFrom.DayOfWeek);
                        };
                    }
                    else
                    {
                        advanceByInterval = (dt) => dt.AddYears(message.Interval.Value);
                    }
                    break;

                case IntervalTypes.WeekDays:
                    advanceByInterval = (dt) => {
                        do { 
                            dt = dt.AddDays(1); 
                        } while (message.WeekDaysValue != null && !IsInSchedule(message.WeekDays, dt.DayOfWeek) && dt.Year < DateTime.MaxValue.Year - 2);
                        return dt;
                    };
                    break;
            }

            // The end is ValidTo, else queryTimeTo, else one step from timeFrom plus a day minus a
            // minute. Example: daily interval 2 from day D 09:00 ends at D+3 08:59, which yields D
            // and D+2. If the result is null, the loop below yields nothing.
            DateTime? stopDate = message.ValidTo ?? (queryTimeTo != null ? queryTimeTo : (advanceByInterval != null ? advanceByInterval(timeFrom.Value).AddDays(1).AddMinutes(-1) : message.ValidTo));
            if(message.IntervalType == IntervalTypes.Single) // oneOccurrence
            {
                // Both bounds are inclusive here, while recurring occurrences must be strictly
                // before timeTo.
                if (message.ValidFrom >= timeFrom && (timeTo == null || message.ValidFrom <= timeTo))
                {
                    yield return message.ValidFrom;
                }
            }
            else // recurrent
            {
                if (message.IntervalType == IntervalTypes.WeekDays && timeFrom != null)
                {
                    var date = timeFrom.Value.Date > message.ValidFrom.Date ? timeFrom.Value.Date : message.ValidFrom.Date;
                    // Moves to the first selected weekday on or after the later of timeFrom and
                    // ValidFrom, but not past stopDate.
                    while (!IsInSchedule(message.WeekDays, date.DayOfWeek) && date <= stopDate)
                    {
                        date = date.AddDays(1);
                    }

                    // As in GenerateOccurrences, only hours and minutes of ValidFrom are carried
                    // over.
                    occurrenceStart = date.AddHours(message.ValidFrom.Hour).AddMinutes(message.ValidFrom.Minute);
                }

                while (occurrenceStart <= stopDate)
                {
                    // Exceptions are matched exactly against the occurrence's date and filtered
                    // here, because this step function does not skip them.
                    if (occurrenceStart >= timeFrom && (timeTo == null || occurrenceStart < timeTo) && !message.Exceptions.Contains(occurrenceStart.Date))
                    {
                        yield return occurrenceStart;
                        // With singleOcurrence set, only the first occurrence that passes the
                        // filter is yielded.
                        if (singleOcurrence)
                            break;
                    }

                    occurrenceStart = advanceByInterval(occurrenceStart);
                }
            }
        }
	}
}
