/*
 * Builds the calendar of events between two times by expanding stored event schedules into dated
 * occurrences and then merging in per-occurrence records from EventInfoModel. GetEvents runs the
 * work inside Task.Run and passes a lambda to FromEachProfile. For a given profile id, the lambda
 * queries matching schedules and loads their tasks, exception dates, tags and carer name. It then
 * creates one EventModel per eligible day, keyed by schedule id and date. Info rows either stamp
 * confirmation and cancellation onto the generated occurrence with the same key or add an
 * occurrence that generation did not produce, and each result is paired with its profile id.
 */
using System.Threading.Tasks;
using System;
using SQLite;
using DorveRex.Core.LocalModel;
using Newtonsoft.Json;
using JaltaLin.Contracts;
using System.Linq;
using Newtonsoft.Json.Linq;
using Cyvimex.Common;
using System.Collections.Generic;
using Cyvimex.Common.Video.Interfaces;
using System.Linq.Expressions;
using Xamarin.Essentials;
using System.Runtime.CompilerServices;
using Cyvimex.Common.Video;

namespace DorveRex.Core
{
    public partial class LocalDBService : MultiProfileService, IDBUserService, IDBGlobalService, IDBVideoSignallingService,
                                IDBSingleProfileService, IDBMultiProfileService
    {
        #region ProfileEvent Getters
        /// <summary>
        /// timeFrom is inclusive and timeTo exclusive for both generated occurrences and info rows.
        /// The Kind of both arguments is ignored, because the code rebuilds them from their raw
        /// ticks as Utc for the SQL parameters and as Local for the occurrence comparison.
        /// </summary>
        public Task<List<WithProfileId<EventModel>>> GetEvents(DateTime timeFrom, DateTime timeTo)
        {
            // All database access below is synchronous; Task.Run moves it off the calling thread,
            // and the returned task carries FromEachProfile's result.
            return Task.Run(() =>
            {
                // The lambda receives a profile id pId and returns that profile's events wrapped
                // with pId; every query below filters on it.
                return FromEachProfile(pId =>
                {
                    // Selects non-deleted schedules linked to pId through
                    // ProfileEventScheduleModel whose first occurrence is before timeTo and whose
                    // ValidTo is unset or after timeFrom, so any schedule overlapping the window
                    // qualifies. The parameters keep the arguments' ticks and only relabel Kind as
                    // Utc, so no time-zone conversion happens here.
                    var allSchedules = dbService.Query<EventScheduleModelEx>(
                                    "select E.*, PE.Id as ProfileEventScheduleId from EventScheduleModel E inner join ProfileEventScheduleModel PE " +
                                        " on E.Id = PE.EventScheduleId where PE.ProfileId = ? and E.FirstOccurrenceDB < ? " +
                                        "and (E.ValidToDB IS NULL or E.ValidToDB > ?) and E.Deleted = 0",
                                        pId,
                                        new DateTime(timeTo.Ticks, DateTimeKind.Utc),
                                        new DateTime(timeFrom.Ticks, DateTimeKind.Utc));

                    // Each schedule gets its own queries for tasks, exception dates, tags and
                    // carer name, so the work grows with the number of schedules returned.
                    foreach (var item in allSchedules)
                    {
                        // Tasks are ordered by SortOrder; in this method they only feed the
                        // HasTasks flag of generated events.
                        item.Tasks = dbService.Table<EventScheduleTaskModel>().Where(e => e.EventScheduleId == item.Id)
                                        .OrderBy(e => e.SortOrder).ToList();
                        // Exception values are read with .Value, which throws if a stored
                        // exception row has a null DateTime.
                        item.Exceptions = dbService.Table<EventScheduleExceptionModel>()
                                        .Where(e => e.EventScheduleId == item.Id).Select(e => e.DateTime.Value).ToList();
                        item.Tags = dbService.Table<EventScheduleTagModel>().Where(e => e.EventScheduleId == item.Id)
                                        .Select(e => e.TagId).ToList();
                        // A named carer takes precedence over a carer position; if CarerId is set
                        // but no carer row matches, the name becomes null without falling back to
                        // the position.
                        item.AssistanceCarer = item.CarerId != null ? dbService.Table<CarerModel>().FirstOrDefault(p => item.CarerId == p.Id)?.Name
                                                : (item.CarerPositionId != null ? dbService.Table<CarerPositionModel>().FirstOrDefault(p => item.CarerPositionId == p.Id)?.Name : null);
                    }

                    // Expands each schedule into at most one occurrence per calendar day of the
                    // window and orders them all by time. It then keys them by schedule id and
                    // occurrence date; ToDictionary throws ArgumentException if two occurrences
                    // share both schedule and date.
                    var allEvents = allSchedules.SelectMany(s =>
                          {
                              // Works on a copy, so the removals below leave s.Exceptions
                              // unchanged for later checks.
                              var daysInvalid = (s.Exceptions != null && s.Exceptions.Count > 0) ? s.Exceptions.ToList() : new List<DateTime>();

                              // An exception stored at exactly the first or last occurrence
                              // instant is dropped from the local list, so it cannot suppress that
                              // day. DateTime equality compares ticks only, and List.Remove
                              // removes just one matching entry per call.
                              daysInvalid.Remove(new DateTime(s.FirstOccurrenceUTC.Ticks, DateTimeKind.Utc));
                              daysInvalid.Remove(new DateTime(s.LastOccurrenceUTC.Ticks, DateTimeKind.Utc));

                              // Candidate days run from timeFrom's date to timeTo's date
                              // inclusive. For example, timeFrom 3 March 10:00 and timeTo 5 March
                              // 08:00 give (5-3)+1 = 3 days: 3, 4 and 5 March. If timeTo's date is
                              // one day before timeFrom's, the count is zero and nothing is
                              // produced; an earlier date gives a negative count, which makes
                              // Enumerable.Range throw.
                              var firstDayUTC = timeFrom.Date;
                              var lastDayUTC = timeTo.Date;

                              // A day survives when no exception falls on its date and it lies
                              // between the schedule's first and last occurrence converted to
                              // local time.
                              return Enumerable.Range(0, (lastDayUTC - firstDayUTC).Days + 1)
                                               .Select(d => firstDayUTC.AddDays(d))
                                               .Where(day => daysInvalid.Count(d => d.Date == day) == 0 &&
                                                                    s.FirstOccurrenceUTC.ToLocalTime() <= day &&
                                                             (s.LastOccurrenceUTC.ToLocalTime() >= day))
                                               .Select(day =>
                                               {
                                                   // TimeIn24H supplies the concrete occurrence time
                                                   // for that day; the day list is only a coarse
                                                   // filter, so the exact time is rechecked against the
                                                   // window next.
                                                   var occurence = s.TimeIn24H(day);

                                                   // Occurrences outside the window become null and are
                                                   // filtered out before flattening. In the example
                                                   // above, a 09:00 occurrence on 3 March or on 5 March
                                                   // yields nothing.
                                                   return occurence >= new DateTime(timeFrom.Ticks, DateTimeKind.Local) &&
                                                          occurence < new DateTime(timeTo.Ticks, DateTimeKind.Local)
                                                      ? new List<EventModel>{new EventModel
                                                        {
                                                            // Confirmed and Cancelled start null and
                                                            // ProfileEventScheduleId is always null here;
                                                            // confirmation state comes only from matching
                                                            // EventInfoModel rows later. LeaveTime combines the
                                                            // occurrence's date with the schedule's leave time
                                                            // of day, and is null when it equals
                                                            // FirstOccurrence.
                                                            Time          = occurence,
                                                            Title         = s.Title,
                                                            EventImageId  = s.EventImageId,
                                                            Color         = s.Color,
                                                            InfoCardId    = s.InfoCardId,
                                                            AutoShowInfoCard = s.AutoShowInfoCard,
                                                            EventAction = (EventActions)s.Action,
                                                            GroupingEvent = s.GroupingEvent,
                                                            ServiceEvent  = false,
                                                            IsVisit = s.IsVisit,
                                                            EventScheduleId = s.Id,
                                                            ProfileEventScheduleId = null,
                                                            CarerId = s.CarerId,
                                                            CarerPositionId = s.CarerPositionId,

                                                            LeaveTime = (s.LeaveTime != null && s.LeaveTime != s.FirstOccurrence) ? occurence.Date + s.LeaveTime.Value.TimeOfDay : (DateTime?)null,

                                                            FullDay      = s.FullDay,
                                                            ConfirmationRequired = s.ConfirmationRequired,
                                                            HideTime = s.HideTime,
                                                            HideOnCalendar = s.HideOnCalendar,
                                                            DisableModification = s.DisableModification,
                                                            EventTypeValue = s.EventTypeValue,
                                                            Description   = s.Description,
                                                            EventSoundId  = s.EventSoundId,
                                                            Confirmed     = null,
                                                            Cancelled     = null,
                                                            Readonly      = s.Readonly,
                                                            Special       = s.Special,
                                                            JournalEntryRequiredOnDone = s.JournalEntryRequiredOnDone,
                                                            OrganizationEvent = s.IsOrganizationEvent,
                                                            HasTasks = s.Tasks?.Any() == true,
                                                            ProfileEvent = s.ProfileEvent,
                                                            CarerPositionName = s.CarerPositionId != null ? s.AssistanceCarer : null,
                                                            CarerName = s.CarerId != null ? s.AssistanceCarer : null
                                                        }} : null;
                                               })
                                               .Where(o => o != null)
                                               .SelectMany(o => o);
                          })
                    .OrderBy(s => s.Time)
                    .ToList()
                    .ToDictionary(e => new Pair<Guid, DateTime>(e.EventScheduleId, e.Time.Date));


                    // Loads this profile's per-occurrence records with EventTimeDB in the same
                    // half-open window, again with ticks relabelled as Utc.
                    var infoEvents = dbService.Query<EventInfoModel>(@"Select EI.* from EventInfoModel EI where Ei.ProfileId == ? 
                    and EventTimeDB < ?
                    and ei.EventTimeDB >= ?",
                                                                           pId,
                                                                           new DateTime(timeTo.Ticks, DateTimeKind.Utc),
                                                                           new DateTime(timeFrom.Ticks, DateTimeKind.Utc));
                    // Lookup cache seeded with the schedules already loaded and enriched, so info
                    // rows for them need no further queries.
                    var dbSchedules = allSchedules.ToDictionary<EventScheduleModelEx, Guid, EventScheduleModel>(p => p.Id, p => p);
                    foreach (var eventInfo in infoEvents)
                    {
                        EventScheduleModel schedule = null;
                        if (dbSchedules.ContainsKey(eventInfo.EventScheduleId))
                        {
                            schedule = dbSchedules[eventInfo.EventScheduleId];
                        }
                        else
                        {
                            // Schedules not among the first query's results are fetched by id
                            // through GetEventScheduleDetails and enriched with the same child
                            // data as above.
                            schedule = GetEventScheduleDetails(eventInfo.EventScheduleId);
                            if (schedule != null)
                            {
                                schedule.Exceptions = dbService.Table<EventScheduleExceptionModel>()
                                                            .Where(e => e.EventScheduleId == schedule.Id).Select(e => e.DateTime.Value).ToList();
                                schedule.Tags = dbService.Table<EventScheduleTagModel>().Where(e => e.EventScheduleId == schedule.Id)
                                                            .Select(e => e.TagId).ToList();
                                schedule.Tasks = dbService.Table<EventScheduleTaskModel>().Where(e => e.EventScheduleId == schedule.Id)
                                                            .OrderBy(e => e.SortOrder).ToList();
                                schedule.AssistanceCarer = schedule.CarerId != null ? dbService.Table<CarerModel>().FirstOrDefault(p => schedule.CarerId == p.Id)?.Name
                                                : (schedule.CarerPositionId != null ? dbService.Table<CarerPositionModel>().FirstOrDefault(p => schedule.CarerPositionId == p.Id)?.Name : null);
                                // Only found schedules are cached; a null result is not stored, so
                                // later info rows for the same missing schedule call
                                // GetEventScheduleDetails again.
                                dbSchedules.Add(eventInfo.EventScheduleId, schedule);
                            }
                        }

                        // An info row is ignored when its schedule cannot be found, when its date
                        // is an exception date, when it falls before the schedule's first
                        // occurrence date, or when it is at or after ValidTo. Unlike generation,
                        // this check does not excuse exceptions that equal the first or last
                        // occurrence.
                        if (schedule != null && schedule.Exceptions?.Contains(eventInfo.EventTime.Date) != true &&
                            eventInfo.EventTime.Date >= schedule.FirstOccurrence.Date && (schedule.ValidTo == null || eventInfo.EventTime < schedule.ValidTo))
                        {
                            // The key matches the generated occurrence on the same calendar date,
                            // ignoring the info row's time of day.
                            var key = new Pair<Guid, DateTime>(eventInfo.EventScheduleId, eventInfo.EventTime.Date);
                            if (allEvents.ContainsKey(key))
                            {
                                // An existing generated occurrence takes only the confirmation and
                                // cancellation stamps; all its other fields stay as generated.
                                allEvents[key].Confirmed = eventInfo.ConfirmedAt;
                                allEvents[key].Cancelled = eventInfo.CancelledAt;
                            }
                            else
                            {
                                // Info rows with no generated counterpart become standalone
                                // events, with the schedule's time of day added to EventTime. For
                                // example, an EventTime of 4 March 00:00 and a FirstOccurrence at
                                // 09:30 give 4 March 09:30. These events also set
                                // AssistanceNeeded, which generated ones leave at its default.
                                allEvents.Add(key, new EventModel
                                {
                                    Time = schedule != null ? eventInfo.EventTime + schedule.FirstOccurrence.TimeOfDay : eventInfo.EventTime,
                                    Title = schedule != null ? schedule.Title : "",
                                    AssistanceNeeded = schedule != null ? schedule.AssistanceNeeded : false,
                                    EventImageId = schedule?.EventImageId,
                                    Color = schedule?.Color,
                                    InfoCardId = schedule?.InfoCardId,
                                    AutoShowInfoCard = schedule != null ? schedule.AutoShowInfoCard : false,
                                    EventAction = schedule != null ? (EventActions)schedule.Action : default(EventActions),
                                    GroupingEvent = schedule != null ? schedule.GroupingEvent : false,
                                    ServiceEvent = false,
                                    IsVisit = schedule != null ? schedule.IsVisit : false,
                                    EventScheduleId = eventInfo.EventScheduleId,
                                    ProfileEventScheduleId = null,
                                    CarerId = schedule?.CarerId,
                                    CarerPositionId = schedule?.CarerPositionId,

                                    LeaveTime = (schedule?.LeaveTime != null && schedule.LeaveTime != schedule.FirstOccurrence) ? eventInfo.EventTime.Date + schedule.LeaveTime.Value.TimeOfDay : (DateTime?)null,

                                    FullDay = schedule != null ? schedule.FullDay : false,
                                    ConfirmationRequired = schedule != null ? schedule.ConfirmationRequired : false,
                                    HideTime = schedule != null ? schedule.HideTime : false,
                                    HideOnCalendar = schedule != null ? schedule.HideOnCalendar : false,
                                    DisableModification = schedule != null ? schedule.DisableModification : false,
                                    EventTypeValue = schedule?.EventTypeValue ?? 0,
                                    Description = schedule != null ? schedule.Description : "",
                                    EventSoundId = schedule?.EventSoundId,
                                    Confirmed = eventInfo.ConfirmedAt,
                                    Cancelled = eventInfo.CancelledAt,
                                    Readonly = schedule != null ? schedule.Readonly : false,
                                    Special = schedule != null ? schedule.Special : false,
                                    JournalEntryRequiredOnDone = schedule != null ? schedule.JournalEntryRequiredOnDone : false,
                                    OrganizationEvent = schedule != null ? schedule.IsOrganizationEvent : false,
                                    HasTasks = schedule?.Tasks?.Any() == true,
                                    ProfileEvent = schedule.ProfileEvent,
                                    CarerPositionName = schedule?.CarerPositionId != null ? schedule?.AssistanceCarer : null,
                                    CarerName = schedule?.CarerId != null ? schedule?.AssistanceCarer : null
                                });
                            }
                        }
                    }
                    // Each event, whether generated or added from an info row, is paired with pId
                    // for the combined result.
                    return allEvents.Values.Select(e => WithProfileId.New(pId, e));
                });
            });
        }
        #endregion //ProfileEvent Getters
    }
}
