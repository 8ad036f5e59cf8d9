/*
 * Integration tests drive the app's account, web-request and sync code against a live backend and
 * check the results both through the app's own services and through raw HTTP calls made with a
 * separate token. ServiceAccounts makes a new carer for each test and sends plain requests. The
 * sync tests build a signed-in, profile-scoped SynchronizedDataService, change data on one side,
 * then call SyncUntil until the other side shows the change. Each test that signs in logs out in a
 * finally block. The configuration tests build a fresh Configuration by reflection to prove that
 * values reach settings storage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using DorveRex.Core;
using DorveRex.Core.DBWrappper;
using DorveRex.Core.LocalModel;
using JaltaLin.Contracts;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DorveRex.Tests
{
    /// <summary>
    /// Sign-up and sign-in as the app does them, against the backend stand-in.
    /// </summary>
    static class ServiceAccounts
    {
        /// <summary>
        /// The shared password for every account SignUp makes, so tests can sign in again with it.
        /// </summary>
        public const string Password = "Secret12!";

        public static async Task<string> SignUp()
        {
            // The value is discarded; the property is read only so that AppHost is touched before
            // WebAPIService is first used.
            _ = AppHost.Activity;
            // A new Guid in "N" form gives 32 hex digits with no hyphens, so each call registers a
            // distinct address and tests never collide on an existing account.
            var email = $"carer-{Guid.NewGuid():N}@example.test";
            // The name "Carer" given here is what
            // ARejectedTokenIsRefreshedOnceAndTheRequestRetried later expects back from
            // GetCurrentUser.
            await new WebAPIService().RegisterUser(email, Password, "Carer", null, "en-GB", null);
            return email;
        }

        /// <summary>
        /// A request to the backend stand-in from a plain HTTP client with the given token.
        /// </summary>
        public static Task<HttpResponseMessage> Send(HttpMethod method, string path, string token, object body = null)
        {
            // The path is appended to AppHost.ApiPath as it stands, so callers pass a relative
            // path such as "userInfo" or "screenMessages/" plus an id.
            var request = new HttpRequestMessage(method, AppHost.ApiPath + path);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            // With no body the request is sent without content; otherwise JObject.FromObject
            // serializes the object's properties under the names they are declared with.
            if (body != null)
                request.Content = new StringContent(JObject.FromObject(body).ToString(), Encoding.UTF8, "application/json");
            // A new HttpClient outside the app's services, so nothing refreshes or retries: the
            // status code is the server's own answer to exactly this token.
            return new HttpClient().SendAsync(request);
        }
    }

    public class ServiceAuthTests
    {
        [Fact]
        public async Task SignsInAndRefreshesTheToken()
        {
            var email = await ServiceAccounts.SignUp();
            var auth = await AuthService.GetAuthentication(email, ServiceAccounts.Password, null, null);
            Assert.NotNull(auth);
            var before = auth.AccessToken;
            // Proves the first token works, so a later OK after the refresh is not just a server
            // that accepts anything.
            Assert.Equal(HttpStatusCode.OK, (await ServiceAccounts.Send(HttpMethod.Get, "userInfo", before)).StatusCode);

            // RefreshToken must both report success and replace AccessToken on the same object;
            // the old value is kept in before to show it changed.
            Assert.True(await auth.RefreshToken());
            Assert.NotEqual(before, auth.AccessToken);
            Assert.Equal(HttpStatusCode.OK, (await ServiceAccounts.Send(HttpMethod.Get, "userInfo", auth.AccessToken)).StatusCode);
        }

        [Fact]
        public async Task ADeviceLoginIsStoredAndItsRefreshedTokenKeptForTheNextStart()
        {
            // Touches AppHost before any service runs, because this test calls no SignUp.
            _ = AppHost.Activity;
            var auth = await AuthService.GetNewDeviceAuthentication("device-" + Guid.NewGuid().ToString("N"));
            try
            {
                // The tokens are kept encrypted, each time under a new IV.
                var settings = Dependentor.SettingsStorage.GlobalInstance;
                // Per-user settings live under name + "_" + the index whose UserIds_ entry holds
                // this user's id. For example, a UserIdscount of "2" with the id under UserIds_1
                // gives "RefreshAccessTokens_1". Single throws if the id is stored at no index or
                // at more than one, and int.Parse throws if the count is missing.
                string Key(string name) => name + "_" + Enumerable.Range(0, int.Parse(settings.GetValue("UserIdscount")))
                    .Single(i => settings.GetValue("UserIds_" + i) == auth.UserId.ToString());
                // The suffix is appended after the index, so the IV of the refresh token is read
                // from a key such as "RefreshAccessTokens_1IVKey".
                string Setting(string name, string suffix = "") => settings.GetValue(Key(name) + suffix);
                // Read before the refresh so the refresh can be shown to save the token under a
                // new IV.
                var firstIV = Setting("RefreshAccessTokens", "IVKey");
                Assert.True(await auth.RefreshToken());
                // Reload reads settings storage again, so this checks what was saved, not what is
                // held in memory.
                var stored = ServiceConfigurationTests.Reload().GetUserLogin(auth.UserId);
                Assert.Equal(auth.UserData.RefreshAccessToken, stored.RefreshAccessToken);
                Assert.Equal(auth.AccessToken, stored.AuthorizationAccessToken);
                // The raw stored texts must not hold or equal the live tokens, which shows they
                // were not saved as plain text.
                Assert.DoesNotContain(auth.AccessToken, Setting("AuthorizationAccessTokens"));
                Assert.NotEqual(auth.UserData.RefreshAccessToken, Setting("RefreshAccessTokens"));
                Assert.NotEqual(firstIV, Setting("RefreshAccessTokens", "IVKey"));

                // A token saved before tokens were encrypted is still read.
                settings.PutValue(Key("RefreshAccessTokens"), "plain");
                // A null IV together with a plain value is the form this reads as an unencrypted
                // token, which must then come back unchanged.
                settings.PutValue(Key("RefreshAccessTokens") + "IVKey", null);
                Assert.Equal("plain", ServiceConfigurationTests.Reload().GetUserLogin(auth.UserId).RefreshAccessToken);
            }
            finally
            {
                // Runs even when an assertion fails, so the stored device login does not remain in
                // settings for later tests.
                await WebAPIService.AuthenticateWebAPIUser(auth.UserId).Logout(false);
            }
        }

        [Fact]
        public async Task AWrongPasswordGivesNoSession()
        {
            var email = await ServiceAccounts.SignUp();
            // Both sign-in entry points answer a wrong password with null rather than an
            // exception.
            Assert.Null(await AuthService.GetAuthentication(email, "Wrong12!", null, null));
            Assert.Null(await new WebAPIService().AuthenticateUserAsync(email, "Wrong12!", null, null));
        }

        [Fact]
        public async Task ARejectedTokenIsRefreshedOnceAndTheRequestRetried()
        {
            var email = await ServiceAccounts.SignUp();
            var auth = await AuthService.GetAuthentication(email, ServiceAccounts.Password, null, null);
            // The access token held in UserData is overwritten with one the server cannot accept,
            // while its refresh token is left as it was.
            var stale = auth.UserData;
            stale.AuthorizationAccessToken = "stale";
            // GetCurrentUser can return the carer only if the rejected call is recovered from with
            // the refresh token and sent again.
            var user = await WebAPIService.AuthenticateWebAPIUser(stale).GetCurrentUser();
            Assert.Equal("Carer", user.Name);
        }
    }

    public class ServiceWebResourceTests
    {
        /// <summary>
        /// The address a WebResource builds (the class is internal to DorveRex.Core).
        /// </summary>
        static string Uri(string path, object parameters)
        {
            // WebResource is reached by reflection; if its five-parameter constructor changes,
            // GetConstructor returns null and Invoke throws a NullReferenceException.
            var type = typeof(AuthService).Assembly.GetType("DorveRex.Core.DBWrappper.WebResource");
            var ctor = type.GetConstructor(new[] { typeof(AuthService), typeof(string), typeof(object), typeof(string), typeof(string) });
            // The AuthService and the last two strings are passed as null, so only the path and
            // the parameters shape RequestUri.
            return (string)type.GetProperty("RequestUri").GetValue(ctor.Invoke(new object[] { null, path, parameters, null, null }));
        }

        [Fact]
        public void PlaceholdersAreFilledAndTheOtherParametersAppendedAsQuery()
        {
            _ = AppHost.Activity;
            var api = Configuration.Current.APIPath;
            // Every {id} placeholder takes the same value, 5, and page, which matches no
            // placeholder, is appended as the query.
            Assert.Equal(api + "visits/5/tasks/5?page=2", Uri("visits/{id}/tasks/{id}", new { id = 5, page = 2 }));
            // When the path already has a query, further parameters are joined with & rather than
            // a second ?.
            Assert.Equal(api + "sync?view=mobile&version=3", Uri("sync?view=mobile", new { version = 3 }));
            // A value that contains braces is escaped to %7B and %7D and is not expanded again as
            // a placeholder, while page is still appended.
            Assert.Equal(api + "items/%7Bpage%7D?page=1", Uri("items/{id}", new { id = "{page}", page = 1 }));
            // With null parameters the address is the API path plus the path alone.
            Assert.Equal(api + "profile", Uri("profile", null));
        }

        [Fact]
        public void ValuesAreEscapedNullsLeftEmptyAndDatesSortable()
        {
            _ = AppHost.Activity;
            var uri = Uri("search", new { text = "a b&c/d?", tagId = (Guid?)null, from = new DateTime(2024, 3, 5, 14, 30, 0) });
            // Space, &, / and ? become %20, %26, %2F and %3F; a null Guid? still writes its name
            // with an empty value; the DateTime is written year-month-day with its colons as %3A;
            // parameters follow the declaration order of the anonymous type.
            Assert.Equal(Configuration.Current.APIPath + "search?text=a%20b%26c%2Fd%3F&tagId=&from=2024-03-05T14%3A30%3A00", uri);
        }
    }

    public class ServiceSyncTests
    {
        /// <summary>
        /// Signs a new carer in through the data service the app starts with, makes a profile and
        /// syncs it once, so its data is kept in the local database.
        /// </summary>
        static async Task<(SynchronizedDataService service, Guid profileId, string token)> SignedInWithProfile()
        {
            var email = await ServiceAccounts.SignUp();
            // The login service wraps both the web and the local database services.
            var login = new SynchronizedDataService(new WebAPIService(), new LocalDBService());
            // Signing in returns a new service for this user, which is cast back to
            // SynchronizedDataService.
            var user = (SynchronizedDataService)await login.AuthenticateUserAsync(email, ServiceAccounts.Password, null, null);
            var profile = ProfileModel.CreateDefault("Gran", false, null);
            await user.CreateProfileForCurrentUser(profile, "Carer", "en");
            // SelectProfile returns a service scoped to the new profile, and only that one is used
            // for syncing.
            var service = (SynchronizedDataService)user.SelectProfile(new SingleProfileID(profile.Id));
            // The ?. covers a profile not yet in the local database; LastSynced turning non-null
            // shows that the first sync stored it.
            await SyncUntil(service, async () => (await service.GetProfileAsync(profile.Id))?.LastSynced != null);
            // A second sign-in supplies the token for raw HTTP checks, apart from the session the
            // service holds.
            return (service, profile.Id, (await AuthService.GetAuthentication(email, ServiceAccounts.Password, null, null)).AccessToken);
        }

        /// <summary>
        /// ForceSync returns at once while another pass runs (the first one, or a timer's), so it
        /// is called again until the condition holds.
        /// </summary>
        static async Task SyncUntil(SynchronizedDataService service, Func<Task<bool>> condition)
        {
            // A deadline of 15 seconds, with a pause of 100 ms between passes.
            var until = DateTime.UtcNow.AddSeconds(15);
            // The do-while makes at least one pass and checks the condition after it, so a change
            // the first pass brings ends the loop at once.
            do
            {
                await service.ForceSync();
                if (await condition())
                    return;
                await Task.Delay(100);
            } while (DateTime.UtcNow < until);
            // Reached only after the deadline passes without the condition holding.
            Assert.Fail("sync did not bring the change");
        }

        [Fact]
        public async Task ALocallyAddedMessageIsPushedToTheServer()
        {
            var (service, profileId, token) = await SignedInWithProfile();
            try
            {
                var message = new ScreenMessageModel { Message = "Lunch at noon", ValidFrom = DateTime.Today, Type = MessageType.Normal, ModifiedAt = DateTime.UtcNow };
                // The join row ties the message to the synced profile, which it needs to be pushed
                // with that profile's data.
                message.ProfileScreenMessages = new List<ProfileScreenMessageModel> { new ProfileScreenMessageModel { ProfileId = profileId, ScreenMessageId = message.Id } };
                await service.InsertScreenMessageAsync(message);

                // Polls the server until the message id resolves, then fetches it once more to
                // read its body.
                await SyncUntil(service, async () => (await ServiceAccounts.Send(HttpMethod.Get, "screenMessages/" + message.Id, token)).IsSuccessStatusCode);
                var remote = JObject.Parse(await (await ServiceAccounts.Send(HttpMethod.Get, "screenMessages/" + message.Id, token)).Content.ReadAsStringAsync());
                Assert.Equal("Lunch at noon", (string)remote["Message"]);
            }
            finally
            {
                // Logout runs in finally so a failed assertion still ends the session.
                await service.Logout();
            }
        }

        [Fact]
        public async Task ALocallyAddedEventScheduleIsPushedToTheServer()
        {
            var (service, profileId, token) = await SignedInWithProfile();
            try
            {
                var schedule = new EventScheduleModel { Title = "Walk in the park", FirstOccurrence = DateTime.Today.AddHours(10), ModifiedAt = DateTime.UtcNow };
                // As with messages, the join row links the schedule to the profile so that a sync
                // sends it.
                schedule.ProfileEventSchedules = new List<ProfileEventScheduleModel> { new ProfileEventScheduleModel { ProfileId = profileId, EventScheduleId = schedule.Id } };
                await service.InsertEventSchedule(schedule);

                await SyncUntil(service, async () => (await ServiceAccounts.Send(HttpMethod.Get, "eventSchedules/" + schedule.Id, token)).IsSuccessStatusCode);
                var remote = JObject.Parse(await (await ServiceAccounts.Send(HttpMethod.Get, "eventSchedules/" + schedule.Id, token)).Content.ReadAsStringAsync());
                Assert.Equal("Walk in the park", (string)remote["Title"]);
            }
            finally
            {
                await service.Logout();
            }
        }

        [Fact]
        public async Task TheTasksOfAnOccurrenceFirstMarkedDoneLocallyArePushedWithIt()
        {
            var (service, profileId, token) = await SignedInWithProfile();
            try
            {
                var schedule = new EventScheduleModel { Title = "Pills", FirstOccurrence = DateTime.Today.AddHours(9), ModifiedAt = DateTime.UtcNow };
                schedule.ProfileEventSchedules = new List<ProfileEventScheduleModel> { new ProfileEventScheduleModel { ProfileId = profileId, EventScheduleId = schedule.Id } };
                await service.InsertEventSchedule(schedule);
                var taskId = Guid.NewGuid();
                var info = new EventInfoModel { Id = Guid.NewGuid(), EventScheduleId = schedule.Id, ProfileId = profileId, EventTime = DateTime.Today.AddHours(9), ConfirmedAt = DateTime.UtcNow };
                // The single task is marked done together with the occurrence, in the same call
                // that stores it locally.
                await service.SetEventInfo(info, new[] { new EventInfoTaskModel { EventScheduleTaskId = taskId, Done = true } }, true);

                // A plain text search of the response body for the task id; Guids hold only hex
                // digits and hyphens, so they go into the query unescaped.
                await SyncUntil(service, async () => (await (await ServiceAccounts.Send(HttpMethod.Get, $"events/getEventInfos?profileId={profileId}&eventScheduleId={schedule.Id}", token))
                    .Content.ReadAsStringAsync()).Contains(taskId.ToString()));
            }
            finally
            {
                await service.Logout();
            }
        }

        [Fact]
        public async Task AMessageChangedOnTheServerIsPulledIntoTheLocalDatabase()
        {
            var (service, profileId, token) = await SignedInWithProfile();
            try
            {
                var id = Guid.NewGuid();
                // The test picks the message id, so the later PUT and the local lookups can use it
                // directly.
                var posted = await ServiceAccounts.Send(HttpMethod.Post, "screenMessages", token, new
                {
                    Id = id, Message = "Lunch at noon", ValidFrom = DateTime.Today, ModifiedAt = DateTime.UtcNow,
                    ProfileScreenMessages = new[] { new { Id = Guid.NewGuid(), ProfileId = profileId } }
                });
                Assert.True(posted.IsSuccessStatusCode);
                // The first pull must bring the message into the local database before the change
                // on the server is made.
                await SyncUntil(service, async () => (await service.GetScreenMessageDetailsAsync(id))?.Message == "Lunch at noon");

                Assert.True((await ServiceAccounts.Send(HttpMethod.Put, "screenMessages/" + id, token, new { Message = "Dinner at six" })).IsSuccessStatusCode);
                // Right after the PUT the local copy still holds the old text, which shows that
                // only a later sync pass carries the change.
                Assert.Equal("Lunch at noon", (await service.GetScreenMessageDetailsAsync(id)).Message);
                await SyncUntil(service, async () => (await service.GetScreenMessageDetailsAsync(id))?.Message == "Dinner at six");
            }
            finally
            {
                await service.Logout();
            }
        }

        [Fact]
        public async Task EventSoundsStayInTheLocalDatabaseWhenOneIsRenamedOnTheServer()
        {
            var (service, profileId, token) = await SignedInWithProfile();
            try
            {
                var bell = Guid.NewGuid();
                // Two sounds are posted so the count can show that the rename neither drops nor
                // duplicates one.
                foreach (var (id, name) in new[] { (bell, "Bell"), (Guid.NewGuid(), "Chime") })
                    Assert.True((await ServiceAccounts.Send(HttpMethod.Post, "eventsounds?profileId=" + profileId, token, new { Id = id, Name = name, ProfileId = profileId })).IsSuccessStatusCode);
                await SyncUntil(service, async () => (await service.GetEventSoundsAsync(profileId)).Count() == 2);

                Assert.True((await ServiceAccounts.Send(HttpMethod.Put, "eventsounds/" + bell, token, new { Name = "Gong" })).IsSuccessStatusCode);
                await SyncUntil(service, async () => (await service.GetEventSoundsAsync(profileId)).Any(s => s.Name == "Gong"));
                // Checked again after the rename has synced, so it reflects the updated local
                // list.
                Assert.Equal(2, (await service.GetEventSoundsAsync(profileId)).Count());
            }
            finally
            {
                await service.Logout();
            }
        }

        [Fact]
        public async Task ASyncedEventSoundIsKeptWhereTheEventPageLooksForIt()
        {
            var (service, profileId, token) = await SignedInWithProfile();
            try
            {
                var bell = Guid.NewGuid();
                Assert.True((await ServiceAccounts.Send(HttpMethod.Post, "eventsounds?profileId=" + profileId, token, new { Id = bell, Name = "Bell", ProfileId = profileId })).IsSuccessStatusCode);
                // Send only writes JSON, so the three raw bytes are uploaded through a separate
                // request that carries the same bearer token.
                var upload = new HttpRequestMessage(HttpMethod.Put, AppHost.ApiPath + "eventsounds/" + bell + "/sound") { Content = new ByteArrayContent(new byte[] { 1, 2, 3 }) };
                upload.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                Assert.True((await new HttpClient().SendAsync(upload)).IsSuccessStatusCode);
                // The event page lists and plays the sounds whose file is kept as ID.mp3.
                await SyncUntil(service, () => Task.FromResult(FileStorage.GetInstance().SoundFileExists(bell + MediaFileExtension.Mp3)));
            }
            finally
            {
                await service.Logout();
            }
        }
    }

    public class ServiceConfigurationTests
    {
        /// <summary>
        /// A new Configuration read from settings storage, as the app builds Current when it starts.
        /// </summary>
        internal static Configuration Reload() => (Configuration)Activator.CreateInstance(typeof(Configuration), nonPublic: true);

        [Fact]
        public void StoredSettingsAreReadBackByANewConfiguration()
        {
            _ = AppHost.Activity;
            var current = Configuration.Current;
            // The original values are kept so the finally block can restore the shared Current for
            // other tests.
            var (day, dimFrom, echo) = (current.FirstDayOfWeek, current.DimFromTime, current.EchoCancellationEnabled);
            try
            {
                // Setting these on Current must write them to storage, since Reload reads only
                // from storage.
                current.FirstDayOfWeek = DayOfWeek.Sunday;
                current.DimFromTime = new TimeSpan(21, 30, 0);
                current.EchoCancellationEnabled = false;
                var reloaded = Reload();
                Assert.Equal(DayOfWeek.Sunday, reloaded.FirstDayOfWeek);
                Assert.Equal(new TimeSpan(21, 30, 0), reloaded.DimFromTime);
                Assert.False(reloaded.EchoCancellationEnabled);
                Assert.Equal(AppHost.ApiPath, reloaded.APIPath);
                // Setting null must be stored in a form that a new Configuration reads back as
                // null rather than as false.
                current.EchoCancellationEnabled = null;
                Assert.Null(Reload().EchoCancellationEnabled);
            }
            finally
            {
                (current.FirstDayOfWeek, current.DimFromTime, current.EchoCancellationEnabled) = (day, dimFrom, echo);
            }
        }
    }
}
