// Stand-in for the organisation's web API: to-do tasks. The organisation posts a task with its occurrence
// (POST todoTask, a ToDoTaskWithInfoContract: the task's fields and ToDoTaskInfo with its profiles and users);
// the app lists them with its filters (GET todoTask/withAssignment) and marks an occurrence done or not done,
// with a journal entry when the task asks for one (GET and PUT ToDoTaskInfo).
using System.Text.Json.Nodes;

namespace Backend
{
    partial class Api
    {
        static DateTime? At(JsonObject o, string name) => DateTime.TryParse(Store.Str(o, name), out var t) ? t : null;

        IResult ToDo(Req x)
        {
            var body = x.Body;
            switch (x.Method + " " + x.Key)
            {
                case "POST todotask":
                case "PUT todotask" when x.Id != null:
                    var info = Store.Prop(body, "ToDoTaskInfo") as JsonObject ?? new JsonObject();
                    body.Remove("ToDoTaskInfo");
                    var known = S.Get("todotask", x.Id ?? Store.Str(body, "Id"));
                    if (known == null)
                        (body["CreatedAtUtc"], body["CreatedByOrganizationUserId"], body["CreatedByOrganizationUser"]) = (DateTime.UtcNow, x.Me, x.Account?.DisplayName);
                    else
                        (body["LastModifiedAtUtc"], body["LastModfiedByOrganizationUserId"], body["LastModfiedByOrganizationUser"]) = (DateTime.UtcNow, x.Me, x.Account?.DisplayName);
                    var task = S.Upsert("todotask", x.Id, (JsonObject)body.DeepClone(), null, x.Me);
                    info = (JsonObject)info.DeepClone();
                    (info["ToDoTaskId"], info["ToDoTaskDueDate"]) = (Store.IdNode(task.Id), Store.Prop(task.Body, "DueDate")?.DeepClone());
                    S.Upsert("todotaskinfo", OccurrenceOf(task.Id)?.Id, info, null, x.Me);
                    return J(task.Body);
                case "GET todotask/withassignment":
                    var f = x["filters"] is string filters ? JsonNode.Parse(filters) as JsonObject : new JsonObject();
                    bool On(string name) => Store.Str(f, name) == "true";
                    var user = Store.Str(f, "AssignedToUser");
                    var units = (Store.Prop(f, "UnitIds") as JsonArray)?.Select(u => u?.ToString()).ToList();
                    var tasks = S.Query("todotask", null).Select(i => WithAssignment(i)).Where(t =>
                        (user == null || (Store.Prop(t, "Users") as JsonArray).OfType<JsonObject>().Any(u => Eq(Store.Str(u, "OrganizationUserId"), user) || Eq(Store.Str(u, "UserPositionId"), user)))
                        && (!On("ImportantOnly") || Store.Str(t, "Important") == "true") && (!On("Regular") || Store.Str(t, "Important") != "true")
                        && (!On("NotDoneOnly") || !Has(t, "ConfirmedAt")) && (units == null || units.Count == 0 || units.Any(u => Eq(u, Store.Str(t, "UnitId"))))
                        && (x["profileId"] == null || (Store.Prop(t, "ProfileAssignment") as JsonArray).OfType<JsonObject>().Any(p => Eq(Store.Str(p, "Id"), x["profileId"]))));
                    // ToDoTasksSortOrder: newest created first, oldest created first, latest due first, earliest due first.
                    tasks = Store.Str(f, "SortOrder") switch
                    {
                        "1" => tasks.OrderBy(t => At(t, "CreatedAtUtc")), "2" => tasks.OrderByDescending(t => At(t, "DueDate")),
                        "3" => tasks.OrderBy(t => At(t, "DueDate")), _ => tasks.OrderByDescending(t => At(t, "CreatedAtUtc"))
                    };
                    var size = int.TryParse(Store.Str(f, "PageSize"), out var s) && s > 0 ? s : int.MaxValue;
                    var page = int.TryParse(Store.Str(f, "PageNumber"), out var n) ? n : 0;
                    return J(new JsonArray(tasks.Skip(page * size).Take(size).Select(t => { t.Remove("Users"); return (JsonNode)t; }).ToArray()));
                case "GET todotaskinfo":
                    return S.Get("todotaskinfo", x["taskInfoId"]) is Item held && !held.Deleted ? J(held.Body) : Error("ItemDoesNotExist", 404);
                case "PUT todotaskinfo":
                    if (S.Get("todotaskinfo", x["taskInfoId"]) is not Item occurrence || occurrence.Deleted)
                        return Error("ItemDoesNotExist", 404);
                    // Done by the user who marks it; the journal entry sent with the change is kept on the occurrence.
                    var done = Has(body, "ConfirmedAt");
                    (body["ConfirmedByOrganizationUserId"], body["ConfirmedByOrganizationUser"]) = (done ? x.Me : null, done ? x.Account?.DisplayName : null);
                    return J(S.Upsert("todotaskinfo", occurrence.Id, body, null, x.Me).Body);
            }
            return null;
        }

        Item OccurrenceOf(string taskId) => S.Query("todotaskinfo", null).LastOrDefault(i => Eq(Store.Str(i.Body, "ToDoTaskId"), taskId));

        /// <summary>
        /// A task as the list shows it: its occurrence's status and the profiles it is for (and, for the
        /// filter only, its users).
        /// </summary>
        JsonObject WithAssignment(Item task)
        {
            var t = (JsonObject)task.Body.DeepClone();
            var info = OccurrenceOf(task.Id)?.Body;
            JsonObject[] Live(string name) => (Store.Prop(info, name) as JsonArray ?? new JsonArray()).OfType<JsonObject>().Where(e => Store.Str(e, "Deleted") != "true").ToArray();
            t["ToDoTaskInfoId"] = info == null ? null : Store.Prop(info, "Id")?.DeepClone();
            t["ConfirmedAt"] = Store.Prop(info, "ConfirmedAt")?.DeepClone();
            t["ConfirmedByUser"] = Store.Str(info, "ConfirmedByOrganizationUser");
            t["ProfileAssignment"] = new JsonArray(Live("ToDoTaskInfoProfiles").Select(p => (JsonNode)new JsonObject
            {
                ["Id"] = Store.Prop(p, "ProfileId")?.DeepClone(), ["Name"] = Store.Str(p, "ProfileName") ?? Store.Str(S.Get("profiles", Store.Str(p, "ProfileId"))?.Body, "ShortName")
            }).ToArray());
            t["Users"] = new JsonArray(Live("ToDoTaskInfoUsers").Select(u => (JsonNode)u.DeepClone()).ToArray());
            return t;
        }
    }
}
