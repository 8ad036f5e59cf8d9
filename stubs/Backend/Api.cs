// Stand-in for the organisation's web API: accounts and tokens (AuthService), the data endpoints
// WebAPIService calls, and the video signalling calls. What it answers was sent in earlier.
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

namespace Backend
{
    class Account
    {
        public Guid Id = Guid.NewGuid();
        public string Login, Password, DisplayName, Phone, Language, Pin, ConfirmToken, ResetToken, VideoAccount;
        public bool Confirmed, ConsentAccepted, Device;
    }

    class Session
    {
        public Guid UserId;
        public Guid? ProfileId;
        public string Refresh;
    }

    class Req
    {
        public string Method, Key, Id, Scope, Blob, Token, Base;
        public string[] Segs;
        public IQueryCollection Q;
        public JsonNode Json;
        public byte[] Bin;
        public Session Session;
        public Account Account;
        public Guid Me => Session?.UserId ?? Guid.Empty;
        public JsonObject Body => Json as JsonObject ?? new JsonObject();
        public string this[string name] => Q[name].ToString() is { Length: > 0 } v ? v : null;
    }

    partial class Api
    {
        public readonly Store S = new Store();
        public readonly Dictionary<Guid, JsonNode> DeviceSettings = new Dictionary<Guid, JsonNode>();
        readonly List<Account> accounts = new List<Account>();
        readonly Dictionary<string, Session> tokens = new Dictionary<string, Session>(), refreshTokens = new Dictionary<string, Session>();
        readonly Dictionary<string, Guid> setupCodes = new Dictionary<string, Guid>();
        readonly Dictionary<string, JsonObject> invitations = new Dictionary<string, JsonObject>();
        readonly Dictionary<string, List<JsonObject>> signals = new Dictionary<string, List<JsonObject>>(StringComparer.OrdinalIgnoreCase);
        readonly HashSet<string> online = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        static readonly HashSet<string> blobWords = new HashSet<string> { "image", "sound", "thumbnail", "file" };
        static readonly HashSet<string> anonymous = new HashSet<string> { "account/register", "account/confirmregistration", "account/forgottenpassword",
            "account/resetforgottenpassword", "account/getuserconsentcontent", "errorlog", "pindevices/users", "weather/forecast" };
        static readonly HashSet<string> singles = new HashSet<string> { "userdeviceconfig", "userdeviceconfig/orgconfig", "attendance", "todotaskinfo",
            "systemmessages/mobile/latest", "organizationeventinfo", "organizationeventinfo/geteventinfo", "account/deletepreviewconflict" };
        static readonly string[] profileConfig = { "eventimages", "profiles/carers", "tags", "eventsounds", "profileview", "streamsources", "games", "carerpositions" };
        // ProfileAccessModules and the profile flag that turns each on (null: every profile has it).
        static readonly Dictionary<string, string> modules = new Dictionary<string, string> { ["Profiles"] = null, ["Notes"] = null, ["Calendar"] = null,
            ["FamilyCarers"] = null, ["Photos"] = null, ["Guestbook"] = "HasGuestbook", ["InfoCards"] = "InfoCards", ["Journal"] = "HasCommunicationLog",
            ["LifeStory"] = "HasLifeStory", ["ADL"] = "HasADL", ["IndividualPlan"] = "HasIndividualPlan", ["Presence"] = "HasProfilePresence", ["Progress"] = "HasProgress" };

        public static IResult J(JsonNode n, int status = 200) => Results.Text(n?.ToJsonString() ?? "null", "application/json", Encoding.UTF8, status);

        static IResult Error(string reason, int status = 400) => J(new JsonObject { ["ErrorDataKeyName"] = reason }, status);

        static IResult Grant(string error, string description) => J(new JsonObject { ["error"] = error, ["error_description"] = description }, 400);

        static string NewToken() => Guid.NewGuid().ToString("N");

        static string Norm(string id) => Guid.TryParse(id, out var g) ? g.ToString() : null;

        static bool Eq(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        static bool IsId(string s) => Guid.TryParse(s, out _) || s.All(char.IsDigit);

        static void Mail(string to, string link) => Console.WriteLine($"Mail to {to}: {link}");

        public Session Auth(HttpContext c, out string token)
        {
            var h = c.Request.Headers.Authorization.ToString();
            token = h.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? h.Substring(7).Trim() : null;
            return token != null && tokens.TryGetValue(token, out var s) ? s : null;
        }

        Account Find(string login) => login == null ? null : accounts.FirstOrDefault(a => Eq(a.Login, login) || Eq(a.Id.ToString(), login));

        Account AddAccount(string login, string password, string name, bool device)
        {
            var a = new Account { Login = login, Password = password, DisplayName = name, Device = device, VideoAccount = "u" + NewToken().Substring(0, 12) };
            accounts.Add(a);
            S.Upsert("userinfo", a.Id.ToString(), new JsonObject
            {
                ["Id"] = a.Id, ["UserDisplayName"] = name, ["Email"] = device ? null : login, ["VideoAccount"] = a.VideoAccount,
                ["GlobalPermissions"] = new JsonArray(), ["HasImage"] = false
            }, null, a.Id);
            return a;
        }

        /// <summary>
        /// Where the organisation of a session is told: a display works for its profile's
        /// organisation, a user for the one the user info names.
        /// </summary>
        JsonObject OrganizationOf(Guid user, Guid? profileId) =>
            profileId != null ? S.Get("profiles", profileId.ToString())?.Body : S.Get("userinfo", user.ToString())?.Body;

        JsonObject Issue(Account a, Guid? profileId)
        {
            var s = new Session { UserId = a.Id, ProfileId = profileId, Refresh = NewToken() };
            var access = NewToken();
            tokens[access] = s;
            refreshTokens[s.Refresh] = s;
            var org = OrganizationOf(a.Id, profileId);
            var organization = Store.Str(org, "InstitutionProfile") == "true" || !string.IsNullOrEmpty(Store.Str(org, "OrganizationName"));
            return new JsonObject
            {
                ["access_token"] = access, ["refresh_token"] = s.Refresh, ["token_type"] = "bearer", ["expires_in"] = 3600,
                ["userId"] = a.Id, ["userName"] = a.Login, ["displayName"] = a.DisplayName, ["preferredLanguage"] = Store.Str(S.Get("userinfo", a.Id.ToString())?.Body, "PreferredLanguage") ?? a.Language,
                ["videoAccount"] = a.VideoAccount, ["organizationUser"] = organization ? "true" : "false",
                ["organizationName"] = Store.Str(org, "OrganizationName"), ["organizationId"] = Store.Prop(org, "OrganizationId")?.DeepClone(), ["onlySecureDeviceAllowed"] = false,
                // A user who set a PIN and has a PIN device in use keeps PIN login on that device after signing out.
                ["extendedLoginSession"] = a.Pin != null && S.Query("pindevices", null).Any(d => d.Owner == a.Id && Store.Str(d.Body, "Active") != "false") ? "true" : "false",
                ["profileId"] = profileId
            };
        }

        /// <summary>
        /// The token endpoint: form fields as AuthService posts them, answered with the token fields
        /// it reads, or a 400 with the OAuth error it maps.
        /// </summary>
        public async Task<IResult> Token(HttpContext c)
        {
            var f = await c.Request.ReadFormAsync();
            string user = f["username"], grant = f["grant_type"];
            const string wrong = "The user name or password is incorrect";
            lock (S.Gate)
            {
                Account a = null;
                Guid? profile = null;
                switch (grant)
                {
                    case "password":
                    case "password2fa":
                        a = Find(user);
                        if (a == null || a.Device || a.Password != f["password"])
                            return Grant("invalid_grant", wrong);
                        break;
                    case "devicepin":
                        a = Find(user);
                        var device = S.Get("pindevices", WebUtility.UrlDecode(f["deviceId"]));
                        if (a == null || a.Pin == null || a.Pin != f["pin"] || device == null || device.Owner != a.Id
                            || Store.Str(device.Body, "Active") == "false" || Store.Str(device.Body, "DeviceSecret") != f["devicesecret"])
                            return Grant("invalid_grant", wrong);
                        break;
                    case "refresh_token":
                        if (!refreshTokens.Remove(f["refresh_token"].ToString(), out var old))
                            return Grant("invalid_grant", null);
                        a = accounts.FirstOrDefault(x => x.Id == old.UserId);
                        profile = old.ProfileId;
                        if (a == null)
                            return Grant("invalid_grant", null);
                        break;
                    case "register_device":
                        string code = f["deviceCode"];
                        if (!string.IsNullOrEmpty(code))
                        {
                            if (!setupCodes.TryGetValue(code, out var p))
                                return Grant("invalid_deviceCode", "Device setup code not found");
                            profile = p;
                        }
                        else if (Guid.TryParse(f["profileId"], out var p2))
                        {
                            var by = Auth(c, out _);
                            if (by == null || !Profiles(by).Any(i => i.Id == p2.ToString()))
                                return Grant("invalid_grant", wrong);
                            profile = p2;
                        }
                        a = Find(user) ?? AddAccount(user, null, user, true);
                        if (!a.Device)
                            return Grant("invalid_grant", wrong);
                        break;
                    case "codepin":
                        // The card code and PIN the organisation set for one of its users (POST organizationUsers {Id, QrCode, Pin}).
                        a = string.IsNullOrEmpty(f["code"]) ? null : accounts.FirstOrDefault(u => S.Get("organizationusers", u.Id.ToString()) is Item ou
                            && Store.Str(ou.Body, "QrCode") == f["code"] && Store.Str(ou.Body, "Pin") == f["pin"]);
                        if (a == null)
                            return Grant("invalid_grant", wrong);
                        break;
                    default:
                        // authorization_code(m) needs an external sign-in provider, which this stand-in has not.
                        return Grant("invalid_grant", wrong);
                }
                return J(Issue(a, profile));
            }
        }

        public async Task<IResult> Handle(HttpContext c, string path)
        {
            var r = c.Request;
            var segs = (path ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries);
            var names = segs.Where(s => !IsId(s)).Select(s => s.ToLowerInvariant()).ToList();
            var x = new Req { Method = r.Method, Q = r.Query, Segs = segs, Base = $"{r.Scheme}://{r.Host}/" };
            if (names.Count > 1 && blobWords.Contains(names[^1]))
            {
                x.Blob = names[^1];
                names.RemoveAt(names.Count - 1);
            }
            x.Key = string.Join("/", names);
            x.Id = segs.Length > 0 && IsId(segs[^1]) ? segs[^1] : segs.Length > 1 && x.Blob != null && IsId(segs[^2]) ? segs[^2] : x["id"];
            x.Scope = Norm(segs.Length > 2 && names[0] == "profiles" && IsId(segs[1]) ? segs[1] : x["profileId"] ?? (x.Key.EndsWith("/count") ? segs.FirstOrDefault(IsId) : null));
            if (x.Method == "POST" || x.Method == "PUT")
                (x.Json, x.Bin) = await ReadBody(r);
            lock (S.Gate)
            {
                x.Session = Auth(c, out x.Token);
                if (x.Session == null && !anonymous.Contains(x.Key))
                    return Results.Unauthorized();
                x.Account = accounts.FirstOrDefault(a => a.Id == x.Me);
                return Pushing(x, () => Special(x) ?? Generic(x));
            }
        }

        static async Task<(JsonNode, byte[])> ReadBody(HttpRequest r)
        {
            var type = r.ContentType ?? "";
            if (type.StartsWith("multipart/"))
            {
                var form = await r.ReadFormAsync();
                using var ms = new MemoryStream();
                if (form.Files.Count > 0)
                    await form.Files[0].CopyToAsync(ms);
                return (form["data"].Count > 0 ? JsonNode.Parse(form["data"].ToString()) : null, ms.ToArray());
            }
            using var body = new MemoryStream();
            await r.Body.CopyToAsync(body);
            var bytes = body.ToArray();
            if (type.Contains("json"))
                return (bytes.Length == 0 ? null : JsonNode.Parse(bytes), null);
            if (!type.StartsWith("application/x-www-form-urlencoded"))
                return (null, bytes);
            // WebResource posts a plain string as a form with an empty key: "=value".
            var text = Encoding.UTF8.GetString(bytes);
            var value = WebUtility.UrlDecode(text.StartsWith("=") ? text.Substring(1) : text);
            if (value == "")
                return (null, null);
            try { return (JsonNode.Parse(value), null); }
            catch { return (JsonValue.Create(value), null); }
        }

        IEnumerable<Item> Profiles(Session s, bool withDeleted = false, int since = -1) =>
            S.Query("profiles", null, null, withDeleted, since).Where(i => i.Owner == s.UserId || s.ProfileId?.ToString() == i.Id
                || S.Get("profiles/carers", s.UserId.ToString(), i.Id) is Item c && !c.Deleted);

        /// <summary>
        /// The profile as its carer reads it: whether this user may call it (UserAllowVideo) is the carer's AllowVideo;
        /// the profile's own display may use the profile's video calls.
        /// </summary>
        JsonObject ForCarer(Session s, Item profile)
        {
            var body = (JsonObject)profile.Body.DeepClone();
            if (S.Get("profiles/carers", s.UserId.ToString(), profile.Id) is Item carer && !carer.Deleted)
                body["UserAllowVideo"] = Store.Str(carer.Body, "AllowVideo") == "true";
            else if (s.ProfileId?.ToString() == profile.Id)
                body["UserAllowVideo"] = true;
            return body;
        }

        IResult Special(Req x)
        {
            var body = x.Body;
            switch (x.Method + " " + x.Key)
            {
                case "POST account/register":
                    // An invitation link that was used already (or never made) names no invitation any more.
                    if (Store.Str(body, "Token") is string used && !invitations.ContainsKey(used))
                        return Error("ItemDoesNotExist");
                    var email = Store.Str(body, "Email");
                    if (string.IsNullOrWhiteSpace(email) || string.IsNullOrEmpty(Store.Str(body, "Password")) || Find(email) != null
                        || Store.Str(body, "Password") != Store.Str(body, "ConfirmPassword"))
                        return J(new JsonObject { ["Message"] = "The registration was refused." }, 400);
                    var a = AddAccount(email, Store.Str(body, "Password"), Store.Str(body, "DisplayName"), false);
                    a.Phone = Store.Str(body, "PhoneNumber");
                    a.Language = Store.Str(body, "PreferredLanguage");
                    S.Upsert("userinfo", a.Id.ToString(), new JsonObject { ["PhoneNumber"] = a.Phone, ["PreferredLanguage"] = a.Language }, null, a.Id);
                    var invitation = Store.Str(body, "Token") is string t && invitations.TryGetValue(t, out var inv) && Eq(Store.Str(inv, "Email"), email) ? inv : null;
                    if (invitation != null)
                    {
                        // The invitation mail went to this address, so the account is confirmed and joins the profile.
                        invitations.Remove(Store.Str(body, "Token"));
                        a.Confirmed = true;
                        invitation["CarerId"] = a.Id;
                        invitation["VideoAccount"] = a.VideoAccount;
                        invitation["Registered"] = true;
                        S.Upsert("profiles/carers", null, invitation, Store.Str(invitation, "ProfileId"), a.Id);
                    }
                    else
                    {
                        a.ConfirmToken = NewToken();
                        Mail(email, $"confirmRegistration?userId={a.Id}&token={a.ConfirmToken}");
                    }
                    return Results.Ok();
                case "POST account/confirmregistration":
                    var toConfirm = Find(x["userId"]);
                    if (toConfirm == null || toConfirm.ConfirmToken == null || toConfirm.ConfirmToken != x["token"])
                        return Results.BadRequest();
                    toConfirm.Confirmed = true;
                    toConfirm.ConfirmToken = null;
                    return Results.Ok();
                case "POST account/forgottenpassword":
                    if (Find(x["email"]) is Account forgot && !forgot.Device)
                    {
                        forgot.ResetToken = NewToken();
                        Mail(forgot.Login, $"resetForgottenPassword?userId={forgot.Id}&token={forgot.ResetToken}");
                    }
                    return Results.Ok();
                case "POST account/resetforgottenpassword":
                    var reset = Find(Store.Str(body, "UserId") ?? Store.Str(body, "Email"));
                    var newPassword = Store.Str(body, "NewPassword") ?? Store.Str(body, "Password");
                    if (reset?.ResetToken == null || reset.ResetToken != (Store.Str(body, "Token") ?? Store.Str(body, "Code")) || string.IsNullOrEmpty(newPassword))
                        return Results.BadRequest();
                    reset.Password = newPassword;
                    reset.ResetToken = null;
                    return Results.Ok();
                case "POST account/changepassword":
                    if (x.Account?.Password != Store.Str(body, "oldPassword"))
                        return Error("WrongPassword");
                    x.Account.Password = Store.Str(body, "newPassword");
                    return Results.Ok();
                case "POST account/changepin":
                    if (x.Account?.Password != Store.Str(body, "Password"))
                        return Error("WrongPassword");
                    x.Account.Pin = Store.Str(body, "NewPIN");
                    return Results.Ok();
                case "POST account/changepinwithcode":
                case "POST account/deletemyexternalaccount":
                case "POST account/validateexternalauthcode":
                case "POST videosignals/authenticateexternaluser":
                    return Error("AuthFailed");
                case "POST account/logout":
                    tokens.Remove(x.Token);
                    refreshTokens.Remove(x.Session.Refresh);
                    return Results.Ok();
                case "POST account/deletemyaccount":
                    if (x.Account?.Password != Store.Str(body, "Password"))
                        return Error("WrongPassword");
                    accounts.Remove(x.Account);
                    foreach (var s in tokens.Where(kv => kv.Value.UserId == x.Me).ToList())
                    {
                        tokens.Remove(s.Key);
                        refreshTokens.Remove(s.Value.Refresh);
                    }
                    S.Delete("userinfo", x.Me.ToString());
                    return Results.Ok();
                case "POST account/removedevicefromprofile":
                    x.Session.ProfileId = null;
                    return Results.Ok();
                case "GET account/emailconfirmed":
                    return J(x.Account?.Confirmed == true);
                case "GET account/isuserconsentaccepted":
                    return J(x.Account?.ConsentAccepted == true);
                case "POST account/acceptuserconsent":
                    x.Account.ConsentAccepted = true;
                    return Results.Ok();
                case "GET account/getuserconsentcontent":
                case "GET pay/url":
                case "GET profiles/purchaseid":
                    return J(null);
                case "GET weather/datasourceurl":
                    return J(x.Segs.FirstOrDefault(IsId) is string place ? $"{x.Base}weather/forecast/{place}" : null);
                case "GET weather/forecast":
                    return int.TryParse(x.Id, out var geonamesId) ? J(Weather.Forecast(geonamesId, DateTime.UtcNow)) : Results.NotFound();
                case "POST products":
                    return J(new JsonArray());

                case "GET sync":
                    return J(x["userConfigVersion"] != null ? Changes(x) : ProfileConfig(x.Session, x.Scope));
                case "GET userinfo" when x.Blob == null:
                    var info = (JsonObject)S.Get("userinfo", x.Me.ToString()).Body.DeepClone();
                    info["ResultVersion"] = S.Version;
                    return J(info);
                case "PUT userinfo" when x.Bin == null:
                    // The user's video account is the server's: the app's record leaves it out (null).
                    body["VideoAccount"] = x.Account.VideoAccount;
                    S.Upsert("userinfo", x.Me.ToString(), body, null, x.Me);
                    x.Account.DisplayName = Store.Str(body, "UserDisplayName") ?? x.Account.DisplayName;
                    return Results.Ok();
                case "GET userglobalpermissions":
                    return J(Store.Prop(S.Get("userinfo", x.Me.ToString()).Body, "GlobalPermissions")?.DeepClone() ?? new JsonArray());
                case "GET userdeviceconfig/orgconfig":
                    // The organisation's stored settings, else its name and country with no module turned on.
                    var orgOf = OrganizationOf(x.Me, x.Session.ProfileId);
                    return J(S.Query(x.Key, null).LastOrDefault()?.Body ?? new JsonObject
                    {
                        ["OrganizationName"] = Store.Str(orgOf, "OrganizationName"), ["CountryCode"] = Store.Str(orgOf, "OrganizationCountryCode")
                    });
                case "GET profilepermissions":
                    return J(Permissions(x.Session, x.Scope));
                case "GET userascarers":
                    var since = int.TryParse(x["userConfigVersion"], out var uv) ? uv : -1;
                    return J(Store.Arr(S.Query("profiles/carers", null, null, false, since).Where(i => Eq(Store.Str(i.Body, "CarerId"), x.Me.ToString()))));

                case "GET profiles" when x.Id == null:
                    var version = int.TryParse(x["version"], out var pv) ? pv : (int?)null;
                    var profiles = new JsonArray(Profiles(x.Session, version != null, version ?? -1).Select(i => (JsonNode)ForCarer(x.Session, i)).ToArray());
                    return J(version == null ? profiles : new JsonObject { ["resultVersion"] = S.Version, ["items"] = profiles });
                case "GET profiles" when x.Id != null && x.Blob == null && S.Get("profiles", x.Id) is Item one && !one.Deleted:
                    return J(ForCarer(x.Session, one));
                case "GET profiles/withlinkedforworksiteuser":
                    // an organisation user's worksite: here the profiles the user is a carer of
                    return J(new JsonArray(Profiles(x.Session, false, -1).Select(i => (JsonNode)ForCarer(x.Session, i)).ToArray()));
                case "POST profiles":
                case "PUT profiles" when x.Id != null && x.Bin == null:
                    if (S.Get("profiles", x.Id ?? Store.Str(body, "Id")) == null)
                    {
                        // A user keeps one profile on a plan without unlimited profiles (Lite); the app reads this refusal.
                        bool Lite(string licenceId) => S.Get("licences", licenceId) is Item plan && Store.Str(plan.Body, "UnlimitedNumberOfProfiles") != "true";
                        if (Lite(Store.Str(body, "LicenceId")) && Profiles(x.Session).Any(p => p.Owner == x.Me && Lite(Store.Str(p.Body, "LicenceId"))))
                            return J(new JsonObject { ["ErrorDataKeyName"] = "CurrentUserHasAlreadyLiteProfile" }, 403);
                        // A new profile gets its video account, and the user who makes it becomes its carer with write access.
                        if (string.IsNullOrEmpty(Store.Str(body, "VideoAccount")))
                            body["VideoAccount"] = "p" + NewToken().Substring(0, 12);
                        body["WriteAccess"] = true;
                        var profile = S.Upsert("profiles", x.Id, body, null, x.Me);
                        S.Upsert("profiles/carers", null, new JsonObject
                        {
                            ["CarerId"] = x.Me, ["ProfileId"] = Guid.Parse(profile.Id), ["Name"] = x.Account.DisplayName, ["ProfileName"] = x.Account.DisplayName, ["Email"] = x.Account.Login,
                            ["WriteAccess"] = true, ["AllowVideo"] = true, ["VideoAccount"] = x.Account.VideoAccount, ["Registered"] = true
                        }, profile.Id, x.Me);
                        return J(profile.Body);
                    }
                    return null;
                case "POST profiles/carers" when x["login"] != null:
                    var carer = new JsonObject
                    {
                        ["ProfileId"] = Guid.Parse(x.Scope), ["Name"] = x["name"], ["ProfileName"] = x["name"], ["Email"] = x["login"],
                        ["WriteAccess"] = x["writeAccess"] == "True", ["AllowVideo"] = x["allowVideo"] == "True"
                    };
                    if (Find(x["login"]) is Account existing)
                    {
                        carer["CarerId"] = existing.Id;
                        carer["VideoAccount"] = existing.VideoAccount;
                        carer["Registered"] = true;
                        return J(S.Upsert("profiles/carers", null, carer, x.Scope, x.Me).Body);
                    }
                    var invite = NewToken();
                    invitations[invite] = carer;
                    Mail(x["login"], $"invited?email={WebUtility.UrlEncode(x["login"])}&token={invite}");
                    return Results.Ok();
                case "GET profiles/carers" when x.Id != null && x.Blob == null && S.Get("profiles/carers", x.Id, x.Scope) is Item pc:
                    return J(CarerPermissions(x, pc));
                case "GET profiles/carers/islast":
                    // The last carer with full access: no other carer of the profile has write access.
                    return J(!S.Query("profiles/carers", x.Scope).Any(i => Store.Str(i.Body, "WriteAccess") == "true" && !Eq(Store.Str(i.Body, "CarerId"), x.Me.ToString())));
                case "GET profiles/displaysetupcode":
                    var setup = Random.Shared.Next(100000, 1000000).ToString();
                    setupCodes[setup] = Guid.Parse(x.Scope);
                    return J(setup);
                case "GET profiles/profilebysetupcode":
                    return setupCodes.TryGetValue(x["displayCode"] ?? "", out var byCode) ? J(byCode) : Error("ItemDoesNotExist", 404);
                case "GET profiles/isprofileconsentaccepted":
                    return J(S.Query("profiles/acceptprofileconsent", x.Scope).Concat(S.Query("profiles/acceptprofileparentconsent", x.Scope)).Any());
                case "GET profiles/requiresauthsetup":
                    return J(false);
                case "GET profiles/canvideocall":
                    return J(S.Get("profiles", x.Scope) is Item callable && !callable.Deleted);
                case "POST profiles/videocall":
                    return Video(x, "videocall", Store.Str(S.Get("profiles", x.Scope)?.Body, "VideoAccount"));
                case "PUT profiles/eventimage":
                    S.Blobs[$"eventimages/{x.Id}/image"] = x.Bin;
                    if (S.Get("eventimages", x.Id) == null)
                        S.Upsert("eventimages", x.Id, new JsonObject { ["ProfileId"] = x.Scope == null ? null : Guid.Parse(x.Scope) }, x.Scope, x.Me);
                    return Results.Ok();
                case "GET profiles/organizationgalleryimages":
                    return J(Store.Arr(S.Query("organizationgalleryimages", x.Scope)));

                case "GET eventschedules" when x["version"] != null && x.Id == null:
                    var ev = int.Parse(x["version"]);
                    return J(new JsonObject
                    {
                        ["resultVersion"] = S.Version, ["items"] = Store.Arr(S.Query("eventschedules", x.Scope, null, true, ev)),
                        ["masterItems"] = Store.Arr(S.Query("eventscheduleseries", x.Scope, null, true, ev))
                    });
                case "PUT eventschedules/complete":
                    // A series is kept as sent; its segments and event infos are kept as schedules and infos too.
                    var series = S.Upsert("eventscheduleseries", null, body, null, x.Me);
                    foreach (var segment in (Store.Prop(body, "Segments") as JsonArray ?? new JsonArray()).OfType<JsonObject>())
                    {
                        var seg = (JsonObject)segment.DeepClone();
                        seg["SeriesId"] = Store.IdNode(series.Id);
                        S.Upsert("eventschedules", null, seg, null, x.Me);
                    }
                    foreach (var ei in (Store.Prop(body, "EventInfos") as JsonArray ?? new JsonArray()).OfType<JsonObject>())
                        EventInfo(x, (JsonObject)ei.DeepClone());
                    return Results.Ok();
                case "PUT games" when x.Id != null:
                case "PUT streamsources" when x.Id != null:
                    // The profile's choice of one of its games or streams: only Selected changes.
                    S.Upsert(x.Key, x.Id, new JsonObject { ["Selected"] = Store.Prop(body, "Selected")?.DeepClone() }, x.Scope, x.Me);
                    return Results.Ok();
                case "GET eventscheduleseries":
                    return J(S.Query("eventscheduleseries", null).LastOrDefault(i => (Store.Prop(i.Body, "Segments") as JsonArray ?? new JsonArray())
                        .OfType<JsonObject>().Any(s => Eq(Store.Str(s, "Id"), x["eventScheduleId"])))?.Body);
                case "PUT profileeventinfos" when x.Id != null:
                    return J(EventInfo(x, body).Body);
                case "PUT profileeventinfos/bulk":
                case "PUT profileeventinfos/bulkcancel":
                    foreach (var ei in (x.Json as JsonArray ?? new JsonArray()).OfType<JsonObject>())
                        EventInfo(x, (JsonObject)ei.DeepClone());
                    return Results.Ok();
                case "GET profileeventinfos" when x["eventScheduleId"] != null:
                    return J(S.Query("profileeventinfos", x.Scope, x.Q).FirstOrDefault()?.Body);
                case "GET organizationeventinfo/gettasks":
                    // The schedule's tasks, each with what the occurrence's event info holds for it.
                    var held = S.Query("profileeventinfos", x.Scope, x.Q).LastOrDefault()?.Body;
                    var marks = (Store.Prop(held, "EventInfoTasks") as JsonArray ?? new JsonArray()).OfType<JsonObject>().ToList();
                    return J(new JsonArray((Store.Prop(S.Get("eventschedules", x["eventScheduleId"])?.Body, "Tasks") as JsonArray ?? new JsonArray()).OfType<JsonObject>().Select(t =>
                    {
                        var mark = marks.FirstOrDefault(m => Eq(Store.Str(m, "EventScheduleTaskId"), Store.Str(t, "Id")));
                        return (JsonNode)new JsonObject
                        {
                            ["EventInfoId"] = Store.IdNode(Store.Str(held, "Id") ?? Guid.Empty.ToString()), ["EventScheduleTaskId"] = Store.IdNode(Store.Str(t, "Id")),
                            ["Title"] = Store.Str(t, "Title"), ["SortOrder"] = Store.Prop(t, "SortOrder")?.DeepClone(), ["InfoCardId"] = Store.Prop(t, "InfoCardId")?.DeepClone(),
                            ["Done"] = Store.Str(mark, "Done") == "true", ["Checked"] = Store.Str(mark, "Checked") == "true"
                        };
                    }).ToArray()));
                case "PUT organizationeventinfo/tasks":
                    // Kept as the occurrence's one event info for the profile, its tasks as the sync hands them on.
                    body["EventInfoTasks"] = Store.Prop(body, "Tasks")?.DeepClone();
                    return J(EventInfo(x, body).Body);
                case "PUT organizationeventinfo":
                    // The occurrence's status kept as each profile's event info of that day: with updateStatus for every profile
                    // of the schedule, else as each sent profile's info says.
                    var at = (JsonNode)DateTime.UtcNow;
                    var marked = x["updateStatus"] is string all
                        ? (Store.Prop(S.Get("eventschedules", Store.Str(body, "EventScheduleId"))?.Body, "ProfileEventSchedules") as JsonArray ?? new JsonArray()).OfType<JsonObject>()
                            .Select(p => new JsonObject { ["ProfileId"] = Store.Prop(p, "ProfileId")?.DeepClone(), ["ConfirmedAt"] = all == "Done" ? at.DeepClone() : null, ["CancelledAt"] = all == "Cancelled" ? at.DeepClone() : null })
                        : (Store.Prop(body, "EventInfoProfiles") as JsonArray ?? new JsonArray()).OfType<JsonObject>()
                            .Select(p => new JsonObject { ["ProfileId"] = Store.Prop(p, "ProfileId")?.DeepClone(), ["ConfirmedAt"] = Store.Prop(p, "ConfirmedAt")?.DeepClone(), ["CancelledAt"] = Store.Prop(p, "CancelledAt")?.DeepClone() });
                    foreach (var m in marked.ToList())
                    {
                        m["EventScheduleId"] = Store.Prop(body, "EventScheduleId")?.DeepClone();
                        m["EventDate"] = Store.Prop(body, "EventDate")?.DeepClone();
                        EventInfo(x, m);
                    }
                    return Generic(x);
                case "GET events":
                    return J(new JsonArray(Calendar.Events(S, x.Scope, When(x["timeFrom"]), When(x["timeTo"])).ToArray()));
                case "GET organizationevents":
                    // The organisation user's calendar: the occurrences of the profiles the user is a carer of, one per
                    // schedule and time, with the profiles it is for and their status.
                    var orgEvents = new List<JsonObject>();
                    foreach (var p in Profiles(x.Session))
                        foreach (var e in Calendar.Events(S, p.Id, When(x["from"]), When(x["to"])))
                        {
                            var same = orgEvents.FirstOrDefault(o => Eq(Store.Str(o, "EventScheduleId"), Store.Str(e, "EventScheduleId")) && Store.Str(o, "Time") == Store.Str(e, "Time"));
                            if (same == null)
                                orgEvents.Add(same = e);
                            (same["Profiles"] ??= new JsonArray()).AsArray().Add(new JsonObject { ["Id"] = Store.IdNode(p.Id), ["Name"] = Store.Str(p.Body, "ShortName"),
                                ["Confirmed"] = e["Confirmed"] != null, ["Cancelled"] = e["Cancelled"] != null });
                        }
                    return J(new JsonArray(orgEvents.OrderBy(e => (DateTime)e["Time"]).ToArray()));
                case "GET guestbook":
                    return J(Calendar.Visits(S, x.Scope, When(x["timeFrom"]), When(x["timeTo"])));
                case "GET guestbook/count":
                    return J(S.Query("profileeventinfos", x.Scope).Count(i => (Store.Prop(i.Body, "Users") as JsonArray)?.Any(u => Eq(u?.ToString(), x["userId"])) == true
                        && Store.Str(S.Get("eventschedules", Store.Str(i.Body, "EventScheduleId"))?.Body, "IsVisit") == "true"));
                case "GET events/geteventinfos":
                    return J(Store.Arr(S.Query("profileeventinfos", x.Scope, x.Q)));
                case "GET eventimages/previewconflicts":
                    return J(S.Query("eventschedules", null).Any(i => Eq(Store.Str(i.Body, "EventImageId"), x.Id)));
                case "POST communicationlog":
                    // The entry is shown with the name of the carer who wrote it.
                    body["DisplayName"] ??= x.Account?.DisplayName;
                    return PushJournal(x, Generic(x));
                case "GET communicationlog" when x.Id == null:
                case "GET organizationcommunicationlog":
                    // The journal's filters and pages as the app asks for them, newest first, one entry past the page
                    // telling that more follow; each entry with the name of the carer who wrote it (and for the
                    // organisation's journal, of all its profiles the user may see, with the profile's name).
                    int.TryParse(x["pageNo"], out var page);
                    var size = int.TryParse(x["pageSize"], out var ps) && ps > 0 ? ps : int.MaxValue - 1;
                    var journal = (x.Key == "communicationlog" ? S.Query(x.Key, x.Scope) : OrgJournal(x)).Select(i => i.Body).Where(e =>
                        (x["tagId"] == null || (Store.Prop(e, "Tags") as JsonArray)?.Any(t => Eq(t?.ToString(), x["tagId"])) == true)
                        && (x["remarks"] == null || Store.Str(e, "Entry")?.Contains(x["remarks"], StringComparison.OrdinalIgnoreCase) == true)
                        && (x["isImportant"] == null || (DateTime.TryParse(Store.Str(e, "ImportantUntil"), out var until) && until > DateTime.Now) == (x["isImportant"] == "True"))
                        && (x["from"] == null || When(Store.Str(e, "Time")) >= When(x["from"])) && (x["to"] == null || When(Store.Str(e, "Time")) < When(x["to"]).Date.AddDays(1)))
                        .OrderByDescending(e => When(Store.Str(e, "Time"))).Skip(page * size).Take(size + 1).Select(e => (JsonNode)e.DeepClone()).ToArray();
                    foreach (JsonObject e in journal)
                    {
                        e["DisplayName"] ??= accounts.FirstOrDefault(a => Eq(a.Id.ToString(), Store.Str(e, "CarerId")))?.DisplayName;
                        e["ProfileShortName"] ??= Store.Str(S.Get("profiles", Norm(Store.Str(e, "ProfileId")))?.Body, "ShortName");
                    }
                    return J(new JsonArray(journal));
                case "GET locations/forpermission":
                case "GET locations/userrolelocations":
                    return J(Store.Arr(Locations(x.Me, x["permission"])));
                case "GET communicationlog/important":
                    var important = new JsonObject();
                    foreach (var g in S.Query("communicationlog", null).Where(i => Store.Str(i.Body, "IsImportant") == "true").GroupBy(i => Store.Str(i.Body, "ProfileId") ?? ""))
                        important[g.Key] = new JsonArray(g.Select(i => (JsonNode)i.Id).ToArray());
                    return J(important);

                case "POST pushnotifications":
                    var registration = S.Upsert("pushnotifications", null, new JsonObject
                    {
                        ["Handle"] = x["handle"], ["Platform"] = x["platform"], ["InstallationId"] = x["installationId"]
                    }, null, x.Me);
                    return J(registration.Id);
                case "PUT pushnotifications":
                    if (S.Get("pushnotifications", x.Id) is not Item known || known.Deleted)
                        return Results.StatusCode(410);
                    S.Upsert("pushnotifications", x.Id, body, null, x.Me);
                    return Results.Ok();
                case "DELETE pushnotifications":
                    return S.Delete("pushnotifications", x["registrationId"]) ? Results.Ok() : Results.NotFound();
                case "POST pushnotifications/clearallfordevice":
                    foreach (var i in S.Query("pushnotifications", null).Where(i => Store.Str(i.Body, "Handle") == x["handle"]))
                        S.Delete("pushnotifications", i.Id);
                    return Results.Ok();
                case "POST pindevices/users":
                    var deviceId = WebUtility.UrlDecode(Store.Str(body, "DeviceId") ?? "");
                    return J(new JsonArray(S.Query("pindevices", null).Where(i => Store.Str(i.Body, "DeviceId") == deviceId
                            && Store.Str(i.Body, "DeviceSecret") == Store.Str(body, "DeviceSecret") && Store.Str(i.Body, "Active") != "false")
                        .Select(i => (JsonNode)new JsonObject
                        {
                            ["UserId"] = i.Owner, ["UserDisplayName"] = accounts.FirstOrDefault(u => u.Id == i.Owner)?.DisplayName
                        }).ToArray()));

                case "GET videosignals":
                    // Hands the caller every signal queued for its video accounts, once.
                    var mine = new JsonArray();
                    foreach (var account in MyVideoAccounts(x))
                        if (signals.Remove(account, out var queued))
                            foreach (var sig in queued)
                                mine.Add(sig);
                    return J(mine);
                case "POST videostatus/online":
                case "POST videostatus/offline":
                    // A display signed in for a profile is that profile's video contact too.
                    foreach (var account in new[] { x["videoAccount"] ?? "", Store.Str(S.Get("profiles", x.Session.ProfileId?.ToString())?.Body, "VideoAccount") }.Where(v => v != null))
                        _ = x.Key.EndsWith("online") ? online.Add(account) : online.Remove(account);
                    return Results.Ok();
                case "POST videostatus/deviceonlinestatus":
                    var statusProfile = Norm(Store.Str(body, "ProfileId"));
                    foreach (var account in new[] { Store.Str(body, "VideoAccount"), Store.Str(S.Get("profiles", statusProfile)?.Body, "VideoAccount") }.Where(v => v != null))
                        if (Store.Str(body, "IsActive") == "true")
                            online.Add(account);
                        else
                            online.Remove(account);
                    return J(Statuses(S.Query("profiles/carers", statusProfile).Select(i => Store.Str(i.Body, "VideoAccount"))));
                case "POST videostatus/profile":
                    return J(Statuses(new[] { x["profileVideoAccount"] }));
            }
            if (x.Key == "infofields/sets/history" || x.Key.StartsWith("profileinfovalues/progress"))
                return Progress(x);
            if (x.Method == "POST" && x.Key.StartsWith("videosignals/"))
                return Video(x, x.Key.Substring("videosignals/".Length), x["toVideoAccount"] ?? x["videoAccount"]);
            return Attendance(x) ?? ToDo(x);
        }

        /// <summary>
        /// One occurrence keeps one event info for a profile: a write for an occurrence that has one already
        /// (the same schedule and day, as the app's local database matches them) updates that one.
        /// </summary>
        Item EventInfo(Req x, JsonObject info)
        {
            DateTime? Day(JsonObject o) => (Calendar.Time(o, "EventDate") ?? Calendar.Time(o, "EventTime"))?.Date;
            var profile = x.Scope ?? Norm(Store.Str(info, "ProfileId"));
            var occurrence = profile == null || Store.Str(info, "EventScheduleId") is not string schedule ? null : S.Query("profileeventinfos", profile)
                .LastOrDefault(i => Eq(Store.Str(i.Body, "EventScheduleId"), schedule) && Day(i.Body) == Day(info));
            if (occurrence != null)
                info["Id"] = Store.IdNode(occurrence.Id);
            var item = S.Upsert("profileeventinfos", occurrence?.Id ?? (x.Key == "profileeventinfos" ? x.Id : null), info, profile, x.Me);
            item.Body["EventInfoTasks"] ??= new JsonArray();
            return item;
        }

        JsonObject Statuses(IEnumerable<string> videoAccounts) => new JsonObject
        {
            ["users"] = new JsonArray(videoAccounts.Where(v => v != null).Distinct()
                .Select(v => (JsonNode)new JsonObject { ["VideoAccount"] = v, ["Online"] = online.Contains(v) }).ToArray())
        };

        IEnumerable<string> MyVideoAccounts(Req x)
        {
            yield return x.Account?.VideoAccount;
            if (x.Session.ProfileId != null && S.Get("profiles", x.Session.ProfileId.ToString()) is Item p)
                yield return Store.Str(p.Body, "VideoAccount");
        }

        /// <summary>
        /// Queues a video signal for the user of the target video account. A call gets its
        /// conference id here when the caller has none.
        /// </summary>
        IResult Video(Req x, string action, string to)
        {
            var conference = x["conferenceId"] ?? NewToken();
            var type = action switch { "startcall" or "videocall" => 0, "callanswered" or "callconnected" => 2, "logauthsucceeded" => 4, "fallbackverification" => 5, _ => 1 };
            var from = x.Session.ProfileId != null ? Store.Str(S.Get("profiles", x.Session.ProfileId.ToString())?.Body, "VideoAccount") : null;
            var signal = new JsonObject
            {
                ["ConferenceId"] = conference, ["Type"] = type, ["FromUserName"] = x.Account?.DisplayName,
                ["FromUserVideoAccount"] = from ?? x.Account?.VideoAccount, ["ToUserId"] = accounts.FirstOrDefault(u => Eq(u.VideoAccount, to))?.Id ?? Guid.Empty,
                ["UTCTime"] = DateTime.UtcNow, ["FromProfileId"] = x.Session.ProfileId, ["LogVideoEventType"] = action
            };
            // A rejection's reason is the log event name the receiving app reads it as.
            if (type == 1)
                signal["RejectReason"] = action switch
                {
                    "rejectedbusy" => "VideoSignalBusy", "noanswer" => "VideoNoAnswer", "userrejectpermission" => "UserRejectMissingPermission",
                    "authfailed" => "CallEndedAuthenticationFailed", "authfailedtimeout" => "CallEndedAuthenticationFailedTimeout", "callfailed" => "VideoServiceError",
                    "providernotsupported" => x["isVideoProviderDeprecated"] == "True" ? "VideoProviderDeprecated" : "VideoProviderUnknown", _ => action
                };
            if (x["authenticating"] != null)
                signal["Authenticating"] = x["authenticating"] == "True";
            if ((x["supportedVideoProvider"] ?? x["acceptedVideoProviderName"]) is string providers)
                signal["VideoProviders"] = new JsonArray(providers.Split('+').Select(p => (JsonNode)p).ToArray());
            if (to != null)
            {
                if (!signals.TryGetValue(to, out var queue))
                    signals[to] = queue = new List<JsonObject>();
                queue.Add(signal);
                PushSignal(to, signal);
            }
            // Starting and answering a call hand out the token for the conference's OpenTok session.
            var answer = type == 0 ? new JsonObject { ["ConferenceId"] = conference } : new JsonObject();
            if (action is "startcall" or "callanswered")
                (answer["Token"], answer["ApiKey"]) = (NewToken(), "backend");
            return J(answer);
        }

        /// <summary>
        /// Which of the version-tracked areas changed since the versions the app sent.
        /// </summary>
        JsonObject Changes(Req x)
        {
            int V(string name) => int.TryParse(x[name], out var v) ? v : 0;
            bool Changed(string version, params string[] keys) => x.Scope != null && keys.Any(k => S.Query(k, x.Scope, null, true, V(version)).Count > 0);
            var user = V("userConfigVersion");
            return new JsonObject
            {
                ["UserConfigChanges"] = S.Get("userinfo", x.Me.ToString())?.Version > user || Profiles(x.Session, true, user).Any()
                    || S.Query("profiles/carers", null, null, true, user).Any(i => Eq(Store.Str(i.Body, "CarerId"), x.Me.ToString())),
                ["ProfileConfigChanges"] = Changed("profileConfigVersion", profileConfig),
                ["ScreenMessageChanges"] = Changed("screenMessagesVersion", "screenmessages"),
                ["EventScheduleChanges"] = Changed("eventSchedulesVersion", "eventschedules", "eventscheduleseries"),
                ["EventInfoChanges"] = Changed("eventInfoVersion", "profileeventinfos"),
                ["GalleryImageChanges"] = Changed("galleryImagesVersion", "galleryimages"),
                ["InfoCardChanges"] = Changed("infoCardsVersion", "infocards"),
                ["OrganizationGalleryImageChanges"] = Changed("organizationGalleryImageVersion", "organizationgalleryimages"),
                ["CurrentAndroidVersionCode"] = 0, ["CurrentAndroidDisplayVersionCode"] = 0, ["CurrentIOSVersion"] = 0, ["CurrentIOSDisplayVersion"] = 0,
                ["CurrentMobileSystemMessageVersion"] = S.Query("systemmessages/mobile/latest", null).Select(i => int.TryParse(Store.Str(i.Body, "Version"), out var v) ? v : 0).Cast<int?>().LastOrDefault()
            };
        }

        static DateTime When(string time) => DateTime.TryParse(time, out var t) ? new DateTime(t.Ticks, DateTimeKind.Unspecified) : DateTime.Today;

        /// <summary>
        /// The permission names PermissionRepository reads ("View_Guestbook", "Modify_Guestbook", ...):
        /// a view permission for each module the profile has, and with write access (the carer's, or
        /// for the profile's own display the profile's) the modify and event permissions too.
        /// </summary>
        JsonArray Permissions(Session s, string profile)
        {
            var p = S.Get("profiles", profile)?.Body;
            var carer = S.Get("profiles/carers", s.UserId.ToString(), profile);
            var write = s.ProfileId?.ToString() == profile ? Store.Str(p, "WriteAccess") == "true" : carer?.Deleted == false && Store.Str(carer.Body, "WriteAccess") == "true";
            var names = modules.Where(m => p != null && (m.Value == null || Store.Str(p, m.Value) == "true"))
                .SelectMany(m => write ? new[] { "View_" + m.Key, "Modify_" + m.Key } : new[] { "View_" + m.Key }).ToList();
            if (write && p != null)
                names.AddRange(new[] { "SetupDevice", "ModifyEventStatus" });
            return new JsonArray(names.Select(n => (JsonNode)n).ToArray());
        }

        /// <summary>
        /// One carer of a profile with what the signed-in user may see and change about them
        /// (CarerPermissionsContract), by the rules of the app's LocalDBService.GetCarerAsync.
        /// </summary>
        JsonObject CarerPermissions(Req x, Item pc)
        {
            var c = (JsonObject)pc.Body.DeepClone();
            bool Is(JsonObject o, string k) => Store.Str(o, k) == "true";
            var viewerOrg = !string.IsNullOrEmpty(Store.Str(OrganizationOf(x.Me, null), "OrganizationName"));
            var carerOrg = Is(c, "OrganizationUser");
            var self = Store.Str(c, "CarerId") == x.Me.ToString();
            var unowned = string.IsNullOrEmpty(Store.Str(S.Get("profiles", x.Scope)?.Body, "OrganizationName"));
            var modify = Permissions(x.Session, x.Scope).Any(p => p.ToString() == "Modify_FamilyCarers");
            var admin = Store.Prop(S.Get("userinfo", x.Me.ToString())?.Body, "GlobalPermissions") is JsonArray g && g.Any(p => p.ToString() == "UserAdministration");
            var privateSettings = self || (viewerOrg && carerOrg && admin) || (viewerOrg && !carerOrg && modify && !Is(c, "Registered"));
            c["AccessLevelVisible"] = !viewerOrg && !carerOrg && !Is(c, "Guest");
            c["AccessLevelEditable"] = !viewerOrg && !carerOrg && !Is(c, "Guest") && unowned && !self;
            c["PrivateSettingsEditable"] = privateSettings;
            c["DeletionPermitted"] = !carerOrg && (viewerOrg ? modify : unowned || self);
            c["NameEditable"] = Is(c, "Guest") || privateSettings;
            c["IsSelfEditing"] = self;
            c["CanGuestBeInvited"] = Is(c, "Guest") && (carerOrg ? admin : modify);
            c["CanBeReinvited"] = !string.IsNullOrWhiteSpace(Store.Str(c, "Email")) && !Is(c, "Registered") && !carerOrg && !viewerOrg || (carerOrg ? admin : modify);
            c["HasProperPermission"] = carerOrg ? admin : modify;
            return c;
        }

        JsonObject ProfileConfig(Session s, string profile)
        {
            JsonArray List(string key) => Store.Arr(S.Query(key, profile));
            return new JsonObject
            {
                ["ResultVersion"] = S.Version, ["EventImages"] = List("eventimages"), ["Carers"] = List("profiles/carers"), ["Tags"] = List("tags"),
                ["EventSounds"] = List("eventsounds"), ["ProfileViews"] = List("profileview"), ["StreamSources"] = List("streamsources"),
                ["Games"] = List("games"), ["Permissions"] = Permissions(s, profile), ["Positions"] = List("carerpositions")
            };
        }

        /// <summary>
        /// Every other route: a collection named by the route's words, read, written and deleted
        /// as the verb says; binary bodies are kept and served back.
        /// </summary>
        IResult Generic(Req x)
        {
            var key = x.Key;
            if (x.Method == "GET")
            {
                if (x.Blob != null)
                {
                    var owner = x.Id ?? (key == "userinfo" ? x.Me.ToString() : x.Scope);
                    foreach (var k in new[] { $"{key}/{owner}/{x.Blob}", $"{key}/{owner}/image", $"userinfo/{owner}/image" })
                        if (S.Blobs.TryGetValue(k, out var bytes))
                            return Results.Bytes(bytes, "application/octet-stream");
                    return Results.NotFound();
                }
                if (key.EndsWith("/count"))
                    return J(S.Query(key.Substring(0, key.Length - 6), x.Scope, x.Q).Count);
                if (x.Id != null)
                    return S.Get(key, x.Id, x.Scope) is Item i && !i.Deleted ? J(i.Body) : Error(key == "profiles" ? "ProfileDoesNotExist" : "ItemDoesNotExist", 404);
                if (int.TryParse(x["version"], out var since))
                    return J(new JsonObject { ["resultVersion"] = S.Version, ["items"] = Store.Arr(S.Query(key, x.Scope, x.Q, true, since)) });
                var items = S.Query(key, x.Scope, x.Q);
                // A user with no device or organisation settings stored gets empty ones, not nothing.
                return singles.Contains(key) ? J(items.LastOrDefault()?.Body ?? (key.StartsWith("userdeviceconfig") ? new JsonObject() : null)) : J(Store.Arr(items));
            }
            if (x.Method == "DELETE")
                return x.Id != null && S.Delete(key, x.Id, x.Scope) ? Results.Ok() : Error("ItemDoesNotExist", 404);
            if (x.Bin != null)
            {
                var owner = x.Id ?? (key == "userinfo" ? x.Me.ToString() : x.Scope) ?? Guid.NewGuid().ToString();
                S.Blobs[$"{key}/{owner}/{x.Blob ?? "file"}"] = x.Bin;
                if (x.Json is JsonObject data)
                    S.Upsert(key, owner, data, x.Scope, x.Me);
                return J(new JsonObject { ["Id"] = Store.IdNode(owner) });
            }
            if (x.Json is JsonArray list)
            {
                foreach (var e in list.OfType<JsonObject>())
                    S.Upsert(key, null, (JsonObject)e.DeepClone(), x.Scope, x.Me);
                return Results.Ok();
            }
            var body = x.Json as JsonObject;
            if (body == null || body.Count == 0)
            {
                // Calls that carry their data in the query are kept as that data.
                body = new JsonObject();
                foreach (var kv in x.Q.Where(kv => !Eq(kv.Key, "id")))
                    body[kv.Key] = kv.Value.ToString();
            }
            return J(S.Upsert(key, x.Id, body, x.Scope, x.Me).Body);
        }
    }
}
