/*
 * Runs end-to-end checks that something done on the backend reaches an already set-up display app
 * as a pushed message, and that the app then acts on it. Each test sets up a display through
 * AppRun, then drives the backend. It does so over HTTP with the shared client, or through a
 * signed-in user object. It then polls the app with AppHost.WaitFor until the expected page, list
 * item or call state appears. Every test signs out in a finally block, so the next test starts
 * signed out whatever the outcome.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using DorveRex.Core;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

namespace DorveRex.Tests
{
    /// <summary>
    /// What the backend pushes to a set-up display: it reaches the app's messaging service through
    /// the Firebase stand-in, and the app acts on it.
    /// </summary>
    public class PushTests
    {
        /// <summary>
        /// A single static client serves every request in the class, so connections are reused
        /// across tests.
        /// </summary>
        static readonly HttpClient http = new HttpClient();

        /// <summary>
        /// Posts with no body and returns the reply text; the status code is not checked.
        /// </summary>
        static async Task<string> Post(string path) => await (await http.PostAsync(AppHost.ApiPath + path, null)).Content.ReadAsStringAsync();

        [Fact]
        public async Task AnEventACarerAddsIsPushedToTheDisplayAtOnce()
        {
            // Gives both the signed-in user that owns the profile and the profile id, so the test
            // can act on that profile from the backend side.
            var (user, profileId) = await AppRun.SetUpDisplayFor();
            try
            {
                // Once the display has registered its push token and ended its sign-in sync (its
                // profile is then read from the local database, stamped): a refresh pushed during
                // a sync waits for the 30-second timer.
                AppHost.WaitFor(() => Configuration.Current.PNRegistration != null);
                // The app's own local database service, read directly so the test can see when the
                // sign-in sync has stamped the profile.
                var display = ApplicationController.Instance.DBService;
                // Polls every 50 ms for up to 20 seconds; a profile not found yet (null) counts as
                // not synced.
                for (var until = DateTime.UtcNow.AddSeconds(20); (await display.GetProfileAsync(profileId))?.LastSynced == null; await Task.Delay(50))
                    if (DateTime.UtcNow > until) throw new TimeoutException("display not synced");
                await AppRun.AddEvent(user, profileId, "Dentist", DateTime.Today.AddHours(23));
                // Well before the 30-second timer, which a registered display no longer runs.
                AppHost.WaitFor(() => Descendants(AppRun.Top()).OfType<ListView>()
                    .Any(l => l.ItemsSource?.OfType<ProfileVM.EventVM>().Any(e => e.Title == "Dentist") == true), 10);
            }
            finally
            {
                // Runs even when a wait throws, so a failed test does not leave the app signed in.
                await AppRun.SignOut();
            }
        }

        /// <summary>
        /// Walks the logical tree depth-first, yielding each element before its children's
        /// subtrees, so the ListView is found however deep it sits under the top page.
        /// </summary>
        static IEnumerable<Element> Descendants(Element element) => new[] { element }.Concat(element.LogicalChildren.SelectMany(Descendants));

        [Fact]
        public async Task BrightnessAndVolumeCommandsReachTheDisplayOverTheHubAndItsSettingsAnswer()
        {
            var profileId = await AppRun.SetUpDisplay();
            try
            {
                // Brightness is sent as a percentage, and the window's ScreenBrightness is a 0 to
                // 1 fraction, so 40 is expected to show as 0.4.
                await Post($"devices/{profileId}/commands/SetBrightness?value=40");
                AppHost.WaitFor(() => AppRun.Running.Window.Attributes.ScreenBrightness == 0.4f);
                await Post($"devices/{profileId}/commands/SetRingVolume?value=60");
                // GetCurrentSettings answers in the POST reply itself, so its JSON is parsed
                // straight from the body.
                var settings = JObject.Parse(await Post($"devices/{profileId}/commands/GetCurrentSettings"));
                Assert.Equal(40, (int)settings["ApplicationScreenBrightness"]);
                // Expects 57 rather than the 60 sent, so the check pins the ring volume the
                // display reports back, not the requested one.
                Assert.Equal(57, (int)settings["DeviceRingVolume"]);
            }
            finally
            {
                await AppRun.SignOut();
            }
        }

        [Fact]
        public async Task ACarersCallRingsOnTheDisplayAndItsDeclineReachesTheCaller()
        {
            var (user, profileId) = await AppRun.SetUpDisplayFor();
            try
            {
                // The display's video account is the one the carer calls.
                var videoAccount = (await user.GetProfileAsync(profileId)).VideoAccount;
                // A separate carer places the call; its email is kept to sign in as that carer
                // further down.
                var (caller, email) = await AppRun.SignUpCarer();
                var call = await caller.VideoSignalStartCall(videoAccount, null, "OpenTok");
                // The call is pushed to the display, which shows its video page.
                AppHost.WaitFor(() => AppRun.Top() is XForms.ProfileVideoPage);
                // Declines by running the page view model's RejectCallCommand on the main thread.
                AppHost.OnMain(() => { ((Cyvimex.VideoVM)AppRun.Top().BindingContext).RejectCallCommand.Execute(null); return 0; });
                AppHost.WaitFor(() => AppRun.Top() is XForms.ProfileScreenPage);

                // What the backend queued for the caller's video account, read as the caller.
                var token = JObject.Parse(await (await http.PostAsync(AppHost.ApiPath + "Token",
                    new StringContent($"grant_type=password&username={Uri.EscapeDataString(email)}&password={Uri.EscapeDataString(AppRun.Password)}", System.Text.Encoding.UTF8, "application/x-www-form-urlencoded")))
                    .Content.ReadAsStringAsync()).Value<string>("access_token");
                // Lists the signals queued for the caller, authorised by the bearer token from the
                // password grant above.
                var read = new HttpRequestMessage(HttpMethod.Get, AppHost.ApiPath + "videoSignals");
                read.Headers.Add("Authorization", "Bearer " + token);
                var signals = JArray.Parse(await (await http.SendAsync(read)).Content.ReadAsStringAsync());
                // The decline must appear as a userreject signal for this call's own conference,
                // not just any signal.
                Assert.Contains(signals, s => (string)s["LogVideoEventType"] == "userreject" && (string)s["ConferenceId"] == call.ConferenceId);
            }
            finally
            {
                await AppRun.SignOut();
            }
        }

        [Fact]
        public async Task TheDisplaysCallToACarerEndsWhenTheCarerHangsUp()
        {
            var (user, profileId) = await AppRun.SetUpDisplayFor();
            // Taken before the try so the finally block can end a call left open.
            var videoService = Dependentor.VideoService.GlobalInstance;
            try
            {
                // Single() throws unless exactly one login is stored; that login's id picks the
                // display's database service.
                var display = ApplicationController.Instance.GetDBServiceForUser(Configuration.Current.GetUserLogins().Single().UserId);
                // The fixed conference id is the one the hang-up below must name.
                videoService.StartCall(display, user.VideoAccounts.First(), "display-call");
                Assert.True(videoService.HaveCall());
                // The display's push registration is made after its screen shows; the hang-up is pushed to it.
                AppHost.WaitFor(() => Configuration.Current.PNRegistration != null);
                // The carer hangs up on the display's video account, with the same conference id.
                await user.VideoSignalUserHangUp((await user.GetProfileAsync(profileId)).VideoAccount, "display-call");
                AppHost.WaitFor(() => !videoService.HaveCall());
            }
            finally
            {
                // Ends the call in case the test failed before the hang-up arrived.
                videoService.EndCall();
                await AppRun.SignOut();
            }
        }
    }
}
