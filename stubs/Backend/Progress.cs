// Stand-in for the organisation's web API: the progress questionnaires. The organisation's info sets
// (POST infoFields/sets, each with its ProfileInfoFields) are the questionnaires; a profile's answers
// to one are kept as one answer set (PUT profileInfoValues/progress), listed in the set's history and
// locked on request, as ProgressVM and ProgressQuestionnaireVM read and write them.
using System.Text.Json.Nodes;

namespace Backend
{
    partial class Api
    {
        const string answerSets = "profileinfovalues/progress";

        static IEnumerable<JsonObject> Fields(Item set) => (Store.Prop(set?.Body, "ProfileInfoFields") as JsonArray ?? new JsonArray()).OfType<JsonObject>();

        IResult Progress(Req x)
        {
            switch (x.Method + " " + x.Key)
            {
                case "GET infofields/sets/history":
                    // The profile's answer sets of the questionnaire, without their answers.
                    var setId = x.Segs.FirstOrDefault(IsId);
                    return J(new JsonArray(S.Query(answerSets, x.Scope).Where(i => Store.Str(i.Body, "SetId") == setId).Select(i =>
                    {
                        var entry = (JsonObject)i.Body.DeepClone();
                        entry.Remove("Values");
                        return (JsonNode)entry;
                    }).ToArray()));
                case "GET profileinfovalues/progress":
                    // The questionnaire's fields, each with what the answer set holds for it (nothing for a new one).
                    var answers = (Store.Prop(S.Get(answerSets, Norm(x["profileInfoValueSetId"]))?.Body, "Values") as JsonArray ?? new JsonArray()).OfType<JsonObject>().ToList();
                    return J(new JsonArray(Fields(S.Get("infofields/sets", x.Id)).Select(f =>
                    {
                        var value = new JsonObject { ["ProfileInfoFieldId"] = Store.Prop(f, "Id")?.DeepClone() };
                        foreach (var k in new[] { "Name", "FieldType", "Choices", "FullLine", "Order", "InOutVisible", "MinValueLabel", "MaxValueLabel", "MinValue", "MaxValue" })
                            if (Store.Prop(f, k) is JsonNode given)
                                value[k] = given.DeepClone();
                        var answer = answers.FirstOrDefault(a => Eq(Store.Str(a, "ProfileInfoFieldId"), Store.Str(f, "Id")));
                        value["Value"] = Store.Prop(answer, "Value")?.DeepClone();
                        value["TimeStamp"] = Store.Prop(answer, "TimeStamp")?.DeepClone();
                        return (JsonNode)value;
                    }).ToArray()));
                case "PUT profileinfovalues/progress":
                    // The answers name their fields; the questionnaire is the set that holds them.
                    var sent = (x.Json as JsonArray ?? new JsonArray()).OfType<JsonObject>().ToList();
                    var set = S.Query("infofields/sets", null).FirstOrDefault(s => Fields(s).Any(f => sent.Any(a => Eq(Store.Str(a, "ProfileInfoFieldId"), Store.Str(f, "Id")))));
                    var id = Norm(x["profileInfoValueSetId"]);
                    if (set == null || id == null || x.Scope == null)
                        return Error("ItemDoesNotExist", 404);
                    var answerSet = new JsonObject { ["ProfileInfoValueSetId"] = Guid.Parse(id), ["ProfileId"] = Guid.Parse(x.Scope), ["Values"] = new JsonArray(sent.Select(a => a.DeepClone()).ToArray()) };
                    if (S.Get(answerSets, id) == null)
                        (answerSet["SetId"], answerSet["Title"], answerSet["TimeStamp"], answerSet["Locked"]) = (Store.Prop(set.Body, "Id")?.DeepClone(), Store.Str(set.Body, "Name"), DateTime.UtcNow, false);
                    S.Upsert(answerSets, id, answerSet, x.Scope, x.Me);
                    return Results.Ok();
                case "POST profileinfovalues/progress/lockanswersset":
                    if (S.Get(answerSets, Norm(x["profileInfoValueSetId"])) is not Item toLock || toLock.Deleted)
                        return Error("ItemDoesNotExist", 404);
                    S.Upsert(answerSets, toLock.Id, new JsonObject { ["Locked"] = true, ["LockedFromTimestamp"] = DateTime.UtcNow }, x.Scope, x.Me);
                    return Results.Ok();
            }
            return null;
        }
    }
}
