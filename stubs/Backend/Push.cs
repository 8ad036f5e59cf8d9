// Stand-in for the organisation's web API: the push messages it sends through Firebase, and the
// Firebase push server the devices fetch them from (GET /fcm/{token}, a long poll). A message goes to
// each push registration (POST pushnotifications) of the users it is for: video signals for a user's
// or a profile's video account, the device hub's connect command, a refresh for the displays of
// a profile whose data a request changed, and a notification of a journal entry.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using System.Threading.Channels;

namespace Backend
{
    partial class Api
    {
        static readonly ConcurrentDictionary<string, Channel<JsonObject>> inboxes = new ConcurrentDictionary<string, Channel<JsonObject>>();

        static Channel<JsonObject> Inbox(string token) => inboxes.GetOrAdd(token, _ => Channel.CreateUnbounded<JsonObject>());

        /// <summary>
        /// The push server's side: answers with the messages for the token, waiting up to 25 s for
        /// the first.
        /// </summary>
        public void MapPush(WebApplication app)
        {
            app.MapGet("/fcm/{token}", async (string token, HttpContext c) =>
            {
                var inbox = Inbox(token);
                using (var wait = CancellationTokenSource.CreateLinkedTokenSource(c.RequestAborted))
                {
                    wait.CancelAfter(TimeSpan.FromSeconds(25));
                    try { await inbox.Reader.WaitToReadAsync(wait.Token); }
                    catch (OperationCanceledException) { }
                }
                var messages = new JsonArray();
                while (inbox.Reader.TryRead(out var message))
                    messages.Add(message);
                return J(messages);
            });
        }

        /// <summary>
        /// Sends the data (one message per user, made for that user) to every push registration of
        /// the users; false when none has one.
        /// </summary>
        bool Push(IEnumerable<Guid> users, Func<Guid, JsonObject> data)
        {
            var sent = false;
            foreach (var user in users.Distinct())
            {
                foreach (var handle in S.Query("pushnotifications", null).Where(i => i.Owner == user).Select(i => Store.Str(i.Body, "Handle")).Where(h => h != null).Distinct())
                {
                    var message = data(user);
                    Console.WriteLine($"Push to {user}: {string.Join(", ", message.Select(p => p.Key))}");
                    Inbox(handle).Writer.TryWrite(message);
                    sent = true;
                }
            }
            return sent;
        }

        /// <summary>The display devices signed in for the profile.</summary>
        IEnumerable<Session> Displays(string profileId) =>
            tokens.Values.Where(s => s.ProfileId?.ToString() == Norm(profileId) && accounts.Any(a => a.Id == s.UserId && a.Device));

        /// <summary>
        /// A video signal goes to the user whose video account it is for, or to the displays of the
        /// profile whose video account it is, addressed to the display's user.
        /// </summary>
        void PushSignal(string to, JsonObject signal)
        {
            var profile = S.Query("profiles", null).FirstOrDefault(p => Eq(Store.Str(p.Body, "VideoAccount"), to));
            var users = accounts.Where(a => Eq(a.VideoAccount, to)).Select(a => a.Id)
                .Concat(profile == null ? Enumerable.Empty<Guid>() : Displays(profile.Id).Select(s => s.UserId));
            Push(users, user =>
            {
                var mine = (JsonObject)signal.DeepClone();
                mine["ToUserId"] = user;
                return new JsonObject { ["video"] = "signal", ["signal"] = mine.ToJsonString() };
            });
        }

        /// <summary>
        /// Asks the display devices of the user or profile id to connect to the device hub; false
        /// when none can be reached.
        /// </summary>
        public bool PushHubConnect(string id)
        {
            lock (S.Gate)
            {
                var displays = tokens.Values.Where(s => s.ProfileId != null && (Eq(s.UserId.ToString(), Norm(id)) || Eq(s.ProfileId.ToString(), Norm(id)))
                    && accounts.Any(a => a.Id == s.UserId && a.Device)).GroupBy(s => s.UserId).ToDictionary(g => g.Key, g => g.First().ProfileId);
                return Push(displays.Keys, user => new JsonObject
                {
                    ["command"] = new JsonObject
                    {
                        ["Command"] = "ConnectToDeviceSettingsHub", ["CommandParam"] = 0, ["ProfileId"] = displays[user], ["UserId"] = user
                    }.ToJsonString()
                });
            }
        }

        /// <summary>
        /// A journal (communication log) entry added for a profile is told as a "notify" push
        /// (NotificationContract, Journal) to the profile's carers who chose push for the journal
        /// (JournalNotifyPush), other than the one who wrote it.
        /// </summary>
        IResult PushJournal(Req x, IResult added)
        {
            var profile = Norm(Store.Str(x.Body, "ProfileId")) ?? x.Scope;
            if (profile == null)
                return added;
            var carers = S.Query("profiles/carers", profile).Where(c => Store.Str(c.Body, "JournalNotifyPush") == "true")
                .Select(c => Guid.TryParse(Store.Str(c.Body, "CarerId"), out var id) ? id : Guid.Empty);
            Push(carers.Where(u => u != x.Me && u != Guid.Empty), user => new JsonObject
            {
                ["notify"] = new JsonObject
                {
                    ["Type"] = 4, ["Title"] = Store.Str(S.Get("profiles", profile)?.Body, "ShortName"), ["Text"] = Store.Str(x.Body, "Entry"),
                    ["ProfileId"] = Guid.Parse(profile), ["UserId"] = x.Me, ["EventScheduleId"] = Guid.Empty, ["Time"] = DateTime.UtcNow
                }.ToJsonString()
            });
            return added;
        }

        /// <summary>
        /// Runs the request; when it changed a profile's data, that profile's displays (other than
        /// the one that sent it) are told to sync.
        /// </summary>
        IResult Pushing(Req x, Func<IResult> request)
        {
            var profiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            Action<Item> changed = item => profiles.UnionWith(item.Profiles);
            S.Changed += changed;
            try
            {
                return request();
            }
            finally
            {
                S.Changed -= changed;
                foreach (var profile in profiles)
                    Push(Displays(profile).Select(s => s.UserId).Where(u => u != x.Me), user => new JsonObject { ["refresh"] = profile });
            }
        }
    }
}
