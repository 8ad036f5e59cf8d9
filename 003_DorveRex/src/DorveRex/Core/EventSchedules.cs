using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DorveRex.Core.LocalModel;
using JaltaLin.Contracts;

namespace DorveRex.Core
{
    /// <summary>
    /// Saves a profile's event schedule, splitting a series when only part of it is edited.
    /// </summary>
    public class EventSchedules
    {
        readonly IDBSingleProfileService dbService;

        public EventSchedules(IDBSingleProfileService dbService)
        {
            this.dbService = dbService;
        }

        public Task InsertEventSchedule(EventScheduleSegment segment)
        {
            return dbService.InsertEventSchedule(segment);
        }

        /// <summary>
        /// Without fromDate the whole series takes the edit. With fromDate and includeFuture the
        /// stored series ends before the occurrence (before today with saveToday) and the edited
        /// segment carries on from there; without includeFuture the series skips the occurrence and
        /// the edited segment becomes a single event on newOccurrenceDate.
        /// </summary>
        public async Task UpdateEventScheduleOccurrence(EventScheduleSegment segment, DateTime occurrenceDate, DateTime newOccurrenceDate, bool fromDate, bool includeFuture, bool saveToday)
        {
            var series = fromDate ? await dbService.GetEventScheduleSeriesByEventScheduleId(segment.Id) : null;
            var original = series?.Segments?.FirstOrDefault(s => s.Id == segment.Id);
            var splitDate = (saveToday ? DateTime.Today : occurrenceDate).Date;
            if (original == null || (includeFuture && splitDate <= original.FirstOccurrence.Date))
            {
                await dbService.UpdateEventSchedule(segment);
                return;
            }

            var time = segment.FirstOccurrence.TimeOfDay;
            if (includeFuture)
            {
                segment.ValidTo = original.ValidTo;
                original.ValidTo = splitDate;
                segment.FirstOccurrence = (saveToday ? splitDate : newOccurrenceDate.Date).Add(time);
            }
            else
            {
                original.Exceptions = original.Exceptions ?? new List<DateTime>();
                original.Exceptions.Add(occurrenceDate.Date);
                segment.IntervalType = IntervalTypes.Single;
                segment.Interval = null;
                segment.WeekDays = null;
                segment.Exceptions = null;
                segment.FirstOccurrence = newOccurrenceDate.Date.Add(time);
                segment.ValidTo = newOccurrenceDate.Date.AddDays(1);
            }
            original.Modified = true;

            segment.Id = Guid.NewGuid();
            segment.Modified = true;
            segment.ProfileEventSchedules?.ForEach(p => { p.Id = Guid.NewGuid(); p.EventScheduleId = segment.Id; });
            segment.Tasks?.ForEach(t => { t.Id = Guid.NewGuid(); t.EventScheduleId = segment.Id; });
            segment.EventScheduleMasterId = series.EventScheduleMasterId;

            series.Segments = series.Segments.Where(s => s.Id != original.Id).Concat(new EventScheduleModel[] { original, segment })
                .OrderBy(s => s.FirstOccurrence).ToList();
            series.EventInfos = series.EventInfos ?? new List<EventInfoModel>();
            series.Modified = true;
            await dbService.UpdateEventSchedule(series);
        }
    }
}
