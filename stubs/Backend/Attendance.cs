// Stand-in for the organisation's web API: attendance (WebAPIService's WorkTimer calls). The organisation posts its
// units (POST locations: Id, Name, ParentLocationId) and its profiles' planned presences (POST presences?profileId=P,
// a PresenceContract that repeats as an event schedule does); GET attendance works out a day's records from them and
// keeps each record with what the app puts on it (PUT inout).
using System.Text.Json.Nodes;

namespace Backend
{
    partial class Api
    {
        // The attendance tabs by the type the app asks for: 0 coming, 1 arrived, 2 not coming, 3 leaving, 4 left.
        static readonly Func<JsonObject, bool>[] tabs =
        {
            r => !Has(r, "Arrival") && !Has(r, "NotComingTimestamp"), r => Has(r, "Arrival"),
            r => !Has(r, "Arrival") && Has(r, "NotComingTimestamp"), r => Has(r, "Arrival") && !Has(r, "Leaving"), r => Has(r, "Leaving")
        };

        static bool Has(JsonObject o, string name) => Store.Str(o, name) != null;

        IResult Attendance(Req x)
        {
            switch (x.Method + " " + x.Key)
            {
                case "GET inout" when x.Id == null:
                    return J(Store.Arr(S.Query("locations", null)));
                case "PUT inout" when x.Id != null:
                    // A record that no presence gives any more (its presence deleted since the list was read) is refused.
                    if (S.Get("inout", x.Id) is not Item record || S.Get("presences", Store.Str(record.Body, "PresenceId")) is not Item presence || presence.Deleted)
                        return Error("ItemDoesNotExist", 404);
                    var sent = x.Body;
                    foreach (var planned in new[] { "PresenceId", "ProfileId", "LocationId", "Date", "PlannedArrival", "PlannedLeaving" })
                        sent.Remove(planned);
                    (sent["LastModifiedAt"], sent["LastModifiedById"], sent["LastModifiedByName"]) = (DateTime.Now, x.Me, x.Account?.DisplayName);
                    return J(S.Upsert("inout", x.Id, sent, null, x.Me).Body);
                case "GET attendance":
                    var day = When(x["checkingDateTime"]).Date;
                    var records = DayRecords(x, day).Where(r => x["locationId"] == null || Eq(Store.Str(r, "LocationId"), x["locationId"])).ToList();
                    var type = int.TryParse(x["type"], out var t) && t > 0 && t < tabs.Length ? t : 0;
                    return J(new JsonObject
                    {
                        ["ArrivingCount"] = records.Count(tabs[0]), ["ArrivedCount"] = records.Count(tabs[1]), ["NotComingCount"] = records.Count(tabs[2]),
                        ["LeavingCount"] = records.Count(tabs[3]), ["LeftCount"] = records.Count(tabs[4]),
                        ["RecordGroups"] = new JsonArray(records.Where(tabs[type]).Select(r => (JsonNode)r.DeepClone()).ToArray())
                    });
            }
            return null;
        }

        /// <summary>
        /// The day's records: one for each presence that falls on the day, made the first time it is read.
        /// </summary>
        IEnumerable<JsonObject> DayRecords(Req x, DateTime day)
        {
            foreach (var p in S.Query("presences", null))
            {
                var schedule = new JsonObject
                {
                    ["FirstOccurrence"] = Store.Str(p.Body, "Start"), ["ValidTo"] = Store.Str(p.Body, "RepetitionEnd"), ["IntervalTypeValue"] = Store.Str(p.Body, "Type"),
                    ["Interval"] = Store.Str(p.Body, "Interval"), ["WeekDaysValue"] = Store.Str(p.Body, "WeekDays"), ["WeekOfMonthNumberValue"] = Store.Str(p.Body, "WeekOfMonth")
                };
                foreach (var arrival in Calendar.Occurrences(schedule, day, day.AddDays(1)))
                {
                    var record = S.Query("inout", null).FirstOrDefault(i => Eq(Store.Str(i.Body, "PresenceId"), p.Id) && When(Store.Str(i.Body, "Date")) == day);
                    if (record == null)
                    {
                        var profile = S.Get("profiles", Store.Str(p.Body, "ProfileId"))?.Body;
                        record = S.Upsert("inout", null, new JsonObject
                        {
                            ["PresenceId"] = Store.IdNode(p.Id), ["ProfileId"] = Store.Prop(p.Body, "ProfileId")?.DeepClone(), ["ProfileShortName"] = Store.Str(profile, "ShortName"),
                            ["HasImage"] = Store.Str(profile, "HasImage") == "true", ["LocationId"] = Store.Prop(p.Body, "LocationId")?.DeepClone(),
                            ["LocationName"] = Store.Str(S.Get("locations", Store.Str(p.Body, "LocationId"))?.Body, "Name"), ["Remarks"] = Store.Str(p.Body, "Remarks"),
                            ["Date"] = day, ["PlannedArrival"] = arrival, ["PlannedLeaving"] = day + When(Store.Str(p.Body, "End")).TimeOfDay, ["PresenceAccess"] = true
                        }, null, x.Me);
                    }
                    yield return record.Body;
                }
            }
        }
    }
}
