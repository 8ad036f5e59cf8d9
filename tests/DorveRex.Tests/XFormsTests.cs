/*
 * Runs xUnit tests against the Xamarin.Forms pages, view controllers and value converters. Page
 * tests read AppHost.Activity first, then build or push a page on the main thread through
 * AppHost.OnMain. They then poll with AppHost.WaitFor or short delay loops until the page or the
 * backend reaches the expected state. Tests that need data register and sign in a fresh account
 * through SignedInUserWithProfile, and each of them ends by logging that user out. Tree flattens
 * the logical tree so assertions can find labels, buttons and entries by their text instead of by
 * name. Converter tests call Convert directly, with no page at all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyvimex;
using DorveRex.Core;
using DorveRex.Core.DBWrappper;
using DorveRex.Core.LocalModel;
using DorveRex.XForms;
using Xamarin.Forms;
using Xunit;

namespace DorveRex.Tests
{
    /// <summary>
    /// Page tests; each one reaches into AppHost, and the lambdas given to AppHost.OnMain always
    /// return a value, because OnMain hands back the lambda's result (see its use for the weather
    /// page).
    /// </summary>
    public class XFormsPageTests
    {
        /// <summary>
        /// Shared by registration, authentication and AppHost.SignedIn, so the HTTP client in the
        /// game tests signs in as the same account the services use.
        /// </summary>
        private const string Password = "Abcdefg1!";

        /// <summary>
        /// The element and everything below it in the logical tree.
        /// </summary>
        private static IEnumerable<Element> Tree(Element element) =>
            new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Tree));

        /// <summary>
        /// A new account on the backend stand-in, signed in as the login screen does, with one new profile.
        /// </summary>
        private static async Task<(IDBUserService User, SingleProfile Profile)> SignedInUserWithProfile(string email = null)
        {
            // The value is discarded; only the read matters, and every page test starts with the
            // same read.
            _ = AppHost.Activity;
            // A GUID in N format makes each generated address unique, so repeated runs register
            // new accounts instead of colliding with old ones; callers pass their own email when
            // they also need an HTTP sign-in.
            email ??= $"xforms-{Guid.NewGuid():N}@example.com";
            // Combines the web API and the local database; the same instance registers and
            // authenticates the account.
            var loginDB = new SynchronizedDataService(new WebAPIService(), new LocalDBService());
            await loginDB.RegisterUser(email, Password, "Carer", "", "en", null);
            // The returned user service is the signed-in session that every later profile call
            // goes through.
            var user = await loginDB.AuthenticateUserAsync(email, Password, null, null);
            await user.CreateProfileForCurrentUser(ProfileModel.CreateDefault("Anna", false, null), "Carer", "en");
            // Single throws unless the account has exactly one profile, so this also checks that
            // the profile just created is the only one.
            return (user, new SingleProfile((await user.GetProfilesAsync()).Single()));
        }

        /// <summary>
        /// A view loader of its own, with a navigation stack that is not the app's window.
        /// </summary>
        private static ViewLoader NewViewLoader()
        {
            // Both callbacks do nothing, so the loader reports nothing back to the app.
            var loader = new ViewLoader(_ => { }, () => { });
            // Builds the root of this loader's own stack, so later pushes and GetCurrentPage work
            // on it; the two false flags match how the login test calls it.
            loader.CreateStartScreen(false, false);
            return loader;
        }

        [Fact]
        public void TheWeatherPageOfAViewWithNoCityAsksForCountryAndCity()
        {
            // Waiting for MainApplication makes sure the app's resources, including the weather
            // strings, exist before the page is built.
            _ = AppHost.Activity;
            AppHost.WaitFor(() => Application.Current is MainApplication);
            // A new ProfileViewModel has no city set, which is the case this test is about.
            var page = AppHost.OnMain(() => (Page)new WeatherVC(NewViewLoader(), null).InitializeScreen(new ProfileViewModel(), new ProfileScreenModulesBarVM()));
            // Polls because the prompt label can be filled in after InitializeScreen returns.
            AppHost.WaitFor(() => Tree(page).OfType<Label>().Any(l => l.Text == WeatherResources.PleaseSelectBothCountryAndCityWeather));
        }

        [Fact]
        public void ProfileGamesOverviewPage_ShowsEachGameByItsName_AndATapRunsIt()
        {
            _ = AppHost.Activity;
            var tapped = new List<string>();
            // Each game's command records its own name, so the tapped list shows which item the
            // page actually ran.
            var games = new[] { "Memory", "Puzzle" }.Select(n => new GameItemVM { Name = n, GameTappedCommand = new Xamarin.Forms.Command(() => tapped.Add(n)) }).ToList();
            AppHost.OnMain(() =>
            {
                // An anonymous object is enough as binding context because the page only binds to
                // a Games property.
                var page = new ProfileGamesOverviewPage { BindingContext = new { Games = games } };
                // Labels come back in tree order, so the next assertion also checks that the games
                // appear in list order.
                var names = Tree(page).OfType<Label>().Where(l => games.Any(g => g.Name == l.Text)).ToList();
                Assert.Equal(new[] { "Memory", "Puzzle" }, names.Select(l => l.Text));
                // The tap recognizer sits on the label's parent view, not on the label; names[1]
                // is the Puzzle row.
                var tap = ((View)names[1].Parent).GestureRecognizers.OfType<TapGestureRecognizer>().Single();
                // Executes with the recognizer's own CommandParameter, as a real tap would.
                tap.Command.Execute(tap.CommandParameter);
                Assert.Equal(new[] { "Puzzle" }, tapped);
                return true;
            });
        }

        [Fact]
        public async Task ProfileSettings_Games_ATapDropsAGameForTheProfile_ButNotTheLastOne()
        {
            var email = $"games-{Guid.NewGuid():N}@example.com";
            var (user, profile) = await SignedInUserWithProfile(email);
            // An HTTP client signed in as the same account, used to seed and read the games
            // directly on the server.
            var http = await AppHost.SignedIn(email, Password);
            var games = AppHost.ApiPath + "games?profileId=" + profile.ID.SingleId;
            foreach (var name in new[] { "Memory", "Puzzle" })
                await http.PostAsync(games, new System.Net.Http.StringContent($"{{\"Id\":\"{Guid.NewGuid()}\",\"Name\":\"{name}\",\"Code\":\"x\",\"Selected\":true}}", System.Text.Encoding.UTF8, "application/json"));
            var loader = AppHost.OnMain(() => NewViewLoader());
            // The settings page is pushed onto this loader's stack, not the app's window.
            AppHost.OnMain(() => { new ProfileSettingsVC(loader, user.SelectProfile(profile)).InitializeScreen(); return true; });
            object settings = null;
            // The assignment inside the condition keeps the last binding context for the next
            // steps; reflection is used because the test names no settings model type, and the
            // wait ends once its Profile has loaded.
            AppHost.WaitFor(() => (settings = ((Page)loader.GetCurrentPage()).BindingContext)?.GetType().GetProperty("Profile").GetValue(settings) != null);
            AppHost.OnMain(() => { ((System.Windows.Input.ICommand)settings.GetType().GetProperty("GamesCommand").GetValue(settings)).Execute(null); return true; });
            // The games choice page is recognised by its title.
            AppHost.WaitFor(() => ((Page)loader.GetCurrentPage()).Title == "Games");
            var choices = AppHost.OnMain(() => ((Page)loader.GetCurrentPage()).BindingContext);
            var list = (List<GameItemVM>)choices.GetType().GetProperty("Games").GetValue(choices);
            var tap = (System.Windows.Input.ICommand)choices.GetType().GetProperty("GameItemTappedCommand").GetValue(choices);
            // The first tap drops Memory; the second would drop Puzzle, the last game still
            // selected, and is expected to be refused.
            AppHost.OnMain(() => { tap.Execute(list[0]); tap.Execute(list[1]); return true; });
            // So after the taps Memory is false and Puzzle stays true.
            Assert.Equal(new[] { false, true }, list.Select(g => g.Selected));
            // Saving runs in the background: this polls up to 100 times at 100 ms, about 10
            // seconds, until the server lists a game with Selected false.
            for (var i = 0; i < 100 && !(await http.GetStringAsync(games)).Contains("\"Selected\":false"); i++)
                await Task.Delay(100);
            var stored = Newtonsoft.Json.Linq.JArray.Parse(await http.GetStringAsync(games));
            // Sorting makes the comparison independent of server order; "Memory False x" before
            // "Puzzle True x" shows the deselection was stored and Code kept.
            Assert.Equal(new[] { "Memory False x", "Puzzle True x" }, stored.Select(g => $"{g["Name"]} {g["Selected"]} {g["Code"]}").OrderBy(g => g));
            await user.Logout();
        }

        [Fact]
        public async Task AGamePlayedAndClosedGetsItsStateBackWhenOpenedAgain()
        {
            var email = $"game-{Guid.NewGuid():N}@example.com";
            var (user, profile) = await SignedInUserWithProfile(email);
            var http = await AppHost.SignedIn(email, Password);
            var id = Guid.NewGuid();
            // The game keeps a counter, pairs, that the Turn button increments; mmxGetGameState
            // and mmxLoadGameState let the app save and restore it as JSON.
            var code = "<html><body><button onclick=\"pairs++\">Turn</button><script>var pairs = 0;"
                + "function mmxGetGameState() { return { pairs: pairs }; } function mmxLoadGameState(s) { pairs = JSON.parse(s).pairs; }</script></body></html>";
            await http.PostAsync(AppHost.ApiPath + "games?profileId=" + profile.ID.SingleId, new System.Net.Http.StringContent(
                Newtonsoft.Json.JsonConvert.SerializeObject(new { Id = id, Name = "Memory", Code = code, Selected = true }), System.Text.Encoding.UTF8, "application/json"));
            var service = user.SelectProfile(profile.ID);
            var loader = AppHost.OnMain(() => NewViewLoader());
            var overview = AppHost.OnMain(() => (Page)new ProfileGamesOverviewVC(loader, service).InitializeScreen(profile, new ProfileScreenModulesBarVM()));
            // Waits both for the one seeded game and for the loader to finish navigating, so the
            // tap below is not lost in a running push.
            AppHost.WaitFor(() => ((ProfileGamesOverviewVM)overview.BindingContext).Games?.Count == 1 && !loader.Navigating);
            // A web view gets its renderer as its page is pushed, as the platform does in the app's window.
            AppHost.OnMain(() =>
            {
                ((Element)overview.Parent).DescendantAdded += (s, e) =>
                    { if (e.Element is WebView view) new Xamarin.Forms.Platform.Android.WebViewRenderer(Android.App.Application.Context).SetElement(view); };
                // The handler is attached before any game page exists, so it catches the web view
                // the first time a game is opened.
                return true;
            });
            // Opens the game as a tap does; a touch on the page, then Close.
            async Task<string> Play(string before, string after)
            {
                // The overview holds just one game, the one posted above.
                var game = ((ProfileGamesOverviewVM)overview.BindingContext).Games.Single();
                AppHost.OnMain(() => { game.GameTappedCommand.Execute(null); return true; });
                AppHost.WaitFor(() => loader.GetCurrentPage() is ProfileGamePage);
                var page = AppHost.OnMain(() => (Page)loader.GetCurrentPage());
                // Exactly one native web view must be on the game page, or Single throws.
                var web = Tree(page).OfType<Cyvimex.Common.VideoRendererCustom.NativeWebView>().Single();
                // This renderer is the one the DescendantAdded handler created; without it, clicks
                // and script evaluation would have no native view to act on.
                var renderer = (Xamarin.Forms.Platform.Android.WebViewRenderer)Xamarin.Forms.Platform.Android.Platform.GetRenderer(web);
                // Waits up to about 10 seconds until the page's counter equals before, that is,
                // until any saved state has been loaded. On the first play before is null, so the
                // loop ends as soon as the evaluation yields null.
                for (var i = 0; i < 100 && await web.EvaluateJavaScriptAsync("pairs") != before; i++)
                    await Task.Delay(100);
                // One click raises pairs by one, so the state saved on close is one higher than
                // before.
                renderer.Click("Turn");
                // Close is sent as a button click, so the page's own close handling saves the
                // state.
                AppHost.OnMain(() => { ((IButtonController)Tree(page).OfType<Button>().Single(b => b.Text == "Close")).SendClicked(); return true; });
                AppHost.WaitFor(() => loader.GetCurrentPage() == overview && !loader.Navigating);
                // Polls the stored state for the same profile service until it matches, because
                // saving can finish after the pop.
                for (var i = 0; i < 100 && await service.GetGameStateAsync(id) != after; i++)
                    await Task.Delay(100);
                return await service.GetGameStateAsync(id);
            }
            // First play: no state yet, one click, so {"pairs":1} is stored.
            Assert.Equal("{\"pairs\":1}", await Play(null, "{\"pairs\":1}"));
            // Second play: the page loads 1 before the click, so pairs reaches 2; this proves the
            // state came back on reopening.
            Assert.Equal("{\"pairs\":2}", await Play("1", "{\"pairs\":2}"));
            await user.Logout();
        }

        [Fact]
        public void MainApplicationResources_AreFoundByKey()
        {
            _ = AppHost.Activity;
            // Application resources exist only once MainApplication is current.
            AppHost.WaitFor(() => Application.Current is MainApplication);
            AppHost.OnMain(() =>
            {
                var resources = Application.Current.Resources;
                Assert.IsType<InvertBoolenConverter>(resources["Invert"]);
                Assert.IsType<CollectionHasElementsConverter>(resources["CollectionHasElements"]);
                Assert.IsType<AllTrueMultiConverter>(resources["AllTrueConverter"]);
                Assert.IsType<DorveRex.XForms.TextDecorationConverter>(resources["TextDecorations"]);
                Assert.Equal(typeof(VisualElement), ((Style)resources["DefaultBackgroundColor"]).TargetType);
                // An implicit style is stored under its target type's full name, so this looks it
                // up the way Xamarin.Forms does.
                Assert.Equal(typeof(StyledButton), ((Style)resources[typeof(StyledButton).FullName]).TargetType);
                var back = (Style)resources["BackButtonStyle"];
                // The back-button style must set Button.Text to "Back" through exactly one setter.
                Assert.Equal("Back", back.Setters.Single(s => s.Property == Button.TextProperty).Value);
                var selector = (ProfileInfoFieldDataTemplateSelector)resources["InfoFieldSelector"];
                // Same reference: the selector uses the dictionary's date template, not a copy.
                Assert.Same(resources["InfoDateTemplate"], selector.DateFieldTemplate);
                return true;
            });
        }

        [Fact]
        public void StartScreens_AreBoundToTheLoginModel()
        {
            _ = AppHost.Activity;
            // Waits until the app's navigation root has been bound to its LoginVM.
            AppHost.WaitFor(() => Application.Current?.MainPage is NavigationPage n && n.RootPage?.BindingContext is LoginVM);
            AppHost.OnMain(() =>
            {
                // The Android app is display-only: it starts on the display login page.
                var shown = Assert.IsType<DisplayLoginPage>(((NavigationPage)Application.Current.MainPage).RootPage);
                var model = (LoginVM)shown.BindingContext;
                Assert.Equal(model.LoginLabel, shown.Title);
                var code = shown.FindByName<StyledEntry>("CodeEntry");
                // The entry's text reaches SetupDisplayCode through its binding.
                code.Text = "123456";
                Assert.Equal("123456", model.SetupDisplayCode);
                // Cleared again because this page and model belong to the running app, which other
                // tests also use.
                code.Text = null;

                // A carer's device starts on LoginPage, which LoginVC binds to the same model.
                var loader = new ViewLoader(_ => { }, () => { });
                var login = Assert.IsType<LoginPage>(loader.CreateStartScreen(false, false));
                loader.BindModel(login, model);
                Assert.Equal(model.LoginLabel, login.Title);
                Assert.Equal(model.UserNameLabel, login.FindByName<StyledEntry>("EmailEntry").Placeholder);
                // The screen-lock notice must be in the login page's tree as a label.
                Assert.Contains(Tree(login).OfType<Label>(), l => l.Text == "You need to secure your device with a screen lock.");
                return true;
            });
        }

        [Fact]
        public void EventBulkStatusChangePage_SelectsAllAndCancelsTheSelectedEvents()
        {
            _ = AppHost.Activity;
            AppHost.OnMain(() =>
            {
                // One event is enough to see Select all act on the list.
                var events = new List<DorveRex.Core.ViewModels.HelperModels.ProfileEventInfoBaseListVM> { new DorveRex.Core.ViewModels.HelperModels.ProfileEventInfoBaseListVM() };
                var model = new DorveRex.Core.ViewModels.CalendarEvents.EventBulkStatusChangeVM(null, Guid.NewGuid(), "Anna", events, null);
                var page = new EventBulkStatusChangePage { BindingContext = model };
                var buttons = Tree(page).OfType<Button>().ToList();
                // Select all is expected to mark every event in the list as selected.
                buttons.Single(b => b.Text == "Select all").Command.Execute(null);
                Assert.True(events.Single().Selected);
                // The Cancel all button runs the model's SaveCommand itself, the same instance.
                Assert.Same(model.SaveCommand, buttons.Single(b => b.Text == "Cancel all").Command);
                return true;
            });
        }

        [Fact]
        public async Task ProfileCalendarPage_ShowsTheCalendarModel_AndItsHintWhenTheDayIsEmpty()
        {
            var (user, profile) = await SignedInUserWithProfile();
            var (page, model) = AppHost.OnMain(() =>
            {
                var loader = NewViewLoader();
                // The controller pushes the compact planner page onto this loader's stack.
                new DorveRex.Core.ProfileCalendarVCCompact(loader, user.SelectProfile(profile.ID)).InitializeScreen(profile);
                var shown = Assert.IsType<ProfilePlannerPageCompact>(loader.GetCurrentPage());
                ((IPageController)shown).SendAppearing();
                return (shown, Assert.IsType<ProfileCalendarVM>(shown.BindingContext));
            });
            // The hint label is found by its style, which must be the very HintLabelStyle object
            // from the app resources.
            var hint = AppHost.OnMain(() => Tree(page).OfType<Label>().Single(l => l.Style == Application.Current.Resources["HintLabelStyle"]));
            // A new profile has no events, so the hint becomes visible once the calendar has
            // loaded.
            AppHost.WaitFor(() => hint.IsVisible);
            AppHost.OnMain(() =>
            {
                Assert.Equal(model.HintText, hint.Text);
                // The page title sits in a custom title view, not in Page.Title.
                Assert.Equal("Calendar", ((CustomPageTitleView)NavigationPage.GetTitleView(page)).Title);
                return true;
            });
            await user.Logout();
        }

        [Fact]
        public async Task EventDetailsPage_ForANewEvent_IsBoundToTheEventModel()
        {
            var (user, profile) = await SignedInUserWithProfile();
            AppHost.OnMain(() =>
            {
                var loader = NewViewLoader();
                var profileDB = user.SelectProfile(profile);
                // Guid.Empty as ID gives the new-event case that this test covers.
                var newEvent = new Cyvimex.Core.EventVM { ID = Guid.Empty };
                // The occurrence date passed in is three days ahead, so it differs from any
                // default of today.
                var page = Assert.IsType<EventDetailsPageCompact>(new EventDetailsVCCompact(loader, profileDB).InitializeScreen(profile, newEvent, DateTime.Today.AddDays(3)));
                var model = Assert.IsType<ProfileEventDetailsVM>(page.BindingContext);
                Assert.Same(page, loader.GetCurrentPage());
                var details = Assert.IsType<EventDetails>(page.Content);
                Assert.Equal(DateTime.Today.AddDays(3), model.OccurrenceDate);
                // The model's date must reach the date picker through its binding.
                Assert.Equal(model.OccurrenceDate, details.FindByName<StyledDatePicker>("DatePicker").Date);
                model.EventTitle = "Dentist";
                // Setting EventTitle on the model must update the bound entry.
                Assert.Contains(Tree(details).OfType<StyledEntry>(), e => e.Text == "Dentist");
                Assert.Contains(Tree(details).OfType<CheckBoxView>(), c => c.DefaultText == "Whole day");
                return true;
            });
            await user.Logout();
        }

        [Fact]
        public async Task EventDetailsPage_RecurrenceAndReminderOpenTheirPages_AndTheRemindersDoneComesBack()
        {
            var (user, profile) = await SignedInUserWithProfile();
            var (loader, page) = AppHost.OnMain(() =>
            {
                var shown = NewViewLoader();
                return (shown, (EventDetailsPageCompact)new EventDetailsVCCompact(shown, user.SelectProfile(profile)).InitializeScreen(profile, new Cyvimex.Core.EventVM { ID = Guid.Empty }, DateTime.Today));
            });
            // Waits until the push of the details page has finished, so the next navigation starts
            // from a settled stack.
            AppHost.WaitFor(() => !loader.Navigating);
            // Taps the one visible link whose text equals the model label chosen by line;
            // returning 0 only gives OnMain a result.
            void Tap(Func<ProfileEventDetailsVM, string> line) => AppHost.OnMain(() =>
            {
                Tree(page).OfType<LinkLabel>().Single(l => l.IsVisible && l.Text == line((ProfileEventDetailsVM)page.BindingContext)).TappedCommand.Execute(null);
                return 0;
            });
            Tap(model => model.RecurrenceTypeLabel);
            AppHost.WaitFor(() => loader.GetCurrentPage() is EventRecurrencePageCompact && !loader.Navigating);
            // The details model's Done command leaves the recurrence page, and the wait below
            // checks that it goes back to the details page.
            AppHost.OnMain(() => { ((ProfileEventDetailsVM)page.BindingContext).DoneCommand.Execute(null); return 0; });
            AppHost.WaitFor(() => loader.GetCurrentPage() == page && !loader.Navigating);
            Tap(model => model.ReminderTypeLabel);
            AppHost.WaitFor(() => loader.GetCurrentPage() is ReminderPage && !loader.Navigating);
            // The reminder page has exactly one toolbar item, its Done, which should return to the
            // details page.
            AppHost.OnMain(() => { ((ReminderPage)loader.GetCurrentPage()).ToolbarItems.Single().Command.Execute(null); return 0; });
            AppHost.WaitFor(() => loader.GetCurrentPage() == page);
            await user.Logout();
        }

        [Fact]
        public void EventPopup_ListsTheEventsTasks()
        {
            _ = AppHost.Activity;
            var titles = AppHost.OnMain(() =>
            {
                var view = new EventSummaryView();
                // TasksVisible is set first so the task list is shown.
                view.BindingContext = new Cyvimex.Core.EventVMList { TasksVisible = true };
                var ev = (Cyvimex.Core.EventVMList)view.BindingContext;
                ev.Tasks = new[] { new JaltaLin.Contracts.EventInfoTaskContract { Title = "Shoes on" } };
                // Tasks is replaced after binding, so the change is raised by hand to refresh the
                // bound list.
                ev.NotifyPropertyChanged(nameof(ev.Tasks));
                return Tree(view).OfType<Label>().Select(l => l.Text).ToList();
            });
            Assert.Contains("Shoes on", titles);
        }

        [Fact]
        public void VideoCallChooserPage_CloseLeavesForTheCalendar()
        {
            _ = AppHost.Activity;
            var left = AppHost.OnMain(() =>
            {
                // The action argument runs each callback at once, on the same thread.
                var model = new Cyvimex.ProfileVideoChooseCarerVM(a => a(), null, null);
                var closed = false;
                model.ReturnToCalendarScreen += (s, e) => closed = true;
                var page = new ProfileVideoChooseCarerPage { BindingContext = model };
                // Clicking Close is expected to raise ReturnToCalendarScreen on the model.
                Tree(page).OfType<Button>().Single(b => b.Text == "Close").SendClicked();
                return closed;
            });
            Assert.True(left);
        }

        [Fact]
        public async Task ToDoFilters_ClearFilterShowsTheDefaultImportanceAndSortOrderAgain()
        {
            var (user, _) = await SignedInUserWithProfile();
            var picked = AppHost.OnMain(() =>
            {
                // The filters come from a to-do model of the signed-in user, bound to the view
                // before they change.
                var filters = new Core.ViewModels.ToDoTasks.ToDoTasksVM(user).FiltersVM;
                var view = new ToDoTasksFilterView { BindingContext = filters };
                // Choosing the last importance and sort order moves both pickers away from their
                // defaults.
                filters.SelectedImportanceTypeItem = filters.Importance.Last();
                filters.SelectedSortOrderTypeItem = filters.SortOrder.Last();
                filters.ClearFiltersCommand.Execute(null);
                // Reads what the pickers now show, together with the first items of each list,
                // which are the defaults.
                return (view.FindByName<Picker>("ImportancePicker").SelectedItem, view.FindByName<Picker>("SortOrderTypePicker").SelectedItem,
                    filters.Importance.First(), filters.SortOrder.First());
            });
            // After clearing, each picker must show the first item of its list again.
            Assert.Equal(picked.Item3, picked.Item1);
            Assert.Equal(picked.Item4, picked.Item2);
            await user.Logout();
        }

        [Fact]
        public void TomorrowPage_CloseLeavesForTheProfileScreen()
        {
            _ = AppHost.Activity;
            var left = AppHost.OnMain(() =>
            {
                // As above, the action argument runs callbacks at once.
                var model = new ProfileTomorrowViewVM(null, a => a());
                var closed = false;
                // CloseView is expected to fire when Close is clicked.
                model.CloseView += (s, e) => closed = true;
                var page = new TomorrowViewPage { BindingContext = model };
                Tree(page).OfType<Button>().First(b => b.Text == "Close").SendClicked();
                return closed;
            });
            Assert.True(left);
        }

        [Fact]
        public void GalleryPage_ShowsTheCurrentPhotosTitle_AndCloseLeavesForTheCalendar()
        {
            _ = AppHost.Activity;
            var (title, left) = AppHost.OnMain(() =>
            {
                // ScreenSaver and CurrentImage are set so the page has a photo title to show.
                var model = new Cyvimex.Core.ProfileGalleryModuleVM(null, null, false) { ScreenSaver = new ScreenSaverVM(), CurrentImage = new Cyvimex.Core.ProfileGalleryModuleVM.ImageSrc { Title = "Photo 1" } };
                var closed = false;
                model.ReturnToCalendarScreen += (s, e) => closed = true;
                var page = new ProfileGalleryPage { BindingContext = model };
                var shown = Tree(page).OfType<Label>().Any(l => l.Text == "Photo 1");
                Tree(page).OfType<Button>().Single(b => b.Text == "Close").SendClicked();
                return (shown, closed);
            });
            Assert.True(title);
            Assert.True(left);
        }

        [Fact]
        public void LifeStoryAndIndividualPlanPagesLarge_GoToSectionShowsTheSectionsToPick()
        {
            _ = AppHost.Activity;
            var loader = AppHost.OnMain(NewViewLoader);
            // The same check runs for both large pages, each built by its own factory on the one
            // loader.
            foreach (var create in new Func<object>[] { loader.CreateLifeStoryPageLarge, loader.CreateIndividualPlanPageLarge })
            {
                // A new model per page, each with two sections to choose from.
                var model = new LifeStoryVM(null, null, false) { Sections = new[] { new InfoFieldValue { Name = "Childhood" }, new InfoFieldValue { Name = "Working life" } } };
                var page = AppHost.OnMain(() => (Page)create());
                AppHost.OnMain(() => { page.BindingContext = model; model.GotoSectionCommand.Execute(null); return true; });
                // Passes only when the visible sections view's list uses this model's own Sections
                // array as its items source.
                AppHost.WaitFor(() => Tree(page).OfType<LifeStoryADlSectionsListView>().Any(v => v.IsVisible && Tree(v).OfType<ListView>().Single().ItemsSource == model.Sections));
            }
        }

        [Fact]
        public void InfoCardPage_ShowsTheCardsStatusWhileNoPictureShows()
        {
            _ = AppHost.Activity;
            var shown = AppHost.OnMain(() =>
            {
                var page = (Page)NewViewLoader().CreateInfoCardPage();
                // A new info card with no picture; the page should then show its loading text.
                page.BindingContext = new Cyvimex.Core.InfoCardVM(Guid.NewGuid(), null);
                return Tree(page).OfType<Label>().Any(l => l.IsVisible && l.Text == AppResourcesDisplay.Loading);
            });
            Assert.True(shown);
        }

        [Fact]
        public async Task GuestPage_TheNameTypedEnablesSave_AndTheGuestIsAdded()
        {
            var (user, profile) = await SignedInUserWithProfile();
            var profileDB = user.SelectProfile(profile);
            // The carer count before, so the check below can see exactly one added.
            var carers = await profileDB.CountCarersAsync();
            var page = AppHost.OnMain(() =>
            {
                var loader = NewViewLoader();
                new CarerVC(loader, profileDB).InitializeGuestScreen();
                return Assert.IsType<GuestDetailsPage>(loader.GetCurrentPage());
            });
            // The guest page loads in the background; the fields are set only after PageBusy
            // clears.
            AppHost.WaitFor(() => !((Cyvimex.CarerVM)page.BindingContext).PageBusy);
            AppHost.OnMain(() =>
            {
                var save = (IMenuItemController)page.ToolbarItems.First(i => i.Text == "Save");
                // Save starts disabled while name and email are empty.
                Assert.False(save.IsEnabled);
                Tree(page).OfType<StyledEntry>().First(e => e.Placeholder == "Name").Text = "Bob Guest";
                Tree(page).OfType<StyledEntry>().First(e => e.Placeholder == "Email").Text = "bob@example.org";
                // Typing both a name and an email enables Save.
                Assert.True(save.IsEnabled);
                save.Activate();
                return true;
            });
            // The guest is saved in the background: polls up to about 10 seconds until the count
            // changes.
            for (var i = 0; i < 100 && await profileDB.CountCarersAsync() == carers; i++)
                await Task.Delay(100);
            Assert.Equal(carers + 1, await profileDB.CountCarersAsync());
            // The new carer must be listed with the email typed.
            Assert.Contains(await profileDB.AsMultiProfile().GetCarersAsync(profile.Id), c => c.Email == "bob@example.org");
            await user.Logout();
        }
    }

    /// <summary>
    /// Calls each converter directly, outside any binding.
    /// </summary>
    public class XFormsConverterTests
    {
        [Fact]
        public void CollectionHasElements_IsTrueOnlyForANonEmptyCollection_AndInverseTurnsItRound()
        {
            var converter = new CollectionHasElementsConverter();
            // A collection with one element converts to true; an empty list and null both give
            // false.
            Assert.True((bool)converter.Convert(new[] { 1 }, typeof(bool), null, null));
            Assert.False((bool)converter.Convert(new List<int>(), typeof(bool), null, null));
            Assert.False((bool)converter.Convert(null, typeof(bool), null, null));
            // The "inverse" parameter turns the result round: empty gives true, non-empty gives
            // false.
            Assert.True((bool)converter.Convert(new List<int>(), typeof(bool), "inverse", null));
            Assert.False((bool)converter.Convert(new[] { 1 }, typeof(bool), "inverse", null));
        }

        [Fact]
        public void AllTrue_NeedsEveryValueToBeTrue()
        {
            var converter = new AllTrueMultiConverter();
            Assert.True((bool)converter.Convert(new object[] { true, true }, typeof(bool), null, null));
            Assert.False((bool)converter.Convert(new object[] { true, false }, typeof(bool), null, null));
            // A null among the values counts as not true.
            Assert.False((bool)converter.Convert(new object[] { true, null }, typeof(bool), null, null));
            // A null values array also gives false.
            Assert.False((bool)converter.Convert(null, typeof(bool), null, null));
        }

        [Fact]
        public void TextDecoration_ComesFromADecorationItsNameOrAStrikeThroughFlag()
        {
            var converter = new DorveRex.XForms.TextDecorationConverter();
            var struck = new TextDecorationStrikeThroughtoBoolConverter();
            // true maps to Strikethrough and false to None.
            Assert.Equal(TextDecorations.Strikethrough, converter.Convert(true, typeof(TextDecorations), null, null));
            Assert.Equal(TextDecorations.None, converter.Convert(false, typeof(TextDecorations), null, null));
            // A string is read as a decoration name; "underline" gives Underline, while "bold"
            // names none and gives None.
            Assert.Equal(TextDecorations.Underline, converter.Convert("underline", typeof(TextDecorations), null, null));
            Assert.Equal(TextDecorations.None, converter.Convert("bold", typeof(TextDecorations), null, null));
            // The strike-through flag is read from a combined value: Underline with Strikethrough
            // gives true, Underline alone false.
            Assert.True((bool)struck.Convert(TextDecorations.Underline | TextDecorations.Strikethrough, typeof(bool), null, null));
            Assert.False((bool)struck.Convert(TextDecorations.Underline, typeof(bool), null, null));
        }
    }
}
