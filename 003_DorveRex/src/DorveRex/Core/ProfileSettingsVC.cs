/*
 * Runs the settings page of one profile. InitializeScreen builds the page model and its commands,
 * shows the page, and then loads the profile and the first profile view in the background, handing
 * both to Load on the main thread. Load keeps a JSON copy of the profile and a serialized snapshot
 * of profile plus view. Modified compares against that snapshot, which decides whether Cancel asks
 * before closing. Save writes both back and takes a new snapshot; Delete asks, deletes and raises
 * OnProfileDeleted; ShowChoices opens a games or streams list whose taps are stored one at a time.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Cyvimex;
using DorveRex.Core.LocalModel;
using Newtonsoft.Json;

namespace DorveRex.Core
{
    /// <summary>
    /// The settings page of one profile: the page edits a copy of the stored profile and the
    /// profile's screen settings (its profile view), which Save writes back; Delete removes the
    /// profile after asking and reports it through OnProfileDeleted.
    /// </summary>
    public class ProfileSettingsVC
    {
        IViewLoader viewLoader;
        IDBSingleProfileService dbService;

        public event Action OnProfileDeleted;

        public ProfileSettingsVC(IViewLoader viewLoader, IDBSingleProfileService dbService)
        {
            this.viewLoader = viewLoader;
            this.dbService = dbService;
        }

        /// <summary>
        /// compactView tells the page that it shows on a phone.
        /// </summary>
        public void InitializeScreen(bool compactView = true)
        {
            var model = new ProfileSettingsModel(compactView);
            // Save stays disabled while Profile is null, that is until Load has run; Load makes
            // the command re-check this through CanActionInvalid.
            model.SaveCommand = new Command(async p => await Save(model), p => model.Profile != null);
            model.CancelCommand = new Command(async p =>
            {
                // A tap while a navigation is already running is ignored, so the page is not
                // dismissed twice.
                if (viewLoader.Navigating)
                    return;
                if (model.Modified)
                    await viewLoader.DissmisCurrentPageWithConfirm();
                else
                    viewLoader.DissmisCurrentPage();
            });
            // Delete needs a loaded profile and DeleteHidden false. DeleteHidden is also false
            // before the load, so the Profile check is what keeps the command off at that point.
            model.DeleteCommand = new Command(async p => await Delete(), p => model.Profile != null && !model.DeleteHidden);
            model.GamesCommand = new Command(async p => await ShowChoices(true));
            model.StreamsCommand = new Command(async p => await ShowChoices(false));
            model.LicencesCommand = new Command(p =>
            {
                if (viewLoader.Navigating)
                    return;
                var payment = new PaymentVC(viewLoader, dbService);
                // The payment page is dismissed whenever LicenceModified is raised, whatever its
                // argument.
                payment.LicenceModified += (s, modified) => viewLoader.DissmisCurrentPage();
                payment.InitializeScreen();
            });

            var page = viewLoader.CreateProfileSettingsScreen();
            viewLoader.BindModel(page, model);
            viewLoader.NavigateTo(page);

            // The view list is read inside the continuation whether or not the profile load
            // succeeded. Only a completed load with a non-null profile reaches Load; after a
            // failure the page stays empty, and Save and Delete stay disabled.
            dbService.GetProfileAsync(dbService.ProfileId).ContinueWith(async t =>
            {
                // Only the first profile view is edited. If there is none, View is null, and the
                // view switches read false and ignore writes.
                var view = (await dbService.AsMultiProfile().GetProfileViewsAsync()).FirstOrDefault();
                if (t.Status == TaskStatus.RanToCompletion && t.Result != null)
                    Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() => model.Load(t.Result, view));
            });
        }

        async Task Save(ProfileSettingsModel model)
        {
            try
            {
                await dbService.UpdateProfile(model.Profile);
                // With no view loaded, only the profile is written.
                if (model.View != null)
                    await dbService.UpdateProfileViewAsync(model.View);
                // Takes a new snapshot of what was just stored, so Modified turns false before the
                // page closes.
                model.Load(model.Profile, model.View);
                Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() => viewLoader.DissmisCurrentPage());
            }
            catch (Exception e)
            {
                // A failure in either update leaves the page open with the edits kept and shows
                // the exception's message.
                viewLoader.ShowAlertDialog(AppResources.Settings, AppResources.Failed + ": " + e.Message, AppResourcesDisplay._OK);
            }
        }

        /// <summary>
        /// The profile's games or streams, each with its check box; a tap on one turns it on or off
        /// and stores that for the sync at once. The last one chosen stays chosen.
        /// </summary>
        async Task ShowChoices(bool games)
        {
            var multi = dbService.AsMultiProfile();
            var choices = new ChoicesModel();
            if (games)
                choices.Games = (await multi.GetProfileGamesAsync()).Where(g => g.Item.Game != null)
                    .Select(g => Choice(new GameItemVM(g.Item), v => { g.Item.Selected = v; return dbService.UpdateProfileGameAsync(g.Item); })).ToList();
            else
                choices.Streams = (await multi.GetProfileStreamSourcesAsync()).Where(s => s.Item.StreamSource != null)
                    .Select(s => Choice(new StreamItemVM(s.Item), v => { s.Item.Selected = v; return dbService.UpdateProfileStreamSourceAsync(s.Item); })).ToList();
            // Exactly one of Games and Streams is filled, so all is whichever list was built; the
            // tap command reads it later to count the selected items.
            var all = (System.Collections.IEnumerable)choices.Games ?? choices.Streams;
            choices.GameItemTappedCommand = choices.StreamItemTappedCommand = new Command(p =>
            {
                // Both item types are handled by reflection on a property named Selected, so each
                // type needs a readable and writable bool Selected.
                var selected = p.GetType().GetProperty("Selected");
                // Tapping the only selected item shows the alert instead of clearing it. For
                // example, with three items and one selected, tapping that one is refused, while
                // tapping another also selects that other item.
                if ((bool)selected.GetValue(p) && all.Cast<object>().Count(c => (bool)selected.GetValue(c)) == 1)
                    viewLoader.ShowAlertDialog(games ? AppResourcesDisplay.Games : AppResourcesDisplay.TelevisionAndRadio, games ? AppResources.PleaseSelectAtLeastOneGame : AppResources.PleaseSelectAtLeastOneStream, AppResourcesDisplay._OK);
                else
                    selected.SetValue(p, !(bool)selected.GetValue(p));
            });
            // Page creation and navigation are posted to the main thread through
            // BeginInvokeOnMainThread.
            Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
            {
                var page = games ? viewLoader.CreateProfileSettingsGamesScreen(choices) : viewLoader.CreateProfileSettingsStreamsScreen(choices);
                // On the display the system back closes the newest window over its profile screen
                // (MainActivity.OnBackPressed): the list is one, so back returns to these settings.
                if (Configuration.Current.DesktopView)
                {
                    // After DismissWindowTimeOutSeconds, the timeout pops back to this list page;
                    // when the page disappears, its Disappearing handler calls ExpireTill with
                    // this timeout.
                    var window = new Utility.Timeout(TimeSpan.FromSeconds(Configuration.Current.DismissWindowTimeOutSeconds), () => viewLoader.PopToPage(page, true));
                    Utility.WindowTimeoutController.Current.AddTimeout(window);
                    ((INotifyPageStateChanged)page).Disappearing += (s, e) => Utility.WindowTimeoutController.Current.ExpireTill(window);
                }
                viewLoader.NavigateTo(page);
            });
        }

        /// <summary>
        /// Hooks the store callback to the item's OnSelectedChanged; the task the callback returns
        /// is not awaited. An item of neither type is returned unchanged.
        /// </summary>
        static T Choice<T>(T item, Func<bool, Task> store) where T : class
        {
            var handler = new EventHandler<bool>((s, v) => store(v));
            if (item is GameItemVM game)
                game.OnSelectedChanged = handler;
            else if (item is StreamItemVM stream)
                stream.OnSelectedChanged = handler;
            return item;
        }

        /// <summary>
        /// Binding source of the games or streams page; only one of the two lists is filled for any
        /// one page.
        /// </summary>
        class ChoicesModel
        {
            public System.Collections.Generic.List<GameItemVM> Games { get; set; }
            public System.Collections.Generic.List<StreamItemVM> Streams { get; set; }
            public ICommand GameItemTappedCommand { get; set; }
            public ICommand StreamItemTappedCommand { get; set; }
        }

        async Task Delete()
        {
            // Answering No returns without touching the profile.
            if (!await viewLoader.ShowConfirmDialog(AppResources.Delete, AppResources.AreYouSureYouWantToDeleteTheProfile, AppResources.Yes, AppResources.No))
                return;
            try
            {
                await dbService.DeleteProfileAsync();
                // Raised on the main thread, and only after the delete has completed; its handlers
                // decide where the app goes next.
                Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() => OnProfileDeleted?.Invoke());
            }
            catch (Exception e)
            {
                viewLoader.ShowAlertDialog(AppResources.Delete, AppResources.Failed + ": " + e.Message, AppResourcesDisplay._OK);
            }
        }

        class ProfileSettingsModel : INotifyPropertyChanged
        {
            /// <summary>
            /// The serialized profile plus view as last loaded or saved; Modified compares against
            /// it.
            /// </summary>
            string stored;

            public ProfileSettingsModel(bool compactView)
            {
                CompactView = compactView;
            }

            public bool CompactView { get; }
            public string PageTitle => AppResources.Settings;

            /// <summary>
            /// The copy of the profile that the page edits.
            /// </summary>
            public ProfileModel Profile { get; private set; }

            /// <summary>
            /// The profile's screen settings, which the page's switches edit.
            /// </summary>
            public ProfileViewModel View { get; private set; }
            /// <summary>
            /// Each of these switches reads false and ignores writes while View is null.
            /// </summary>
            public bool KeepOn { get => View?.KeepOn ?? false; set { if (View != null) View.KeepOn = value; } }
            public bool DimTheScreen { get => View?.DimTheScreen ?? false; set { if (View != null) View.DimTheScreen = value; } }
            public bool ShowPhoto { get => View?.ShowPhoto ?? false; set { if (View != null) View.ShowPhoto = value; } }
            public bool ShowOnlineStatus { get => View?.ShowOnlineStatus ?? false; set { if (View != null) View.ShowOnlineStatus = value; } }
            public bool ShowWeatherInfoOnMainScreen { get => View?.ShowWeatherInfoOnMainScreen ?? false; set { if (View != null) View.ShowWeatherInfoOnMainScreen = value; } }
            public string WeatherCityName => View?.WeatherCityName;
            public bool GamesButtonVisible { get => View?.ModulesBarGamesButtonVisible ?? false; set { if (View != null) View.ModulesBarGamesButtonVisible = value; } }
            public bool AVStreamsButtonVisible { get => View?.ModulesBarAVStreamsButtonVisible ?? false; set { if (View != null) View.ModulesBarAVStreamsButtonVisible = value; } }

            /// <summary>
            /// Only users with full access delete a profile, and never an organisation's; the display gives up
            /// its profile with Stop using display profile instead. The page removes its Delete button for good
            /// once this is true, so it stays false until the profile is read.
            /// </summary>
            public bool DeleteHidden => Profile != null && (Configuration.Current.DisplayOnly || !Profile.WriteAccess || Profile.InstitutionProfile);

            public bool ShowWeather { get; set; } = true;

            /// <summary>
            /// Compares the current serialized profile and view with the snapshot. For example,
            /// flipping KeepOn changes the view's JSON, so Modified becomes true and Cancel asks
            /// for confirmation; flipping it back makes the two equal again.
            /// </summary>
            public bool Modified => Profile != null && JsonConvert.SerializeObject(Profile) + JsonConvert.SerializeObject(View) != stored;

            public ICommand SaveCommand { get; set; }
            public ICommand CancelCommand { get; set; }
            public ICommand DeleteCommand { get; set; }
            public ICommand GamesCommand { get; set; }
            public ICommand StreamsCommand { get; set; }
            public ICommand LicencesCommand { get; set; }

            public void Load(ProfileModel profile, ProfileViewModel view)
            {
                // A JSON round trip makes a copy of the profile, so the page's edits do not change
                // the object the caller passed in.
                Profile = JsonConvert.DeserializeObject<ProfileModel>(JsonConvert.SerializeObject(profile));
                View = view;
                stored = JsonConvert.SerializeObject(Profile) + JsonConvert.SerializeObject(View);
                // ShowWeather follows the profile's HasWeather on every load.
                ShowWeather = Profile.HasWeather;
                // A null property name tells bindings that every property may have changed.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
                ((Command)SaveCommand).CanActionInvalid();
                ((Command)DeleteCommand).CanActionInvalid();
            }

            public event PropertyChangedEventHandler PropertyChanged;
        }
    }
}
