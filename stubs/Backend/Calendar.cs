// Stand-in for the organisation's web API: the calendar occurrences (GET events) and guestbook visits
// (GET guestbook) worked out from the stored schedules and event infos, by the rules the app's own
// schedule code follows on the device (DBUtils.GenerateOccurrences in DorveRex.Core).
using System.Text.Json.Nodes;

namespace Backend
{
    /// <summary>
    /// Works out occurrence times from schedule JSON objects and builds per-profile event and visit
    /// lists from a Store. Occurrences starts at the schedule's first occurrence, or for type 5 at
    /// the first scheduled weekday on or after the range start. It then steps by the interval type
    /// (days, weeks, months or years, optionally a weekday in a given week of the month, or the
    /// next scheduled weekday), skips excepted dates, and stops at ValidTo or the range end. Events
    /// reads a profile's schedules and event infos and copies each schedule's fields onto every
    /// occurrence. For each occurrence it joins the last info dated that day for confirmation,
    /// cancellation, remarks, users and task marks, then sorts by time. Visits keeps only visit
    /// schedules and replaces each user id with the carer's profile name or name, falling back to
    /// the id.
    /// </summary>
    static class Calendar
    {
        public static DateTime? Time(JsonObject o, string name) => DateTime.TryParse(Store.Str(o, name), null, System.Globalization.DateTimeStyles.RoundtripKind, out var t)
            ? new DateTime(t.Ticks, DateTimeKind.Unspecified) : null;

        static int? Int(JsonObject o, string name) => int.TryParse(Store.Str(o, name), out var i) ? i : null;

        static bool Flag(JsonObject o, string name) => Store.Str(o, name) == "true";

        // WeekDaysInterval: Monday is the lowest bit, Sunday the seventh.
        static bool IsInSchedule(int? weekDays, DayOfWeek day) => weekDays != null && (weekDays.Value & (1 << (((int)day + 6) % 7))) != 0;

        static DateTime FindWeekDayOfTheMonth(int? weekOfMonth, DateTime dt, DayOfWeek weekDay)
        {
            dt = dt.AddDays(1 - dt.Day);
            if (weekOfMonth == 5)
            {
                dt = dt.AddMonths(1).AddDays(-1);
                while (dt.DayOfWeek != weekDay)
                    dt = dt.AddDays(-1);
                return dt;
            }
            while (dt.DayOfWeek != weekDay)
                dt = dt.AddDays(1);
            return dt.AddDays(7 * ((weekOfMonth ?? 1) - 1));
        }

        /// <summary>
        /// The occurrence times of one schedule from timeFrom up to timeTo: the first occurrence, then
        /// steps of the interval type, skipping excepted days, until ValidTo.
        /// </summary>
        public static IEnumerable<DateTime> Occurrences(JsonObject s, DateTime timeFrom, DateTime timeTo)
        {
            if (Time(s, "FirstOccurrence") is not DateTime first)
                yield break;
            var validTo = Time(s, "ValidTo");
            var stop = validTo < timeTo ? validTo.Value : timeTo;
            var type = Int(s, "IntervalTypeValue") ?? 0;
            var interval = Int(s, "Interval") ?? 1;
            var weekDays = Int(s, "WeekDaysValue");
            var weekOfMonth = Int(s, "WeekOfMonthNumberValue");
            var exceptions = (Store.Prop(s, "Exceptions") as JsonArray ?? new JsonArray()).OfType<JsonValue>()
                .Select(e => DateTime.TryParse(Store.Text(e), out var d) ? d.Date : DateTime.MinValue).ToHashSet();
            if (type == 0)
            {
                if (first >= timeFrom && first <= timeTo)
                    yield return first;
                yield break;
            }
            var start = first;
            if (type == 5)
            {
                var date = timeFrom.Date > first ? timeFrom.Date : first.Date;
                while (!IsInSchedule(weekDays, date.DayOfWeek) && date <= stop)
                    date = date.AddDays(1);
                start = date.AddHours(first.Hour).AddMinutes(first.Minute);
            }
            Func<DateTime, DateTime> step = type switch
            {
                1 => dt => dt.AddDays(interval),
                2 => dt => dt.AddDays(interval * 7),
                3 when Flag(s, "WeekOfMonthMode") => dt => FindWeekDayOfTheMonth(weekOfMonth, dt.AddMonths(interval), first.DayOfWeek),
                3 => dt => dt.AddMonths(interval),
                4 when Flag(s, "WeekOfMonthMode") => dt => FindWeekDayOfTheMonth(weekOfMonth, dt.AddYears(interval), first.DayOfWeek),
                4 => dt => dt.AddYears(interval),
                _ when weekDays > 0 => dt =>
                {
                    do dt = dt.AddDays(1); while (!IsInSchedule(weekDays, dt.DayOfWeek));
                    return dt;
                },
                _ => dt => dt
            };
            while (start < stop)
            {
                if (start >= timeFrom)
                    yield return start;
                var next = start;
                do next = step(next); while (exceptions.Contains(next.Date) && next != start);
                if (next == start)
                    break;
                start = next;
            }
        }

        /// <summary>
        /// The occurrences of the profile's schedules in [timeFrom, timeTo), each with the status its
        /// event info of that day gives, in time order.
        /// </summary>
        public static List<JsonObject> Events(Store store, string profile, DateTime timeFrom, DateTime timeTo, bool visitsOnly = false)
        {
            var infos = store.Query("profileeventinfos", profile).Select(i => i.Body).ToList();
            var events = new List<JsonObject>();
            foreach (var s in store.Query("eventschedules", profile).Select(i => i.Body).Where(s => !visitsOnly || Flag(s, "IsVisit")))
            {
                var id = Store.Str(s, "Id");
                var link = (Store.Prop(s, "ProfileEventSchedules") as JsonArray ?? new JsonArray()).OfType<JsonObject>()
                    .FirstOrDefault(p => string.Equals(Store.Str(p, "ProfileId"), profile, StringComparison.OrdinalIgnoreCase));
                var first = Time(s, "FirstOccurrence");
                var leave = Time(s, "LeaveTime");
                foreach (var time in Occurrences(s, timeFrom, timeTo).Where(t => t < timeTo))
                {
                    var e = new JsonObject();
                    foreach (var name in new[] { "Title", "Description", "Color", "EventImageId", "EventSoundId", "InfoCardId", "CarerId", "CarerPositionId" })
                        e[name] = Store.Prop(s, name)?.DeepClone();
                    // The contract's flags and numbers (EventContract), false and 0 when the schedule leaves one out.
                    e["EventTypeValue"] = Store.Prop(s, "EventTypeValue")?.DeepClone() ?? 0;
                    foreach (var name in new[] { "AutoShowInfoCard", "FullDay", "GroupingEvent", "ServiceEvent", "IsVisit", "ProfileEvent", "ConfirmationRequired", "HideTime",
                        "HideOnCalendar", "DisableModification", "Readonly", "Special", "JournalEntryRequiredOnDone", "AssistanceNeeded", "SpecialAssistanceNeeded" })
                        e[name] = Flag(s, name);
                    e["EventScheduleId"] = Store.IdNode(id);
                    e["ProfileEventScheduleId"] = Store.Prop(link, "Id")?.DeepClone();
                    e["EventAction"] = Store.Prop(s, "ActionValue")?.DeepClone() ?? 0;
                    e["OrganizationEvent"] = Flag(s, "IsOrganizationEvent");
                    e["Time"] = time;
                    e["LeaveTime"] = leave != null && leave != first ? time + (leave.Value - first.Value) : null;
                    e["HasTasks"] = (Store.Prop(s, "Tasks") as JsonArray)?.Count > 0;
                    var info = infos.LastOrDefault(i => string.Equals(Store.Str(i, "EventScheduleId"), id, StringComparison.OrdinalIgnoreCase)
                        && (Time(i, "EventDate") ?? Time(i, "EventTime"))?.Date == time.Date);
                    // The schedule's tasks, each as the occurrence's event info marks it (the app reads HasTasks from these).
                    var marks = (Store.Prop(info, "EventInfoTasks") as JsonArray ?? new JsonArray()).OfType<JsonObject>().ToList();
                    e["Tasks"] = new JsonArray((Store.Prop(s, "Tasks") as JsonArray ?? new JsonArray()).OfType<JsonObject>().Select(t =>
                    {
                        var mark = marks.FirstOrDefault(m => string.Equals(Store.Str(m, "EventScheduleTaskId"), Store.Str(t, "Id"), StringComparison.OrdinalIgnoreCase));
                        return (JsonNode)new JsonObject
                        {
                            ["EventInfoId"] = Store.IdNode(Store.Str(info, "Id") ?? Guid.Empty.ToString()), ["EventScheduleTaskId"] = Store.IdNode(Store.Str(t, "Id")),
                            ["Title"] = Store.Str(t, "Title"), ["SortOrder"] = Store.Prop(t, "SortOrder")?.DeepClone() ?? 0, ["InfoCardId"] = Store.Prop(t, "InfoCardId")?.DeepClone(),
                            ["Done"] = Store.Str(mark, "Done") == "true", ["Checked"] = Store.Str(mark, "Checked") == "true"
                        };
                    }).ToArray());
                    e["Confirmed"] = Store.Prop(info, "ConfirmedAt")?.DeepClone();
                    e["Cancelled"] = Store.Prop(info, "CancelledAt")?.DeepClone();
                    e["Remarks"] = Store.Prop(info, "Remarks")?.DeepClone();
                    e["Users"] = Store.Prop(info, "Users")?.DeepClone();
                    events.Add(e);
                }
            }
            return events.OrderBy(e => (DateTime)e["Time"]).ToList();
        }

        /// <summary>
        /// The profile's visits in [timeFrom, timeTo) as the guestbook reads them: the guests by name.
        /// </summary>
        public static JsonArray Visits(Store store, string profile, DateTime timeFrom, DateTime timeTo)
        {
            string Name(string user) => Store.Str(store.Get("profiles/carers", user, profile)?.Body, "ProfileName") is { Length: > 0 } n ? n
                : Store.Str(store.Get("profiles/carers", user, profile)?.Body, "Name") ?? user;
            return new JsonArray(Events(store, profile, timeFrom, timeTo, true).Select(e => (JsonNode)new JsonObject
            {
                ["EventScheduleId"] = e["EventScheduleId"]?.DeepClone(), ["ProfileEventScheduleId"] = e["ProfileEventScheduleId"]?.DeepClone(),
                ["Time"] = e["Time"]?.DeepClone(), ["LeaveTime"] = e["LeaveTime"]?.DeepClone(), ["Confirmed"] = e["Confirmed"] != null,
                ["Remarks"] = e["Remarks"]?.DeepClone(), ["EventTitle"] = e["Title"]?.DeepClone(),
                ["Users"] = e["Users"] is JsonArray users ? new JsonArray(users.OfType<JsonValue>().Select(u => (JsonNode)Name(Store.Text(u))).ToArray()) : null
            }).ToArray());
        }
    }
}
