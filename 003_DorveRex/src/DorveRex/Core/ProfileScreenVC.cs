/*
 * Builds and runs the main profile display. InitializeScreen reads the first stored profile view,
 * applies its language and display settings to Configuration.Current, builds a profile model for
 * the configured screen type, and navigates to a root screen bound to that model. The model then
 * raises one event per module (gallery, info cards, event and message details, week and tomorrow
 * previews, games, weather, communication log, wizard steps), and the handlers here open module
 * pages through viewLoader, mostly via LoadModuleScreen. Most handlers register a Timeout with
 * WindowTimeoutController.Current that closes the module after the configured dismiss delay, and
 * store an onNavigatedBack action that PageAppearing runs once when the root page shows again. The
 * fields rootViewVisible, calendarPreview and calendarPreviewScreen record what currently covers
 * the root page, and every handler depends on model, so InitializeScreen or
 * InitializeDesktopScreen has to run first.
 */
using DorveRex.Core.Utility;
using System;
using System.Threading.Tasks;
using Cyvimex;
using Cyvimex.Core;
using System.Linq;
using static JaltaLin.Contracts.ProfileViewContract;
using DorveRex.Core.LocalModel;
using Xamarin.Essentials;

namespace DorveRex.Core
{
    /// <summary>
    /// PageAppearing and PageDisappearing are public, and InitializeScreen also attaches them to
    /// the root screen's Appearing and Disappearing events.
    /// </summary>
    public class ProfileScreenVC : IPageStateListener
    {
        /// <summary>
        /// Creates, binds, shows and removes every page this class opens; most handlers check its
        /// Navigating flag first and ignore the request while a navigation is in progress.
        /// </summary>
        IViewLoader viewLoader;
        /// <summary>
        /// Supplies the profile views and the per-profile services handed to module controllers;
        /// its DataHasChanged event is subscribed only while the root page is showing.
        /// </summary>
        IDBMultiProfileService dbService;

        /// <summary>
        /// Set true by InitializeScreen and PageAppearing, and false by each handler just before it
        /// opens a module; PageDisappearing, CalendarEventVisible and ShowingQuickAddView all
        /// branch on it.
        /// </summary>
        bool rootViewVisible; //Root view visible - means that main clock not covered by the dialog like games, gallery, videocall etc.
        /// <summary>
        /// Set only by InitializeDesktopScreen; when true, PageAppearing leaves the full-screen
        /// state unchanged.
        /// </summary>
        bool desktopView = false;
        /// <summary>
        /// Root profile model, chosen in InitializeScreen from the profile's screen type; it stays
        /// null until that method succeeds.
        /// </summary>
        ProfileVM model;
        /// <summary>
        /// Non-null while a week or tomorrow preview is open. WeekView and ShowTomorrowScreen set
        /// it last, and PageAppearing or LoadModuleScreen clear it. Event and message details take
        /// their start date from it.
        /// </summary>
        ProfileVM calendarPreview; //calendar preview (tomorrow and week screens)
        /// <summary>
        /// Set together with calendarPreview; when both are null, a details screen counts as opened
        /// from the main screen.
        /// </summary>
        object calendarPreviewScreen; //Native object for the calendar preview (tomorrow and week screens)

        /// <summary>
        /// Root page created by InitializeScreen; the comm-log controllers receive it, and
        /// ShowCommLog's timeout pops back to it.
        /// </summary>
        INotifyPageStateChanged rootScreen;
        /// <summary>
        /// Holds at most one pending action, and each module opened overwrites it. Timeout
        /// callbacks set it to null before closing their page, so the next PageAppearing does not
        /// expire some other, unrelated timeout.
        /// </summary>
        Action onNavigatedBack = null;

        /// <summary>
        /// Only stores the dependencies; no page exists until InitializeScreen runs.
        /// </summary>
        public ProfileScreenVC(IViewLoader viewLoader, IDBMultiProfileService dbService)
        {
            this.viewLoader = viewLoader;
            this.dbService = dbService;
        }

        /// <summary>
        /// The flag is set before initialization, so the very first PageAppearing already skips
        /// entering full screen.
        /// </summary>
        public async Task InitializeDesktopScreen(Action<Action> uiThreadRunner)
        {
            desktopView = true;
            await InitializeScreen(uiThreadRunner);
        }
        
        /// <summary>
        /// Connects the events shared by the root, week and tomorrow models. Event pop-ups and
        /// editing go to the given ProfileEventVC, and detail and quick-add requests go to handlers
        /// in this class. Each call adds handlers, so calling it twice for one model would run
        /// every handler twice.
        /// </summary>
        void InitializeCommonProperties(ProfileVM viewModel, ProfileEventVC profileEventVC)
        {
            profileEventVC.OnShowEventDetails += ShowEventDetailedScreen;
            // ShowEventPopup and OnPopUpEventShown both open the same pop-up window for the event.
            viewModel.ShowEventPopup += delegate (object sender, ProfileVM.EventVM _event)
            {
                profileEventVC.ShowEventInPopUpWindow(_event);
            };
            viewModel.OnPopUpEventShown += delegate (object sender, ProfileVM.EventVM _event)
            {
                profileEventVC.ShowEventInPopUpWindow(_event);
            };
            viewModel.OnPopUpEventHidden += delegate (object sender, ProfileVM.EventVM _event)
            {
                profileEventVC.HideEventPopUpWindowAction(_event);
                WindowTimeoutController.Current.ExpireLatest();//close the detailedEvent Screen
            };
            viewModel.OnEventAdded += delegate (object sender, EventArgs e)
            {
                profileEventVC.AddEvent();
            };
            // The edit page receives the event's start time and its grouped event, both taken from
            // the event arguments.
            viewModel.OnEventEdited += delegate (object sender, EditEventEventArgs t)
            {
                profileEventVC.OpenEventEditPage(t.CalendarEvent, t.EventStartTime, t.GroupedEvent);
            };
            // These five requests are handled by this class rather than by ProfileEventVC, so each
            // one goes through its own timeout and back-navigation logic.
            viewModel.ShowInfoCard += ShowInfoCardScreen;
            viewModel.ShowMessageDetails += ShowMessageDetailedScreen;
            viewModel.ShowQuickAddCarerScreen += ShowQuickAddCarerScreen;
            viewModel.ShowQuickAddPhotoScreen += ShowQuickAddPhotoScreen;
            viewModel.ShowQuickAddCommLogScreen += ShowCommLogAddScreen;
        }
        
        /// <summary>
        /// On success, configures culture and display settings, picks the model type, wires all
        /// model events, creates and binds the root page, and navigates to it. If the profile views
        /// cannot be read, or none exist, it shows a network error alert and no page is created.
        /// </summary>
        public async Task InitializeScreen(Action<Action> uiThreadRunner)
        {
            rootViewVisible = true;
            var profileViewTask = dbService.GetProfileViewsAsync(); //Get all profile views
            // WhenAny completes whether the task succeeds or fails and does not rethrow its
            // exception, so the Status check below decides which branch runs.
            await Task.WhenAny(profileViewTask);
            ProfileViewModel profileView;
            // Only the first profile view is used; an empty result takes the same error branch as
            // a faulted or cancelled read.
            if (profileViewTask.Status == TaskStatus.RanToCompletion && (profileView = profileViewTask.Result.FirstOrDefault()) != null)
            {
                //Set languages
                CultureSettings.ChangeCurrentCultureInfo(profileView.Language);
                Configuration.Current.DisplayLanguage = profileView.Language;

                // Tests the configuration's DesktopView setting, not the desktopView field; the
                // clock, dimming and keep-on settings are copied only when that setting is on.
                if (Configuration.Current.DesktopView)
                {
                    Configuration.Current.KeepOn = profileView.KeepOn;

                    Configuration.Current.DimTheScreen = profileView.DimTheScreen;
                    Configuration.Current.DimFromTime = profileView.DimFromTime;
                    Configuration.Current.DimToTime = profileView.DimToTime;

                    Configuration.Current.ShowNightTimeClock = profileView.ShowNightTimeClock;
                    Configuration.Current.ShowNightTimeIcon = profileView.ShowNightTimeIcon;
                    Configuration.Current.ShowNightTimeText = profileView.ShowNightTimeText;
                    Configuration.Current.ClockType = profileView.ClockType;

                }

                Screen screen = profileView.ProfileScreen;
                // Week gives a scrollable weekly model starting now, running as the main display.
                // Month gives a monthly model, and Clock gives the base model with
                // ExtendedDisplayInfo. ClockAndList and any unlisted value give the plain base
                // model.
                switch (screen)
                {
                    case Screen.Week:
                        model = new WeeklyProfileScrollableVM(dbService, uiThreadRunner, new Timer(), DateTime.Now, runningAsMainDisplayView: true, modulesBar: null); //Timer to be used to show current time on the screen
                        break;
                    case Screen.Month:
                        model = new MonthlyProfileVM(dbService, uiThreadRunner, new Timer()); //Timer to be used to show current time on the screen
                        break;
                    case Screen.Clock:
                        model = new ProfileVM(dbService, uiThreadRunner, new Timer()) { ExtendedDisplayInfo = true };
                        break;
                    case Screen.ClockAndList:
                    default:
                        model = new ProfileVM(dbService, uiThreadRunner, new Timer()); //Timer to be used to show current time on the screen
                        break;
                }

                // Handlers are connected before the page exists and is bound, so no event the
                // model raises after binding goes unhandled.
                ProfileEventVC profileEventVC = new ProfileEventVC(model, viewLoader);
                InitializeCommonProperties(model, profileEventVC);

                // These events are handled only for the root model; the week and tomorrow preview
                // models wire a smaller set.
                model.AutoShowInfoCard += AutoShowInfoCardScreen;
                model.ShowInfoCards += ShowInfoCardsScreen;
                model.SecretCodeEntered += OnSecretCodeEntered;
                model.ShowPhotoGalleryScreen += ShowGalleryScreen;
                model.ShowPhotoGalleryScreenForTime += ShowProfileGalleryScreenForTime;
                model.ShowOrganizationGalleryScreenForTime += ShowOrganizationGalleryScreenForTime;
                model.VideoCallScreen += VideoCallScreen;
                model.WeekScreen += WeekView;
                model.ShowInfoDialog += ShowInfoDialog;
                model.TomorrowScreen += ShowTomorrowScreen;
                model.CalendarEventVisible += CalendarEventVisible;
                model.ShowGuestbookScreen += ShowGuestbookScreen;
                model.ShowAVStreamingScreen += ShowAVStreamingScreen;
                model.ShowGamesScreen += ShowGamesScreen;
                model.ShowCommunicationLogScreen += ShowCommLogScreen;
                model.ShowLicencePaymentScreen += ShowLicencePaymentScreen;
                model.CommLogQuickNote += ShowCommLogQuickNoteScreen;
                model.ShowWeatherScreen += ShowWeatherScreen;
                model.ScreenConfigurationChanged += ScreenConfigurationChanged;
                model.ShowingQuickAddView += ShowingQuickAddView;
                model.ProfileWizardStepOneNext += ProfileWizardStepOneNext;
                model.ProfileWizardStepTwoBack += ProfileWizardStepTwoBack;
                model.ProfileWizardStepTwoNext += ProfileWizardStepTwoNext;
                model.ProfileWizardStepCompletedBack += ProfileWizardStepCompletedBack;
                model.CancelProfileWizard += Model_CancelProfileWizard;
                model.ShowLifeStoryScreen += ShowLifeStoryScreen;

                Configuration.Current.DisplayScreenType = profileView.ProfileScreen.ToString();

                var isLargeScreen = Configuration.Current.CurrentScreenSize == Configuration.ScreenSize.LargeScreen;
                if (Dependentor.Platform.GlobalInstance.IsIOS && !isLargeScreen)
                {
                    //on smaller iOS screens the clock is always shown in landscape
                    Dependentor.ScreenControl.GlobalInstance.SetLandscapeOrientation();
                }

                //This method is used on ios, android and .net just in case new screen type (not handled above) will be returned
                rootScreen = viewLoader.CreateProfileScreen(profileView.ProfileScreen);
                // Appearing and Disappearing control full screen, orientation and the data-change
                // subscription; closing the page deactivates the model.
                rootScreen.Appearing += PageAppearing;
                rootScreen.Disappearing += PageDisappearing;
                rootScreen.Closing += delegate { model.Active = false; };
                // The model is bound before the page is shown.
                viewLoader.BindModel(rootScreen, model);

                // The first wizard step is placed on the model only in display-only mode when the
                // wizard is not yet completed; the wizard handlers at the end of the class swap in
                // later steps.
                if (Configuration.Current.DisplayOnly)
                {
                    if(!Configuration.Current.ProfileWizardCompleted)
                        model.ProfileWizzardStepView = viewLoader.CreateProfileWizardStepOneView();
                }

                // Awaited, so the caller continues only after navigation to the root page has
                // finished.
                await viewLoader.NavigateTo(rootScreen);
            }
            else
            {
                AggregateException error = profileViewTask.Exception;
                // The alert is dispatched through uiThreadRunner, the same runner the models
                // receive, rather than shown directly from this continuation.
                uiThreadRunner(() =>
                {
                   viewLoader.ShowAlertDialog(AppResourcesDisplay.NetworkError, AppResourcesDisplay.ErrorReadingData, AppResourcesDisplay._OK); 
                });
            }
        } //Initialize screen method ends

        /// <summary>
        /// Opens the life story module for the profile in the event arguments and disables event
        /// pop-ups while it is open.
        /// </summary>
        void ShowLifeStoryScreen(object sender, SingleProfileEventArgs e)
        {
            if (viewLoader.Navigating)
            {
                return;
            }

            rootViewVisible = false; //galleryView is still visible
            model.CanShowEventPopup = false;

            // The controller receives the single-profile service selected for this profile, not
            // the multi-profile dbService.
            var controller = new ProfileLifeStoryLoginVC(viewLoader, dbService.SelectProfile(e.Profile));
            LoadModuleScreen(() => controller.InitializeScreen(e.Profile, model.ModulesBarSettings));

            // When the timeout fires, the module is closed through the controller instead of
            // PopToPage, and event pop-ups are enabled again.
            var closeWindow = new Timeout(
                           TimeSpan.FromSeconds((double)Configuration.Current.DismissWindowTimeOutSeconds),
                           () =>
                           {
                               onNavigatedBack = null;
                               controller.CloseLifeStoryModule();
                               model.CanShowEventPopup = true;
                           });
            WindowTimeoutController.Current.AddTimeout(closeWindow);

            // Expires up to this module's own Timeout with forceExpire, instead of only the latest
            // timeout as most other handlers do.
            onNavigatedBack = () =>
            {
                WindowTimeoutController.Current.ExpireTill(closeWindow, forceExpire: true);
                model.CanShowEventPopup = true;
            };
        }
        /// <summary>
        /// Removes this instance's refresh handler from dbService before the display screen
        /// restarts, so the handler does not stay attached to the service.
        /// </summary>
        void ScreenConfigurationChanged(object sender, EventArgs e)
        {
            dbService.DataHasChanged -= LocalDBStateInfo_CurrentInfo_DataHasChanged;
            ApplicationController.Instance.RestartDisplayScreen(dbService);
        }

        /// <summary>
        /// When a module other than a calendar preview covers the root page, its timeout is expired
        /// and the page is dismissed before the quick-add pop-up shows. The pop-up then hides
        /// itself after the dismiss delay and the calendar button becomes selected again.
        /// </summary>
        void ShowingQuickAddView(object sender, EventArgs e)
        {
            if (!rootViewVisible && calendarPreview == null && calendarPreviewScreen == null)
            {
                WindowTimeoutController.Current.ExpireLatest();
                viewLoader.DissmisCurrentPage();
            }

            Action closeWindow = new Action(() =>
            {
                model.QuickAddPopupVisible = false;
                model.ModulesBarSettings.SelectedModuleBarButton = ProfileScreenModulesBarButton.CalendarButton;
            });
            var quickAddTimeout = new Timeout(TimeSpan.FromSeconds((double)Configuration.Current.DismissWindowTimeOutSeconds), closeWindow);
            WindowTimeoutController.Current.AddTimeout(quickAddTimeout);
        }

        /// <summary>
        /// Returns the module page it opened, or null. It returns null while navigating, when it
        /// logs out on Windows, or when it leaves the display entirely because the device user and
        /// display-only conditions are not both met.
        /// </summary>
        object ShowModulesScreen(QuickAddActionType quickAddAction)
        {
            object screen = null;
            if (viewLoader.Navigating)
            {
                return screen;
            }

            // Both conditions must hold for the modules screen to open; otherwise the else branch
            // at the end deactivates the model and dismisses the root page.
            if (dbService.UsingDeviceUser && Configuration.Current.DisplayOnly)
            {
                rootViewVisible = false; //galleryView is still visible
                if (!Dependentor.Platform.Create().IsWindows)
                {
                    // A compact screen gets the compact module variant and resets orientation,
                    // because the root page forces landscape on non-tablets. Any other size gets
                    // the large variant.
                    if (Configuration.Current.CurrentScreenSize.Equals(Configuration.ScreenSize.CompactScreen))
                    {
                        screen = LoadModuleScreen(() => new DorveRex.Core.ModulesVCCompact(viewLoader, dbService).InitializeScreen(model.Profile, null, quickAddAction));
                        Dependentor.ScreenControl.GlobalInstance.SetDefaultOrientation();
                    }
                    else
                    {
                        screen = LoadModuleScreen(() => new DorveRex.Core.ModulesVCLarge(viewLoader, dbService).InitializeScreen(model.Profile, null, quickAddAction));
                    }

                    // The update prompt appears only when the device is not MDM-managed, an
                    // obsolete-version marker is set, and the screen was opened without a
                    // quick-add action.
                    if (!Configuration.Current.DisplayMDM &&
                        Configuration.Current.ObsoleteDisplayVersionSince != null &&
                        quickAddAction == QuickAddActionType.Undefined
                        )
                    {
                        viewLoader.ShowConfirmDialog(AppResourcesDisplay.CyvimexUpdate, AppResourcesDisplay.ThereIsANewCyvimexVersion, AppResourcesDisplay.UpdateNow, AppResourcesDisplay.Later)
                            .ContinueWith(t => {
                            // The app store opens only when the dialog task completed and returned
                            // true, and the call is marshalled onto the main thread because it
                            // runs inside a continuation.
                            if (t.Status == TaskStatus.RanToCompletion && t.Result)
                            {
                                Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                                {
                                    Dependentor.AppStore.GlobalInstance.DirectToAppStore();
                                });
                            }
                        });
                    }
                    model.CanShowEventPopup = false;

                    // Modules get twice the usual dismiss delay; with a 60-second setting the page
                    // pops after 120 seconds.
                    var closeWindow = new Timeout(
                   TimeSpan.FromSeconds((double)(2 * Configuration.Current.DismissWindowTimeOutSeconds)),
                   () =>
                   {
                       onNavigatedBack = null;
                       model.CanShowEventPopup = true;
                       viewLoader.PopToPage(screen);
                   });

                    WindowTimeoutController.Current.AddTimeout(closeWindow);

                    onNavigatedBack = () =>
                    {
                        WindowTimeoutController.Current.ExpireLatest();
                        model.CanShowEventPopup = true;
                    };
                }
                else
                {
                    // On Windows the modules screen is not shown; the user is logged out instead,
                    // and the returned task is not awaited.
                    if (dbService.UsingDeviceUser)
                    {
                        ApplicationController.Instance.LogoutDeviceUser(dbService, false, false)
                            .ContinueWith(t =>
                            {
                            });
                    }
                    else
                    {
                        ApplicationController.Instance.Logout(dbService, deleteLocalDBFile: true)
                            .ContinueWith(t =>
                            {
                            });
                    }
                }
            }
            else
            {
                // Deactivates the model, dismisses the root page, and sets the culture back to the
                // device culture, undoing the profile language applied in InitializeScreen.
                model.Active = false;
                viewLoader.DissmisCurrentPage();
                CultureSettings.ChangeCurrentCultureInfo(Dependentor.Localize.GlobalInstance.GetCurrentCultureInfo());
            }

            return screen;
        }

        /// <summary>
        /// In display-only mode the secret code opens the modules screen with no quick-add action;
        /// otherwise it only dismisses the current page.
        /// </summary>
        void OnSecretCodeEntered(object sender, EventArgs e)
        {
            if (Configuration.Current.DisplayOnly)
            {
                ShowModulesScreen(QuickAddActionType.Undefined);
            }
            else
            {
                viewLoader.DissmisCurrentPage();
            }
        }

        /// <summary>
        /// An info card the user opens closes after the standard dismiss delay, and it has no
        /// showUpTime.
        /// </summary>
        void ShowInfoCardScreen(object sender, (IDBSingleProfileService dbService, Guid InfoCardId) info)
        {
            ShowInfoCard(info.dbService, info.InfoCardId, TimeSpan.FromSeconds((double)Configuration.Current.DismissWindowTimeOutSeconds));
        }

        /// <summary>
        /// A positive minutes value sets the display time in minutes, and zero or less falls back
        /// to the dismiss delay. showUpTime is the current time truncated to whole seconds, so
        /// 10:15:42.873 becomes 10:15:42.
        /// </summary>
        void AutoShowInfoCardScreen(object sender, ProfileVM.ShowInfoCardParameter info)
        {
            var dtNow = DateTime.Now;
            ShowInfoCard(info.dbService, info.InfoCardId, info.minutes > 0 ? TimeSpan.FromMinutes(info.minutes) : TimeSpan.FromSeconds((double)Configuration.Current.DismissWindowTimeOutSeconds),showUpTime: new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, dtNow.Hour, dtNow.Minute, dtNow.Second));
        }

        /// <summary>
        /// Ignored while navigating or when the model has no profile model. Otherwise the
        /// interactive profile selector picks the profile, and the info card list opens for it.
        /// </summary>
        void ShowInfoCardsScreen(object sender, EventArgs e)
        {
            if (viewLoader.Navigating || model.ProfileModel == null)
            {
                return;
            }

            Dependentor.InteractiveProfileSelector.GlobalInstance.RunOnSelectedProfile(model.Profile, (singleProfile) =>
            {
                rootViewVisible = false; //galleryView is still visible
                object screen = null;
                // This flag is captured by both lambdas. Once a media-playable card is shown it
                // becomes false, so neither the timeout nor returning to the root closes the list
                // or expires a timeout from then on.
                var closeScreenWitTimer = true;
                Action closeWindow = new Action(() =>
                {
                    if (closeScreenWitTimer)
                    {
                        onNavigatedBack = null;
                        model.CanShowEventPopup = true;
                        viewLoader.PopToPage(screen);
                    }
                });
                var controller = new InfoCardListVCCompact(viewLoader, dbService);
                controller.ShowingMediaPlayableInfoCard += () =>
                {
                    closeScreenWitTimer = false;
                };
                // screen is assigned after closeWindow is built; the lambda captures the variable
                // itself, so it pops the page that was loaded.
                screen = LoadModuleScreen(() => controller.InitializeScreen(singleProfile));

                model.CanShowEventPopup = false;

                WindowTimeoutController.Current.AddTimeout(new Timeout(
                          TimeSpan.FromSeconds((double)Configuration.Current.DismissWindowTimeOutSeconds),
                          closeWindow));

                onNavigatedBack = () =>
                {
                    if (closeScreenWitTimer)
                    {
                        WindowTimeoutController.Current.ExpireLatest();
                    }
                    model.CanShowEventPopup = true;
                };
            });
        }

        /// <summary>
        /// Creates the page with the controller directly instead of through LoadModuleScreen, so
        /// the calendar preview fields stay as they are. A null time adds no timeout, and returning
        /// to the root then only re-enables pop-ups; both callers in this class pass a time.
        /// </summary>
        void ShowInfoCard(IDBSingleProfileService profileService, Guid infoCardId, TimeSpan? time, DateTime? showUpTime = null)
        {
            if (viewLoader.Navigating)
            {
                return;
            }

            rootViewVisible = false; //galleryView is still visible

            var controller = new ProfileInfoCardViewVC(viewLoader, profileService);
            var screen = controller.InitializeScreen(infoCardId);

            model.CanShowEventPopup = false;
            var closeScreenWitTimer = true;
            if (time != null)
            {
                Action closeWindow = new Action(() =>
                {
                    if (closeScreenWitTimer)
                    {
                        model.CanShowEventPopup = true;
                        onNavigatedBack = null;
                        viewLoader.PopToPage(screen);
                    }
                });

                // showUpTime is null for cards the user opens and is the truncated current time
                // for cards shown automatically.
                WindowTimeoutController.Current.AddTimeout(new Timeout(
                      time.Value,
                      closeWindow, 
                      showUpTime));

                onNavigatedBack = () =>
                {
                    if (closeScreenWitTimer)
                    {
                        WindowTimeoutController.Current.ExpireLatest();
                    }
                    model.CanShowEventPopup = true;
                };

                // Once a media-playable card is shown, the timeout callback and the back action
                // stop closing the card or expiring timeouts.
                controller.ShowingMediaPlayableInfoCard += () => {
                    closeScreenWitTimer = false;
                };
            }
            else
            {
                onNavigatedBack = () => model.CanShowEventPopup = true;
            }
        }

        /// <summary>
        /// Opens the carer invitation page for the selected profile, passing the model's name and
        /// the first flag from the arguments.
        /// </summary>
        void ShowQuickAddCarerScreen(object sender, Tuple<bool,bool> args)
        {
            if (viewLoader.Navigating ) 
            {
                return;
            }

            Dependentor.InteractiveProfileSelector.GlobalInstance.RunOnSelectedProfile(model.Profile, (selectedProfile) =>
            {
                // The controller works on the selected profile's default single profile.
                var singleProfile = dbService.SelectProfile(selectedProfile.DefaultSingleProfile);

                rootViewVisible = false; //galleryView is still visible

                var controller = new UserInviteVC(viewLoader, singleProfile);

                var userInviteScreen = LoadModuleScreen(() => controller.InitializeScreen(model.Name, null, args.Item1));

                model.CanShowEventPopup = false;

                WindowTimeoutController.Current.AddTimeout(new Timeout(
                    TimeSpan.FromSeconds((double)Configuration.Current.DismissWindowTimeOutSeconds),
                   () =>
                   {
                       onNavigatedBack = null;
                       model.CanShowEventPopup = true;
                       viewLoader.PopToPage(userInviteScreen);
                   }));

                onNavigatedBack = () =>
                {
                    WindowTimeoutController.Current.ExpireLatest();
                    model.CanShowEventPopup = true;
                };
            }
            );
        }

        /// <summary>
        /// Opens no page and registers no timeout or back action; rootViewVisible is set back to
        /// true only if image selection is cancelled.
        /// </summary>
        void ShowQuickAddPhotoScreen(object sender, QuickAddActionType action)
        {
            if (viewLoader.Navigating )
            {
                return;
            }

            Dependentor.InteractiveProfileSelector.GlobalInstance.RunOnSelectedProfile(model.Profile, (selectedProfile) =>
            {
                var p = dbService.SelectProfile(selectedProfile.DefaultSingleProfile);
                rootViewVisible = false; //galleryView is still visible

                var controller = new ProfileGalleryEditImageVC(viewLoader, p);
                controller.ImageSelectionCancelled += (s, e) =>
                {
                    rootViewVisible = true; //galleryView is still visible
                };
                controller.AddNewPhoto(action);
            });
        }

        /// <summary>
        /// dbSrv is the service from an ad-hoc login, or null, in which case dbService is used. The
        /// details start date is the event's ValidFrom if it is later than DateTime.MinValue;
        /// otherwise the preview's selected day, then the model's EventsStartDate, then today. For
        /// example, an event with an unset ValidFrom opened from a week preview that has the 12th
        /// selected starts on the 12th.
        /// </summary>
        void NavigateToEventDetailedScreen(SingleProfileEventArgs<EventVM> e, IDBUserService dbSrv, bool startedFromMainScreen)
        {
            var controller = new EventDetailsVCCompact(
                viewLoader,
                (dbSrv ?? dbService).SelectProfile(e.Profile.Id));
            var eventScreen = LoadModuleScreen(() => controller.InitializeScreen(
                                     model.Profile.Select(e.Profile.Id),
                                     e.Parameter,
                                     (e != null && e.Parameter != null && e.Parameter.ValidFrom > DateTime.MinValue)
                                        ? e.Parameter.ValidFrom //read-only
                                        : (calendarPreview != null ? calendarPreview.SelectedDay.Date : model?.EventsStartDate ?? DateTime.Today),
                                    dbSrv));

            model.CanShowEventPopup = false;

            // Only details opened from the main screen clear all pending timeouts first, and only
            // those details are popped by their own timeout; from a preview, the timeout just
            // re-enables pop-ups.
            if (startedFromMainScreen) {
                WindowTimeoutController.Current.ExpireAll(); 
            }

            WindowTimeoutController.Current.AddTimeout(new Timeout(
                 TimeSpan.FromSeconds((double)Configuration.Current.DismissWindowTimeOutSeconds),
                 () =>
                 {
                     onNavigatedBack = null;
                     model.CanShowEventPopup = true;
                     if (startedFromMainScreen)
                     {
                         viewLoader.PopToPage(eventScreen);
                     }
                 }));

            onNavigatedBack = () =>
            {
                WindowTimeoutController.Current.ExpireLatest();
                model.CanShowEventPopup = true;
            };
        }

        /// <summary>
        /// Read-only events need an ad-hoc login before their details open; other events go
        /// straight to NavigateToEventDetailedScreen. Both cases are ignored while navigating or
        /// when there is no profile model.
        /// </summary>
        void ShowEventDetailedScreen(object sender, SingleProfileEventArgs<EventVM> e)
        {
            if (viewLoader.Navigating || model.ProfileModel == null)
            {
                return;
            }

            rootViewVisible = false; //galleryView is still visible
            // Captured before the login page opens, because LoadModuleScreen may clear the preview
            // fields later.
            var startedFromMainScreen = calendarPreview == null && calendarPreviewScreen == null;
            if (e.Parameter.Readonly)
            {
                object loginPage = null;
                var controller = new ProfileAdHocLoginVC(viewLoader, dbService.SelectProfile(e.Profile));
                // A null service means the login did not succeed, and then nothing happens.
                // Otherwise the pending back action runs first, expiring the login timeout; then
                // the details page opens with the logged-in service, and only after that is the
                // login page removed from under it.
                controller.OnLoginCompleted += (s, p) =>
                {
                    if (p != null)
                    {
                        onNavigatedBack?.Invoke();
                        onNavigatedBack = null;

                        NavigateToEventDetailedScreen(e, p, startedFromMainScreen);
                        viewLoader.RemovePage(loginPage);
                    }
                };
                // Cancelling expires the login timeout through the back action and removes the
                // login page.
                controller.OnLoginCancelled += (s, p) =>
                {
                    onNavigatedBack?.Invoke();
                    onNavigatedBack = null;

                    viewLoader.RemovePage(loginPage);
                };

                // loginPage is assigned after the handlers are attached; they read the captured
                // variable when they run, so they see this page.
                loginPage = controller.InitializeScreen(e.Profile, showReferences: true, skipAutoLogin: false);

                // The login page is removed on timeout only when it was opened from the main
                // screen.
                WindowTimeoutController.Current.AddTimeout(new Timeout(
                 TimeSpan.FromSeconds((double)Configuration.Current.DismissWindowTimeOutSeconds),
                 () =>
                 {
                     onNavigatedBack = null;
                     if (startedFromMainScreen)
                     {
                         viewLoader.RemovePage(loginPage);
                     }
                 }));

                onNavigatedBack = () =>
                {
                    WindowTimeoutController.Current.ExpireLatest();
                };

                return;
            }

            NavigateToEventDetailedScreen(e, null, startedFromMainScreen);
        }
                
        /// <summary>
        /// Expires every pending timeout before opening message details, and takes the message
        /// start date from the preview if one is open, otherwise from today.
        /// </summary>
        void ShowMessageDetailedScreen(object sender, MessageVM e)
        {
            if (viewLoader.Navigating)
            {
                return;
            }

            WindowTimeoutController.Current.ExpireAll();

            rootViewVisible = false; //galleryView is still visible

            var controller = new MessageDetailsVCCompact(viewLoader, dbService.SelectProfile(e.ForProfile.Id));
            var msgScreen = LoadModuleScreen(() => controller.InitializeScreen(e.ForProfile, e, (calendarPreview != null ? calendarPreview.MessagesStartDate : DateTime.Today)));

            model.CanShowEventPopup = false;

            WindowTimeoutController.Current.AddTimeout(new Timeout(
                 TimeSpan.FromSeconds((double)Configuration.Current.DismissWindowTimeOutSeconds),
                 () =>
                 {
                     onNavigatedBack = null;
                     model.CanShowEventPopup = true;
                     viewLoader.PopToPage(msgScreen);
                 }));

            onNavigatedBack = () =>
            {
                WindowTimeoutController.Current.ExpireLatest();
                model.CanShowEventPopup = true;
            };
        }

        /// <summary>
        /// Also fires when a module covers the root page. The handlers set rootViewVisible to false
        /// before opening modules, so orientation and full screen are kept in that case, but the
        /// data-change subscription is always dropped.
        /// </summary>
        public void PageDisappearing(object sender, EventArgs e)
        {
            if (rootViewVisible)
            {
                //reset orientation back to portrait
                if (!Dependentor.DeviceDisplay.GlobalInstance.isTablet())
                {
                    Dependentor.ScreenControl.GlobalInstance.SetDefaultOrientation();
                }
            }

            dbService.DataHasChanged -= LocalDBStateInfo_CurrentInfo_DataHasChanged;

            //Exit full screen
            if (rootViewVisible)
            {
                Dependentor.ScreenControl.GlobalInstance.FullScreen(false);
            }
        }

        /// <summary>
        /// Restores full screen, landscape on phones and the data subscription. It then runs the
        /// pending back action before reactivating and refreshing the model, and forgets any
        /// preview, because returning to the root page means no preview is showing.
        /// </summary>
        public void PageAppearing(object sender, EventArgs e)
        {
            //Enter full screen
            if (!desktopView)
            {
                Dependentor.ScreenControl.GlobalInstance.FullScreen(true);
            }

            rootViewVisible = true;

            //set orientation to landscape
            if (!Dependentor.DeviceDisplay.GlobalInstance.isTablet())
            {
                Dependentor.ScreenControl.GlobalInstance.SetLandscapeOrientation();
            }

            // Paired with the removal in PageDisappearing, so the model refreshes on data changes
            // only while the root page is showing.
            dbService.DataHasChanged += LocalDBStateInfo_CurrentInfo_DataHasChanged;

            // The action runs once and is then cleared, so a later appearance does not expire
            // timeouts again.
            if (onNavigatedBack != null)
            {
                onNavigatedBack();
                onNavigatedBack = null;
            }

            model.Active = true;

            model.ModulesBarSettings.SelectedModuleBarButton = ProfileScreenModulesBarButton.CalendarButton;
            model.ModulesBarSettings.OnCalendarModule = true;

            model.CanShowEventPopup = true;

            model.RefreshModel();

            calendarPreview = null;
            calendarPreviewScreen = null;
        }

        /// <summary>
        /// Refreshes only the root model; the preview pages subscribe their own refresh handlers.
        /// </summary>
        void LocalDBStateInfo_CurrentInfo_DataHasChanged(object sender, EventArgs e)
        {
            model.RefreshModel();
        }
                
        /// <summary>
        /// Opens the carer selection page for video calls. Its timeout pops the page only while
        /// that page is still the current one, and does nothing if another page has replaced or
        /// covered it.
        /// </summary>
        protected void VideoCallScreen(object sender, EventArgs e)
        {
            if (viewLoader.Navigating ) 
            {
                return;
            }

            rootViewVisible = false; //galleryView is still visible

            var contacts = new ProfileVideoChooseCarerVC(viewLoader, dbService);

            var screen = LoadModuleScreen(() => contacts.InitializeScreen(model.Profile, model.ModulesBarSettings));

            WindowTimeoutController.Current.AddTimeout(new Timeout(
                 TimeSpan.FromSeconds((double)Configuration.Current.DismissWindowTimeOutSeconds),
                 () =>
                 {
                     onNavigatedBack = null;
                     if (viewLoader.IsCurrentPage(screen))
                     {
                         viewLoader.PopToPage(screen);
                     }
                 }));

            onNavigatedBack = () => WindowTimeoutController.Current.ExpireLatest();
        }

        /// <summary>
        /// Its timeout has zero length, and the gallery page closes when it expires. The expired
        /// flag makes the back action call ExpireLatest at most once, even if the action is invoked
        /// again.
        /// </summary>
        protected void ShowGalleryScreen(object sender, ProfileEventArgs e)
        {
            if (viewLoader.Navigating)
            {
                return;
            }

            rootViewVisible = false; //gallery view is visible

            var moduleVC = new ProfileGalleryModuleVC(viewLoader, dbService, false);

            var screen = LoadModuleScreen(() => moduleVC.InitializeScreen(e.Profile, null));

            //no limit for the gallery screen
            WindowTimeoutController.Current.AddTimeout(new Timeout(
                 TimeSpan.FromSeconds(0),
                 () =>
                 {
                     onNavigatedBack = null;
                     viewLoader.PopToPage(screen);
                 }));
            var expired = false;
            onNavigatedBack = () =>
            {
                if (!expired)
                {
                    WindowTimeoutController.Current.ExpireLatest();
                    expired = true;
                }
            };
        }

        /// <summary>
        /// Opens the organization gallery for the given time span.
        /// </summary>
        protected void ShowOrganizationGalleryScreenForTime(object sender, SingleProfileEventArgs<TimeSpan> e)
        {
            ShowGalleryScreenForTime(e.Parameter, e.Profile, true);
        }

        /// <summary>
        /// Opens the profile's own gallery for the given time span.
        /// </summary>
        protected void ShowProfileGalleryScreenForTime(object sender, SingleProfileEventArgs<TimeSpan> e)
        {
            ShowGalleryScreenForTime(e.Parameter, e.Profile, false);
        }

        /// <summary>
        /// The timeout runs for the requested time, measured from now, and is registered with
        /// forceTill; when it fires the gallery page is popped.
        /// </summary>
        protected void ShowGalleryScreenForTime(TimeSpan time, SingleProfile profile, bool organizationGallery)
        {
            if (viewLoader.Navigating )
            {
                return;
            }

            rootViewVisible = false; //gallery view is visible

            var moduleVC = new ProfileGalleryModuleVC(viewLoader, dbService, organizationGallery);

            var screen = LoadModuleScreen(() => moduleVC.InitializeScreen(profile, null));

            WindowTimeoutController.Current.AddTimeout(new Timeout(
                time,
                 () =>
                 {
                     onNavigatedBack = null;
                     viewLoader.PopToPage(screen);
                 },
                 DateTime.Now,
                 forceTill: true)
            );

            onNavigatedBack = () => WindowTimeoutController.Current.ExpireLatest();
        }

        /// <summary>
        /// Opens a week preview starting on the first date of the current week, with its own model
        /// that uses the platform main-thread invoker rather than the root's uiThreadRunner. Only
        /// the shared events, the info dialog and the event-visibility events are wired to it.
        /// </summary>
        protected void WeekView(object sender, EventArgs e)
        {
            if (viewLoader.Navigating)
            {
                return;
            }

            rootViewVisible = false; //galleryView is still visible

            DateTime date = ProfileVM.GetFirstDateOfWeek(DateTime.Today);
            var viewModel = new WeeklyProfileScrollableVM(dbService, Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread, new Timer(), date, false, model.ModulesBarSettings); //Timer to be used to show current time on the screen

            ProfileEventVC profileEventVC = new ProfileEventVC(viewModel, viewLoader);
            InitializeCommonProperties(viewModel, profileEventVC);
            viewModel.ShowInfoDialog += ShowInfoDialog;
            viewModel.CalendarEventVisible += CalendarEventVisible;

            // If a module opened from the preview is showing, meaning the preview is no longer on
            // its calendar module, that module's timeout is expired and the page is dismissed
            // before quick-add shows. Then the pop-up is scheduled to hide itself after the
            // dismiss delay.
            viewModel.ShowingQuickAddView += delegate (object s, EventArgs arg)
            {
                if (calendarPreview != null && 
                    calendarPreviewScreen != null &&
                    !calendarPreview.ModulesBarSettings.OnCalendarModule)
                {
                    //close preview screen
                    WindowTimeoutController.Current.ExpireLatest();
                    viewLoader.DissmisCurrentPage();
                }

                var quickAddTimeout = new Timeout(
                   TimeSpan.FromSeconds((double)Configuration.Current.DismissWindowTimeOutSeconds),
                   () =>
                   {
                       viewModel.QuickAddPopupVisible = false;
                       viewModel.ModulesBarSettings.SelectedModuleBarButton = ProfileScreenModulesBarButton.CalendarButton;
                   });
                WindowTimeoutController.Current.AddTimeout(quickAddTimeout);
            };

            // Kept in a variable so that the handler added in Appearing is the same delegate
            // removed in Disappearing.
            var onDataHasChanged = new EventHandler((object x, EventArgs y) => viewModel.RefreshModel());
            var screen = viewLoader.CreateProfileSimpleWeekView();
            // The preview page is recorded before navigation; calendarPreview is set only at the
            // end of the method.
            calendarPreviewScreen = screen;

            screen.Appearing += delegate (object s, EventArgs arg)
            {
                //set orientation to landscape
                if (!Dependentor.DeviceDisplay.GlobalInstance.isTablet())
                {
                    Dependentor.ScreenControl.GlobalInstance.SetLandscapeOrientation();
                }

                viewModel.ModulesBarSettings.SelectedModuleBarButton = ProfileScreenModulesBarButton.CalendarButton;
                viewModel.Active = true;
                viewModel.ModulesBarSettings.OnCalendarModule = true;
                viewModel.RefreshModel();
                dbService.DataHasChanged += onDataHasChanged;
            };

            // Deactivates the preview model, runs its closing command if it can execute, stops
            // refreshing on data changes, and shows the root's week button again.
            screen.Disappearing += delegate (object s, EventArgs arg)
            {
                viewModel.Active = false;
                if (viewModel.ProfileScreenClosing != null && viewModel.ProfileScreenClosing.CanExecute(null))
                {
                    viewModel.ProfileScreenClosing.Execute(null);
                }
                dbService.DataHasChanged -= onDataHasChanged;
                model.WeekBtnVisible = true;
                model.WeekCmd?.CanActionInvalid();
            };

            viewLoader.BindModel(screen, viewModel);

            // Navigation is started but not awaited, so the timeout below is registered straight
            // away.
            viewLoader.NavigateTo(screen);

            Timeout windowTimeout = new Timeout(
                  TimeSpan.FromSeconds((double)Configuration.Current.DismissWindowTimeOutSeconds),
                  () =>
                  {
                      onNavigatedBack = null;
                      viewLoader.PopToPage(screen);
                  });
            // Closing the view from inside clears every pending timeout, not just this window's,
            // and then pops the page.
            viewModel.CloseView += delegate (object s, EventArgs arg)
            {
                WindowTimeoutController.Current.ExpireAll();
                viewLoader.PopToPage(screen);
            };
            WindowTimeoutController.Current.AddTimeout(windowTimeout);

            // Returning to the root expires up to this window's own timeout with forceExpire,
            // covering timeouts that modules opened from the preview added after it.
            onNavigatedBack = () => WindowTimeoutController.Current.ExpireTill(windowTimeout, forceExpire: true);
            calendarPreview = viewModel;
        }

        /// <summary>
        /// Opens the tomorrow preview, built like the week preview. Here the root's tomorrow button
        /// is shown again when the preview appears, not when it disappears, and returning to the
        /// root calls CloseTop instead of ExpireTill.
        /// </summary>
        protected void ShowTomorrowScreen(object sender, EventArgs e)
        {
            if (viewLoader.Navigating )
            {
                return;
            }

            rootViewVisible = false; //galleryView is still visible

            var viewModel = new ProfileTomorrowViewVM(dbService, Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread, model.ModulesBarSettings);

            ProfileEventVC profileEventVC = new ProfileEventVC(viewModel, viewLoader);
            InitializeCommonProperties(viewModel, profileEventVC);
            viewModel.ShowingQuickAddView += delegate (object s, EventArgs arg)
            {
                if (calendarPreview != null &&
                    calendarPreviewScreen != null &&
                    !calendarPreview.ModulesBarSettings.OnCalendarModule)
                {
                    //close preview screen
                    WindowTimeoutController.Current.ExpireLatest();
                    viewLoader.DissmisCurrentPage();
                }
                var quickAddTimeout = new Timeout(
                TimeSpan.FromSeconds((double)Configuration.Current.DismissWindowTimeOutSeconds),
                () =>
                {
                    viewModel.QuickAddPopupVisible = false;
                    viewModel.ModulesBarSettings.SelectedModuleBarButton = ProfileScreenModulesBarButton.CalendarButton;
                });
                WindowTimeoutController.Current.AddTimeout(quickAddTimeout);
            };

            var screen = viewLoader.CreateProfileTomorrowScreen();
            calendarPreviewScreen = screen;
            var onDataHasChanged = new EventHandler((object x, EventArgs y) => viewModel.RefreshModel());

            screen.Appearing += delegate (object s, EventArgs arg)
            {
                //set orientation to landscape
                if (!Dependentor.DeviceDisplay.GlobalInstance.isTablet())
                {
                    Dependentor.ScreenControl.GlobalInstance.SetLandscapeOrientation();
                }

                viewModel.ModulesBarSettings.SelectedModuleBarButton = ProfileScreenModulesBarButton.CalendarButton;
                viewModel.Active = true;
                viewModel.ModulesBarSettings.OnCalendarModule = true;
                viewModel.RefreshModel();
                dbService.DataHasChanged += onDataHasChanged;
                model.TomorrowBtnVisible = true;
                model.TomorrowCmd?.CanActionInvalid();
            };

            screen.Disappearing += delegate (object s, EventArgs arg)
            {
                viewModel.Active = false;
                dbService.DataHasChanged -= onDataHasChanged;
            };

            viewLoader.BindModel(screen, viewModel);

            viewLoader.NavigateTo(screen);

            Timeout windowTimeout = new Timeout(
                TimeSpan.FromSeconds((double)Configuration.Current.DismissWindowTimeOutSeconds),
                () =>
                {
                    onNavigatedBack = null;
                    viewLoader.PopToPage(screen);
                });
            viewModel.CloseView += delegate (object s, EventArgs arg)
            {
                WindowTimeoutController.Current.ExpireAll();
                viewLoader.PopToPage(screen);
            };
            WindowTimeoutController.Current.AddTimeout(windowTimeout);

            onNavigatedBack = () => WindowTimeoutController.Current.CloseTop();
            calendarPreview = viewModel;
        }

        /// <summary>
        /// A calendar event becoming visible expires all pending timeouts while a module covers the
        /// root page, and does nothing while the root page is visible.
        /// </summary>
        private void CalendarEventVisible(object sender, EventArgs e)
        {
            if (!rootViewVisible)
            {
                WindowTimeoutController.Current.ExpireAll();
            }
        }

        /// <summary>
        /// Shows the model's message as a plain alert; it opens no page and adds no timeout.
        /// </summary>
        private void ShowInfoDialog(object sender, ShowInfoDialogEventArgs e)
        {
            viewLoader.ShowAlertDialog(e.Title, e.Message, e.OkBtnText);
        }

        /// <summary>
        /// The guestbook controller navigates through the given callback and receives the optional
        /// pair of ids from the arguments; on timeout it is closed through the controller.
        /// </summary>
        void ShowGuestbookScreen(object sender, ProfileEventArgs<Tuple<Guid, Guid?>> e)
        {
            if (viewLoader.Navigating )
            {
                return;
            }

            rootViewVisible = false; //galleryView is still visible
            var controller = new ProfileGuestbookVC(dbService, (screen) => viewLoader.NavigateTo(screen), viewLoader, model.ModulesBarSettings, e.Parameter?.Item1, e.Parameter?.Item2);
            LoadModuleScreen(() => controller.InitializeScreen(e.Profile));
            model.CanShowEventPopup = false;

            WindowTimeoutController.Current.AddTimeout(new Timeout(
                 TimeSpan.FromSeconds((double)Configuration.Current.DismissWindowTimeOutSeconds),
                 () =>
                 {
                     onNavigatedBack = null;
                     model.CanShowEventPopup = true;
                     controller.CloseGuestbook();
                 }));

            onNavigatedBack = () =>
            {
                WindowTimeoutController.Current.ExpireLatest();
                model.CanShowEventPopup = true;
            };
        }

        /// <summary>
        /// On timeout the streams page is closed through the controller, but only if it is still
        /// the current page.
        /// </summary>
        void ShowAVStreamingScreen(object sender, SingleProfileEventArgs e)
        {
            if (viewLoader.Navigating )
            {
                return;
            }

            rootViewVisible = false; //galleryView is still visible

            var controller = new ProfileAVStreamsOverviewVC(viewLoader, dbService);

            var screen = LoadModuleScreen(() => controller.InitializeScreen(model.Profile, model.ModulesBarSettings));

            WindowTimeoutController.Current.AddTimeout(new Timeout(
                 TimeSpan.FromSeconds((double)Configuration.Current.DismissWindowTimeOutSeconds),
                 () =>
                 {
                     onNavigatedBack = null;
                     if (viewLoader.IsCurrentPage(screen))
                     {
                         controller.CloseStreamsPage();
                     }
                 }));

            onNavigatedBack = () => WindowTimeoutController.Current.ExpireLatest();
        }

        /// <summary>
        /// On timeout the games page is closed through the controller, whichever page is on top.
        /// </summary>
        void ShowGamesScreen(object sender, SingleProfileEventArgs e)
        {
            if (viewLoader.Navigating )
            {
                return;
            }

            rootViewVisible = false; //galleryView is still visible

            var controller = new ProfileGamesOverviewVC(viewLoader, dbService);
            LoadModuleScreen(() => controller.InitializeScreen(e.Profile, model.ModulesBarSettings));

            WindowTimeoutController.Current.AddTimeout(new Timeout(
                 TimeSpan.FromSeconds((double)Configuration.Current.DismissWindowTimeOutSeconds),
                 () =>
                 {
                     onNavigatedBack = null;
                     controller.CloseGamesPage();
                 }));

            onNavigatedBack = () => WindowTimeoutController.Current.ExpireLatest();
        }

        /// <summary>
        /// Uses the default single profile and the profile view passed in the event; on timeout the
        /// page is closed through the controller.
        /// </summary>
        void ShowWeatherScreen(object sender, DorveRex.Core.LocalModel.ProfileViewModel profileViewModel)
        {
            if (viewLoader.Navigating)
            {
                return;
            }

            rootViewVisible = false; //galleryView is still visible

            var controller = new WeatherVC(viewLoader, dbService.SelectDefaultSingleProfile());

            LoadModuleScreen(() => controller.InitializeScreen(profileViewModel, model.ModulesBarSettings));

            WindowTimeoutController.Current.AddTimeout(new Timeout(
                 TimeSpan.FromSeconds((double)Configuration.Current.DismissWindowTimeOutSeconds),
                 () =>
                 {
                     onNavigatedBack = null;
                     controller.CloseWeatherPage();
                 }));

            onNavigatedBack = () => WindowTimeoutController.Current.ExpireLatest();
        }

        /// <summary>
        /// Lets the user pick from the profile in the event arguments, then opens the add-entry
        /// login for its default single profile.
        /// </summary>
        void ShowCommLogAddScreen(object sender, ProfileEventArgs e)
        {
            Dependentor.InteractiveProfileSelector.GlobalInstance.RunOnSelectedProfile(e.Profile, (selectedProfile) =>
            {
                var controller = new ProfileAddCommLogLoginVC(viewLoader, dbService.SelectProfile(selectedProfile.DefaultSingleProfile), rootScreen);
                ShowCommLog(selectedProfile.DefaultSingleProfile, controller);
            });
        }

        /// <summary>
        /// Hides the quick-add pop-up, runs the profile selector again for the given profile, and
        /// loads the login controller's page. This timeout is a fixed 300 seconds, independent of
        /// the dismiss delay; when it fires it clears all timeouts and pops back to the root page.
        /// </summary>
        void ShowCommLog(SingleProfile profile, ProfileAdHocLoginVC controller)
        {
            if (viewLoader.Navigating)
            {
                return;
            }

            model.QuickAddPopupVisible = false;

            Dependentor.InteractiveProfileSelector.GlobalInstance.RunOnSelectedProfile(profile, (selectedProfile) =>
            {
                rootViewVisible = false; //galleryView is still visible
                model.CanShowEventPopup = false;

                LoadModuleScreen(() => controller.InitializeScreen(selectedProfile.DefaultSingleProfile, true, false));

                WindowTimeoutController.Current.AddTimeout(new Timeout(
                     TimeSpan.FromSeconds((double)300),
                     () =>
                     {
                         WindowTimeoutController.Current.ExpireAll();
                         onNavigatedBack = null;
                         viewLoader.PopToPage(rootScreen, false);
                         model.CanShowEventPopup = true;
                     }));

                onNavigatedBack = () =>
                {
                    WindowTimeoutController.Current.ExpireLatest();
                    model.CanShowEventPopup = true;
                };
            });
        }

        /// <summary>
        /// Unlike ShowCommLogAddScreen, it lets the user pick from the model's profile, and it
        /// opens the log login rather than the add-entry login.
        /// </summary>
        void ShowCommLogScreen(object sender, ProfileEventArgs e)
        {
            Dependentor.InteractiveProfileSelector.GlobalInstance.RunOnSelectedProfile(model.Profile, (selectedProfile) =>
            {
                var controller = new ProfileCommLogLoginVC(viewLoader, dbService.SelectProfile(selectedProfile.DefaultSingleProfile), rootScreen);
                ShowCommLog(selectedProfile.DefaultSingleProfile, controller);
            });
        }

        /// <summary>
        /// Opens the quick-note page with a fixed 300-second timeout. The controller's callback
        /// dismisses the current page, and its request for the login screen is routed to
        /// LeaveCommLogQuickNoteScreen.
        /// </summary>
        void ShowCommLogQuickNoteScreen(object sender, SingleProfileEventArgs<Guid?> e)
        {
            if (viewLoader.Navigating )
            {
                return;
            }

            Dependentor.InteractiveProfileSelector.GlobalInstance.RunOnSelectedProfile(model.Profile, (selectedProfile) =>
            {
                var p = dbService.SelectProfile(selectedProfile.DefaultSingleProfile);
                rootViewVisible = false; //galleryView is still visible

                var controller = new ProfileCommunicationLogVC(viewLoader, p, new Action(() =>
                {
                    viewLoader.DissmisCurrentPage();
                }));
                controller.GoToCommLogLoginScreen += LeaveCommLogQuickNoteScreen;
                var screen = LoadModuleScreen(() => controller.InitializeScreen(e.Profile, e.Parameter));

                WindowTimeoutController.Current.AddTimeout(new Timeout(
                     TimeSpan.FromSeconds((double)300),
                     () =>
                     {
                         onNavigatedBack = null;
                         controller.CloseCommunicationsLog();
                     }));

                onNavigatedBack = () => WindowTimeoutController.Current.ExpireLatest();
            });
        }

        /// <summary>
        /// Takes the quick-note page before anything else opens, expires its timeout, opens the
        /// communication log screen, and only then removes the quick-note page, so the new page is
        /// already in place when the old one goes.
        /// </summary>
        void LeaveCommLogQuickNoteScreen(object sender, Profile profile)
        {
            var currentScreen = viewLoader.GetCurrentPage();
            {
                WindowTimeoutController.Current.ExpireLatest();
                ShowCommLogScreen(this, new ProfileEventArgs { Profile = profile });
                viewLoader.RemovePage(currentScreen);
            }
        }

        /// <summary>
        /// A PaymentVM opens the payment page, which is dismissed once the licence is modified. Any
        /// other argument is cast to string and opened with the Xamarin.Essentials browser, and
        /// that task is not awaited.
        /// </summary>
        void ShowLicencePaymentScreen(object sender, object e)
        {
            if (e is PaymentVM)
            { 
                if (viewLoader.Navigating)
                {
                    return;
                };

                var controller = new PaymentVC(viewLoader, dbService.SelectDefaultSingleProfile());
                controller.LicenceModified += (s,arg) => viewLoader.DissmisCurrentPage();
                controller.InitializeScreen((PaymentVM)e);
            }
            else
            {
                Browser.OpenAsync((string)e).ContinueWith(t => { });
            }

            return;
        }
        
        /// <summary>
        /// Runs screenToLoad, whose result is the module page that callers later pass to PopToPage.
        /// If a module is already open, or a preview exists, the previously current page is removed
        /// after the new one loads, so modules replace each other instead of stacking. With the
        /// root page on its calendar module and no preview, nothing is removed and the module sits
        /// above the root.
        /// </summary>
        object LoadModuleScreen(Func<object> screenToLoad)
        {
            // Read before screenToLoad runs, because afterwards the current page is the new
            // module.
            var prevScreen = viewLoader.GetCurrentPage();
            var hideCalendarScreen = (!model.ModulesBarSettings.OnCalendarModule || 
                                             (calendarPreview != null));

            var screen = screenToLoad();

            if (hideCalendarScreen)
            {
                // The preview model is forgotten only when the page being removed is the preview
                // page itself.
                if (prevScreen == calendarPreviewScreen)
                {
                    calendarPreview = null;
                }

                viewLoader.RemovePage(prevScreen);
                calendarPreviewScreen = null;
            }

            // Marks both the root and any remaining preview as off the calendar module;
            // PageAppearing and the preview Appearing handlers set this back to true.
            model.ModulesBarSettings.OnCalendarModule = false;
            if (calendarPreview != null)
            {
                calendarPreview.ModulesBarSettings.OnCalendarModule = false;
            }

            return screen;
        }

        /// <summary>
        /// The wizard goes from step one to step two to completed, and each back handler returns
        /// one step; each handler replaces the view on the model.
        /// </summary>
        void ProfileWizardStepOneNext(object sender,EventArgs e)
        {
            model.ProfileWizzardStepView = viewLoader.CreateProfileWizardStepTwoView();
        }

        void ProfileWizardStepTwoBack(object sender, EventArgs e)
        {
            model.ProfileWizzardStepView = viewLoader.CreateProfileWizardStepOneView();
        }

        void ProfileWizardStepTwoNext(object sender, EventArgs e)
        {
            model.ProfileWizzardStepView = viewLoader.CreateProfileWizardStepCompletedView();
        }

        void ProfileWizardStepCompletedBack(object sender, EventArgs e)
        {
            model.ProfileWizzardStepView = viewLoader.CreateProfileWizardStepTwoView();
        }

        /// <summary>
        /// Shows a loading indicator, deactivates the model, and logs out the device user. The
        /// wizard is marked completed and the indicator hidden once the logout task ends, whatever
        /// its outcome.
        /// </summary>
        void Model_CancelProfileWizard(object sender, EventArgs e)
        {
            Dependentor.UserDialogs.GlobalInstance.ShowLoading();
            model.Active = false;
            ApplicationController.Instance.LogoutDeviceUser(dbService, false).ContinueWith(t =>
            {
                Configuration.Current.ProfileWizardCompleted = true;
                Dependentor.UserDialogs.GlobalInstance.HideLoading();
            });
        }
    }

}
