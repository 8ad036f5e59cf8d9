using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DorveRex.Core;
using DorveRex.Core.DBWrappper;
using DorveRex.Core.LocalModel;
using JaltaLin.Contracts;
using Xamarin.Forms;
using Xunit;

namespace DorveRex.Tests
{
    /// <summary>
    /// A carer's and a display's part of an app run, through the app's own services and pages.
    /// </summary>
    static class AppRun
    {
        public const string Password = "Secret12!";

        static DorveRex.Droid.MainActivity running;

        /// <summary>
        /// The MainActivity Android would hand an intent to: the one launched last.
        /// </summary>
        public static DorveRex.Droid.MainActivity Running => running ??= AppHost.Activity;

        /// <summary>
        /// The page on top; read on the main thread (inside AppHost.WaitFor conditions).
        /// </summary>
        public static Page Top() => ((NavigationPage)Application.Current.MainPage).CurrentPage;

        public static Page Showing => AppHost.OnMain(Top);

        /// <summary>
        /// A new carer signed up (SignUpVC's call) and in (LoginVM's), on the sign-in service
        /// ApplicationController makes.
        /// </summary>
        public static async Task<(IDBUserService user, string email)> SignUpCarer()
        {
            _ = AppHost.Activity;
            var email = $"run-{Guid.NewGuid():N}@example.test";
            var login = new SynchronizedDataService(new WebAPIService(), new LocalDBService());
            await login.RegisterUser(email, Password, "Carer", null, "en-GB", null);
            return (await login.AuthenticateUserAsync(email, Password, null, null), email);
        }

        /// <summary>
        /// A profile with its default view, stored as CreateProfileVM stores it.
        /// </summary>
        public static async Task<Guid> CreateProfile(IDBUserService user, string name, Action<ProfileModel> edit = null)
        {
            var profile = ProfileModel.CreateDefault(name, false, null);
            edit?.Invoke(profile);
            await user.CreateProfileForCurrentUser(profile, "Carer", "en");
            await user.SelectProfile(profile.Id).InsertProfileViewAsync(ProfileViewModel.CreateDefault(profile.Id, null, "en-gb"));
            return profile.Id;
        }

        /// <summary>
        /// A carer's new profile, then its display code typed on the display's login page and
        /// the start button tapped; returns once the display shows the profile's screen.
        /// </summary>
        public static async Task<Guid> SetUpDisplay() => (await SetUpDisplayFor()).profileId;

        public static async Task<(IDBUserService user, Guid profileId)> SetUpDisplayFor(Action<ProfileModel> edit = null)
        {
            var (user, _) = await SignUpCarer();
            var profileId = await CreateProfile(user, "Gran", edit);
            var code = await user.SelectProfile(profileId).AsMultiProfile().GetDisplaySetupCode(profileId);
            AppHost.OnMain(() =>
            {
                var page = Top();
                page.FindByName<Entry>("CodeEntry").Text = code;
                page.FindByName<Button>("SetDesktopBtn").SendClicked();
                return 0;
            });
            AppHost.WaitFor(() => Top() is XForms.ProfileScreenPage);
            return (user, profileId);
        }

        /// <summary>
        /// A one-off event of an hour, saved by the carer as EventDetailsVM saves it.
        /// </summary>
        public static async Task<EventScheduleSegment> AddEvent(IDBUserService user, Guid profileId, string title, DateTime start, params string[] tasks)
        {
            var ev = new EventScheduleSegment
            {
                Id = Guid.NewGuid(), Title = title, ProfileEvent = true, IntervalType = IntervalTypes.Single,
                FirstOccurrence = start, SeriesStart = start, LeaveTime = start.AddHours(1), ValidTo = start.AddHours(1),
            };
            ev.ProfileEventSchedules = new List<ProfileEventScheduleModel> { new ProfileEventScheduleModel { ProfileId = profileId, EventScheduleId = ev.Id } };
            ev.Tasks = tasks.Select((t, i) => new EventScheduleTaskModel { Title = t, SortOrder = i }).ToList();
            await new EventSchedules(user.SelectProfile(profileId)).InsertEventSchedule(ev);
            return ev;
        }

        /// <summary>
        /// Android closing the activity and launching the app again in the same process.
        /// </summary>
        public static void Restart() => running = AppHost.OnMain(() =>
        {
            Running.PerformPause();
            Running.PerformStop();
            Running.PerformDestroy();
            var next = new DorveRex.Droid.MainActivity();
            next.PerformCreate(null);
            next.PerformStart();
            next.PerformResume();
            return next;
        });

        /// <summary>
        /// The app's sign-out, back to the login page, so later tests find the app as it started.
        /// </summary>
        public static async Task SignOut()
        {
            // The sign-in's push registration is awaited by nothing: one that ends after the
            // sign-out would leave its id, and the next test's wait for a registration would pass
            // on it.
            AppHost.WaitFor(() => Configuration.Current.PNRegistration != null);
            await AppHost.OnMain(() => ApplicationController.Instance.LogoutAll());
            AppHost.WaitFor(() => Top() is XForms.DisplayLoginPage);
            // Sign-out clears the settings but must keep the server the app is pointed at.
            Assert.Equal(AppHost.ApiPath, Configuration.Current.APIPath);
        }
    }

    public class EndToEndTests
    {
        [Fact]
        public async Task ACarersProfileAndEventAreReadBackFromTheBackendInANewSession()
        {
            var (user, email) = await AppRun.SignUpCarer();
            Assert.NotNull(user);
            var profileId = await AppRun.CreateProfile(user, "Gran");
            var start = DateTime.Today.AddDays(1).AddHours(10);
            var ev = await AppRun.AddEvent(user, profileId, "Dentist", start);

            var login = new SynchronizedDataService(new WebAPIService(), new LocalDBService());
            var again = await login.AuthenticateUserAsync(email, AppRun.Password, null, null);
            Assert.Contains(await again.GetProfilesAsync(), p => p.Id == profileId && p.ShortName == "Gran");
            var read = await again.SelectProfile(profileId).GetEventScheduleDetailsAsync(ev.Id);
            Assert.Equal("Dentist", read.Title);
            Assert.Equal(start, read.FirstOccurrence);
        }

        [Fact]
        public async Task ASelectedProfileWithNoLocalRowIsStillSynced()
        {
            var (user, _) = await AppRun.SignUpCarer();
            var profileId = await AppRun.CreateProfile(user, "Gran");
            var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            var session = typeof(SynchronizedDataService).GetField("shared", flags).GetValue(user);
            var local = (LocalDBService)session.GetType().GetField("Local").GetValue(session);
            Synchronizer NewSynchronizer() => (Synchronizer)Activator.CreateInstance(typeof(Synchronizer), flags, null,
                new[] { session.GetType().GetField("State").GetValue(session), local, session.GetType().GetField("Remote").GetValue(session) }, null);
            try
            {
                await NewSynchronizer().SyncNow(profileId, await local.GetConfig());

                // The user's config is up to date, so the profile's row does not come with it.
                ((SQLite.SQLiteConnection)session.GetType().GetField("Connection").GetValue(session)).Execute("delete from ProfileModel where Id = ?", profileId);
                Assert.True(await NewSynchronizer().SyncNow(profileId, await local.GetConfig()));
            }
            finally
            {
                // Signed out, the synchronizers no longer answer the refresh pushes of other tests.
                await user.Logout(false);
            }
        }

        [Fact]
        public void AnEmptyDisplayCodeIsRefusedAsAWrongCodeIs()
        {
            _ = AppHost.Activity;
            AppHost.WaitFor(() => AppRun.Top() is XForms.DisplayLoginPage);
            Acr.UserDialogs.Dialog alert = null;
            try
            {
                Acr.UserDialogs.UserDialogs.Answer = d => { alert = d; return "ok"; };
                AppHost.OnMain(() =>
                {
                    AppRun.Top().FindByName<Entry>("CodeEntry").Text = "";
                    AppRun.Top().FindByName<Button>("SetDesktopBtn").SendClicked();
                    return 0;
                });
                AppHost.WaitFor(() => alert != null);
            }
            finally
            {
                Acr.UserDialogs.UserDialogs.Answer = null;
            }
            Assert.Equal((AppResources.NoPermission, AppResources.TheDisplaySetupCodeIsIncorrect), (alert.Title, alert.Message));
        }

        internal static IEnumerable<Element> Descendants(Element element) => new[] { element }.Concat(element.LogicalChildren.SelectMany(Descendants));

        [Fact]
        public async Task WhatACarerAddsForTodayIsShownOnTheDisplayAfterItsNextSyncAndATappedEventCanBeMarkedDone()
        {
            var (user, profileId) = await AppRun.SetUpDisplayFor();
            try
            {
                // Until its first sync has ended the display writes to the backend, and its local
                // database, read below, gets the change only at its next sync.
                for (var until = DateTime.UtcNow.AddSeconds(20); (await ApplicationController.Instance.DBService.GetProfileAsync(profileId))?.LastSynced == null; await Task.Delay(50))
                    if (DateTime.UtcNow > until) throw new TimeoutException("display not synced");
                var ev = await AppRun.AddEvent(user, profileId, "Dentist", DateTime.Today.AddHours(23));
                var message = new ScreenMessageModel { Message = "Lunch at noon", ValidFrom = DateTime.Today, Type = MessageType.Normal, ModifiedAt = DateTime.UtcNow };
                message.ProfileScreenMessages = new List<ProfileScreenMessageModel> { new ProfileScreenMessageModel { ProfileId = profileId, ScreenMessageId = message.Id } };
                await user.SelectProfile(profileId).InsertScreenMessageAsync(message);

                // The display syncs at the backend's push, or at its 30-second timer.
                ListView Day() => Descendants(AppRun.Top()).OfType<ListView>()
                    .FirstOrDefault(l => l.ItemsSource?.OfType<ProfileVM.EventVM>().Any(e => e.Title == "Dentist") == true);
                AppHost.WaitFor(() => Day() != null && Descendants(AppRun.Top()).OfType<Label>().Any(l => l.Text == "Lunch at noon"), 75);
                // The list builds the tapped row from its template, as the screen does.
                AppHost.OnMain(() => { Day().NotifyRowTapped(0, 0, null); return 0; });
                var popup = AppHost.OnMain(() => Descendants(AppRun.Top()).OfType<XForms.ProfileEventDetails>().Single());
                AppHost.WaitFor(() => popup.BindingContext is ProfileVM.EventVM { Title: "Dentist" });

                AppHost.OnMain(() => { popup.FindByName<Button>("DoneButton").SendClicked(); return 0; });
                AppHost.WaitFor(() => popup.FindByName<View>("UndoLink").IsVisible && !popup.FindByName<View>("DoneButton").IsVisible);
                var stored = await ApplicationController.Instance.DBService.SelectProfile(profileId).GetEventInfo(ev.Id, DateTime.Today);
                Assert.NotNull(stored?.ConfirmedAt);
            }
            finally
            {
                await AppRun.SignOut();
            }
        }

        [Fact]
        public async Task TheExpiredLicenceOverlayOfTheDisplayOpensTheLicencePaymentWhoseBackLeavesItExpired()
        {
            await AppRun.SetUpDisplayFor(p => { p.TrialEndDate = DateTime.UtcNow.AddDays(-1); p.LicenceStatus = SubscriptionState.Expired; });
            try
            {
                var root = AppRun.Showing;
                View overlay = null;
                AppHost.WaitFor(() => (overlay = Descendants(root).OfType<View>().FirstOrDefault(v => v.IsVisible
                    && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any(t => t.Command == ((ProfileVM)root.BindingContext).ExpiredLicenceLayoutTappedCommand))) != null);
                AppHost.OnMain(() => { overlay.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(overlay); return 0; });
                AppHost.WaitFor(() => AppRun.Top() is XForms.ProfileSettingsLicencePage { BindingContext: PaymentVM });
                // Its Back closes it, and the display is still locked by the expired licence.
                AppHost.OnMain(() => { ((PaymentVM)AppRun.Top().BindingContext).CloseCommand.Execute(null); return 0; });
                AppHost.WaitFor(() => AppRun.Top() == root);
                Assert.True(AppHost.OnMain(() => ((ProfileVM)root.BindingContext).LicenceExpired));
            }
            finally
            {
                await AppRun.SignOut();
            }
        }

        [Fact]
        public async Task TheEventPopupsTasksOpenTheEventsTasksAndATickedTaskIsStored()
        {
            var (user, profileId) = await AppRun.SetUpDisplayFor();
            try
            {
                var ev = await AppRun.AddEvent(user, profileId, "Doctor", DateTime.Today.AddHours(23), "Take pills", "Bring card");
                ListView Day() => Descendants(AppRun.Top()).OfType<ListView>()
                    .FirstOrDefault(l => l.ItemsSource?.OfType<ProfileVM.EventVM>().Any(e => e.Title == "Doctor") == true);
                AppHost.WaitFor(() => Day() != null, 75);
                AppHost.OnMain(() => { Day().NotifyRowTapped(0, 0, null); return 0; });
                var popup = AppHost.OnMain(() => Descendants(AppRun.Top()).OfType<XForms.ProfileEventDetails>().Single());
                AppHost.WaitFor(() => popup.BindingContext is ProfileVM.EventVM { Title: "Doctor" });

                AppHost.OnMain(() => { popup.FindByName<Button>("TasksBtn").SendClicked(); return 0; });
                AppHost.WaitFor(() => AppRun.Top() is EventTasksPage { BindingContext: Core.ViewModels.EventTasksVM { Tasks.Count: 2 } });
                var tasks = AppHost.OnMain(() => (Core.ViewModels.EventTasksVM)AppRun.Top().BindingContext);
                AppHost.OnMain(() => { tasks.SelectedTask = tasks.Tasks.Single(t => t.Title == "Take pills"); tasks.CheckedCommand.Execute(null); return 0; });
                AppHost.WaitFor(() => tasks.SelectedTask == null);
                var stored = await user.GetEventInfoTasksAsync(ev.Id, DateTime.Today, profileId);
                Assert.True(stored.Single(t => t.Title == "Take pills").Checked);
            }
            finally
            {
                await AppRun.SignOut();
            }
        }

        [Fact]
        public async Task AfterTheDisplayIsSetUpTheNextStartSignsInByItself()
        {
            var profileId = await AppRun.SetUpDisplay();
            var firstSession = AppHost.OnMain(() => ApplicationController.Instance.DBService);
            try
            {
                // What a new process would read: a Configuration built from settings storage.
                var stored = (Configuration)Activator.CreateInstance(typeof(Configuration), nonPublic: true);
                Assert.Contains(stored.GetUserLogins(), l => l.DisplayProfileId == profileId && l.RefreshAccessToken != null);
                var before = AppHost.OnMain(() => Application.Current);
                AppRun.Restart();
                Assert.NotSame(before, AppHost.OnMain(() => Application.Current));
                AppHost.WaitFor(() => AppRun.Top() is XForms.ProfileScreenPage);
                Assert.IsType<XForms.DisplayLoginPage>(AppHost.OnMain(() => ((NavigationPage)Application.Current.MainPage).RootPage));
            }
            finally
            {
                await AppRun.SignOut();
                // The first start's session would have ended with its process; in this one it
                // would go on syncing, and its rejected token would sign out the next test's.
                await firstSession.Logout(false);
            }
        }
    }
}
