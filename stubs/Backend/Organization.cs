// Stand-in for the organisation's web API: its locations (units), the roles its users hold in them and
// the organisation's journal, as the organisation sets them up: POST locations {Id, Name}, POST roles
// {Id, Name, Permissions:["View_Journal", ...]}, POST organizationUsers {Id (the user's id), DisplayName,
// Roles:[{Id (a role's id), LocationId}]}, a profile's locations in its LocationIds (PUT profiles/ID).
using System.Text.Json.Nodes;

namespace Backend
{
    partial class Api
    {
        /// <summary>
        /// The locations where one of the user's roles carries the permission (any role when none
        /// is asked for); a role without a location holds in all of them.
        /// </summary>
        IEnumerable<Item> Locations(Guid user, string permission)
        {
            var roles = (Store.Prop(S.Get("organizationusers", user.ToString())?.Body, "Roles") as JsonArray ?? new JsonArray()).OfType<JsonObject>()
                .Where(r => permission == null || (Store.Prop(S.Get("roles", Store.Str(r, "Id"))?.Body, "Permissions") as JsonArray)?.Any(p => Eq(p?.ToString(), permission)) == true).ToList();
            return S.Query("locations", null).Where(l => roles.Any(r => Store.Str(r, "LocationId") is not string at || Eq(at, l.Id)));
        }

        /// <summary>
        /// The organisation's journal for its user: the entries of the profiles in the locations where
        /// the user may view the journal (or in the one location asked for), of a profile tag if one is asked for.
        /// </summary>
        IEnumerable<Item> OrgJournal(Req x)
        {
            var at = Locations(x.Me, "View_Journal").Select(l => l.Id).Where(l => x["locationId"] == null || Eq(l, x["locationId"])).ToList();
            bool Has(JsonObject o, string list, IEnumerable<string> ids) => (Store.Prop(o, list) as JsonArray)?.Any(v => ids.Any(i => Eq(i, v?.ToString()))) == true;
            var profiles = S.Query("profiles", null).Where(p => Has(p.Body, "LocationIds", at) && (x["profileTagId"] == null || Has(p.Body, "Tags", new[] { x["profileTagId"] })))
                .Select(p => p.Id).ToList();
            return S.Query("communicationlog", null).Where(e => profiles.Any(p => Eq(p, Norm(Store.Str(e.Body, "ProfileId")))));
        }
    }
}
