/*
 * Drives the home screen of a display: the clock, the shown day's events and messages, the modules
 * bar, quick add, the first-use profile wizard and the hidden button sequence. The constructor
 * sets the date ranges to today, builds every command and starts a one-second timer, but it loads
 * nothing. RefreshModel loads the profile first and then requests calendar occurrences and screen
 * messages. Their completion handlers build the Events list, its groups and the top and bottom
 * messages, all through uiThreadRunner. Each tick of UpdateTime moves the clock and handles day
 * rollover, which reloads through BackToCurrentDay. It also tracks inactivity and raises
 * event-start actions, using lastTick, today and startedEventActions as state shared between
 * ticks. Screens are never opened here; commands and ticks only raise the events declared below
 * for handlers elsewhere.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Cyvimex;
using Cyvimex.Core;
using DorveRex.Core.LocalModel;
using JaltaLin.Contracts;
using static DorveRex.Core.Dependentor;

namespace DorveRex.Core
{
    /// <summary>
    /// Model of a display's home screen: the clock, the day's events and messages of the display
    /// profile, the modules bar, quick add and the secret code that leads to the carer's screens.
    /// A timer ticks every second; it updates the clock, notes a new day and inactivity, and
    /// opens what events ask for when they start (their info card, a gallery).
    /// </summary>
    public class ProfileVM : INotifyPropertyChanged, IModelRefresher
    {
        /// <summary>
        /// One event of the display's calendar.
        /// </summary>
        public class EventVM : EventVMList
        {
            /// <summary>
            /// Alias of ValidFrom. ID comes from EventScheduleId, which several occurrences share,
            /// so UpdateEventDoneStatus matches on ID together with StartTime.
            /// </summary>
            public DateTime StartTime => ValidFrom;
            public ICommand ClickedCommand { get; set; }
            /// <summary>
            /// CalculateGrouping fills this only on a grouping event; other events keep it empty.
            /// </summary>
            public List<EventVM> SubEvents { get; } = new List<EventVM>();
            /// <summary>
            /// Read by StartEventActions when the event's start falls inside a tick window,
            /// together with EventAction below.
            /// </summary>
            public bool AutoShowInfoCard { get; set; }
            public EventActions EventAction { get; set; }
        }

        /// <summary>
        /// Payload of AutoShowInfoCard. minutes is the whole number of minutes from start to
        /// LeaveTime, or 0 when the event has no LeaveTime.
        /// </summary>
        public class ShowInfoCardParameter
        {
            public IDBSingleProfileService dbService;
            public Guid InfoCardId;
            public int minutes;
        }

        protected const int DAYS_IN_WEEK = 7;
        /// <summary>
        /// Idle time, measured from the last user interaction, after which UpdateTime counts the
        /// user as inactive; the comparison is &gt;=, so exactly this many seconds already counts.
        /// </summary>
        static readonly int InactivitySeconds = 60;
        /// <summary>
        /// SecretButtonPressed compares its buffer with this value, and the value's length caps how
        /// many presses the buffer keeps.
        /// </summary>
        static readonly string SecretCode = "1122";

        #region Events
        /// <summary>
        /// Every event in this region is only raised here; showing the matching popup or screen is
        /// up to whoever subscribes.
        /// </summary>
        public event EventHandler<EventVM> ShowEventPopup;
        public event EventHandler<EventVM> OnPopUpEventShown;
        public event EventHandler<EventVM> OnPopUpEventHidden;
        public event EventHandler OnEventAdded;
        public event EventHandler<EditEventEventArgs> OnEventEdited;
        public event EventHandler<(IDBSingleProfileService dbService, Guid InfoCardId)> ShowInfoCard;
        /// <summary>
        /// Raised by the timer when an event starts, unlike ShowInfoCard, which is raised by an
        /// event's info command.
        /// </summary>
        public event EventHandler<ShowInfoCardParameter> AutoShowInfoCard;
        public event EventHandler ShowInfoCards;
        public event EventHandler<MessageVM> ShowMessageDetails;
        public event EventHandler<Tuple<bool, bool>> ShowQuickAddCarerScreen;
        public event EventHandler<QuickAddActionType> ShowQuickAddPhotoScreen;
        public event EventHandler<ProfileEventArgs> ShowQuickAddCommLogScreen;
        public event EventHandler SecretCodeEntered;
        public event EventHandler<ProfileEventArgs> ShowPhotoGalleryScreen;
        /// <summary>
        /// The TimeSpan parameter of both gallery events is the event's length in minutes, never
        /// shorter than one minute.
        /// </summary>
        public event EventHandler<SingleProfileEventArgs<TimeSpan>> ShowPhotoGalleryScreenForTime;
        public event EventHandler<SingleProfileEventArgs<TimeSpan>> ShowOrganizationGalleryScreenForTime;
        public event EventHandler VideoCallScreen;
        public event EventHandler WeekScreen;
        public event EventHandler<ShowInfoDialogEventArgs> ShowInfoDialog;
        public event EventHandler TomorrowScreen;
        public event EventHandler CalendarEventVisible;
        public event EventHandler<ProfileEventArgs<Tuple<Guid, Guid?>>> ShowGuestbookScreen;
        public event EventHandler<SingleProfileEventArgs> ShowAVStreamingScreen;
        public event EventHandler<SingleProfileEventArgs> ShowGamesScreen;
        public event EventHandler<ProfileEventArgs> ShowCommunicationLogScreen;
        public event EventHandler<object> ShowLicencePaymentScreen;
        public event EventHandler<SingleProfileEventArgs<Guid?>> CommLogQuickNote;
        public event EventHandler<ProfileViewModel> ShowWeatherScreen;
        public event EventHandler ScreenConfigurationChanged;
        public event EventHandler ShowingQuickAddView;
        public event EventHandler ProfileWizardStepOneNext;
        public event EventHandler ProfileWizardStepTwoBack;
        public event EventHandler ProfileWizardStepTwoNext;
        public event EventHandler ProfileWizardStepCompletedBack;
        public event EventHandler CancelProfileWizard;
        public event EventHandler<SingleProfileEventArgs> ShowLifeStoryScreen;
        #endregion

        /// <summary>
        /// Used both as the multi-profile service and, through SelectProfile, to reach the service
        /// of the profile an event belongs to.
        /// </summary>
        protected IDBMultiProfileService dbService;
        /// <summary>
        /// All property changes and events raised from task continuations and timer ticks are
        /// posted through this runner.
        /// </summary>
        protected Action<Action> uiThreadRunner;
        /// <summary>
        /// May be null; then no ticks run, so the clock, day rollover, inactivity and event actions
        /// never update.
        /// </summary>
        protected ITimer timer;
        /// <summary>
        /// Date of the last rollover; UpdateTime calls UpdateDateInfo when the current date
        /// differs.
        /// </summary>
        protected DateTime today = DateTime.Today;
        /// <summary>
        /// Start of the next tick window for StartEventActions. It is set at construction, so
        /// events that started before this object existed never fire their actions.
        /// </summary>
        private DateTime lastTick = DateTime.Now;
        /// <summary>
        /// Presses typed so far, and the time of the last press; a pause of more than 10 seconds
        /// empties the buffer.
        /// </summary>
        private string secretInput = string.Empty;
        private DateTime secretInputTime;
        private ProfileViewModel profileView;
        /// <summary>
        /// Holds one key per occurrence whose start action already ran today, so a reload of Events
        /// cannot fire it again; cleared on day change.
        /// </summary>
        private readonly HashSet<string> startedEventActions = new HashSet<string>();

        /// <summary>
        /// Events stays null until RefreshModel is called; ticks before that find no events to
        /// start.
        /// </summary>
        public ProfileVM(IDBMultiProfileService dbService, Action<Action> uiThreadRunner, ITimer timer)
        {
            this.dbService = dbService;
            this.uiThreadRunner = uiThreadRunner;
            this.timer = timer;

            // Same ranges as BackToCurrentDay: events from today's midnight to tomorrow's,
            // messages from now to tomorrow's midnight.
            SelectedDay = DateTime.Now;
            EventsStartDate = DateTime.Today;
            EventsEndDate = DateTime.Today.AddDays(1);
            MessagesStartDate = DateTime.Now;
            MessagesEndDate = DateTime.Today.AddDays(1);
            ModulesBarSettings = new ProfileScreenModulesBarVM();
            ScreenSaver = new ScreenSaverVM();

            // Must follow the ModulesBarSettings assignment because CreateCommands captures that
            // object.
            CreateCommands();
            // UpdateTime posts its own work to the UI thread, so this callback may run on any
            // thread.
            timer?.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                UpdateTime();
                return true;
            });
        }

        void CreateCommands()
        {
            // Built on each call so the command uses the Profile current at the time of the tap;
            // before loading, its Profile is null.
            Func<SingleProfileEventArgs> single = () => new SingleProfileEventArgs { Profile = Profile?.DefaultSingleProfile };
            var bar = ModulesBarSettings;
            bar.BackToCalendarCommand = new Command(p =>
            {
                // Marks the calendar button as selected before asking for the calendar.
                bar.SelectedModuleBarButton = ProfileScreenModulesBarButton.CalendarButton;
                CalendarEventVisible?.Invoke(this, EventArgs.Empty);
            });
            // Clears the new-photo marker on the bar before raising the gallery request.
            bar.PhotoGalleryCmd = new Command(p => { bar.NewGalleryPhoto = false; ShowPhotoGalleryScreen?.Invoke(this, new ProfileEventArgs { Profile = Profile }); });
            bar.ModuleVideoCallCmd = new Command(p => VideoCallScreen?.Invoke(this, EventArgs.Empty));
            bar.GuestBookCmd = new Command(p => ShowGuestbookScreen?.Invoke(this, new ProfileEventArgs<Tuple<Guid, Guid?>> { Profile = Profile, Parameter = Tuple.Create(Guid.Empty, (Guid?)null) }));
            bar.AVStreamCmd = new Command(p => ShowAVStreamingScreen?.Invoke(this, single()));
            bar.GamesCmd = new Command(p => ShowGamesScreen?.Invoke(this, single()));
            bar.CommLogCmd = new Command(p => ShowCommunicationLogScreen?.Invoke(this, new ProfileEventArgs { Profile = Profile }));
            bar.WeatherCmd = new Command(p => ShowWeatherScreen?.Invoke(this, profileView));
            bar.InfoCardsCmd = new Command(p => ShowInfoCards?.Invoke(this, EventArgs.Empty));
            bar.LifeStoryCmd = new Command(p => ShowLifeStoryScreen?.Invoke(this, single()));
            // The menu button raises the same event as completing the sequence on the secret
            // buttons.
            bar.MenuCmd = new Command(p => SecretCodeEntered?.Invoke(this, EventArgs.Empty));
            bar.QuickAddCmd = new Command(p =>
            {
                // Quick add always opens on the option selection step, whatever step was shown
                // last.
                QuickAddViewType = DisplayQuickAddViewType.SelectOption;
                QuickAddPopupVisible = true;
                ShowingQuickAddView?.Invoke(this, EventArgs.Empty);
            });

            CloseQuicAddPopupCommand = new Command(p => QuickAddPopupVisible = false);
            // Can-execute is AllowAddEvents, which is false until ProfileModel is loaded;
            // LoadProfile re-evaluates it after loading.
            AddEventCmd = new Command(p => { QuickAddPopupVisible = false; OnEventAdded?.Invoke(this, EventArgs.Empty); }, p => AllowAddEvents);
            // A new message is requested with an empty ID for the profile's default single
            // profile.
            AddMessageCmnd = new Command(p => { QuickAddPopupVisible = false; ShowMessageDetails?.Invoke(this, new MessageVM { ID = Guid.Empty, ForProfile = Profile?.DefaultSingleProfile }); });
            // Switches the open popup to the photo source step; the next command closes it and
            // raises the request.
            AddPhotoCommand = new Command(p => QuickAddViewType = DisplayQuickAddViewType.AddPhoto);
            AddPhotoFromSourceCommand = new Command(p =>
            {
                QuickAddPopupVisible = false;
                // Only a boolean true parameter selects the camera; false, null or any non-bool
                // parameter selects the gallery.
                ShowQuickAddPhotoScreen?.Invoke(this, p is bool camera && camera ? QuickAddActionType.AddCameraPhoto : QuickAddActionType.AddGalleryPhoto);
            });
            // The carer step differs when the profile has video enabled; with no profile loaded
            // the plain carer step is used.
            AddCarerCommand = new Command(p => QuickAddViewType = Profile != null && Profile.VideoEnabled() ? DisplayQuickAddViewType.AddCarerWithVideoEnabled : DisplayQuickAddViewType.AddCarer);
            AddCarerWithAccessCommand = new Command(p =>
            {
                QuickAddPopupVisible = false;
                // Item1 is true only for a boolean true parameter; Item2 tells whether video is
                // enabled on the loaded profile.
                ShowQuickAddCarerScreen?.Invoke(this, Tuple.Create(p is bool full && full, Profile != null && Profile.VideoEnabled()));
            });
            AddCommLogCommand = new Command(p =>
            {
                QuickAddPopupVisible = false;
                ShowQuickAddCommLogScreen?.Invoke(this, new ProfileEventArgs { Profile = Profile });
            });

            // Each of these buttons hides itself on tap and re-evaluates can-execute, so it cannot
            // fire again until LoadProfile restores its visibility from the view settings.
            WeekCmd = new Command(p => { WeekBtnVisible = false; WeekCmd.CanActionInvalid(); WeekScreen?.Invoke(this, EventArgs.Empty); }, p => WeekBtnVisible);
            TomorrowCmd = new Command(p => { TomorrowBtnVisible = false; TomorrowCmd.CanActionInvalid(); TomorrowScreen?.Invoke(this, EventArgs.Empty); }, p => TomorrowBtnVisible);
            VideoCallCmd = new Command(p => VideoCallScreen?.Invoke(this, EventArgs.Empty));
            BackTodayCmd = new Command(p => BackToCurrentDay());
            MessageSelectedCmnd = new Command(p =>
            {
                if (p is MessageVM msg)
                    ShowMessageDetails?.Invoke(this, msg);
            });
            // The payment model is built from the default single profile at the time of the tap.
            ExpiredLicenceLayoutTappedCommand = new Command(p => ShowLicencePaymentScreen?.Invoke(this, new PaymentVM(dbService.SelectDefaultSingleProfile())));
            // Both buttons feed one shared buffer; only the order of presses matters.
            SecretButton1Command = new Command(p => SecretButtonPressed('1'));
            SecretButton2Command = new Command(p => SecretButtonPressed('2'));
            // With Active false, UpdateTime stops starting event actions until Active is set to
            // true again.
            ProfileScreenClosing = new Command(p => Active = false);
            // The first-use wizard: name the profile, take its photo, done.
            SetupProfileStepOneNextCommand = new Command(async p =>
            {
                // An empty or whitespace name, or a profile that has not loaded yet, leaves the
                // wizard on step one without any message.
                if (string.IsNullOrWhiteSpace(_TypedProfileName) || ProfileModel == null)
                    return;
                try
                {
                    // The trimmed name is saved as ShortName on the loaded model. The step
                    // advances only after the save succeeds; a failure shows the innermost
                    // exception message as a toast and stays on step one.
                    ProfileModel.ShortName = _TypedProfileName.Trim();
                    await dbService.SelectDefaultSingleProfile().UpdateProfile(ProfileModel);
                    // The step change and its event are posted through uiThreadRunner like every
                    // other UI update made after an await.
                    uiThreadRunner(() =>
                    {
                        ProfileWizardStepNextDirection = true;
                        ProfileWizardStepOneNext?.Invoke(this, EventArgs.Empty);
                    });
                }
                catch (Exception e)
                {
                    uiThreadRunner(() => UserDialogs.GlobalInstance.ErrorToast(e.GetBaseException().Message));
                }
            });
            SetupProfileTakePhotoCommand = new Command(p =>
            {
                // Each tap creates its own picker, with its own handler.
                var picker = MediaPicker.Create();
                picker.MediaSelected = (s, e) =>
                {
                    // A selection without a stream is ignored.
                    if (e.MediaStream == null)
                        return;
                    // ContinueWith runs however storing ends, so Photo is re-notified even when
                    // storing the image failed.
                    dbService.SelectDefaultSingleProfile().SetProfileImageDataAsync(e.MediaStream).ContinueWith(t =>
                        uiThreadRunner(() => OnPropertyChanged(nameof(Photo))));
                };
                // The file name embeds the current local time to the second, so photos taken at
                // different seconds get different names.
                picker.TakePhotoAsync("profile_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".jpg", 256);
            });
            SetupProfileStepTwoNextCommand = new Command(p =>
            {
                ProfileWizardStepNextDirection = true;
                ProfileWizardStepTwoNext?.Invoke(this, EventArgs.Empty);
            });
            // Cancel also goes through CloseWizard, so it records the wizard as completed just as
            // closing it does.
            SetupProfileCancelWizardCommand = new Command(p =>
            {
                CloseWizard();
                CancelProfileWizard?.Invoke(this, EventArgs.Empty);
            });
            CloseWizardCommand = new Command(p => CloseWizard());
            CloseWizardInfoPopupCommand = new Command(p => WizardInfoPopupVisible = false);
        }

        void CloseWizard()
        {
            // Setting the step view to null hides the wizard, because ProfileSetupWizardVisible
            // only checks for null and the setter notifies both properties.
            Configuration.Current.ProfileWizardCompleted = true;
            ProfileWizzardStepView = null;
        }

        #region Loading

        /// <summary>
        /// Reads the display profile and its view settings, then the events and messages of the
        /// shown days.
        /// </summary>
        public virtual void RefreshModel()
        {
            // Only the calendar handler clears ViewBusy; the messages handler never changes it.
            Status = AppResourcesDisplay.Loading;
            ViewBusy = true;
            // Both requests start only after the profile is loaded, because building events and
            // messages reads Profile and ProfileModel. LoadProfile catches its own errors, so the
            // requests still run after a failed load, using whatever profile was loaded before.
            // The two requests then finish in any order.
            LoadProfile().ContinueWith(t =>
            {
                // .Date makes both ranges start at midnight even though MessagesStartDate holds
                // the current time.
                dbService.GetAllCalendarOccurrencesAsync(EventsStartDate.Date, EventsEndDate, true).ContinueWith(srvc_GetAllCalendarOccurrencesCompleted);
                dbService.GetScreenMessagesAsync(MessagesStartDate.Date, MessagesEndDate).ContinueWith(srvc_GetScreenMessagesCompleted);
            });
        }

        /// <summary>
        /// Reads the profile by the single ID, then takes the first view whose ProfileId matches.
        /// Any failure in either read only sets Status. A missing view makes every view-driven flag
        /// fall back to false.
        /// </summary>
        protected async Task LoadProfile()
        {
            try
            {
                var model = await dbService.GetProfileAsync(dbService.ProfileID.SingleId);
                var view = (await dbService.GetProfileViewsAsync())?.FirstOrDefault(v => v.ProfileId == model.Id);
                uiThreadRunner(() =>
                {
                    // Decided before profileView is replaced. It is true only on a reload where
                    // both the old and the new view exist and their ProfileScreen differs, so the
                    // first load never raises ScreenConfigurationChanged.
                    var screenChanged = profileView != null && view != null && view.ProfileScreen != profileView.ProfileScreen;
                    profileView = view;
                    ProfileModel = model;
                    Profile = new SingleProfile(model);
                    ModulesBarSettings.SetModules(view, model);
                    WeekBtnVisible = view?.WeekButtonVisible ?? false;
                    TomorrowBtnVisible = view?.TomorrowButtonVisible ?? false;
                    // The video call button needs the view flag, AllowVideo and VideoEnabled all
                    // true.
                    VCallBtnVisible = (view?.VideoButtonVisible ?? false) && model.AllowVideo && model.VideoEnabled();
                    PhotoVisible = view?.ShowPhoto ?? false;
                    WeatherInfoVisible = view?.ShowWeatherInfoOnMainScreen ?? false;
                    QuickAddUsersButtonVisible = true;
                    QuickAddPhotoButtonVisible = true;
                    QuickAddCommLogButtonVisible = model.HasCommunicationLog;
                    // An empty property name tells listeners that every property changed; this is
                    // how the plain auto-properties set above reach the view.
                    OnPropertyChanged(string.Empty);
                    // Can-execute of these commands depends on values just assigned, so they are
                    // re-evaluated here.
                    WeekCmd.CanActionInvalid();
                    TomorrowCmd.CanActionInvalid();
                    (AddEventCmd as Command)?.CanActionInvalid();
                    if (screenChanged)
                        ScreenConfigurationChanged?.Invoke(this, EventArgs.Empty);
                });
            }
            catch (Exception e)
            {
                uiThreadRunner(() => Status = e.GetBaseException().Message);
            }
        }

        /// <summary>
        /// Runs as the continuation of the calendar request; all its work is posted to the UI
        /// thread.
        /// </summary>
        protected virtual void srvc_GetAllCalendarOccurrencesCompleted(Task<IEnumerable<WithProfileId<EventModel>>> task)
        {
            uiThreadRunner(() =>
            {
                // Busy is cleared even when the request failed.
                ViewBusy = false;
                if (task.Status != TaskStatus.RanToCompletion)
                {
                    // A faulted task shows its innermost message; a cancelled task has no
                    // exception, so Status becomes null. Events keeps its previous content in both
                    // cases.
                    Status = task.Exception?.GetBaseException().Message;
                    return;
                }
                // Hidden events are dropped. Ordering by time and then by !GroupingEvent puts a
                // grouping event before events at the same time, since false sorts first. For
                // example, a group at 10:00 comes before an event at 10:00, so CalculateGrouping
                // meets the group first and the event can join it.
                var events = task.Result.Where(ev => !ev.Item.HideOnCalendar).OrderBy(ev => ev.Item.Time)
                    .ThenBy(ev => !ev.Item.GroupingEvent).Select(CreateEventVM).ToList();
                CalculateGrouping(events);
                // A new collection replaces the old one, so a popup opened earlier still holds the
                // old item; UpdateEventDoneStatus updates both.
                Events = new ObservableCollection<EventVM>(events);
                // The empty-day label shows only when no event is left and the profile asks for
                // it.
                EventsLabelVisibility = !events.Any() && (ProfileModel?.ShowNothingHappeningWhenNoEvents ?? false);
                Status = string.Empty;
                OnPropertyChanged(nameof(Events));
                OnPropertyChanged(nameof(EventsFiltered));
                OnPropertyChanged(nameof(EventsLabelVisibility));
                OnPropertyChanged(nameof(NextEvent));
            });
        }

        /// <summary>
        /// A failed or cancelled request leaves the previous messages on screen. The mapping runs
        /// in the continuation, before the UI post.
        /// </summary>
        protected void srvc_GetScreenMessagesCompleted(Task<IEnumerable<WithProfileId<ScreenMessageModel>>> task)
        {
            if (task.Status != TaskStatus.RanToCompletion)
                return;
            // Birthday messages show BirthdayName instead of Message text.
            var messages = task.Result.Select(m => new MessageVM
            {
                ID = m.Item.Id,
                Message = m.Item.Type == MessageType.Birthday ? m.Item.BirthdayName : m.Item.Message,
                Type = m.Item.Type,
                ForProfile = Profile?.Select(m.ForProfileId)
            }).ToList();
            uiThreadRunner(() =>
            {
                // Top is the first primary message, else the first message; bottom is the first
                // message that is not top. For messages A, B (primary) and C, top is B and bottom
                // is A. With one message bottom is null, and with none both are null.
                var primary = task.Result.Where(m => m.Item.Primary).Select(m => m.Item.Id).ToList();
                TopMessageData = messages.FirstOrDefault(m => primary.Contains(m.ID)) ?? messages.FirstOrDefault();
                BottomMessageData = messages.FirstOrDefault(m => m != TopMessageData);
                OnPropertyChanged(nameof(TopMessageData));
                OnPropertyChanged(nameof(BottomMessageData));
            });
        }

        protected EventVM CreateEventVM(WithProfileId<EventModel> ev)
        {
            // The 12- or 24-hour format is read from the current settings each time an event is
            // built.
            var timeFormat = DateTimeSettings.GlobalInstance.Is24HTimeFormat() ? DateTimeFormatter.Get24hTime : DateTimeFormatter.Get12hTimeAP;
            var item = ev.Item;
            // TimeText is the whole-day text, empty for hidden times, otherwise the formatted
            // start time. A null Color leaves CategoryColor null. Editing is offered for all
            // events except visits. The image is the event's own image, read from its profile's
            // service when the source is opened; otherwise it is the default call or general
            // image, depending on EventType.
            var vm = new EventVM
            {
                ForProfile = Profile?.Select(ev.ForProfileId),
                ID = item.EventScheduleId,
                Title = item.Title,
                Description = item.Description,
                TimeText = item.FullDay ? AppResources.WholeDay : (item.HideTime ? string.Empty : item.Time.ToString(timeFormat)),
                CategoryColor = item.Color != null ? Drawing.GlobalInstance.ColorFromUint((uint)(0xFF000000 + item.Color.Value)) : null,
                ValidFrom = item.Time,
                LeaveTime = item.LeaveTime,
                ConfirmationRequested = item.ConfirmationRequired,
                ShowDoneMarkerAlways = ProfileModel?.ShowDoneForAllEvents ?? false,
                GroupingEvent = item.GroupingEvent,
                IsGroupingAllowed = ProfileModel?.GroupedEvents ?? false,
                Readonly = item.Readonly,
                EditBtnVisible = !item.IsVisit,
                Special = item.Special,
                InfoCardId = item.InfoCardId,
                InfoVisible = item.InfoCardId != null,
                AutoShowInfoCard = item.AutoShowInfoCard,
                EventAction = item.EventAction,
                TasksVisible = item.HasTasks,
                Tasks = item.Tasks,
                Profiles = item.Profiles,
                EventType = item.EventType,
                ImageSrc = item.EventImageId != null
                    ? ImageUtility.GlobalInstance.ImageSourceFromStream(() => ((IDBUserService)dbService.SelectProfile(ev.ForProfileId)).GetEventImageDataAsync(item.EventImageId.Value).Result)
                    : ImageUtility.GlobalInstance.ImageSourceFromResourceFile(item.EventType == EventTypes.Call ? Constants.DefaultCallEventImage : Constants.DefaultGeneralEventImage)
            };
            // Cancelled takes precedence over Confirmed; an event with neither is NotDone.
            vm.SetDoneStatus(item.Cancelled != null ? EventStatuses.Cancelled : item.Confirmed != null ? EventStatuses.Done : EventStatuses.NotDone);
            // Clicks go through EventClicked, which honours CanShowEventPopup.
            vm.ClickedCommand = new Command(p => EventClicked(vm));
            // Can-execute guards the .Value read, so the command only runs when the event has an
            // info card. It opens the card through the event's own profile service.
            vm.InfoCardCommand = new Command(p => ShowInfoCard?.Invoke(this, (dbService.SelectProfile(ev.ForProfileId), vm.InfoCardId.Value)), p => vm.InfoCardId != null);
            return vm;
        }

        /// <summary>
        /// An event that starts while a grouping event lasts belongs to that group.
        /// </summary>
        protected void CalculateGrouping(IList<EventVM> events)
        {
            // group is the most recent grouping event met, and relies on the time order set by the
            // calendar handler. A grouping event never joins an earlier group because of the
            // continue. IsGroupingAllowed comes from one profile setting for the whole list, so
            // with that setting off no groups form.
            EventVM group = null;
            foreach (var ev in events)
            {
                if (ev.GroupingEvent && ev.IsGroupingAllowed)
                {
                    group = ev;
                    continue;
                }
                // The window is from the group's start, inclusive, up to LeaveTime, exclusive, or
                // up to the next midnight when there is no LeaveTime. For a group from 09:00 to
                // 12:00, an event at 10:00 joins and an event at 12:00 does not. A later grouping
                // event takes over, so in overlaps events join the newer group.
                if (group != null && ev.ValidFrom >= group.ValidFrom && ev.ValidFrom < (group.LeaveTime ?? group.ValidFrom.Date.AddDays(1)))
                {
                    ev.GroupedEvent = true;
                    ev.Parent = group;
                    group.SubEvents.Add(ev);
                }
            }
            // A group's status is recomputed through its first child, because
            // UpdateGroupingEventStatus reaches the group through Parent.
            foreach (var g in events.Where(e => e.SubEvents.Any()))
                UpdateGroupingEventStatus(g.SubEvents.First());
        }

        /// <summary>
        /// A group is done when all its events are, cancelled when all of them are.
        /// </summary>
        protected void UpdateGroupingEventStatus(EventVM ev)
        {
            // Events without an EventVM Parent, or whose group has no children, return without
            // change.
            if (!(ev?.Parent is EventVM group) || !group.SubEvents.Any())
                return;
            // All children Cancelled gives Cancelled. Any mix of Done and Cancelled gives Done.
            // Otherwise the group is Future if it starts later than now, else NotDone; for
            // example, one NotDone child in a group that already started gives NotDone.
            group.Done = group.SubEvents.All(s => s.Done == EventDoneStatus.Cancelled) ? EventDoneStatus.Cancelled
                : group.SubEvents.All(s => s.Done == EventDoneStatus.Done || s.Done == EventDoneStatus.Cancelled) ? EventDoneStatus.Done
                : group.ValidFrom > DateTime.Now ? EventDoneStatus.Future : EventDoneStatus.NotDone;
        }

        /// <summary>
        /// Occurrences of one schedule share the ID, so this returns the first match in list order,
        /// which is the earliest start after the load's sort; it returns null before the first
        /// load.
        /// </summary>
        protected virtual EventVM FindEventById(Guid eventId)
        {
            return Events?.FirstOrDefault(e => e.ID == eventId);
        }

        /// <summary>
        /// Shows a new status of an event on screen, in the list and in the popup (which keeps the
        /// item it was opened with when a sync reloads the day); returns the event in the list, or
        /// null when it is not shown here.
        /// </summary>
        protected virtual EventVM UpdateEventDoneStatus(EventVM eventVM, EventStatuses done)
        {
            // The popup's item may be an object from an earlier load, so it is matched by ID and
            // start time rather than by reference.
            if (SelectedEvent is EventVM shown && shown.ID == eventVM.ID && shown.StartTime == eventVM.StartTime)
                shown.SetDoneStatus(done);
            // The list copy is matched the same way, and its group status is recomputed after it
            // changes.
            var ev = Events?.FirstOrDefault(e => e.ID == eventVM.ID && e.StartTime == eventVM.StartTime);
            if (ev != null)
            {
                ev.SetDoneStatus(done);
                UpdateGroupingEventStatus(ev);
            }
            return ev;
        }

        /// <summary>
        /// Stores the new status of the event's occurrence for its profile, then shows it.
        /// </summary>
        public async Task SetEventStatus(EventVM ev, EventStatuses status)
        {
            // Uses the service of the event's profile, or of the default single ID when the event
            // has none.
            var profileService = ((IDBUserService)dbService).SelectProfile(ev.ForProfile?.Id ?? dbService.ProfileID.SingleId);
            // The status is stored for the occurrence's date; tasks are passed only when marking
            // Done.
            await ViewModels.ProfleEventInfoSetter.SetProfileEventStatus(profileService, new JaltaLin.API.Business.EventInfoHelper(), ev.ID, ev.ValidFrom.Date, status, null,
                ev.JournalEntryRequiredOnDone, status == EventStatuses.Done ? ev.Tasks : null);
            // The screen changes only after storing completes. If storing throws, the exception
            // reaches the caller and the screen is left as it was.
            uiThreadRunner(() => UpdateEventDoneStatus(ev, status));
        }

        void EventClicked(EventVM ev)
        {
            // With CanShowEventPopup false, taps on events do nothing.
            if (!CanShowEventPopup)
                return;
            // A grouping event with children also becomes SelectedGroupingEvent, so SubEvents
            // lists its members; the popup request is raised for every event.
            if (ev.GroupingEvent && ev.SubEvents.Any())
            {
                SelectedGroupingEvent = ev;
                OnPropertyChanged(nameof(SubEvents));
            }
            ShowEventPopup?.Invoke(this, ev);
        }

        #endregion

        #region Clock

        /// <summary>
        /// Runs every second: the clock, a new day, user inactivity and the actions of events that
        /// start now.
        /// </summary>
        protected virtual void UpdateTime()
        {
            // Everything in a tick, including state reads, runs on the UI thread.
            uiThreadRunner(() =>
            {
                var now = DateTime.Now;
                UpdateClock(now);
                // UpdateDateInfo stores the new date in today before reloading, so later ticks do
                // not repeat the rollover.
                if (now.Date != today)
                    UpdateDateInfo();
                // With no recorded interaction the idle time counts as zero. For a last touch at
                // 12:00:00 and a tick at 12:01:00 the idle time is 60 seconds, which already
                // counts as inactive.
                var inactive = (now - (Utility.WindowTimeoutController.Current.LastUserInteraction ?? now)).TotalSeconds >= InactivitySeconds;
                // OnUserInactivity runs once per idle period, on the tick where the state changes
                // from active to inactive.
                if (inactive && !NoTouchFromUser)
                    OnUserInactivity(DateTimeOffset.Now);
                NoTouchFromUser = inactive;
                if (Active)
                    StartEventActions(now);
                // lastTick advances even when Active is false, so events that start while inactive
                // are skipped, not fired later.
                lastTick = now;
            });
        }

        /// <summary>
        /// NextEvent depends on the current time, so it is re-notified on every tick together with
        /// the clock.
        /// </summary>
        protected void UpdateClock(DateTime now)
        {
            CurrentTime = now;
            OnPropertyChanged(nameof(CurrentTime));
            OnPropertyChanged(nameof(NextEvent));
        }

        protected void UpdateDateInfo()
        {
            today = DateTime.Today;
            // Clearing the keys lets the new day's occurrences fire their actions.
            startedEventActions.Clear();
            OnPropertyChanged(nameof(DateText));
            TimeDayChanged();
        }

        /// <summary>
        /// A new day shows that day's events and messages.
        /// </summary>
        protected virtual void TimeDayChanged()
        {
            BackToCurrentDay();
        }

        /// <summary>
        /// ReminderVisible changing to false also raises OnPopUpEventHidden when an event is
        /// selected.
        /// </summary>
        protected virtual void OnUserInactivity(DateTimeOffset nowTime)
        {
            QuickAddPopupVisible = false;
            ReminderVisible = false;
            GroupReminderVisible = false;
        }

        /// <summary>
        /// Resets every range to the current day, then reloads the profile, events and messages.
        /// </summary>
        protected virtual void BackToCurrentDay()
        {
            SelectedDay = DateTime.Now;
            EventsStartDate = DateTime.Today;
            EventsEndDate = DateTime.Today.AddDays(1);
            MessagesStartDate = DateTime.Now;
            MessagesEndDate = DateTime.Today.AddDays(1);
            RefreshModel();
        }

        void StartEventActions(DateTime now)
        {
            // Takes events starting in the window (lastTick, now], copied with ToList before any
            // handler runs. With lastTick at 09:59:59.4 and now at 10:00:00.4, an event at 10:00
            // fires. A delayed tick widens the window, so starts in between are still caught.
            foreach (var ev in Events?.Where(e => e.ValidFrom <= now && e.ValidFrom > lastTick).ToList() ?? new List<EventVM>())
            {
                // The key is the ID plus the start in sortable format. It is added before the
                // profile check, so an event without a profile is recorded and never fires.
                if (!startedEventActions.Add(ev.ID + ev.ValidFrom.ToString("s")) || ev.ForProfile == null)
                    continue;
                // Partial minutes are truncated; for example, 10:00 to 10:45 gives 45.
                var minutes = ev.LeaveTime != null ? (int)(ev.LeaveTime.Value - ev.ValidFrom).TotalMinutes : 0;
                if (ev.AutoShowInfoCard && ev.InfoCardId != null)
                    AutoShowInfoCard?.Invoke(this, new ShowInfoCardParameter { dbService = dbService.SelectProfile(ev.ForProfile.Id), InfoCardId = ev.InfoCardId.Value, minutes = minutes });
                // Gallery time is at least one minute: 0 minutes gives 1, 45 gives 45.
                var span = TimeSpan.FromMinutes(Math.Max(1, minutes));
                if (ev.EventAction == EventActions.ProfileGallery)
                    ShowPhotoGalleryScreenForTime?.Invoke(this, new SingleProfileEventArgs<TimeSpan> { Profile = ev.ForProfile, Parameter = span });
                else if (ev.EventAction == EventActions.OrganizationGallery)
                    ShowOrganizationGalleryScreenForTime?.Invoke(this, new SingleProfileEventArgs<TimeSpan> { Profile = ev.ForProfile, Parameter = span });
            }
        }

        /// <summary>
        /// Adding 7 keeps the difference non-negative before % 7. With Monday as the first day, a
        /// Wednesday goes back (3 - 1 + 7) % 7 = 2 days and a Sunday goes back (0 - 1 + 7) % 7 = 6
        /// days. The result is at midnight.
        /// </summary>
        public static DateTime GetFirstDateOfWeek(DateTime date)
        {
            var first = CultureSettings.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
            return date.Date.AddDays(-(((int)date.DayOfWeek - (int)first + 7) % 7));
        }

        #endregion

        void SecretButtonPressed(char button)
        {
            // A pause of more than 10 seconds since the last press starts a new sequence.
            if ((DateTime.Now - secretInputTime).TotalSeconds > 10)
                secretInput = string.Empty;
            secretInputTime = DateTime.Now;
            secretInput = (secretInput + button);
            // Only the last SecretCode.Length presses are kept, so wrong presses before the right
            // sequence do not prevent a match.
            if (secretInput.Length > SecretCode.Length)
                secretInput = secretInput.Substring(secretInput.Length - SecretCode.Length);
            if (secretInput == SecretCode)
            {
                // The buffer is emptied on a match, so the next press starts a new sequence.
                secretInput = string.Empty;
                SecretCodeEntered?.Invoke(this, EventArgs.Empty);
            }
        }

        #region Properties

        /// <summary>
        /// Profile and ProfileModel are set together in LoadProfile, from the same model.
        /// </summary>
        public Profile Profile { get; private set; }
        public ProfileModel ProfileModel { get; private set; }
        public string Name => Profile?.Name;
        string _TypedProfileName;
        /// <summary>
        /// The profile's name as shown, or as typed in the first-use wizard.
        /// </summary>
        public string TypedProfileName
        {
            // Once typed, the typed name wins. Otherwise the short or full name is shown,
            // depending on the view's ShowShortName; with no view loaded the full name is used.
            get => _TypedProfileName ?? ((profileView?.ShowShortName ?? false) ? Profile?.ShortName : Profile?.Name);
            set { _TypedProfileName = value; OnPropertyChanged(nameof(TypedProfileName)); }
        }
        /// <summary>
        /// Starts visible; only CloseWizardInfoPopupCommand hides it here.
        /// </summary>
        bool _WizardInfoPopupVisible = true;
        public bool WizardInfoPopupVisible { get => _WizardInfoPopupVisible; set { _WizardInfoPopupVisible = value; OnPropertyChanged(nameof(WizardInfoPopupVisible)); } }
        public object Photo => Profile?.Photo;
        public string EmbeddedPhoto => Profile?.EmbeddedPhoto;
        public bool PhotoVisible { get; private set; }
        public bool LicenceExpired => Profile?.LicenceExpired ?? false;
        public bool ExpireLicenceMessageVisible => Profile?.LicenceExpiredTextVisible ?? false;
        /// <summary>
        /// Both values read the network state on each get, so they only refresh when a notification
        /// is raised, such as the all-properties notification in LoadProfile.
        /// </summary>
        public bool OnlineStatusVisible => (profileView?.ShowOnlineStatus ?? false) && NetworkControl.GlobalInstance.Connected();
        public bool OfflineStatusVisible => (profileView?.ShowOnlineStatus ?? false) && !NetworkControl.GlobalInstance.Connected();
        /// <summary>
        /// The view's clock type is used when a view is loaded, otherwise the configured one.
        /// </summary>
        public ProfileViewContract.Clock ClockType => profileView?.ClockType ?? Configuration.Current.ClockType;
        public object DayBackgroundColour => ColourHelper.GetColourForDay(this, DateTime.Today.DayOfWeek);
        public int? WeekdayColour_Monday => profileView?.WeekdayColour_Monday;
        public int? WeekdayColour_Tuesday => profileView?.WeekdayColour_Tuesday;
        public int? WeekdayColour_Wednesday => profileView?.WeekdayColour_Wednesday;
        public int? WeekdayColour_Thursday => profileView?.WeekdayColour_Thursday;
        public int? WeekdayColour_Friday => profileView?.WeekdayColour_Friday;
        public int? WeekdayColour_Saturday => profileView?.WeekdayColour_Saturday;
        public int? WeekdayColour_Sunday => profileView?.WeekdayColour_Sunday;
        /// <summary>
        /// Display-only mode shows the secret buttons and hides the preview; the two flags are
        /// always opposite.
        /// </summary>
        public bool DisplayPreview => !Configuration.Current.DisplayOnly;
        public bool SecretButtonsVisible => Configuration.Current.DisplayOnly;
        public bool ProfileSetupWizardVisible => ProfileWizzardStepView != null;
        public bool WeatherInfoVisible { get; private set; }
        public object WeatherInfoDataContext { get; set; }
        public ScreenSaverVM ScreenSaver { get; }
        public ProfileScreenModulesBarVM ModulesBarSettings { get; }
        public bool ExtendedDisplayInfo { get; set; }
        public object ScreenBounds => ModulesBarSettings.ModulesBarVisible ? Drawing.GlobalInstance.NewRectangle(1, 0, 0.95, 1) : Drawing.GlobalInstance.NewRectangle(0, 0, 1, 1);
        public virtual string DateText => DateTime.Today.ToString("D", CultureSettings.CurrentCulture);
        public string DateRangeText { get; set; }
        public DateTime CurrentTime { get; private set; } = DateTime.Now;
        /// <summary>
        /// False until ProfileModel is loaded, then decided by the calendar modify permission for
        /// that profile.
        /// </summary>
        public bool AllowAddEvents => ProfileModel != null && dbService.PermissionRepository.HasModifyPermission(ProfileModel.Id, ProfileAccessModules.Calendar);

        public DateTime SelectedDay { get; set; }
        public DateTime EventsStartDate { get; set; }
        public DateTime EventsEndDate { get; set; }
        public DateTime MessagesStartDate { get; set; }
        public DateTime MessagesEndDate { get; set; }

        public ObservableCollection<EventVM> Events { get; set; }
        /// <summary>
        /// Drops events placed in a group; a new list is built on each read.
        /// </summary>
        public IEnumerable<EventVM> EventsFiltered => Events?.Where(e => !e.GroupedEvent).ToList();
        /// <summary>
        /// Returns the first ungrouped event that started within the last 30 minutes or has not
        /// ended yet, using LeaveTime or the start time. At 10:00, an event from 09:00 to 11:00
        /// matches by its end, and an event at 09:40 with no end matches by its start. The list is
        /// in time order, so this is the earliest such event.
        /// </summary>
        public EventVM NextEvent => EventsFiltered?.FirstOrDefault(e => e.ValidFrom >= DateTime.Now.AddMinutes(-30) || (e.LeaveTime ?? e.ValidFrom) >= DateTime.Now);
        public bool EventsLabelVisibility { get; set; }
        public object TopMessageData { get; private set; }
        public object BottomMessageData { get; private set; }

        EventVMList _SelectedEvent;
        public EventVMList SelectedEvent { get => _SelectedEvent; set { _SelectedEvent = value; OnPropertyChanged(nameof(SelectedEvent)); } }
        EventVMList _SelectedGroupingEvent;
        /// <summary>
        /// Changing the grouping event also notifies SubEvents, which is derived from it.
        /// </summary>
        public EventVMList SelectedGroupingEvent { get => _SelectedGroupingEvent; set { _SelectedGroupingEvent = value; OnPropertyChanged(nameof(SelectedGroupingEvent)); OnPropertyChanged(nameof(SubEvents)); } }
        public IEnumerable<EventVM> SubEvents => (SelectedGroupingEvent as EventVM)?.SubEvents;

        bool _ReminderVisible;
        /// <summary>
        /// Raises OnPopUpEventShown or OnPopUpEventHidden, with the selected event, only when the
        /// value actually changes.
        /// </summary>
        public bool ReminderVisible
        {
            get => _ReminderVisible;
            set
            {
                if (_ReminderVisible == value)
                    return;
                _ReminderVisible = value;
                OnPropertyChanged(nameof(ReminderVisible));
                if (SelectedEvent is EventVM ev)
                    (value ? OnPopUpEventShown : OnPopUpEventHidden)?.Invoke(this, ev);
            }
        }

        bool _GroupReminderVisible;
        public bool GroupReminderVisible { get => _GroupReminderVisible; set { _GroupReminderVisible = value; OnPropertyChanged(nameof(GroupReminderVisible)); } }

        /// <summary>
        /// Checked by EventClicked; while false, taps on events open nothing.
        /// </summary>
        public bool CanShowEventPopup { get; set; } = true;
        public bool Active { get; set; } = true;

        bool _NoTouchFromUser;
        /// <summary>
        /// Set only by UpdateTime; it notifies only when the inactive state flips.
        /// </summary>
        public bool NoTouchFromUser { get => _NoTouchFromUser; private set { if (_NoTouchFromUser != value) { _NoTouchFromUser = value; OnPropertyChanged(nameof(NoTouchFromUser)); } } }

        bool _QuickAddPopupVisible;
        public bool QuickAddPopupVisible { get => _QuickAddPopupVisible; set { _QuickAddPopupVisible = value; OnPropertyChanged(nameof(QuickAddPopupVisible)); } }
        DisplayQuickAddViewType _QuickAddViewType;
        public DisplayQuickAddViewType QuickAddViewType { get => _QuickAddViewType; set { _QuickAddViewType = value; OnPropertyChanged(nameof(QuickAddViewType)); } }
        public bool QuickAddUsersButtonVisible { get; private set; }
        public bool QuickAddPhotoButtonVisible { get; private set; }
        public bool QuickAddCommLogButtonVisible { get; private set; }

        public bool WeekBtnVisible { get; set; }
        public bool TomorrowBtnVisible { get; set; }
        public bool VCallBtnVisible { get; private set; }

        object _ProfileWizzardStepView;
        /// <summary>
        /// A non-null step view shows the wizard; the setter also notifies
        /// ProfileSetupWizardVisible, which is derived from it.
        /// </summary>
        public object ProfileWizzardStepView { get => _ProfileWizzardStepView; set { _ProfileWizzardStepView = value; OnPropertyChanged(nameof(ProfileWizzardStepView)); OnPropertyChanged(nameof(ProfileSetupWizardVisible)); } }
        bool _ProfileWizardStepNextDirection = true;
        public bool ProfileWizardStepNextDirection { get => _ProfileWizardStepNextDirection; set { _ProfileWizardStepNextDirection = value; OnPropertyChanged(nameof(ProfileWizardStepNextDirection)); } }

        string _Status;
        public string Status { get => _Status; set { _Status = value; OnPropertyChanged(nameof(Status)); } }
        bool _ViewBusy;
        public bool ViewBusy { get => _ViewBusy; set { _ViewBusy = value; OnPropertyChanged(nameof(ViewBusy)); } }

        #endregion

        #region Commands

        public Command WeekCmd { get; private set; }
        public Command TomorrowCmd { get; private set; }
        public ICommand VideoCallCmd { get; private set; }
        public ICommand BackTodayCmd { get; set; }
        public ICommand MessageSelectedCmnd { get; private set; }
        public ICommand ExpiredLicenceLayoutTappedCommand { get; private set; }
        public ICommand SecretButton1Command { get; private set; }
        public ICommand SecretButton2Command { get; private set; }
        public ICommand ProfileScreenClosing { get; private set; }
        public ICommand CloseQuicAddPopupCommand { get; private set; }
        public ICommand AddEventCmd { get; private set; }
        public ICommand AddMessageCmnd { get; private set; }
        public ICommand AddPhotoCommand { get; private set; }
        public ICommand AddPhotoFromSourceCommand { get; private set; }
        public ICommand AddCarerCommand { get; private set; }
        public ICommand AddCarerWithAccessCommand { get; private set; }
        public ICommand AddCommLogCommand { get; private set; }
        public ICommand SetupProfileStepOneNextCommand { get; private set; }
        public ICommand SetupProfileTakePhotoCommand { get; private set; }
        public ICommand SetupProfileStepTwoNextCommand { get; private set; }
        public ICommand SetupProfileCancelWizardCommand { get; private set; }
        public ICommand CloseWizardCommand { get; private set; }
        public ICommand CloseWizardInfoPopupCommand { get; private set; }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// An empty string, as LoadProfile passes, notifies listeners that all properties changed.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
