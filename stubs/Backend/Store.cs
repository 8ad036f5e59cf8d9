// Stand-in for the organisation's web API: the in-memory store behind its data endpoints. Items are
// the JSON objects the app sent, kept per route, each with the version of the write that last changed it.
using System.Text.Json.Nodes;

namespace Backend
{
    class Item
    {
        public string Id;
        public JsonObject Body = new JsonObject();
        public int Version;
        public Guid Owner;
        public HashSet<string> Profiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        public bool Deleted;
    }

    class Store
    {
        public readonly object Gate = new object();
        public int Version;
        public event Action<Item> Changed;
        public readonly Dictionary<string, byte[]> Blobs = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, Dictionary<string, Item>> collections = new Dictionary<string, Dictionary<string, Item>>();

        // Routes whose items are keyed by another property than Id, and routes kept once per profile.
        static readonly Dictionary<string, string> keyProperty = new Dictionary<string, string> { ["profiles/carers"] = "CarerId", ["pindevices"] = "DeviceId" };
        static readonly HashSet<string> perProfile = new HashSet<string> { "profiles/carers", "games", "streamsources" };
        static readonly HashSet<string> notFilters = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "id", "profileId", "version" };

        public Dictionary<string, Item> Coll(string key)
        {
            if (!collections.TryGetValue(key, out var c))
                collections[key] = c = new Dictionary<string, Item>(StringComparer.OrdinalIgnoreCase);
            return c;
        }

        static string Key(string coll, string id, string scope) => scope != null && perProfile.Contains(coll) ? scope + ":" + id : id;

        public Item Get(string coll, string id, string scope = null) => id != null && Coll(coll).TryGetValue(Key(coll, id, scope), out var i) ? i : null;

        /// <summary>
        /// Stores what the app sent: an existing item takes the sent properties over its own (a
        /// null list keeps the stored list), a new one gets an id when it has none.
        /// </summary>
        public Item Upsert(string coll, string id, JsonObject body, string scope, Guid owner)
        {
            keyProperty.TryGetValue(coll, out var kp);
            id ??= Str(body, kp ?? "Id");
            if (id == null || id == Guid.Empty.ToString())
                id = Guid.NewGuid().ToString();
            if (kp == null && (Str(body, "Id") ?? Guid.Empty.ToString()) == Guid.Empty.ToString())
                body["Id"] = IdNode(id);
            var item = Get(coll, id, scope);
            if (item == null)
                Coll(coll)[Key(coll, id, scope)] = item = new Item { Id = id, Owner = owner };
            foreach (var p in body.ToList())
            {
                if (p.Value == null && item.Body[p.Key] is JsonArray)
                    continue;
                item.Body[p.Key] = p.Value?.DeepClone();
            }
            item.Deleted = Str(item.Body, "Deleted") == "true";
            item.Version = ++Version;
            if (scope != null)
                item.Profiles.Add(scope);
            CollectProfiles(item.Body, item.Profiles);
            Changed?.Invoke(item);
            return item;
        }

        /// <summary>
        /// Keeps a tombstone with a new version, so version reads report the deletion.
        /// </summary>
        public bool Delete(string coll, string id, string scope = null)
        {
            var item = Get(coll, id, scope);
            if (item == null || item.Deleted)
                return false;
            item.Deleted = true;
            item.Body["Deleted"] = true;
            // A deleted screen message targets no profile any more: that is how the app's sync
            // sees a message deletion.
            (item.Body["ProfileScreenMessages"] as JsonArray)?.Clear();
            item.Version = ++Version;
            Changed?.Invoke(item);
            return true;
        }

        /// <summary>
        /// Items of a route in write order. An item tied to profiles shows only for those; a query
        /// value filters on the item property of the same name when the item has it.
        /// </summary>
        public List<Item> Query(string coll, string scope, IQueryCollection q = null, bool withDeleted = false, int since = -1)
        {
            return Coll(coll).Values.Where(i => (withDeleted || !i.Deleted) && i.Version > since
                    && (scope == null || i.Profiles.Count == 0 || i.Profiles.Contains(scope))
                    && (q == null || q.All(kv => kv.Value.ToString() == "" || notFilters.Contains(kv.Key) || !(Prop(i.Body, kv.Key) is JsonValue v) || Same(Text(v), kv.Value))))
                .OrderBy(i => i.Version).ToList();
        }

        static bool Same(string s, string v)
        {
            if (s.Length >= 19 && v.Length >= 19 && DateTime.TryParse(s, out _) && DateTime.TryParse(v, out _))
                return s.Substring(0, 19) == v.Substring(0, 19);
            return string.Equals(s, v, StringComparison.OrdinalIgnoreCase);
        }

        static void CollectProfiles(JsonNode n, HashSet<string> into)
        {
            if (n is JsonObject o)
            {
                foreach (var p in o)
                {
                    if (p.Key.Equals("ProfileId", StringComparison.OrdinalIgnoreCase) && p.Value is JsonValue v && Guid.TryParse(Text(v), out var g))
                        into.Add(g.ToString());
                    else
                        CollectProfiles(p.Value, into);
                }
            }
            else if (n is JsonArray a)
            {
                foreach (var e in a)
                    CollectProfiles(e, into);
            }
        }

        public static JsonNode IdNode(string id) => Guid.TryParse(id, out var g) ? JsonValue.Create(g) : JsonValue.Create(id);

        public static JsonNode Prop(JsonObject o, string name)
        {
            if (o != null)
                foreach (var p in o)
                    if (string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase))
                        return p.Value;
            return null;
        }

        public static string Text(JsonValue v) => v.TryGetValue<string>(out var s) ? s : v.ToJsonString().Trim('"');

        public static string Str(JsonObject o, string name) => Prop(o, name) is JsonValue v ? Text(v) : null;

        public static JsonArray Arr(IEnumerable<Item> items) => new JsonArray(items.Select(i => (JsonNode)i.Body.DeepClone()).ToArray());
    }
}
