/*
 * Drives the app's screens in xUnit tests through their view models, controllers and Xamarin.Forms
 * pages, against an account that is really registered and signed in. Most tests first call
 * SignInWithProfile, which fills the shared fields user, service, profile and email. The helpers
 * EventDetails, Calendar, Display, Messages, MessageDetails and Carer read those fields, so they
 * only work after it has run. View models are built and driven on the main thread through
 * AppHost.OnMain and OnMain, and results are awaited with AppHost.WaitFor on a condition, because
 * commands and refreshes finish later. Tests that change process-wide state
 * (Configuration.Current, UserDialogs.Answer, the window timeout controller, the display's
 * settings provider) reset it in finally blocks so later tests start from the same settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Cyvimex;
using Cyvimex.Core;
using DorveRex.Core;
using DorveRex.Core.DBWrappper;
using DorveRex.Core.LocalModel;
using DorveRex.Core.ViewModels;
using JaltaLin.Contracts;
using Xunit;

namespace DorveRex.Tests
{
    /// <summary>
    /// The screens' jobs through their view models, made as the view controllers make them, on the
    /// data service of a carer who signed up and in through the app's own code, with a profile kept
    /// in the local database as the app keeps the open profile.
    /// </summary>
    public class ScreenTests
    {
        /// <summary>
        /// Used for the sign-up and the sign-in in SignInWithProfile, and again by
        /// SignInOnDisplay's callers and AppHost.SignedIn, so the display login and the raw HTTP
        /// calls authenticate as the same carer.
        /// </summary>
        const string Password = "Secret12!";
        /// <summary>
        /// Dispatcher delegate passed to view models such as ProfileEventDetailsVM, ProfileVM,
        /// MonthlyProfileVM, MessageDetailsVM and InfoCardsVM; it routes their callbacks through
        /// the platform's BeginInvokeOnMainThread.
        /// </summary>
        static readonly Action<Action> OnMainThread = a => Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(a);

        /// <summary>
        /// The signed-in data service from AuthenticateUserAsync; tests also use it directly to
        /// read carers, other profiles and attendance.
        /// </summary>
        IDBUserService user;
        /// <summary>
        /// Multi-profile service for the test's profile; helpers call SelectProfile on it to get
        /// the single-profile service that screens take.
        /// </summary>
        IDBMultiProfileService service;
        /// <summary>
        /// Wraps either the model read back after a sync or, when held is false, the model exactly
        /// as it was created.
        /// </summary>
        SingleProfile profile;
        /// <summary>
        /// Unique on every sign-in because it embeds a new Guid, so repeated runs against the same
        /// backend register different accounts.
        /// </summary>
        string email;

        /// <summary>
        /// Sign-up, sign-in (LoginVM's call), the profile as CreateProfileVM stores it, then the
        /// profile opened and synced as ApplicationController does before showing its screens.
        /// </summary>
        async Task SignInWithProfile(bool held = true)
        {
            // Reads AppHost.Activity only for the effect of the read and discards the value;
            // UpcomingClosesAFilterOptionPageOnAPickButNotOnClearFilter does the same before
            // building its view model.
            _ = AppHost.Activity;
            email = $"screens-{Guid.NewGuid():N}@example.test";
            // Same construction as in the organisation journal test; RegisterUser then
            // AuthenticateUserAsync yields the IDBUserService kept in user.
            var login = new SynchronizedDataService(new WebAPIService(), new LocalDBService());
            await login.RegisterUser(email, Password, "Carer", null, "en-GB", null);
            user = await login.AuthenticateUserAsync(email, Password, null, null);
            // A default profile named "Gran" is stored for the carer. A default profile view with
            // the "en-gb" locale is then inserted for it, and later tests expect exactly one such
            // view from GetProfileViewsAsync().Single().
            var created = ProfileModel.CreateDefault("Gran", false, null);
            await user.CreateProfileForCurrentUser(created, "Carer", "en");
            await user.SelectProfile(created.Id).InsertProfileViewAsync(ProfileViewModel.CreateDefault(created.Id, null, "en-gb"));
            // Reselects the profile through a SingleProfileID wrapper; this is the service that
            // every helper and test works on.
            service = user.SelectProfile(new SingleProfileID(created.Id));
            // With held false, model is the created one and the loop below is skipped, because its
            // condition starts with held. With held true, model starts null, so the loop body runs
            // at least once.
            ProfileModel model = held ? null : created;
            // Each pass forces a sync and reads the profile again. The loop ends once LastSynced
            // is set, waiting 50 ms between passes and failing after a 15-second deadline.
            for (var until = DateTime.UtcNow.AddSeconds(15); held && model?.LastSynced == null; await Task.Delay(50))
            {
                // Checked at the top of every pass, so a profile that never syncs fails the test
                // with this message instead of looping forever.
                Assert.True(DateTime.UtcNow < until, "the profile was not synced");
                // The service is cast to IDBSynchronizable to reach ForceSync, which the
                // multi-profile interface does not declare.
                await ((IDBSynchronizable)service).ForceSync();
                model = await user.GetProfileAsync(created.Id);
            }
            // The profile wrapper is built from whichever model the branch above produced.
            profile = new SingleProfile(model);
        }

        /// <summary>
        /// Makes the edit and taps Save on the main thread, then waits for the model to report it saved.
        /// </summary>
        static void Saved(EditViewModel<IDBSingleProfileService> model, Action edit)
        {
            // The handler is attached before Save runs, so a SaveCompleted raised during Execute
            // itself still sets the flag.
            var saved = false;
            model.SaveCompleted += (s, e) => saved = true;
            // The edit, the CanExecute check and the Execute run in one main-thread call. The edit
            // must therefore be what makes Save executable, for example a title being set on a new
            // event.
            OnMain(() =>
            {
                edit();
                Assert.True(model.SaveCommand.CanExecute(null));
                model.SaveCommand.Execute(null);
            });
            // Returns only once SaveCompleted has fired, so callers can read the stored data right
            // away.
            AppHost.WaitFor(() => saved);
        }

        /// <summary>
        /// Adapts an Action to AppHost.OnMain, which is used elsewhere to return values such as
        /// view models; the 0 is discarded.
        /// </summary>
        static void OnMain(Action action) => AppHost.OnMain(() => { action(); return 0; });

        /// <summary>
        /// Runs a command with a null parameter on the main thread, the way a button tap does.
        /// </summary>
        static void Run(System.Windows.Input.ICommand command) => OnMain(() => command.Execute(null));

        /// <summary>
        /// The event details screen as EventDetailsVCCompact opens it from the calendar's day.
        /// </summary>
        ProfileEventDetailsVM EventDetails(EventVM ev, DateTime day) => AppHost.OnMain(() =>
            new ProfileEventDetailsVM(profile, OnMainThread, ev, day, service.SelectProfile(profile), ApplicationController.viewLoader));

        /// <summary>
        /// The calendar as ProfileCalendarVCCompact opens it on a day, once its page has appeared.
        /// </summary>
        ProfileCalendarVM Calendar(DateTime day)
        {
            // ListingDate is set in the initializer, before RefreshModel runs, so the first
            // refresh loads that day and not the default one.
            var calendar = AppHost.OnMain(() => new ProfileCalendarVM(service, profile) { ListingDate = day });
            OnMain(calendar.RefreshModel);
            // Events stays null until the refresh has produced a list, which marks the page as
            // loaded.
            AppHost.WaitFor(() => calendar.Events != null);
            return calendar;
        }

        List<EventVMList> EventsOn(DateTime day)
        {
            var calendar = Calendar(day);
            // Copies the list on the main thread, so the caller holds a snapshot that later
            // changes to Events do not touch.
            return AppHost.OnMain(() => calendar.Events.ToList());
        }

        /// <summary>
        /// A new event at 10:00 on the day, from the details screen the calendar's Add opens.
        /// </summary>
        void AddEvent(DateTime day, string title)
        {
            // Guid.Empty makes the details screen create a new event when saved.
            var details = EventDetails(new EventVM { ID = Guid.Empty }, day);
            Saved(details, () =>
            {
                details.EventTitle = title;
                // A 10:00 start on the given day: for tomorrow this is day.AddHours(10), which the
                // first test compares against ValidFrom.
                details.StartTime = new TimeSpan(10, 0, 0);
            });
        }

        [Fact]
        public async Task AnEventSavedInItsDetailsIsListedOnItsDayInTheCalendar()
        {
            await SignInWithProfile();
            // Tomorrow's date, so the 10:00 event is listed on a day other than today.
            var day = DateTime.Today.AddDays(1);
            AddEvent(day, "Dentist");

            // Single also asserts that the save created exactly one event on that day.
            var listed = EventsOn(day).Single();
            Assert.Equal(("Dentist", day.AddHours(10)), (listed.Title, listed.ValidFrom));
        }

        [Fact]
        public async Task AnEventOpenedFromTheCalendarAndRenamedIsListedUnderItsNewTitle()
        {
            await SignInWithProfile();
            var day = DateTime.Today.AddDays(1);
            AddEvent(day, "Dentist");

            // Opens the event as listed by a fresh calendar, so the details screen is given the
            // stored event and not the object used to create it.
            var opened = EventDetails(EventsOn(day).Single(), day);
            // The details load after construction, so the title is only compared once it has
            // arrived; renaming earlier could be overwritten by the load.
            AppHost.WaitFor(() => opened.EventTitle == "Dentist");
            Saved(opened, () => opened.EventTitle = "Optician");

            // A new calendar is read after the save, so the check covers the stored title rather
            // than the open screen's state.
            Assert.Equal("Optician", EventsOn(day).Single().Title);
        }

        /// <summary>
        /// The carer's app opens a profile it does not keep in sync: the event comes from the web
        /// API, without tasks.
        /// </summary>
        [Fact]
        public async Task AnEventWithoutTasksOpensWithItsTitleFromTheWebApi()
        {
            // The profile is not kept in sync here, so the event listed and opened below comes
            // from the web API.
            await SignInWithProfile(held: false);
            var day = DateTime.Today.AddDays(1);
            AddEvent(day, "Dentist");

            var opened = EventDetails(EventsOn(day).Single(), day);
            // Passes once the details screen shows the stored title.
            AppHost.WaitFor(() => opened.EventTitle == "Dentist");
        }

        /// <summary>
        /// A daily event as the app saves it (no exceptions), read back from the web API; Delete takes
        /// the action sheet's first choice, only this event.
        /// </summary>
        [Fact]
        public async Task OneDayOfADailyEventDeletedInItsDetailsIsNoLongerListed()
        {
            await SignInWithProfile(held: false);
            var day = DateTime.Today.AddDays(1);
            // A daily series with interval 1, from 18:00 to 19:00, starting tomorrow. ValidTo is
            // midnight at the start of day+3, so occurrences fall on day, day+1 and day+2.
            var ev = new EventScheduleSegment { Id = Guid.NewGuid(), Title = "Swim", ProfileEvent = true, IntervalType = IntervalTypes.Daily, Interval = 1,
                FirstOccurrence = day.AddHours(18), SeriesStart = day.AddHours(18), LeaveTime = day.AddHours(19), ValidTo = day.AddDays(3) };
            // The join row ties the schedule to this profile; the schedule's own Id is reused as
            // EventScheduleId.
            ev.ProfileEventSchedules = new List<ProfileEventScheduleModel> { new ProfileEventScheduleModel { ProfileId = profile.Id, EventScheduleId = ev.Id } };
            await service.SelectProfile(profile).InsertEventSchedule(ev);

            // Opens the middle occurrence, day+1, so the series has occurrences on both sides of
            // the one deleted.
            var opened = EventDetails(EventsOn(day.AddDays(1)).Single(), day.AddDays(1));
            AppHost.WaitFor(() => opened.EventTitle == "Swim");
            Run(opened.DeleteCommand);
            // A new calendar is built every 200 ms until day+1 lists nothing; after 15 seconds the
            // assertion in the loop body fails the test.
            for (var until = DateTime.UtcNow.AddSeconds(15); EventsOn(day.AddDays(1)).Any(); await Task.Delay(200))
                Assert.True(DateTime.UtcNow < until, "the deleted day is still listed");
            // Day+2 still lists Swim, which shows that the delete removed one occurrence and not
            // the whole series.
            Assert.Equal("Swim", EventsOn(day.AddDays(2)).Single().Title);
        }

        [Fact]
        public async Task ANewEventSharedWithTheCarersOtherProfileIsListedForThatProfile()
        {
            await SignInWithProfile(held: false);
            // Gives the carer a second profile, Rose; AppRun.CreateProfile returns its id, which
            // is used for the check at the end.
            var other = await AppRun.CreateProfile(user, "Rose");
            var day = DateTime.Today.AddDays(1);
            var details = EventDetails(new EventVM { ID = Guid.Empty }, day);
            ProfileSharedListVM shared = null;
            // Attached before ShareEventCommand runs, so the share-list model handed out by
            // ShowShareWithScreen is captured.
            details.ShowShareWithScreen += (s, e) => shared = e.SharedProfModel;
            Run(details.ShareEventCommand);
            // Waits until the share list shows both of the carer's profiles, Gran and Rose.
            AppHost.WaitFor(() => shared?.VisibleProfiles.Count == 2);
            Saved(details, () =>
            {
                details.EventTitle = "Picnic";
                details.StartTime = new TimeSpan(10, 0, 0);
                // Rose is ticked in the same main-thread call as the edit, before Save, so the
                // saved event carries the share.
                shared.VisibleProfiles.Single(p => p.ProfDisplayName == "Rose").ProfSelected = true;
            });

            // Rose's occurrences are read straight from the user service for the one-day window,
            // without going through a screen.
            var listed = await user.SelectProfile(new SingleProfileID(other)).GetAllCalendarOccurrencesAsync(day, day.AddDays(1));
            Assert.Equal("Picnic", listed.Single().Item.Title);
        }

        [Fact]
        public async Task AnEventMarkedDoneInTheCalendarsPopupIsListedAsDone()
        {
            await SignInWithProfile();
            var day = DateTime.Today.AddDays(1);
            AddEvent(day, "Dentist");

            // A calendar kept open across the tap, so its PopupVisible flag can be watched.
            var calendar = Calendar(day);
            OnMain(() =>
            {
                var listed = calendar.Events.Single();
                // Tapping the event opens the popup. The Done command is then executed on the same
                // listed item, as the popup's button would.
                calendar.EventClickedCommand.Execute(listed);
                Assert.True(listed.DoneCommand.CanExecute(null));
                listed.DoneCommand.Execute(null);
            });
            // The popup closing marks the end of the Done action. The new calendar below then
            // checks the stored status.
            AppHost.WaitFor(() => !calendar.PopupVisible);
            Assert.Equal(EventDoneStatus.Done, EventsOn(day).Single().Done);
        }

        /// <summary>
        /// The carer's app marks an event of a profile it does not keep in sync: the occurrence has no
        /// event info on the web API yet.
        /// </summary>
        [Fact]
        public async Task AnEventMarkedDoneInThePopupOnTheWebApiIsListedAsDone()
        {
            // The same flow for an unsynced profile, where the web API has no event info for the
            // occurrence yet.
            await SignInWithProfile(held: false);
            var day = DateTime.Today.AddDays(1);
            AddEvent(day, "Dentist");

            var calendar = Calendar(day);
            OnMain(() =>
            {
                var listed = calendar.Events.Single();
                calendar.EventClickedCommand.Execute(listed);
                listed.DoneCommand.Execute(null);
            });
            AppHost.WaitFor(() => !calendar.PopupVisible);
            Assert.Equal(EventDoneStatus.Done, EventsOn(day).Single().Done);
        }

        /// <summary>
        /// The organisation's Upcoming page closes an option page (here the profiles) once a pick is made
        /// there; Clear filter, beside the list on a tablet, closes nothing.
        /// </summary>
        [Fact]
        public void UpcomingClosesAFilterOptionPageOnAPickButNotOnClearFilter()
        {
            _ = AppHost.Activity;
            // Built with a null user service; only its filter model is used.
            var upcoming = new UpcomingVM(null);
            var closed = 0;
            upcoming.OnFilterApplied += (s, e) => closed++;
            // Clearing filters must not raise OnFilterApplied, so the counter stays 0. The profile
            // pick that follows raises it once.
            upcoming.FiltersVM.ClearFiltersCommand.Execute(null);
            Assert.Equal(0, closed);
            // Needs at least one listed profile, because First throws on an empty list.
            upcoming.FiltersVM.ProfileNameSelectedCommand.Execute(upcoming.FiltersVM.ProfilesList.First());
            Assert.Equal(1, closed);
        }

        /// <summary>
        /// The same for the organisation's To-do page: Clear filter, beside the list on a tablet, closes nothing.
        /// </summary>
        [Fact]
        public async Task ToDoTasksCloseAFilterOptionPageOnAPickButNotOnClearFilter()
        {
            // Declares a local user that hides the field; this test signs up through AppRun and
            // does not use SignInWithProfile.
            var (user, _) = await AppRun.SignUpCarer();
            var toDo = new Core.ViewModels.ToDoTasks.ToDoTasksVM(user);
            var closed = 0;
            toDo.OnFilterApplied += (s, e) => closed++;
            toDo.FiltersVM.ClearFiltersCommand.Execute(null);
            Assert.Equal(0, closed);
            // Picks the first location, so the filter must list at least one location.
            toDo.FiltersVM.LocationSelectedCommand.Execute(toDo.FiltersVM.Locations.First());
            Assert.Equal(1, closed);
        }

        /// <summary>
        /// Mark as done in the Upcoming page's popup opens the status page (as EventStatusVC makes it) with the
        /// event's profiles; Mark all as done and Save store it, and the reloaded list shows the event done.
        /// </summary>
        [Fact]
        public async Task AnEventMarkedDoneForItsProfilesFromUpcomingIsListedAsDone()
        {
            var (user, _) = await AppRun.SignUpCarer();
            var profileId = await AppRun.CreateProfile(user, "Rose");
            // One event, Lunch, tomorrow at 12:00, for the only profile.
            await AppRun.AddEvent(user, profileId, "Lunch", DateTime.Today.AddDays(1).AddHours(12));
            var upcoming = AppHost.OnMain(() => new UpcomingVM(user));
            OrganizationEventVMList changing = null;
            // The handler captures the item whose status is to change; the status page is then
            // built from it.
            upcoming.onChangeEventStatus += (s, e) => changing = e;
            OnMain(upcoming.RefreshModel);
            // Events is grouped: a count of 1 is one group, and Single().Single() below takes its
            // one item.
            AppHost.WaitFor(() => upcoming.Events?.Count == 1);
            OnMain(() =>
            {
                var listed = upcoming.Events.Single().Single();
                upcoming.EventClickedCommand.Execute(listed);
                listed.DoneCommand.Execute(null);
            });

            // Built as EventStatusVC builds it, from the user service and the captured item.
            var status = AppHost.OnMain(() => new ProfilesEventStatusVM(user, changing));
            var saved = false;
            // The handler receives a success flag, so a failed save leaves saved false and the
            // wait below does not pass.
            status.OnStatusChangeDone += (s, success) => saved = success;
            Assert.Equal("Rose", status.EventStatuses.Single().Name);
            Run(status.SelectAllCommand);
            Run(status.DoneCommand);
            AppHost.WaitFor(() => saved);
            OnMain(upcoming.RefreshModel);
            // Waits for a refreshed list whose item is a different instance from the captured one,
            // so the Done check reads reloaded data.
            AppHost.WaitFor(() => upcoming.Events.Single().Single() != changing);
            Assert.Equal(EventDoneStatus.Done, AppHost.OnMain(() => upcoming.Events.Single().Single().Done));
        }

        /// <summary>
        /// The display's home screen model as ProfileScreenVC makes it, once its page has appeared.
        /// </summary>
        ProfileVM Display()
        {
            // Built on the main thread with the shared service, the dispatcher and a null third
            // argument, then refreshed as when its page appears.
            var display = AppHost.OnMain(() => new ProfileVM(service, OnMainThread, null));
            OnMain(display.RefreshModel);
            // Both the event list and the profile model must be loaded before the display is
            // handed to a test.
            AppHost.WaitFor(() => display.Events != null && display.ProfileModel != null);
            return display;
        }

        [Fact]
        public async Task AnEventOnTheDisplayOffersEditInItsPopup()
        {
            await SignInWithProfile();
            // Today's date, since the display's events are read for today.
            AddEvent(DateTime.Today, "Dentist");
            var display = Display();
            Assert.True(AppHost.OnMain(() => display.Events.Single().EditBtnVisible));
        }

        [Fact]
        public async Task AnEventUndoneInTheDisplaysPopupAfterASyncReloadedTheDayIsShownUndoneThere()
        {
            await SignInWithProfile();
            AddEvent(DateTime.Today, "Dentist");
            var display = Display();
            var shown = AppHost.OnMain(() => display.Events.Single());
            // Opens the popup through ProfileEventVC, as the display screen does, before marking
            // the event done.
            OnMain(() => new ProfileEventVC(display, ApplicationController.viewLoader).ShowEventInPopUpWindow(shown));
            Run(shown.DoneCommand);
            AppHost.WaitFor(() => shown.Done == EventDoneStatus.Done);
            // What a sync's DataHasChanged does: the day is read again into new items.
            OnMain(display.RefreshModel);
            AppHost.WaitFor(() => display.Events.Single() != shown);

            // Undo is run on the old item. The wait then requires both that item and the reloaded
            // one to be not done, which checks that the change reaches the stored event as well.
            Run(shown.NotDoneCommand);
            AppHost.WaitFor(() => shown.Done != EventDoneStatus.Done && display.Events.Single().Done != EventDoneStatus.Done);
        }

        /// <summary>
        /// A synced view with another screen asks the display to rebuild, from the clock and list
        /// screen as from the month view (whose refresh is its own).
        /// </summary>
        [Fact]
        public async Task ASyncedProfileViewWithAnotherScreenAsksTheDisplayAndTheMonthViewToRebuild()
        {
            await SignInWithProfile();
            // The array's element type shows that MonthlyProfileVM converts to ProfileVM, so both
            // screens share the loop below.
            var month = AppHost.OnMain(() => new MonthlyProfileVM(service, OnMainThread, null));
            AppHost.WaitFor(() => month.ProfileModel != null);
            // The display is switched to Week and then the month view to Clock. In each pass the
            // stored view's ProfileScreen is changed, the screen refreshes, and the pass waits for
            // ScreenConfigurationChanged.
            foreach (var (screen, next) in new (ProfileVM, ProfileViewContract.Screen)[] { (Display(), ProfileViewContract.Screen.Week), (month, ProfileViewContract.Screen.Clock) })
            {
                var changed = false;
                screen.ScreenConfigurationChanged += (s, e) => changed = true;
                // Read again in each pass, so the second pass starts from the view as the first
                // pass stored it.
                var view = (await service.GetProfileViewsAsync()).Single();
                view.ProfileScreen = next;
                await service.SelectProfile(profile.Id).UpdateProfileViewAsync(view);
                OnMain(screen.RefreshModel);
                AppHost.WaitFor(() => changed);
            }
        }

        /// <summary>
        /// The display's clock (its timer's tick) closes an event's popup once the display has had
        /// no touch for a minute.
        /// </summary>
        [Fact]
        public async Task AnEventPopupOnTheDisplayClosesAMinuteAfterTheLastTouch()
        {
            await SignInWithProfile();
            AddEvent(DateTime.Today, "Dentist");
            var display = Display();
            // Reflection reaches the private instance method UpdateTime, which the test calls as
            // the display timer's tick.
            var tick = typeof(ProfileVM).GetMethod("UpdateTime", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            OnMain(() =>
            {
                new ProfileEventVC(display, ApplicationController.viewLoader).ShowEventInPopUpWindow(display.Events.Single());
                // Records a touch just before the first tick, so that tick must leave the popup
                // open, as asserted below.
                AppRun.Running.OnUserInteraction();
                tick.Invoke(display, null);
            });
            Assert.True(AppHost.OnMain(() => display.ReminderVisible));
            // The touch noted a minute ago.
            typeof(Core.Utility.WindowTimeoutController).GetProperty("LastUserInteraction").SetValue(Core.Utility.WindowTimeoutController.Current, DateTime.Now.AddMinutes(-1));
            OnMain(() => tick.Invoke(display, null));
            AppHost.WaitFor(() => !display.ReminderVisible);
        }

        [Fact]
        public async Task TheDisplaySettingsShowTheStoredScreenSettingsAndSaveAChange()
        {
            await SignInWithProfile();
            var db = service.SelectProfile(profile.Id);
            Xamarin.Forms.Page page = null;
            Xamarin.Forms.Switch[] switches = null;
            // On the carer's phone (DisplayOnly off) a carer with full access is offered the profile's deletion.
            Configuration.Current.DisplayOnly = false;
            try
            {
                OnMain(() => new ProfileSettingsVC(ApplicationController.viewLoader, db).InitializeScreen(false));
                // The default view: screen kept on, not dimmed, photo and online status shown, no weather.
                AppHost.WaitFor(() => (page = AppRun.Top()) is XForms.ProfileSettingsTemplatePage
                    && (switches = EndToEndTests.Descendants(page).OfType<Xamarin.Forms.Switch>().Take(4).ToArray()).Select(t => t.IsToggled).SequenceEqual(new[] { true, false, true, true }));
            }
            finally
            {
                // Runs even if the wait throws, so DisplayOnly is true again for whatever runs
                // next.
                Configuration.Current.DisplayOnly = true;
            }
            Assert.Contains("Delete", page.ToolbarItems.Select(t => t.Text));
            OnMain(() =>
            {
                // The second switch is the dim setting, as listed in the comment above the wait.
                // The first toolbar item is then activated as Save.
                switches[1].IsToggled = true;
                ((Xamarin.Forms.IMenuItemController)page.ToolbarItems.First()).Activate();
            });
            // The settings page leaving the top of the stack marks the save as done, and the
            // stored view is read after that.
            AppHost.WaitFor(() => AppRun.Top() != page);
            Assert.True((await service.GetProfileViewsAsync()).Single().DimTheScreen);
        }

        [Fact]
        public async Task AProfileViewReadFromTheWebAPIKeepsItsProfileForTheSave()
        {
            await SignInWithProfile(held: false);
            // The view comes from the web API because held is false, and it must still carry this
            // profile's id.
            Assert.Equal(profile.Id, (await service.GetProfileViewsAsync()).Single().ProfileId);
        }

        [Fact]
        public async Task TheDisplaySettingsSaveTheGamesButtonSwitchAndOpenTheLicenceSetup()
        {
            await SignInWithProfile();
            var db = service.SelectProfile(profile.Id);
            // HasGames is stored on the profile before the settings open, since the Games row is
            // only shown once the profile has games.
            var stored = await db.GetProfileAsync(profile.Id);
            stored.HasGames = true;
            await db.UpdateProfile(stored);
            OnMain(() => new ProfileSettingsVC(ApplicationController.viewLoader, db).InitializeScreen(false));
            Xamarin.Forms.Page page = null;
            Xamarin.Forms.Switch games = null;
            // The Games module's switch sits beside its choices button, shown once the profile has games.
            AppHost.WaitFor(() => (page = AppRun.Top()) is XForms.ProfileSettingsTemplatePage
                && EndToEndTests.Descendants(page).OfType<Xamarin.Forms.Button>().FirstOrDefault(b => b.Text == "Games")?.Parent is Xamarin.Forms.Layout<Xamarin.Forms.View> row
                && row.IsVisible && (games = row.Children.OfType<Xamarin.Forms.Switch>().Single()) != null);
            // Licence setup opens a licence page bound to a PaymentVM. Closing it must bring the
            // settings page back to the top before the switch is changed.
            OnMain(() => ((Xamarin.Forms.IButtonController)EndToEndTests.Descendants(page).OfType<Xamarin.Forms.Button>().Single(b => b.Text == "Licence setup")).SendClicked());
            AppHost.WaitFor(() => AppRun.Top() is XForms.ProfileSettingsLicencePage { BindingContext: PaymentVM });
            OnMain(() => ((PaymentVM)AppRun.Top().BindingContext).CloseCommand.Execute(null));
            AppHost.WaitFor(() => AppRun.Top() == page);
            OnMain(() =>
            {
                games.IsToggled = true;
                ((Xamarin.Forms.IMenuItemController)page.ToolbarItems.First()).Activate();
            });
            AppHost.WaitFor(() => AppRun.Top() != page);
            Assert.True((await service.GetProfileViewsAsync()).Single().ModulesBarGamesButtonVisible);
        }

        /// <summary>
        /// On the display (its modules window open under the settings, as ProfileScreenVC opens it)
        /// the system back from the games list returns to the settings page.
        /// </summary>
        [Fact]
        public async Task TheSystemBackOnTheDisplaySettingsGamesListReturnsToTheSettings()
        {
            await SignInWithProfile();
            // Keeps the current DesktopView value, so the finally block can put it back.
            var desktop = Configuration.Current.DesktopView;
            var modulesClosed = false;
            Xamarin.Forms.Page page = null;
            try
            {
                Configuration.Current.DesktopView = true;
                // A zero-length timeout whose callback sets modulesClosed stands for the modules
                // window under the settings. If the back key expired it, the flag would be set and
                // the final assertion would fail.
                Core.Utility.WindowTimeoutController.Current.AddTimeout(new Core.Utility.Timeout(TimeSpan.Zero, () => modulesClosed = true));
                OnMain(() => new ProfileSettingsVC(ApplicationController.viewLoader, service.SelectProfile(profile.Id)).InitializeScreen(false));
                // Captures the settings page, so the test can later check that back returns to
                // this same instance.
                AppHost.WaitFor(() => (page = AppRun.Top()) is XForms.ProfileSettingsTemplatePage);
                // The tap and the back key are user interactions first, as on the device: a display
                // screen left open by an earlier test, inactive since a stale last touch, would
                // otherwise close its popup and expire the newest window, the list's.
                OnMain(() =>
                {
                    AppRun.Running.OnUserInteraction();
                    ((Xamarin.Forms.IButtonController)EndToEndTests.Descendants(page).OfType<Xamarin.Forms.Button>().Single(b => b.Text == "Games")).SendClicked();
                });
                // The games list is another instance of the same template page, told apart by its
                // Games title.
                AppHost.WaitFor(() => AppRun.Top() is XForms.ProfileSettingsTemplatePage { Title: "Games" });
                OnMain(() =>
                {
                    AppRun.Running.OnUserInteraction();
                    AppRun.Running.OnBackPressed();
                });
                // Back must return to the settings page captured earlier, and the modules window's
                // callback must not have run.
                AppHost.WaitFor(() => AppRun.Top() == page);
                Assert.False(modulesClosed);
            }
            finally
            {
                // Expires every registered window, including the one added here, so none carry
                // over into later tests; by this point the assertion has already been checked.
                Core.Utility.WindowTimeoutController.Current.ExpireAll();
                Configuration.Current.DesktopView = desktop;
                // The null check covers a wait that failed before page was assigned.
                OnMain(() => page?.Navigation.RemovePage(page));
            }
        }

        [Fact]
        public async Task TheDisplaysQuickAddMessageTileOpensANewMessageForTheProfile()
        {
            await SignInWithProfile();
            var display = Display();
            MessageVM opened = null;
            // Attached before the tile is clicked; the handler captures the message model opened
            // for the new message.
            display.ShowMessageDetails += (s, m) => opened = m;
            OnMain(() =>
            {
                var tiles = new XForms.DisplayQuickAddActionView { BindingContext = display };
                ((Xamarin.Forms.IButtonController)typeof(XForms.DisplayQuickAddActionView).GetField("AddMessageBtn", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(tiles)).SendClicked();
            });
            // An empty ID marks a new message; with opened?.ID, a missing event fails this
            // assertion instead of throwing a null reference.
            Assert.Equal(Guid.Empty, opened?.ID);
            Assert.Equal(profile.Id, opened.ForProfile.Id);
        }

        /// <summary>
        /// A carer signs in on the display's ad hoc login page, as its Log in button does.
        /// </summary>
        void SignInOnDisplay(ProfileAdHocLoginVC login, string password)
        {
            // InitializeScreen returns the login page. Its binding context is reached through
            // reflection by property name, because the model's type is not named here.
            var page = (Xamarin.Forms.BindableObject)AppHost.OnMain(() => login.InitializeScreen(profile, false, true));
            var model = page.BindingContext;
            OnMain(() =>
            {
                model.GetType().GetProperty("UserName").SetValue(model, email);
                model.GetType().GetProperty("Password").SetValue(model, password);
                ((System.Windows.Input.ICommand)model.GetType().GetProperty("LoginCommand").GetValue(model)).Execute(null);
            });
        }

        [Fact]
        public async Task TheJournalOpenedAfterACarersSignInOnTheDisplayListsTheProfilesEntries()
        {
            await SignInWithProfile();
            // Stores one journal entry for the profile before the carer logs in on the display.
            await service.SelectProfile(profile.Id).InsertCommunicationLog(new CommunicationLogModel { Id = Guid.NewGuid(), ProfileId = profile.Id, Time = DateTime.UtcNow, Entry = "Slept well" });
            SignInOnDisplay(new ProfileCommLogLoginVC(ApplicationController.viewLoader, service.SelectProfile(profile.Id), AppRun.Showing), Password);
            // After the login, the top page must be bound to a CommunicationLogVM whose grouped
            // entries include the stored one.
            AppHost.WaitFor(() => AppRun.Top().BindingContext is CommunicationLogVM log
                && log.CommLogEntries?.SelectMany(g => g).Any(e => e.Entry == "Slept well") == true);
            // Pops the journal page so it does not stay on top for later tests.
            AppHost.OnMain(() => AppRun.Top().Navigation.PopAsync());
        }

        /// <summary>
        /// The organisation sets up a unit, a role with View_Journal held there by its user and the
        /// profile in that unit: the user's overview offers the journal, which lists the profile's entry.
        /// </summary>
        [Fact]
        public async Task AnOrganisationUserWithTheJournalInAUnitSeesItsProfilesEntriesInTheOrganisationsJournal()
        {
            // The organisation account is built with direct API calls: user info with an
            // organisation name, a unit, a role holding View_Journal, the user's role at that
            // unit, and the profile's unit.
            var email = await ServiceAccounts.SignUp();
            var token = (await AuthService.GetAuthentication(email, ServiceAccounts.Password, null, null)).AccessToken;
            await ServiceAccounts.Send(System.Net.Http.HttpMethod.Put, "userinfo", token, new { UserDisplayName = "Oscar", OrganizationName = "Sunrise Care" });
            // Signs in through the app's own data service, so the overview and journal below see
            // the organisation user.
            var org = await new SynchronizedDataService(new WebAPIService(), new LocalDBService()).AuthenticateUserAsync(email, ServiceAccounts.Password, null, null);
            var created = ProfileModel.CreateDefault("Olga", false, null);
            await org.CreateProfileForCurrentUser(created, "Oscar", "en");
            // Fresh Guid strings are used as the unit and role ids, so they differ from run to
            // run.
            string unit = Guid.NewGuid().ToString(), role = Guid.NewGuid().ToString();
            await ServiceAccounts.Send(System.Net.Http.HttpMethod.Post, "locations", token, new { Id = unit, Name = "North wing" });
            await ServiceAccounts.Send(System.Net.Http.HttpMethod.Post, "roles", token, new { Id = role, Name = "Nurse", Permissions = new[] { "View_Journal" } });
            await ServiceAccounts.Send(System.Net.Http.HttpMethod.Post, "organizationUsers", token, new { Id = org.UserId, Roles = new[] { new { Id = role, LocationId = unit } } });
            await ServiceAccounts.Send(System.Net.Http.HttpMethod.Put, "profiles/" + created.Id, token, new { LocationIds = new[] { unit } });
            // Timestamped with local time, while the carer journal test uses UtcNow.
            await org.SelectProfile(created.Id).InsertCommunicationLog(new CommunicationLogModel { Id = Guid.NewGuid(), ProfileId = created.Id, Time = DateTime.Now, Entry = "Slept well" });

            var overview = new ControlOverviewVM(org);
            await overview.Initialize();
            // JournalEnabled turning on shows that the role's permission at the profile's unit
            // reached the overview.
            AppHost.WaitFor(() => overview.JournalEnabled);
            var journal = AppHost.OnMain(() => new OrgCommunicationLogVM(org));
            OnMain(journal.Initialize);
            // The entry must be listed with the profile's name, Olga, in the organisation journal.
            AppHost.WaitFor(() => journal.CommLogEntries?.SelectMany(g => g).Any(e => e.Entry == "Slept well" && e.ProfileName == "Olga") == true);
        }

        [Fact]
        public async Task ACardTappedInTheInfoCardListIsOpened()
        {
            await SignInWithProfile();
            var card = new InfoCardItemVM { Id = Guid.NewGuid(), ProfileId = profile.Id, Title = "Bus to town" };
            InfoCardModel opened = null;
            OnMain(() =>
            {
                // The list is filled directly with one card, so no loading is involved.
                var cards = new InfoCardsVM(service, profile, OnMainThread) { InfoCards = new List<InfoCardItemVM> { card } };
                cards.InfoCardSelected += (s, c) => opened = c;
                // The view loader's card list view is a ContentView wrapping a ListView. The
                // binding context is set on the list's parent, and row 0 of section 0 is then
                // tapped.
                var list = (Xamarin.Forms.ListView)((Xamarin.Forms.ContentView)ApplicationController.viewLoader.CreateInfoCardListView(false)).Content;
                list.Parent.BindingContext = cards;
                list.NotifyRowTapped(0, 0, null);
            });
            // Assert.Same requires the very card object from the list to be handed out, not a
            // copy.
            Assert.Same(card, opened);
        }

        /// <summary>
        /// The notes screen as ProfileMessagesVCCompact opens it, once its page has appeared.
        /// </summary>
        List<MessageVM> Messages()
        {
            // Built and refreshed on the main thread as when the notes page appears;
            // FilteredMessages stays null until loaded.
            var messages = AppHost.OnMain(() => new MessagesVM(service, profile));
            OnMain(messages.RefreshModel);
            AppHost.WaitFor(() => messages.FilteredMessages != null);
            return AppHost.OnMain(() => messages.FilteredMessages.ToList());
        }

        /// <summary>
        /// A message's details as MessageDetailsVCCompact opens them, with the Notes modify right.
        /// </summary>
        MessageDetailsVM MessageDetails(Guid id)
        {
            var db = service.SelectProfile(profile.Id);
            // The modify right is read from the profile's permission repository for the Notes
            // module and passed in, as MessageDetailsVCCompact passes it.
            var details = AppHost.OnMain(() => new MessageDetailsVM(profile, OnMainThread, DateTime.Today, id,
                db.PermissionRepository.HasModifyPermission(profile.Id, ProfileAccessModules.Notes), db));
            // Waits until the screen has finished loading before a test edits or deletes.
            AppHost.WaitFor(() => !details.PageBusy);
            return details;
        }

        [Fact]
        public async Task AMessageSavedInItsDetailsIsListedOnTheMessagesScreen()
        {
            await SignInWithProfile();
            // Guid.Empty opens the details as a new message.
            var details = MessageDetails(Guid.Empty);
            Saved(details, () => details.MessageContent = "Lunch with Anna");

            Assert.Equal("Lunch with Anna", Messages().Single().Message);

            // A message from 08:00 with no leave time is listed with its start time alone.
            var walk = new ScreenMessageModel { Message = "Walk", ValidFrom = DateTime.Today.AddHours(8), Type = MessageType.Normal, ModifiedAt = DateTime.UtcNow };
            // Ties the message to this profile through a join row, in the same way as event
            // schedules above.
            walk.ProfileScreenMessages = new List<ProfileScreenMessageModel> { new ProfileScreenMessageModel { ProfileId = profile.Id, ScreenMessageId = walk.Id } };
            await service.SelectProfile(profile.Id).InsertScreenMessageAsync(walk);
            Assert.EndsWith("08:00", Messages().Single(m => m.Message == "Walk").TimeText);
        }

        [Fact]
        public async Task AMessageIsDeletedOnlyWhenTheDeletionIsConfirmed()
        {
            await SignInWithProfile();
            var created = MessageDetails(Guid.Empty);
            Saved(created, () => created.MessageContent = "Lunch with Anna");
            var id = Messages().Single().ID;
            var details = MessageDetails(id);
            var deleted = false;
            details.MessageDeleted += (s, e) => deleted = true;
            Dialog asked = null;
            try
            {
                // The hook records each dialog and returns null for it. The test expects that
                // answer to leave the message in place.
                UserDialogs.Answer = d => { asked = d; return null; };
                Run(details.DeleteCommand);
                // The first Delete must ask for confirmation; once asked, the message is still
                // listed.
                AppHost.WaitFor(() => asked?.Kind == DialogKind.Confirm);
                Assert.Single(Messages());
                // With no answer hook set, the second Delete runs through to MessageDeleted.
                UserDialogs.Answer = null;
                Run(details.DeleteCommand);
                AppHost.WaitFor(() => deleted);
            }
            finally
            {
                // Runs even if a wait throws, so later tests do not get this hook.
                UserDialogs.Answer = null;
            }
            Assert.Empty(Messages());
        }

        /// <summary>
        /// The guestbook's sign-in screen after a new guest "Ola" is registered there.
        /// </summary>
        static GuestbookSignInVM GuestRegistered(IDBSingleProfileService db)
        {
            // Opened with empty ids and today's date, so it starts with no event and no guest.
            var signIn = AppHost.OnMain(() => new GuestbookSignInVM(db, Guid.Empty, DateTime.Today, Guid.Empty));
            // GuestbookVC asks the new guest's name in a prompt and hands it on.
            signIn.RegisterUserPressed += (s, register) => register("Ola");
            // Registration is only possible once the command is enabled, which happens after the
            // screen has loaded.
            AppHost.WaitFor(() => signIn.RegisterGuestCommand.CanExecute(null));
            Run(signIn.RegisterGuestCommand);
            // StepThreeButtonEnabled turning on marks the guest as registered and selected.
            AppHost.WaitFor(() => signIn.StepThreeButtonEnabled);
            return signIn;
        }

        [Fact]
        public async Task AGuestRegisteredAtSignInIsTheGuestOfTheVisitOnTheCalendar()
        {
            await SignInWithProfile();
            var db = service.SelectProfile(profile.Id);
            var signIn = GuestRegistered(db);
            Saved(signIn, () =>
            {
                // Sets the visit to start at 10:00 today before saving.
                signIn.StartDate = DateTime.Today;
                signIn.StartTime = new TimeSpan(10, 0, 0);
            });

            var visit = EventsOn(DateTime.Today).Single();
            // The saved visit is titled from AppResources.Visit plus the guest's name, is already
            // done, and runs from 10:00 to 11:00.
            Assert.Equal((AppResources.Visit + " - Ola", EventDoneStatus.Done, DateTime.Today.AddHours(10), DateTime.Today.AddHours(11)),
                (visit.Title, visit.Done, visit.ValidFrom, visit.LeaveTime.Value));
            var guest = (await service.GetCarersAsync(profile.Id)).Single(c => c.ProfileName == "Ola");
            // The day's event info must list exactly the guest's carer id, taken from the carer
            // list.
            Assert.Equal(new[] { guest.CarerId }, (await db.GetEventInfo(visit.ID, DateTime.Today)).Users);
        }

        [Fact]
        public async Task AVisitPlannedByACarerIsSignedOnTheGuestbookWithTheGuestPicked()
        {
            await SignInWithProfile();
            var db = service.SelectProfile(profile.Id);
            // A visit from 15:00 to 16:00 today. ValidTo is 23:59 today (1439 minutes) and there
            // are no exceptions, so only today has an occurrence.
            var visit = new EventScheduleModel
            {
                Title = "Visit", IsVisit = true, ProfileEvent = true, FirstOccurrence = DateTime.Today.AddHours(15), LeaveTime = DateTime.Today.AddHours(16),
                ValidTo = DateTime.Today.AddMinutes(1439), Exceptions = new List<DateTime>()
            };
            visit.ProfileEventSchedules = new List<ProfileEventScheduleModel> { new ProfileEventScheduleModel { ProfileId = profile.Id, EventScheduleId = visit.Id } };
            await db.InsertEventSchedule(visit);

            // GuestbookDayVM's tapped visit: its schedule, with no event info for the day yet.
            var signIn = AppHost.OnMain(() => new GuestbookSignInVM(db, Guid.Empty, visit.FirstOccurrence, visit.Id));
            // Waits for the guest list and for the start time taken from the schedule, so the save
            // below acts on the loaded visit.
            AppHost.WaitFor(() => signIn.Guests?.Any() == true && signIn.StartTime == new TimeSpan(15, 0, 0));
            Saved(signIn, () =>
            {
                // The only guest offered is picked; the asserts below show it is the signed-in
                // carer. VisitDone is set in the same call.
                signIn.GuestSelectedCommand.Execute(signIn.Guests.Single());
                signIn.VisitDone = true;
            });

            var info = await db.GetEventInfo(visit.Id, DateTime.Today);
            Assert.Equal(new[] { user.UserId }, info.Users);
            // ConfirmedAt set shows that marking the visit done was stored with it.
            Assert.NotNull(info.ConfirmedAt);
        }

        /// <summary>
        /// The carer screen as CarersListVCCompact opens it for the signed-in carer. PageBusy alone
        /// clears as soon as the profile has loaded, the carer can come later.
        /// </summary>
        CarerVM Carer()
        {
            // Opened for the signed-in carer's own id.
            var carer = AppHost.OnMain(() => new CarerVM(service.SelectProfile(profile.Id), user.UserId));
            // Waits for Email as well, because PageBusy can clear before the carer has loaded, as
            // the summary says.
            AppHost.WaitFor(() => !carer.PageBusy && carer.Email != null);
            return carer;
        }

        [Fact]
        public async Task ACarersNameEditedOnTheCarerScreenIsStored()
        {
            await SignInWithProfile();
            var carer = Carer();
            Saved(carer, () => carer.ProfileName = "Grandson");

            Assert.Equal("Grandson", (await service.SelectProfile(profile.Id).GetCarerAsync(user.UserId)).ProfileName);
        }

        [Fact]
        public async Task ACarerRemovedOnTheCarerScreenIsNoLongerListed()
        {
            await SignInWithProfile();
            var db = service.SelectProfile(profile.Id);
            // Registers a second carer, Ola, so there is one to remove besides the signed-in
            // carer.
            GuestRegistered(db);
            var guestId = (await service.GetCarersAsync(profile.Id)).Single(c => c.ProfileName == "Ola").CarerId;
            var carer = AppHost.OnMain(() => new CarerVM(db, guestId));
            // Waits for Name, so the carer has loaded before Delete runs.
            AppHost.WaitFor(() => !carer.PageBusy && carer.Name != null);
            var removed = false;
            carer.UserDeleted += (s, e) => removed = true;
            Run(carer.DeleteCommand);
            AppHost.WaitFor(() => removed);

            Assert.DoesNotContain(await service.GetCarersAsync(profile.Id), c => c.CarerId == guestId);
        }

        [Fact]
        public async Task TheLastCarerCannotGiveUpWriteAccess()
        {
            await SignInWithProfile();
            var carer = Carer();
            Dialog alert = null;
            try
            {
                // The hook records the alert and answers ok, so the save can finish after it.
                UserDialogs.Answer = d => { alert = d; return "ok"; };
                // Clearing WriteAccess and saving, for the only carer, must raise the last-carer
                // alert.
                OnMain(() => { carer.WriteAccess = false; carer.SaveCommand.Execute(null); });
                AppHost.WaitFor(() => alert != null);
            }
            finally
            {
                UserDialogs.Answer = null;
            }
            Assert.Equal(AppResources.YouAreTheLastCarerWithFullAccessToTheDisplayProfileYouCannotRemoveYourAccessRights, alert.Message);
            // The stored carer still has write access after the refused change.
            Assert.True((await service.SelectProfile(profile.Id).GetCarerAsync(user.UserId)).WriteAccess);
        }

        [Fact]
        public async Task TheVideoCallChooserListsTheProfilesCarersWhoCanBeCalled()
        {
            await SignInWithProfile();
            // The page comes from the controller's InitializeScreen with a fresh modules bar
            // model; its binding context is the chooser.
            var page = AppHost.OnMain(() => (Xamarin.Forms.Page)new ProfileVideoChooseCarerVC(ApplicationController.viewLoader, service).InitializeScreen(profile, new ProfileScreenModulesBarVM()));
            try
            {
                var chooser = (Cyvimex.ProfileVideoChooseCarerVM)page.BindingContext;
                AppHost.WaitFor(() => chooser.Carers != null);
                // The signed-in carer must be the only carer listed for calling.
                Assert.Equal(user.UserId, AppHost.OnMain(() => chooser.Carers.Single().CarerId));
            }
            finally
            {
                // Removes the chooser page so it does not remain in the navigation stack.
                OnMain(() => page.Navigation.RemovePage(page));
            }
        }
    
        [Fact]
        public async Task APersonMarkedArrivedOnTheAttendancePageIsArrivedOnTheWebApi()
        {
            await SignInWithProfile(held: false);
            // The organisation plans the profile's presence for today; it has no units.
            var http = await AppHost.SignedIn(email, Password);
            // A presence from 06:00 to 18:00 today, repeating until two days from now, for this
            // profile.
            await http.PostAsync(AppHost.ApiPath + "presences?profileId=" + profile.Id, new System.Net.Http.StringContent(
                $"{{\"Id\":\"{Guid.NewGuid()}\",\"ProfileId\":\"{profile.Id}\",\"Start\":\"{DateTime.Today:yyyy-MM-dd}T06:00:00\",\"End\":\"{DateTime.Today:yyyy-MM-dd}T18:00:00\",\"Type\":1,\"Interval\":1,\"RepetitionEnd\":\"{DateTime.Today.AddDays(2):yyyy-MM-dd}\"}}",
                System.Text.Encoding.UTF8, "application/json"));
            // The controller's screen is set up first; its page is then read as the view loader's
            // current page.
            await AppHost.OnMain(() => new AttendanceVCCompact(ApplicationController.viewLoader, user).InitializeScreen());
            var page = AppHost.OnMain(() => (Xamarin.Forms.ContentPage)ApplicationController.viewLoader.GetCurrentPage());
            try
            {
                var attendance = (AttendanceVM)page.BindingContext;
                Run(attendance.ArrivingSelectedCommand);
                // Waits until the arriving list is selected and contains this profile's record.
                AppHost.WaitFor(() => attendance.ArrivingMenuButtonSelected && attendance.SelectedRecordGroups.SelectMany(g => g).Any(r => r.Record.ProfileId == profile.Id));
                var arrive = AppHost.OnMain(() =>
                {
                    // Selects the record. It then finds the one visible button bound to
                    // ArriveCommand in the page's StackLayout, which sits under the Grid inside
                    // the ContentView.
                    attendance.SelectedRecord = attendance.SelectedRecordGroups.SelectMany(g => g).First(r => r.Record.ProfileId == profile.Id);
                    return ((Xamarin.Forms.Grid)((Xamarin.Forms.ContentView)page.Content).Content).Children.OfType<Xamarin.Forms.StackLayout>().Single().Children
                        .OfType<Xamarin.Forms.Button>().Single(b => b.Command == attendance.ArriveCommand && b.IsVisible);
                });
                OnMain(((Xamarin.Forms.IButtonController)arrive).SendClicked);
                // ArrivedCount of 1 marks the arrival as recorded on the screen; the API is then
                // read to confirm it.
                AppHost.WaitFor(() => attendance.ArrivedCount == 1);

                // Reads today's attendance through the user service, and the profile's record must
                // have an Arrival.
                var arrived = await user.GetAttendance(DateTime.Now, null, 1);
                Assert.NotNull(arrived.RecordGroups.Single(r => r.ProfileId == profile.Id).Arrival);
            }
            finally
            {
                // Removes the attendance page even if an assertion threw.
                OnMain(() => page.Navigation.RemovePage(page));
            }
        }

        [Fact]
        public async Task TheModulesPageRefreshedAfterTheLockAppLockedTheDisplayTellsHowToUnlockIt()
        {
            await SignInWithProfile();
            var modules = AppHost.OnMain(() => new ModulesVM(service, profile));
            var settings = Android.Net.Uri.Parse("content://com.cyvimex.display.settings");
            var locked = new Android.Content.ContentValues();
            // The value written to the display's settings provider, turned back off in the finally
            // block.
            locked.Put("LockTheDisplay", true);
            try
            {
                // the Lock app's write to the display's settings, then what the display does as it
                // resumes and as the lock switch completes (ModulesVCLarge.SwitchLockMode)
                Android.App.Application.Context.ContentResolver.Update(settings, locked, "LockTheDisplay", null);
                // The lock value is refreshed, and PropertyChanged is watched only around
                // RefreshModel. changed therefore reports whether this refresh raised
                // LockedDisplayHint; the |= keeps it true once any match is seen.
                var hintChanged = AppHost.OnMain(() =>
                {
                    Configuration.Current.RefreshLockValue();
                    var changed = false;
                    System.ComponentModel.PropertyChangedEventHandler note = (s, e) => changed |= e.PropertyName == nameof(ModulesVM.LockedDisplayHint);
                    modules.PropertyChanged += note;
                    modules.RefreshModel();
                    modules.PropertyChanged -= note;
                    return changed;
                });
                Assert.True(hintChanged);
                // The hint must end with the resource text that tells how to unlock the display.
                Assert.EndsWith(AppResourcesDisplay.ToUnlockDisplay, modules.LockedDisplayHint);
            }
            finally
            {
                // Writes false back and refreshes the lock value, so later tests see an unlocked
                // display.
                locked.Put("LockTheDisplay", false);
                Android.App.Application.Context.ContentResolver.Update(settings, locked, "LockTheDisplay", null);
                OnMain(Configuration.Current.RefreshLockValue);
            }
        }

        [Fact]
        public async Task AProgressEntrySavedForAQuestionnaireIsListedOpensWithItsAnswerAndOnceLockedCannotBeSaved()
        {
            await SignInWithProfile();
            var http = await AppHost.SignedIn(email, Password);
            // Random.Next excludes its upper bound, so the id lies in 1000 to 999999 and differs
            // from run to run except by chance.
            var setId = new Random().Next(1000, 1000000);
            // Posts a set named Mood with one field; Opened below waits for exactly that one
            // field.
            await http.PostAsync(AppHost.ApiPath + "infoFields/sets", new System.Net.Http.StringContent($"{{\"Id\":{setId},\"Name\":\"Mood\",\"InfoType\":3,\"ProfileInfoFields\":[{{\"Id\":\"{Guid.NewGuid()}\",\"Name\":\"How is the mood\",\"FieldType\":0,\"Order\":1}}]}}", System.Text.Encoding.UTF8, "application/json"));
            var db = service.SelectProfile(profile);
            // Builds the questionnaire for an entry, refreshes it, and waits until its one field
            // has loaded.
            ProgressQuestionnaireVM Opened(QuestionnaireItemVM entry)
            {
                var questionnaire = AppHost.OnMain(() => new ProgressQuestionnaireVM(profile, db, false, entry));
                OnMain(questionnaire.RefreshModel);
                AppHost.WaitFor(() => questionnaire.Fields?.Count == 1);
                return questionnaire;
            }
            var started = Opened(new QuestionnaireItemVM { SetId = setId, Title = "Mood" });
            var saved = false;
            // The callback sets saved, so the wait below returns once the save is reported.
            started.OnQuestionnaireSaved = () => saved = true;
            OnMain(() => started.Fields[0].Value = "Cheerful");
            Run(started.SaveCommand);
            AppHost.WaitFor(() => saved);
            // Opens the progress list with the Mood set selected, so it lists this set's entries.
            var progress = AppHost.OnMain(() => new ProgressVM(profile, db, false) { SelectedQuestionnaire = new QuestionnaireVM { Id = setId, Name = "Mood" } });
            AppHost.WaitFor(() => progress.QuestionnaireList?.Any() == true);
            var listed = AppHost.OnMain(() => progress.QuestionnaireList.Single());
            Assert.False(listed.Locked);
            // The test expects Start to be disabled while that unlocked entry is listed.
            Assert.False(AppHost.OnMain(() => progress.StartQuestionnaireCommand.CanExecute(null)));
            var reopened = Opened(listed);
            // Reopening the listed entry must show the stored answer.
            Assert.Equal("Cheerful", AppHost.OnMain(() => reopened.Fields[0].Value));
            // Locked, the entry's Save button is turned off.
            var save = AppHost.OnMain(() => new Xamarin.Forms.ToolbarItem { Command = reopened.SaveCommand });
            // The lock hook calls lockIt at once and ignores modified.
            reopened.OnLockQuestionnaire = (lockIt, modified) => lockIt();
            Run(reopened.LockCommand);
            // Waits until the entry is read-only and has finished loading before reading the Save
            // button state.
            AppHost.WaitFor(() => reopened.IsReadOnly && !reopened.IsLoading);
            Assert.False(AppHost.OnMain(() => save.IsEnabled));
        }
    }
}
