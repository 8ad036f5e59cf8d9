/*
 * Backs a one-day calendar screen for a profile. RefreshModel loads the carer names once, reloads
 * the profile on every call after the first, and requests the occurrences for ListingDate.
 * srvc_GetAllCalendarOccurrencesCompleted then builds EventVMList rows on the main thread. Those
 * rows are grouped under grouping events, filtered into a bulk-cancel candidate set, and used to
 * arm a timer that reloads the day when today's next event starts. Clicking a row wires its
 * commands and opens a popup; a status change passes through ConfirmWithComment, which may ask for
 * a journal comment, and UpdateEventInfo saves it and patches the row in place. PageBusy drives
 * NavigEnabled, which gates the day commands and the bulk-cancel command.
 */
using static DorveRex.Core.Dependentor;
using DorveRex.Core;
using DorveRex.Core.Business;
using DorveRex.Core.LocalModel;
using DorveRex.Core.ViewModels;
using DorveRex.Core.ViewModels.HelperModels;
using JaltaLin.API.Business;
using JaltaLin.API.Business.Contracts;
using JaltaLin.Contracts;
using Cyvimex.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Constants = DorveRex.Core.Constants;
using ProfileEventInfoBaseVM = DorveRex.Core.ViewModels.HelperModels.ProfileEventInfoBaseListVM;

namespace DorveRex.Core
{
    /// <summary>
    /// Implements IModelRefresher through RefreshModel; the base class supplies dbService and
    /// Profile.
    /// </summary>
    public class ProfileCalendarVM : ProfileToolbarCommands<Profile, IDBMultiProfileService>, INotifyPropertyChanged, IModelRefresher
    {
        /// <summary>
        /// Raised by a row's InfoCardCommand with the card id and the id of the profile the row
        /// belongs to.
        /// </summary>
        public event EventHandler<WithProfileId<Guid>> ShowInfoCard;
        /// <summary>
        /// Raised by a row's TasksCommand with that row.
        /// </summary>
        public event EventHandler<EventVMList> ShowEventTasks;
        public event EventHandler EventsLoaded;
        public event EventHandler ShowConnectToInternetAlert;
        /// <summary>
        /// Raised by DoneEventIfAllTasksDoneOrChecked when at least one task is neither checked nor
        /// done.
        /// </summary>
        public event EventHandler ShowThereAreIncompleteTasksAlert;
        /// <summary>
        /// Invoked by ShowBulkCancelViewCommand with the default single profile and the current
        /// candidates, each mapped to a preselected list item.
        /// </summary>
        public Action<SingleProfileEventArgs<IEnumerable<ProfileEventInfoBaseVM>>> OnShowBulkCancelView;

        /// <summary>
        /// True only until the first RefreshModel, so that call uses the profile passed to the
        /// constructor without fetching it again; RefreshModel resets it, so every later refresh
        /// reloads the profile before the events.
        /// </summary>
        private bool profileRead = false;
        /// <summary>
        /// One pending refresh timer for today's next future event; CancelRefreshTimer stops it and
        /// sets this to null.
        /// </summary>
        private ITimer nearestEventTimer;
        /// <summary>
        /// Maps a carer id to a name and is used to label AssistingCarerId. Null means it has not
        /// been requested yet; RefreshModel sets it to an empty map and GetCarersCompleted later
        /// replaces that map.
        /// </summary>
        protected Dictionary<Guid, string> carerList;
        private IEventInfoHelper eventInfoHelper;

        /// <summary>
        /// Holds a deferred Where query over the last built rows, not a copy, so each enumeration
        /// checks every row's current Done and Readonly values again.
        /// </summary>
        private IEnumerable<EventVMList> eventsToBulkCancel;
        /// <summary>
        /// Set only by ModifyEventStatusPermisionResult; in DisplayOnly mode the check is never
        /// issued, so it stays false.
        /// </summary>
        private bool hasModifyEventStatusPermission;

        /// <summary>
        /// profileRead is set before Initialize, so the first RefreshModel skips reloading the
        /// profile that was just supplied; SetProfileModel only raises ShortName and stores
        /// nothing.
        /// </summary>
        public ProfileCalendarVM(IDBMultiProfileService dbService, Profile profile) : base(dbService, profile)
        {
            eventInfoHelper = new EventInfoHelper();

            SetProfileModel(profile);
            profileRead = true;

            Initialize();
        }

        #region Model

        /// <summary>
        /// Called again from the ListingDate and SelectedBtnIndex setters and from the next-event
        /// timer. The requests are started without awaiting, and their results arrive later in
        /// continuation handlers.
        /// </summary>
        public void RefreshModel()
        {
            // PageBusy = true also sets NavigEnabled to false, which blocks day navigation until
            // the occurrence handler clears PageBusy.
            Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
            {
                PageBusy = true;
                PageTitle = AppResources.Calendar;
            });

            // Carers are requested at most once per view model. Until GetCarersCompleted runs, the
            // map is empty, so rows clicked before then get no carer label from it.
            if (carerList == null)
            {
                carerList = new Dictionary<Guid, string>();
                dbService.GetCarersAsync(null).ContinueWith(GetCarersCompleted);
            }

            if (!profileRead)
            {
                // srv_GetProfileAsyncCompleted loads the occurrences whatever the profile result,
                // so both branches end in the same occurrence handler.
                Profile.RefreshProfile(dbService).ContinueWith(srv_GetProfileAsyncCompleted);
            }
            else
            {
                // Requests the window from midnight of the listed day to the next midnight; for
                // example, 5 March 00:00 to 6 March 00:00.
                dbService.GetAllCalendarOccurrencesAsync(ListingDate.Date, ListingDate.Date.AddDays(1), true).ContinueWith(srvc_GetAllCalendarOccurrencesCompleted);
            }

            profileRead = false;
        }

        /// <summary>
        /// Runs each time a row is opened and again after a reload while the popup is open, so the
        /// commands are rebuilt on the fresh row. The permission captured in canModifyStatus is a
        /// snapshot taken at that moment.
        /// </summary>
        private void OnEventClickedCommand(EventVMList eventVM)
        {
            eventVM.EditCommand = new Cyvimex.Command(((p) =>
            {
                PopupVisible = false;
                EditEvent(eventVM);
            }));
            eventVM.CloseCommand = new Cyvimex.Command(((p) =>
            {
                PopupVisible = false;
            }));

            // This permission is checked synchronously, per event, against the page profile id and
            // the event's OrganizationEvent flag. Each status command below enables only when this
            // value and the row's own Can* flag are both true.
            bool canModifyStatus = (dbService as IDBUserService).PermissionRepository.HasEventPermission(Profile.ID.SingleId, eventVM.OrganizationEvent, ProfileAdditionalPermissions.ModifyEventStatus);
            eventVM.DoneCommand = new Cyvimex.Command((p) => DoneEvent(eventVM), (p) => eventVM.CanMarkAsDone && canModifyStatus);
            eventVM.NotDoneCommand = new Cyvimex.Command((p) => NotDoneEvent(eventVM), (p) => eventVM.CanMarkAsNotDone && canModifyStatus);
            eventVM.CancelEventCommand = new Cyvimex.Command((p) => CancelledEvent(eventVM), (p) => eventVM.CanCancel && canModifyStatus);
            // Activating sends the NotDone status, through the same path as NotDoneEvent.
            eventVM.ActivateEventCommand = new Cyvimex.Command((p) => NotDoneEvent(eventVM), (p) => eventVM.CanActivate && canModifyStatus);
            eventVM.TasksCommand = new Cyvimex.Command(((p) =>
            {
                ShowEventTasks?.Invoke(this, eventVM);
            }));
            // The can-execute test requires a non-null InfoCardId, and that is what lets the
            // action read InfoCardId.Value.
            eventVM.InfoCardCommand = new Cyvimex.Command(((p) =>
            {
                ShowInfoCard?.Invoke(this, new WithProfileId<Guid>()
                {
                    Item = eventVM.InfoCardId.Value,
                    ForProfileId = eventVM.ForProfile.Id
                });
            }), (p) => eventVM.InfoCardId != null);

            // Fills the label only if the server gave none and the row has an assisting carer or
            // needs assistance. If the carer id is missing from carerList, or its name is blank,
            // the label stays null; a found name gets the WillAssist text appended.
            if (carerList != null && eventVM.AssignedCarers == null && (eventVM.AssistingCarerId != null || eventVM.AssistanceNeeded))
            {
                if (eventVM.AssistingCarerId != null)
                {
                    carerList.TryGetValue((Guid)eventVM.AssistingCarerId, out string carer);
                    eventVM.AssignedCarers = !string.IsNullOrWhiteSpace(carer) ? $"{carer} {AppResourcesDisplay.WillAssist}" : null;
                }
                else
                {
                    eventVM.AssignedCarers = AppResources.AssistanceNeededWithThisEvent;
                }
            }

            // Clearing the property first makes PropertyChanged fire even when the same row is
            // reopened, because the setter ignores an equal value.
            PopupEvent = null;
            PopupEvent = eventVM;
            PopupVisible = true;
            // Tasks are fetched lazily, when the popup opens, rather than while the list is built.
            GetEventTasks(eventVM);
        }

        /// <summary>
        /// Fetches tasks only when the row shows tasks, has none cached and has a profile id,
        /// taking the row's profile first and the page profile second. A failed or cancelled fetch
        /// leaves Tasks null, so the next time the row opens it tries again.
        /// </summary>
        private void GetEventTasks(EventVMList model)
        {
            Guid? profileId = model.ForProfile != null ? model.ForProfile.ID.SingleId : Profile?.ID?.SingleId;
            if (model.TasksVisible && model.Tasks == null && profileId.HasValue)
            {
                ((dbService as IDBUserService)
                    .SelectProfile(model.ForProfile) as IDBUserService)
                    .GetEventInfoTasksAsync(model.ID, model.ValidFrom.Date, profileId)
                    .ContinueWith(task =>
                    {
                        if (task.Status == TaskStatus.RanToCompletion)
                        {
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                // A null result stays null rather than becoming an empty list;
                                // otherwise the tasks are sorted by SortOrder before the two
                                // change notifications.
                                model.Tasks = task.Result?.OrderBy(t => t.SortOrder).ToList();
                                model.NotifyPropertyChanged(nameof(EventVMList.Tasks));
                                model.NotifyPropertyChanged(nameof(EventVMList.CompletedTasksInfo));
                            });
                        }
                    });
            }
        }

        private void Initialize()
        {
            // The previous and next commands take the date from the command parameter, not from
            // ListingDate, and step one day from it.
            PrevDayCommand = new Cyvimex.Command((p) => { ShowPreviousDay((DateTime)p); }, (p) => NavigEnabled);
            NextDayCommand = new Cyvimex.Command((p) => { ShowNextDay((DateTime)p); }, (p) => NavigEnabled);
            // Ignores its parameter and always uses today's date.
            CurrentDayCommand = new Cyvimex.Command((p) => { ShowCurrentDay(DateTime.Now.Date); }, (p) => NavigEnabled);
            EventClickedCommand = new Cyvimex.Command((ev) => { OnEventClickedCommand((EventVMList)ev); });
            ShowBulkCancelViewCommand = new Cyvimex.Command(((p) =>
            {
                OnShowBulkCancelView?.Invoke(new SingleProfileEventArgs<IEnumerable<ProfileEventInfoBaseVM>>() { Profile = Profile.DefaultSingleProfile, Parameter = ToProfileEventInfoBaseVM() });
            }), (p) => BulkCancelButtonEnabled);

            // Writes the backing field directly, so the ListingDate setter and its RefreshModel
            // are not triggered during setup.
            _ListingDate = DateTime.Now.Date;
            Events = null;

            // These are the labels of the range selector. Index 1 ("Day") is chosen through the
            // backing field, which also skips RefreshModel.
            EventsSelection = new List<string>
            {
                "Next",
                "Day",
                "3 Day",
                "Week",
                "Month"
            };
            _SelectedBtnIndex = 1;

            // InfoText is filled once, from the profile name at construction time.
            InfoText = String.Format(AppResources.InfoProfileCalendar, ProfileName);
            PageTitle = AppResources.Calendar;

            NotifyPropertyChanged(nameof(PrimaryMessage));
            NotifyPropertyChanged(nameof(PrimaryMessage));
            NotifyPropertyChanged(nameof(TodayMessage));

            NotifyPropertyChanged(nameof(PrimaryMsgID));
            NotifyPropertyChanged(nameof(TodayMsgID));

            // The bulk-cancel permission is checked asynchronously for the default single profile;
            // in DisplayOnly mode it is not requested at all.
            if (!Configuration.Current.DisplayOnly)
            {
                (dbService as IDBUserService).PermissionRepository
                  .HasEventPermissionAsync(Profile.DefaultSingleProfile.Id, Profile.InstitutionProfile, ProfileAdditionalPermissions.ModifyEventStatus)
                  .ContinueWith(ModifyEventStatusPermisionResult);
            }

        }

        #endregion Model

        #region Properties

        /// <summary>
        /// Empty rather than null when there is no profile.
        /// </summary>
        public string ShortName
        {
            get => Profile?.ShortName ?? string.Empty;
        }

        public string LastEventTime { get; set; }
        public string LastEvent { get; set; }

        public Guid PrimaryMsgID {get; set;}
        private MessageVM _PrimaryMessageData;
        /// <summary>
        /// The setter reads Message and ID from the value, so it expects a non-null MessageVM.
        /// </summary>
        private MessageVM PrimaryMessageData
        {
            get { return _PrimaryMessageData; }
            set
            {
                _PrimaryMessageData = value;
                PrimaryMessage = _PrimaryMessageData.Message;
                PrimaryMsgID = _PrimaryMessageData.ID;
            }
        }

        public string PrimaryMessage { get; set; }

        public Guid TodayMsgID { get; set; }
        private MessageVM _TodayMessageData;
        /// <summary>
        /// Works like PrimaryMessageData: the setter copies the text and id and expects a non-null
        /// value.
        /// </summary>
        private MessageVM TodayMessageData
        {
            get { return _TodayMessageData; }
            set
            {
                _TodayMessageData = value;
                TodayMessage = _TodayMessageData.Message;
                TodayMsgID = _TodayMessageData.ID;
            }
        }
        public string TodayMessage { get; set; }

        private ObservableCollection<EventVMList> _Events;
        /// <summary>
        /// Replacing the collection also raises EventsFiltered, because that list is derived from
        /// _Events.
        /// </summary>
        public ObservableCollection<EventVMList> Events
        {
            get
            {
                return _Events;
            }
            set
            {
                if (_Events != value)
                {
                    _Events = value;
                    NotifyPropertyChanged(nameof(Events));

                    NotifyPropertyChanged(nameof(EventsFiltered));
                }
            }
        }

        /// <summary>
        /// Rebuilt on every read. It keeps top-level rows, plus children whose parent group is
        /// expanded. For example, grouping event G with children A and B and ShowingGroup false
        /// yields only G. It is null while Events is null.
        /// </summary>
        public IList<EventVMList> EventsFiltered
        {
            get
            {
                return _Events?.Where(ev => ev.Parent == null || ev.Parent.ShowingGroup)
                    .ToList();
            }
        }

        private EventVMList _PopupEvent;
        /// <summary>
        /// Assigning the same row does nothing; OnEventClickedCommand assigns null first to get
        /// around this.
        /// </summary>
        public EventVMList PopupEvent
        {
            get
            {
                return _PopupEvent;
            }
            set
            {
                if (_PopupEvent != value)
                {
                    _PopupEvent = value;
                    NotifyPropertyChanged(nameof(PopupEvent));

                }
            }
        }

        private bool _PopupVisible;
        public bool PopupVisible
        {
            get
            {
                return _PopupVisible;
            }
            set
            {
                if (_PopupVisible != value)
                {
                    _PopupVisible = value;
                    NotifyPropertyChanged(nameof(PopupVisible));
                }
            }
        }

        private DateTime _ListingDate;
        /// <summary>
        /// Every real change runs RefreshModel before raising the notifications. The day commands
        /// change the date only through this setter.
        /// </summary>
        public DateTime ListingDate
        {
            get
            {
                return _ListingDate;
            }
            set
            {
                if (_ListingDate != value)
                {
                    _ListingDate = value;
                    RefreshModel();
                    NotifyPropertyChanged(nameof(CurrentDayText));
                    NotifyPropertyChanged(nameof(TodayBtnEnabled));
                    NotifyPropertyChanged(nameof(ListingDate));
                }
            }
        }

        private bool _NavigEnabled;
        /// <summary>
        /// Cyvimex commands cache their can-execute result, so each dependent command is told to
        /// check again. TodayBtnEnabled and BulkCancelButtonEnabled also read this flag, so they
        /// are raised here too.
        /// </summary>
        public bool NavigEnabled
        {
            get
            {
                return _NavigEnabled;
            }

            set
            {
                if (_NavigEnabled != value)
                {
                    _NavigEnabled = value;
                    NotifyPropertyChanged(nameof(TodayBtnEnabled));
                    NotifyPropertyChanged(nameof(NavigEnabled));
                    NotifyPropertyChanged(nameof(BulkCancelButtonEnabled));
                    (PrevDayCommand as Cyvimex.Command).CanActionInvalid();
                    (NextDayCommand as Cyvimex.Command).CanActionInvalid();
                    (CurrentDayCommand as Cyvimex.Command).CanActionInvalid();
                    (ShowBulkCancelViewCommand as Cyvimex.Command).CanActionInvalid();
                }
            }
        }

        private bool _PageBusy;
        /// <summary>
        /// Navigation is always the inverse of busy; setting PageBusy is how the load cycle turns
        /// day navigation off and on.
        /// </summary>
        public bool PageBusy
        {
            get
            {
                return _PageBusy;
            }

            set
            {
                if (_PageBusy != value)
                {
                    _PageBusy = value;
                    NavigEnabled = !_PageBusy;
                    NotifyPropertyChanged(nameof(PageBusy));
                }
            }
        }

        /// <summary>
        /// Shows the localized weekday name of the listed day.
        /// </summary>
        public string CurrentDayText
        {
            get
            {
                return CultureSettings.GetCultureFullDayName(_ListingDate.DayOfWeek, true);
            }
        }

        /// <summary>
        /// True only when a day other than today is shown and navigation is enabled.
        /// </summary>
        public bool TodayBtnEnabled
        {
            get => _ListingDate.Date != DateTime.Today && NavigEnabled;
        }

        public string PageTitle { get; set; }

        private int _SelectedBtnIndex;
        /// <summary>
        /// A change triggers RefreshModel, which loads the same one-day window whatever the index.
        /// </summary>
        public int SelectedBtnIndex
        {
            get
            {
                return _SelectedBtnIndex;
            }

            set
            {
                if (_SelectedBtnIndex != value)
                {
                    _SelectedBtnIndex = value;
                    NotifyPropertyChanged(nameof(SelectedBtnIndex));
                    RefreshModel();
                }
            }
        }

        public ICollection<string> EventsSelection { get; set; }

        public string InfoText { get; set; }

        private bool _HintTextVisible;
        public bool HintTextVisible
        {
            get { return _HintTextVisible; }
            set
            {
                if (_HintTextVisible != value)
                {
                    _HintTextVisible = value;
                    NotifyPropertyChanged(nameof(HintTextVisible));
                }
            }
        }

        public string HintText
        {
            get { return AppResources.ToAddEventToCalendar;}
        }

        /// <summary>
        /// Becomes true only through SetAdHocDBConnection.
        /// </summary>
        public bool IsAdHocDBConnectionAvailable { get; protected set; }

        /// <summary>
        /// Returns dbService only after SetAdHocDBConnection has set it, and null before.
        /// </summary>
        public override IDBMultiProfileService AdHocDBService
        {
            get => IsAdHocDBConnectionAvailable ? dbService : null;
        }

        /// <summary>
        /// Needs all of these: not DisplayOnly, the permission, navigation enabled, and at least
        /// one candidate. Because eventsToBulkCancel is deferred, Any() checks the rows' current
        /// statuses each time it is read.
        /// </summary>
        public bool BulkCancelButtonEnabled
        {
            get => Configuration.Current.DisplayOnly ? false : hasModifyEventStatusPermission && NavigEnabled && (eventsToBulkCancel?.Any() ?? false);
        }

        #endregion Properties

        #region Notifications

        /// <summary>
        /// Raises the event synchronously on the calling thread; the async callbacks in this class
        /// wrap their calls in main-thread invocations first.
        /// </summary>
        void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Notifications

        #region Commands

        public ICommand UpcomingCommand { get; set; }
        public ICommand PrevDayCommand { get; set; }
        public ICommand NextDayCommand { get; set; }
        public ICommand CurrentDayCommand { get; set; }
        public ICommand EventClickedCommand { get; set; }
        public ICommand MessagesCommand { get; set; }
        public ICommand ShowBulkCancelViewCommand { get; set; }
        #endregion Commands

        #region Callbacks

        /// <summary>
        /// Occurrences are requested even when the profile reload fails or returns null, so the day
        /// still loads with the profile that was already held.
        /// </summary>
        void srv_GetProfileAsyncCompleted(Task<Profile> task)
        {
            if (task.Status == TaskStatus.RanToCompletion && task.Result != null)
            {
                SetProfileModel(task.Result);
            }
            else
            {
                AggregateException error = task.Exception;
            }

            dbService.GetAllCalendarOccurrencesAsync(ListingDate.Date, ListingDate.Date.AddDays(1), true).ContinueWith(srvc_GetAllCalendarOccurrencesCompleted);
        }

        /// <summary>
        /// A faulted or cancelled check counts as no permission; only the change notification is
        /// sent to the main thread.
        /// </summary>
        private void ModifyEventStatusPermisionResult(Task<bool> task)
        {
            hasModifyEventStatusPermission = task.Status == TaskStatus.RanToCompletion && task.Result;
            MainThread.BeginInvokeOnMainThread(() =>
            {
                NotifyPropertyChanged(nameof(BulkCancelButtonEnabled));
            });
        }

        /// <summary>
        /// A null model raises nothing. Otherwise ShortName is re-raised on the main thread so the
        /// view reads the current profile name again.
        /// </summary>
        void SetProfileModel(Profile model)
        {
            if (model != null)
            {
                Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                {
                    NotifyPropertyChanged(nameof(ShortName));
                });
            }
        }

        /// <summary>
        /// Runs on a continuation thread. Building the rows and replacing Events happen inside a
        /// main-thread block, and the final block clears the busy state.
        /// </summary>
        protected virtual void srvc_GetAllCalendarOccurrencesCompleted(Task<IEnumerable<WithProfileId<EventModel>>> task)
        {
            if (task.Status == TaskStatus.RanToCompletion)
            {
                // The whole result is dropped if any event falls outside the listed day, so a
                // response for a day the user has since left never replaces the list. An event
                // passes only if it starts on ListingDate, or starts earlier and its LeaveTime is
                // on or after the start of ListingDate. For example, with 5 March listed, 4 March 22:00–5
                // March 02:00 passes, but 4 March 09:00 with no LeaveTime rejects the batch. An
                // empty result always passes. Returning here also skips the final block, so
                // PageBusy stays true until a matching result arrives.
                if(task.Result.Any(ev => ev.Item.Time.Date != ListingDate.Date && (ev.Item.Time.Date > ListingDate.Date || ev.Item.LeaveTime == null || ev.Item.LeaveTime.Value < ListingDate.Date)))
                {
                    return;
                }

                Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
            {
                // The time format follows the device's 24-hour setting, and it is used for every
                // row's TimeText.
                string timeFormat = Dependentor.DateTimeSettings.GlobalInstance.Is24HTimeFormat() ? DorveRex.Core.DateTimeFormatter.Get24hTime : DorveRex.Core.DateTimeFormatter.Get12hTimeAP;

                // Sorts by start time. At equal times, grouping events come first because false
                // sorts before true, so a group header comes before the children that
                // CalculateGrouping attaches to it.
                var orderedEvents = task.Result.OrderBy(ev => ev.Item.Time)
                .ThenBy(ev => !ev.Item.GroupingEvent);

                List<EventVMList> tmp = orderedEvents
                .Select(ev =>
                {
                    // Done is chosen in this order: Cancelled first; then an unconfirmed event
                    // still in the future is Future; then a confirmed one is Done; otherwise
                    // NotDoneWithConfirmation if confirmation is required, else NotDone. For
                    // example, at 11:00 an unconfirmed 10:00 event that requires confirmation gets
                    // NotDoneWithConfirmation. TimeText is "start-leave", "start" alone, or
                    // WholeDay. ImageSrc receives a factory that fetches the event image through
                    // the event's own profile.
                    EventVMList eVM = new EventVMList()
                        {
                            ForProfile = Profile.Select(ev.ForProfileId),
                            ID = ev.Item.EventScheduleId,
                            Title = ev.Item.IsVisit ? GuestbookTitle.Parse(ev.Item.Title) : ev.Item.Title,
                            TimeText = !ev.Item.FullDay ? ev.Item.Time.ToString(timeFormat) + (ev.Item.LeaveTime == null ? string.Empty : "-" + ev.Item.LeaveTime.Value.ToString(timeFormat)) : AppResources.WholeDay,
                            CategoryColor = ev.Item.Color != null ? Dependentor.Drawing.GlobalInstance.ColorFromUint((uint)(0xFF000000 + ev.Item.Color.GetValueOrDefault())) : null,
                            ConfirmationRequested = ev.Item.ConfirmationRequired,
                            ShowDoneMarkerAlways = Profile != null ? Profile.ShowDoneForAllEvents : true,
                            Done = ev.Item.Cancelled != null ? EventDoneStatus.Cancelled : (ev.Item.Time > DateTime.Now && ev.Item.Confirmed == null ? EventDoneStatus.Future : ev.Item.Confirmed != null ? EventDoneStatus.Done : ev.Item.ConfirmationRequired ? EventDoneStatus.NotDoneWithConfirmation : EventDoneStatus.NotDone),
                            ValidFrom = ev.Item.Time,
                            LeaveTime = ev.Item.LeaveTime,
                            IsGroupingAllowed = Profile != null ? Profile.GroupedEvents : false,
                            GroupingEvent = ev.Item.GroupingEvent,
                            ShowingGroup = false,
                            Readonly = ev.Item.Readonly,
                            EditBtnVisible = !ev.Item.IsVisit && !ev.Item.Readonly,
                            SignBtnVisible = false,
                            Description = ev.Item.Description,
                            InfoVisible = ev.Item.InfoCardId != null && Profile != null ? Profile.InfoCards : false,
                            ExtendedTimeText = CultureResources.Instance.Resources.GetDayOfWeekForRule(CultureSpecificResources.ModificationRule.AfterNounAccusativeSingular, ev.Item.Time.DayOfWeek, true) + ", " + ev.Item.Time.ToString(CultureSettings.IsIcelandic ? "d. MMMM" : "dd MMMM", CultureSettings.CurrentCulture),
                            ImageSrc = ev.Item.EventImageId != null ? ImageUtility.GlobalInstance.ImageSourceFromStream(() => (((dbService as IDBUserService).SelectProfile(ev.ForProfileId) as IDBUserService).GetEventImageDataAsync(ev.Item.EventImageId.Value).Result)) : ImageUtility.GlobalInstance.ImageSourceFromResourceFile(ev.Item.EventTypeValue == (int)EventTypes.Call ? Constants.DefaultCallEventImage : Constants.DefaultGeneralEventImage),
                            InfoCardId = ev.Item.InfoCardId,
                            Special = ev.Item.Special,
                            TasksVisible = ev.Item.HasTasks,
                            AssistingCarerId = ev.Item.CarerId ?? ev.Item.CarerPositionId,
                            Tasks = ev.Item.Tasks?.OrderBy(t => t.SortOrder).ToList(),
                            Profiles = ev.Item.Profiles,
                            Remarks = ev.Item.Remarks,
                            JournalEntryRequiredOnDone = ev.Item.JournalEntryRequiredOnDone,
                            OrganizationEvent = ev.Item.OrganizationEvent,
                            ProfileEvent = ev.Item.ProfileEvent,
                            CalendarTypeIconVisible = true,
                            SpecialAssistanceNeeded = ev.Item.SpecialAssistanceNeeded,
                            AssistanceNeeded = ev.Item.AssistanceNeeded,
                            AssignedCarers = ev.Item.CarerName ?? ev.Item.CarerPositionName
                        };
                    return eVM;


                }).ToList();

                // Runs before the candidate and timer steps, so grouping events are judged by
                // their aggregated Done status there.
                CalculateGrouping(tmp, orderedEvents.ToList());
                if(!Configuration.Current.DisplayOnly)
                {
                    // Candidates are computed only outside DisplayOnly mode; in that mode the
                    // timer is not armed either.
                    GetEventsToBulkCancel(tmp);
                    // The refresh timer is armed only when the listed day is today.
                    if (ListingDate.Date == DateTime.Now.Date)
                    {
                        // Events starting within the next 30 seconds are skipped, so a refresh
                        // fired at an event's start does not re-arm for that same event. For
                        // example, at 09:59:45 a 10:00 event is skipped and the next one is taken.
                        EventVMList nearestFutureEvent = tmp.FirstOrDefault(ev => ev.Done == EventDoneStatus.Future && ev.ValidFrom > DateTime.Now.AddSeconds(30));
                        if (nearestFutureEvent != null)
                        {
                            // Any pending timer is stopped before a new one replaces it, so at
                            // most one is live.
                            CancelRefreshTimer();

                            nearestEventTimer = new Timer();
                            // The delay is the time left until the event starts. When it fires,
                            // RefreshModel reloads the day, which updates the statuses and arms
                            // the timer for the next event.
                            nearestEventTimer.StartTimer(nearestFutureEvent.ValidFrom - DateTime.Now, () =>
                            {
                                RefreshModel();
                                return false;
                            });
                        }
                    }
                }
                    

                    // Events gets a new collection, so the Events and EventsFiltered notifications
                    // fire.
                    Events = new ObservableCollection<EventVMList>(tmp);

                // While the popup is open, it is reopened on the fresh row with the same ID, so it
                // shows the reloaded status and rebuilt commands. This relies on PopupEvent having
                // been set when the popup opened.
                if (PopupVisible)
                {
                    foreach (EventVMList ev in Events)
                    {
                        if (ev.ID == PopupEvent.ID)
                        {
                            OnEventClickedCommand(ev);
                            break;
                        }
                    }
                }
            });
            }
            else
            {
                // On failure the current list stays as it is and only an error toast is shown.
                AggregateException error = task.Exception;
                Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                {
                    UserDialogs.GlobalInstance.ErrorToast(AppResources.ServerError);
                });
            }

            // Posted after both branches. It shows the hint when there are no rows and clears
            // PageBusy, which re-enables navigation.
            Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
            {
                HintTextVisible = Events == null || !Events.Any();
                PageBusy = false;
            });
        }

        /// <summary>
        /// Candidates are editable rows that are neither done nor cancelled; a null input gives
        /// null, and BulkCancelButtonEnabled then reads it as no candidates.
        /// </summary>
        void GetEventsToBulkCancel(IEnumerable<EventVMList> events)
        {
            eventsToBulkCancel = events != null ? events.Where(e => !e.Readonly && e.Done != EventDoneStatus.Done && e.Done != EventDoneStatus.Cancelled) : null;
            NotifyPropertyChanged(nameof(BulkCancelButtonEnabled));
        }

        /// <summary>
        /// Public so that callers outside this class can stop the pending reload; the previous-day
        /// and next-day actions call it before changing the date.
        /// </summary>
        public void CancelRefreshTimer()
        {
            if (nearestEventTimer != null)
            {
                nearestEventTimer.StopTimer();
                nearestEventTimer = null;
            }
        }

        /// <summary>
        /// All later loads and saves use the new service, and AdHocDBService starts returning it.
        /// </summary>
        public void SetAdHocDBConnection(IDBMultiProfileService connection)
        {
            IsAdHocDBConnectionAvailable = true;

            dbService = connection;
        }

        /// <summary>
        /// Drops entries where both Name and ProfileName are blank, keeps the first entry for each
        /// CarerId, and maps the id to Name. An entry with only a ProfileName still maps to a blank
        /// Name, which OnEventClickedCommand treats as no carer. On failure, carerList stays the
        /// empty map set by RefreshModel.
        /// </summary>
        public void GetCarersCompleted(Task<IEnumerable<ProfileCarerModel>> task)
        {
            if (task.Status == TaskStatus.RanToCompletion && task.Result != null)
            {
                carerList = task.Result.Where(el => !string.IsNullOrWhiteSpace(el.Name) || !string.IsNullOrWhiteSpace(el.ProfileName))
                    .GroupBy(el => el.CarerId).Select(el => el.FirstOrDefault()).ToDictionary(el => el.CarerId, elk => elk.Name);
            }
        }

        /// <summary>
        /// Each candidate becomes a preselected item whose title is the time text, three spaces,
        /// then the event title, for example "09:00-10:00   Lunch".
        /// </summary>
        private IEnumerable<ProfileEventInfoBaseVM> ToProfileEventInfoBaseVM()
        {
            return eventsToBulkCancel.Select(e => new DorveRex.Core.ViewModels.HelperModels.ProfileEventInfoBaseListVM()
            {
                EventScheduleId = e.ID,
                EventDate = e.ValidFrom.Date,
                Title = e.TimeText + "   " + e.Title,
                JournalEntryRequiredOnDone = e.JournalEntryRequiredOnDone,
                Selected = true
            });
        }

        /// <summary>
        /// Walks the rows in start order. A grouping event opens a group, and later non-grouping
        /// rows starting no later than its LeaveTime become its children. Children are attached
        /// only when the profile's GroupedEvents is on.
        /// </summary>
        private void CalculateGrouping(IList<EventVMList> events, IList<WithProfileId<EventModel>> tmp)
        {
            EventVMList grEvent = null;
            bool firstEventInGroup = false;
            bool groupedEvents = Profile != null ? Profile.GroupedEvents : false;

            foreach (EventVMList ev in events)
            {
                if (ev.GroupingEvent)
                {
                    // A new grouping event ends the previous group; later rows can attach only to
                    // the most recent one.
                    grEvent = ev;
                    firstEventInGroup = false;
                    // With grouping on, the header starts as Future and gets a toggle command;
                    // with grouping off, it keeps its own status.
                    if (groupedEvents)
                    {
                        grEvent.Done = EventDoneStatus.Future;
                        grEvent.ToggleSubitems = new Cyvimex.Command((p) =>
                        {
                            // Expanding or collapsing changes what EventsFiltered returns, so the
                            // page raises Events and EventsFiltered as well as the row's own
                            // properties.
                            ev.ShowingGroup = !ev.ShowingGroup;

                            ev.NotifyPropertyChanged(nameof(EventVMList.ShowingGroup));
                            ev.NotifyPropertyChanged(nameof(EventVMList.GroupingEventOpened));
                            ev.NotifyPropertyChanged(nameof(EventVMList.GroupingEventClosed));
                            ev.NotifyPropertyChanged(nameof(EventVMList.ShowingGroup));

                            NotifyPropertyChanged(nameof(Events));
                            NotifyPropertyChanged(nameof(EventsFiltered));
                        });
                    }
                    else
                    {
                        grEvent.Done = ev.Done;
                    }
                }
                else if (groupedEvents && grEvent != null && ev.ValidFrom <= grEvent.LeaveTime)
                {
                    // Comparing with a null LeaveTime gives false, so a grouping event without a
                    // LeaveTime collects no children.
                    ev.Parent = grEvent;
                    ev.GroupedEvent = true;
                    // The first child copies its status to the header. Later children raise it by
                    // precedence: NotDoneWithConfirmation beats NotDone, and a Future child turns
                    // a Done header back to Future. For example, children Done, NotDone, Future
                    // give the header Done, then NotDone, and it stays NotDone.
                    if (!firstEventInGroup)
                    {
                        grEvent.Done = ev.Done;
                        firstEventInGroup = true;
                    }
                    else if (ev.Done == EventDoneStatus.NotDoneWithConfirmation)
                    {
                        grEvent.Done = EventDoneStatus.NotDoneWithConfirmation;
                    }
                    else if (ev.Done == EventDoneStatus.NotDone && grEvent.Done != EventDoneStatus.NotDoneWithConfirmation)
                    {
                        grEvent.Done = EventDoneStatus.NotDone;
                    }
                    else if (ev.Done == EventDoneStatus.Future && grEvent.Done == EventDoneStatus.Done)
                    {
                        grEvent.Done = EventDoneStatus.Future;
                    }
                }
            }
        }

        #endregion Callbacks

        #region UI Interaction

        /// <summary>
        /// Sets the info title before the base call; the next RefreshModel sets the title back to
        /// Calendar.
        /// </summary>
        protected override void ShowInfoScreen()
        {
            PageTitle = AppResources.CalendarInformation;
            base.ShowInfoScreen();
        }

        /// <summary>
        /// Clears the rows and the pending timer first, then steps from the given date, with the
        /// kind reset to Unspecified. The ListingDate setter then reloads the day.
        /// </summary>
        void ShowPreviousDay(DateTime currentDate)
        {
            Events = new ObservableCollection<EventVMList>();
            CancelRefreshTimer();
            ListingDate = new DateTime(currentDate.AddDays(-1).Ticks, DateTimeKind.Unspecified);
        }

        void ShowNextDay(DateTime currentDate)
        {
            Events = new ObservableCollection<EventVMList>();
            CancelRefreshTimer();
            ListingDate = new DateTime(currentDate.AddDays(1).Ticks, DateTimeKind.Unspecified);
        }

        /// <summary>
        /// Sets the listed day to today with the kind reset to Unspecified; if that changes
        /// ListingDate, its setter reloads the day.
        /// </summary>
        void ShowCurrentDay(DateTime currentDate)
        {
            Events = new ObservableCollection<EventVMList>();
            ListingDate = new DateTime(currentDate.Ticks, DateTimeKind.Unspecified);
        }

        /// <summary>
        /// An event without tasks goes straight to confirmation. With tasks, every task must be
        /// checked or done, and the tasks are fetched first if none are cached. A failed fetch or a
        /// null result ends the action with no message.
        /// </summary>
        void DoneEvent(EventVMList eventModel)
        {
            if(!eventModel.TasksVisible)
            {
                EventStatuses status = EventStatuses.Done;
                ConfirmWithComment(eventModel, status, (comment) =>
                { UpdateEventInfo(eventModel, status, comment); });
                return;
            }

            if(eventModel.Tasks != null)
            {
                DoneEventIfAllTasksDoneOrChecked(eventModel);
            }
            else
            {
                (dbService as IDBUserService)
                    .GetEventInfoTasksAsync(eventModel.ID, eventModel.ValidFrom.Date, eventModel.ForProfile.Id)
                    .ContinueWith(task =>
                    {
                        if (task.Status == TaskStatus.RanToCompletion)
                        {
                            Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                            {
                                List<EventInfoTaskContract> tasks = task.Result != null ? task.Result.ToList() : null;
                                eventModel.Tasks = tasks != null ? tasks.OrderBy(t => t.SortOrder).ToList() : null;
                                if (eventModel.Tasks != null)
                                {
                                    DoneEventIfAllTasksDoneOrChecked(eventModel);
                                }
                            });
                        }
                    });
            }
        }

        /// <summary>
        /// All() is true for an empty list, so an event with zero tasks is confirmed as done.
        /// </summary>
        void DoneEventIfAllTasksDoneOrChecked(EventVMList eventModel)
        {
            bool allTasksDoneOrChecked = eventModel.Tasks.All(x => x.Checked || x.Done);
            if (allTasksDoneOrChecked)
            {
                EventStatuses status = EventStatuses.Done;
                ConfirmWithComment(eventModel, status, (comment) =>
                { UpdateEventInfo(eventModel, status, comment); });

            }
            else
            {
                ShowThereAreIncompleteTasksAlert?.Invoke(this, null);
            }
        }

        /// <summary>
        /// Also used by ActivateEventCommand, so activating and marking not done send the same
        /// status.
        /// </summary>
        void NotDoneEvent(EventVMList eventModel)
        {
            EventStatuses status = EventStatuses.NotDone;
            ConfirmWithComment(eventModel, status, (comment) =>
            { UpdateEventInfo(eventModel, status, comment); });
        }

        /// <summary>
        /// Sends the Cancelled status through the same comment check as the other status changes.
        /// </summary>
        void CancelledEvent(EventVMList eventModel)
        {
            EventStatuses status = EventStatuses.Cancelled;
            ConfirmWithComment(eventModel, status, (comment) =>
            { UpdateEventInfo(eventModel, status, comment); });
        }

        /// <summary>
        /// eventInfoHelper decides whether a journal comment is needed, from the start time, the
        /// target status and the event's flags. If the prompt is cancelled, nothing happens; if the
        /// text is blank, an alert is shown and the change is dropped. After a prompt, the action
        /// runs on a continuation thread, and UpdateEventInfo posts its UI work to the main thread
        /// itself.
        /// </summary>
        private void ConfirmWithComment(EventVMList eventModel, EventStatuses status, Action<string> actionToConfirm)
        {
            if (eventInfoHelper.IsJournalEntryRequired(eventModel.ValidFrom, status == EventStatuses.Done, status == EventStatuses.Cancelled, eventModel.JournalEntryRequiredOnDone, eventModel.OrganizationEvent))
            {

                UserDialogs.GlobalInstance.PromptDefaultAsync(AppResources.PleaseProvideReasonForThisChange, null, AppResources.Ok, AppResources.Cancel).ContinueWith(r =>
                {
                    IPromptResult res = r.Result;
                    if (res.Ok)
                    {
                        if (string.IsNullOrWhiteSpace(res.Text))
                        {
                            UserDialogs.GlobalInstance.AlertAsync(AppResources.CannotSaveMissingJournalEntry, AppResources.Calendar);
                        }
                        else
                        {
                            actionToConfirm(res.Text);
                        }
                    }
                });
            }
            else
            {
                actionToConfirm(null);
            }
        }

        /// <summary>
        /// Each command re-checks can-execute so the popup buttons match the new status.
        /// </summary>
        void InvalidateEventCommands(EventVMList eventModel)
        {
            (eventModel.DoneCommand as Cyvimex.Command)?.CanActionInvalid();
            (eventModel.NotDoneCommand as Cyvimex.Command)?.CanActionInvalid();
            (eventModel.CancelEventCommand as Cyvimex.Command)?.CanActionInvalid();
            (eventModel.ActivateEventCommand as Cyvimex.Command)?.CanActionInvalid();
            (eventModel.TasksCommand as Cyvimex.Command)?.CanActionInvalid();
        }

        /// <summary>
        /// Shows a loading indicator and disables navigation while saving. The task list is sent
        /// only for Done; on completion, the indicator, navigation and popup are reset on the main
        /// thread whether the save worked or not.
        /// </summary>
        void UpdateEventInfo(EventVMList eventVM, EventStatuses status, string comment)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                UserDialogs.GlobalInstance.ShowLoading();
                NavigEnabled = false;
            });

            ProfleEventInfoSetter.SetProfileEventStatus((dbService as IDBUserService).SelectProfile(eventVM.ForProfile.Id), eventInfoHelper, eventVM.ID, eventVM.ValidFrom.Date, status, comment,
                eventVM.JournalEntryRequiredOnDone, status == EventStatuses.Done ? eventVM.Tasks : null)
           .ContinueWith(task =>
           {
               Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
               {
                   UserDialogs.GlobalInstance.HideLoading();
                   NavigEnabled = true;
                   if (task.Status == TaskStatus.RanToCompletion)
                   {
                       // Looks up the row by id and date in the current visible list, because a
                       // reload may have replaced the passed row; the passed row is used if none
                       // is found.
                       EventVMList currentEvent = EventsFiltered?.FirstOrDefault(x => x.ID == eventVM.ID && x.ValidFrom.Date == eventVM.ValidFrom.Date) ?? eventVM;
                       currentEvent.SetDoneStatus(status);
                       InvalidateEventCommands(currentEvent);
                       if(!Configuration.Current.DisplayOnly)
                        {
                            // Candidates are recomputed from EventsFiltered, so children of
                            // collapsed groups are left out of the candidates until the next
                            // reload.
                            GetEventsToBulkCancel(EventsFiltered);
                        }
                   }
                   else
                   {
                       AggregateException error = task.Exception;
                       // A missing-journal failure is recognized by comparing each inner
                       // exception's message with the resource text; any other failure shows the
                       // generic server error.
                       string toastText = error?.InnerExceptions?.Any(x => x.Message == AppResources.CannotSaveMissingJournalEntry) == true ? AppResources.CannotSaveMissingJournalEntry : AppResources.ServerError;
                       UserDialogs.GlobalInstance.ErrorToast(toastText);

                   }
                   PopupVisible = false;
               });
           });
        }

        #endregion UI Interaction

       
    }
}
