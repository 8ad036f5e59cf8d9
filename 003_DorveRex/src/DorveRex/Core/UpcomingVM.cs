/*
 * Loads a range of organisation events from the server into allEvents, then rebuilds the grouped
 * Events list from that list whenever a load finishes or the filters change. Initialize fills the
 * filter options from the user's profiles before the first load. RefreshModel and
 * LoadEarlierCommand reload without waiting. Each load reaches back at least to yesterday so
 * MissedEvents has data, but ApplyFilters shows only days from firstDay on. Tapping an event
 * attaches its popup commands, and every status change goes out through onChangeEventStatus for
 * the page that records it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Cyvimex;
using Cyvimex.Core;
using DorveRex.Core.HelperModels;
using DorveRex.Core.LocalModel;
using static DorveRex.Core.Dependentor;

namespace DorveRex.Core
{
    /// <summary>
    /// The organisation's events from the day shown first (today, or earlier days asked for with
    /// LoadEarlierCommand) for a week ahead, grouped by day and narrowed by the filters. Events of
    /// the last 24 hours still waiting to be done are listed as missed. A tapped event opens in a
    /// popup with its status commands.
    /// </summary>
    public class UpcomingVM : INotifyPropertyChanged
    {
        /// <summary>
        /// The last day loaded is today plus this many days, whatever firstDay is, so
        /// LoadEarlierCommand only widens the range backwards.
        /// </summary>
        static readonly int DaysAhead = 7;
        /// <summary>
        /// The permission name handed to FiltersVM.Initialize along with the profile options.
        /// </summary>
        static readonly string CalendarViewPermission = "View_Calendar";

        public event EventHandler ToolbarMoreSelected;
        public event EventHandler<EventFiltersVM> onShowFilters;
        public event EventHandler OnFilterApplied;
        public event EventHandler<OrganizationEventVMList> onChangeEventStatus;
        public event EventHandler<EventVMList> OnEventTaskSelected;
        public event EventHandler ShowConnectToInternetAlert;
        public event EventHandler ShowThereAreIncompleteTasksAlert;
        public event EventHandler<SingleProfileEventArgs<EventVM>> ShowEventDetails;
        public event EventHandler<WithProfileId<Guid>> ShowInfoCard;

        private readonly IDBUserService dbService;
        /// <summary>
        /// The earliest day shown. It starts at today and moves back one day per
        /// LoadEarlierCommand. It is kept across reloads, so a refresh keeps the earlier days.
        /// </summary>
        private DateTime firstDay = DateTime.Today;
        /// <summary>
        /// Every loaded event not hidden from the calendar, ordered by time. Each successful load
        /// replaces the whole list on the main thread, and ApplyFilters and MissedEvents read from
        /// it.
        /// </summary>
        private List<OrganizationEventVMList> allEvents = new List<OrganizationEventVMList>();

        public UpcomingVM(IDBUserService dbService)
        {
            this.dbService = dbService;
            FiltersVM = new EventFiltersVM();
            // A filter change re-runs ApplyFilters on the events already loaded and does not fetch
            // from the server again.
            FiltersVM.OnFiltersChanged += changed =>
            {
                NotifyPropertyChanged(nameof(FilterSelected));
                // A pick on an option page (tag, carer, profile, location) closes that page; clearing the filters closes nothing.
                if (changed.AssistingUserFilter || changed.ProfileNameFilter || changed.LocationFilter || (changed as EventFilterChangedType)?.TagFilter == true)
                    OnFilterApplied?.Invoke(this, EventArgs.Empty);
                ApplyFilters();
            };

            MoreToolbarCommand = new Command(p => ToolbarMoreSelected?.Invoke(this, EventArgs.Empty));
            ShowFiltersCommand = new Command(p => onShowFilters?.Invoke(this, FiltersVM));
            LoadEarlierCommand = new Command(p =>
            {
                // Each press adds the day before the current first day, so firstDay goes from
                // today to yesterday, then to the day before; the end of the range stays at today
                // plus DaysAhead.
                firstDay = firstDay.AddDays(-1);
                RefreshModel();
            });
            EventClickedCommand = new Command(p =>
            {
                // A parameter of any other type is ignored.
                if (p is OrganizationEventVMList ev)
                    ShowEventPopup(ev);
            });
        }

        public IDBUserService DbService => dbService;
        public EventFiltersVM FiltersVM { get; }

        public ICommand CancelCommand { get; set; }
        public ICommand ClearFiltersCommand { get; set; }
        public ICommand MoreToolbarCommand { get; }
        public ICommand ShowFiltersCommand { get; }
        public ICommand LoadEarlierCommand { get; }
        public ICommand EventClickedCommand { get; }

        public bool ClearFilterButtonVisible { get; set; } = true;
        public bool ShowFilterButtonVisible { get; set; } = true;
        public bool FilterSelected => FiltersVM.FilterSelected;

        public ObservableCollection<UpcomingEventGrouping<DateTime, OrganizationEventVMList>> Events { get; private set; }

        /// <summary>
        /// Events of the last 24 hours that are past and not done yet.
        /// </summary>
        public IEnumerable<OrganizationEventVMList> MissedEvents => allEvents
            .Where(e => e.ValidFrom < DateTime.Now && e.ValidFrom >= DateTime.Now.AddDays(-1) && (e.Done == EventDoneStatus.NotDone || e.Done == EventDoneStatus.NotDoneWithConfirmation))
            .ToList();

        /// <summary>
        /// The first day group from today on, or null when no such group passes the filters;
        /// ApplyFilters sets it for the view to scroll to.
        /// </summary>
        public object ScrollToGroup { get; private set; }

        OrganizationEventVMList _PopupEvent;
        /// <summary>
        /// The event the popup shows; ShowEventPopup sets it before EventPopupVisible becomes true.
        /// </summary>
        public OrganizationEventVMList PopupEvent
        {
            get => _PopupEvent;
            private set { _PopupEvent = value; NotifyPropertyChanged(); }
        }

        bool _EventPopupVisible;
        public bool EventPopupVisible
        {
            get => _EventPopupVisible;
            private set { _EventPopupVisible = value; NotifyPropertyChanged(); }
        }

        public void CloseEventPopup()
        {
            // This only hides the popup; PopupEvent keeps the last event.
            EventPopupVisible = false;
        }

        public async Task Initialize()
        {
            // The filter options must be ready before the first load, because LoadEvents ends in
            // ApplyFilters, which asks FiltersVM for its query and selections.
            var profiles = await dbService.GetProfilesAsync();
            await FiltersVM.Initialize(dbService, null, EventFilterType.All, CalendarViewPermission,
                profiles.Select(p => new ProfileInfoVM(p.Id, p.ShortName, null)).ToList());
            await LoadEvents();
        }

        public void RefreshModel()
        {
            // The task is not awaited; LoadEvents catches and shows errors from the fetch itself.
            _ = LoadEvents();
        }

        async Task LoadEvents()
        {
            // Without a connection the current list stays as it is and only the alert is raised.
            if (!NetworkControl.GlobalInstance.Connected())
            {
                ShowConnectToInternetAlert?.Invoke(this, EventArgs.Empty);
                return;
            }
            try
            {
                // The range starts no later than yesterday so the 24-hour missed list always has
                // data. With firstDay at today it starts yesterday; after two LoadEarlier presses
                // it starts two days back.
                var from = firstDay < DateTime.Today.AddDays(-1) ? firstDay : DateTime.Today.AddDays(-1);
                var events = await dbService.GetOrganizationEvents(from, DateTime.Today.AddDays(DaysAhead), true, true, true);
                // allEvents, Events and their notifications change only on the main thread, where
                // the bound views read them.
                Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                {
                    // Sorting by time here makes the day groups in ApplyFilters come out in date
                    // order, since GroupBy keeps the order in which keys first appear.
                    allEvents = events.Where(e => !e.HideOnCalendar).OrderBy(e => e.Time).Select(CreateEventVM).ToList();
                    ApplyFilters();
                    // MissedEvents is recomputed on every read from the unfiltered allEvents, so
                    // filters never narrow it; this notification makes the view read it again
                    // after a load.
                    NotifyPropertyChanged(nameof(MissedEvents));
                });
            }
            catch (Exception e)
            {
                Log("UpcomingVM: " + e.Message, true);
                // The toast shows the innermost exception's message, while the log above keeps the
                // outer one.
                Platform.GlobalInstance.BeginInvokeOnMainThread(() => UserDialogs.GlobalInstance.ErrorToast(e.GetBaseException().Message));
            }
        }

        OrganizationEventVMList CreateEventVM(EventModel ev)
        {
            // Times follow the device setting; in 24-hour format an event from 09:00 to 10:30
            // reads "09:00-10:30". A whole-day event shows AppResources.WholeDay instead.
            var timeFormat = DateTimeSettings.GlobalInstance.Is24HTimeFormat() ? DateTimeFormatter.Get24hTime : DateTimeFormatter.Get12hTimeAP;
            // The stored category colour has 0xFF000000 added before conversion, which fills the
            // top byte of the uint. AssistingCarerId falls back to the carer position, so the
            // carer filter matches either one.
            var vm = new OrganizationEventVMList
            {
                ID = ev.EventScheduleId,
                Title = ev.Title,
                Description = ev.Description,
                TimeText = ev.FullDay ? AppResources.WholeDay : ev.Time.ToString(timeFormat) + (ev.LeaveTime == null ? string.Empty : "-" + ev.LeaveTime.Value.ToString(timeFormat)),
                ExtendedTimeText = ev.Time.ToString("dddd d MMMM", CultureSettings.CurrentCulture),
                CategoryColor = ev.Color != null ? Drawing.GlobalInstance.ColorFromUint((uint)(0xFF000000 + ev.Color.Value)) : null,
                ValidFrom = ev.Time,
                LeaveTime = ev.LeaveTime,
                ConfirmationRequested = ev.ConfirmationRequired,
                ShowDoneMarkerAlways = true,
                Readonly = ev.Readonly,
                EditBtnVisible = !ev.IsVisit && !ev.Readonly,
                InfoCardId = ev.InfoCardId,
                InfoVisible = ev.InfoCardId != null,
                Special = ev.Special,
                TasksVisible = ev.HasTasks,
                Tasks = ev.Tasks?.OrderBy(t => t.SortOrder).ToList(),
                Profiles = ev.Profiles,
                Remarks = ev.Remarks,
                JournalEntryRequiredOnDone = ev.JournalEntryRequiredOnDone,
                OrganizationEvent = ev.OrganizationEvent,
                ProfileEvent = ev.ProfileEvent,
                EventType = ev.EventType,
                AssistingCarerId = ev.CarerId ?? ev.CarerPositionId,
                AssistanceNeeded = ev.AssistanceNeeded,
                SpecialAssistanceNeeded = ev.SpecialAssistanceNeeded,
                SpecialAssistanceText = ev.SpecialAssistanceNeeded ? AppResources.SpecialAssistanceNeededFor + " " + string.Join(", ", ev.Profiles?.Select(p => p.Name) ?? Enumerable.Empty<string>()) : null,
                AssignedCarers = ev.CarerName ?? ev.CarerPositionName ?? (ev.AssistanceNeeded ? AppResources.AssistanceNeededWithThisEvent : null),
                ImageSrc = ImageUtility.GlobalInstance.ImageSourceFromResourceFile(ev.EventType == JaltaLin.Contracts.EventTypes.Call ? Constants.DefaultCallEventImage : Constants.DefaultGeneralEventImage)
            };
            // Cancelled wins over confirmed, so an event with both stamps shows as cancelled; an
            // event with neither is not done.
            vm.SetDoneStatus(ev.Cancelled != null ? JaltaLin.Contracts.EventStatuses.Cancelled : ev.Confirmed != null ? JaltaLin.Contracts.EventStatuses.Done : JaltaLin.Contracts.EventStatuses.NotDone);
            return vm;
        }

        /// <summary>
        /// Groups the events that pass the filters by day; the list scrolls to today.
        /// </summary>
        void ApplyFilters()
        {
            // The query is used only while a location filter is selected.
            FiltersVM.UpdateFilterQuery(out var query);
            var tag = FiltersVM.SelectedTagFilter;
            var carer = FiltersVM.SelectedAssistingUserFilter;
            // Events before firstDay are left out, such as yesterday's events loaded only for the
            // missed list. A null tag or carer filter, an empty tag id or the all-option carer id
            // lets every event through. An event with no tags fails a real tag filter.
            var shown = allEvents.Where(e => e.ValidFrom.Date >= firstDay)
                .Where(e => FiltersVM.SelectedLocationFilter == null || query(e))
                .Where(e => tag == null || tag.Id == Guid.Empty || (e.Tags?.Contains(tag.Id) ?? false))
                .Where(e => carer == null || carer.Id == BaseFiltersVM.FilterAllIdOption || e.AssistingCarerId == carer.Id);

            // The whole collection is replaced rather than edited, so the view learns of the
            // change only from the Events notification below. Group headings read Today, Tomorrow,
            // or the weekday and date in the current culture.
            Events = new ObservableCollection<UpcomingEventGrouping<DateTime, OrganizationEventVMList>>(shown
                .GroupBy(e => e.ValidFrom.Date)
                .Select(g => new UpcomingEventGrouping<DateTime, OrganizationEventVMList>(g.Key, g)
                {
                    GroupDate = g.Key == DateTime.Today ? AppResources.Today : g.Key == DateTime.Today.AddDays(1) ? AppResources.Tomorrow : g.Key.ToString("dddd d MMMM", CultureSettings.CurrentCulture),
                    StartTime = g.Key,
                    EndTime = g.Key.AddDays(1),
                    Loaded = true,
                    Enabled = true
                }));
            NotifyPropertyChanged(nameof(Events));
            // With earlier days loaded, the list still opens at today.
            ScrollToGroup = Events.FirstOrDefault(g => g.Key >= DateTime.Today);
            NotifyPropertyChanged(nameof(ScrollToGroup));
        }

        void ShowEventPopup(OrganizationEventVMList ev)
        {
            // A task counts as incomplete when it is neither Done nor Checked; an event without
            // tasks never blocks Done.
            Func<bool> incompleteTasks = () => ev.Tasks != null && ev.Tasks.Any(t => !t.Done && !t.Checked);
            // The commands are rebuilt on each opening and replace any set on this event earlier;
            // they capture ev, so they act on the event shown.
            ev.CloseCommand = new Command(p => CloseEventPopup());
            ev.DoneCommand = new Command(p =>
            {
                if (incompleteTasks())
                    ShowThereAreIncompleteTasksAlert?.Invoke(this, EventArgs.Empty);
                else
                    ChangeStatus(ev);
            }, p => ev.CanMarkAsDone);
            // Done, not done, cancel and activate all lead to the same status page; their
            // can-execute checks decide which buttons are enabled.
            ev.NotDoneCommand = new Command(p => ChangeStatus(ev), p => ev.CanMarkAsNotDone);
            ev.CancelEventCommand = new Command(p => ChangeStatus(ev), p => ev.CanCancel);
            ev.ActivateEventCommand = new Command(p => ChangeStatus(ev), p => ev.CanActivate);
            ev.TasksCommand = new Command(p => OnEventTaskSelected?.Invoke(this, ev));
            ev.InfoCardCommand = new Command(p =>
            {
                // The info card opens for the event's first profile; with no profiles nothing
                // happens, even though the command is enabled.
                var profileId = ev.Profiles?.FirstOrDefault()?.Id;
                if (ev.InfoCardId != null && profileId != null)
                    ShowInfoCard?.Invoke(this, new WithProfileId<Guid> { Item = ev.InfoCardId.Value, ForProfileId = profileId.Value });
            }, p => ev.InfoCardId != null);
            ev.EditCommand = new Command(p =>
            {
                // The popup is closed before the details page is asked for.
                CloseEventPopup();
                ShowEventDetails?.Invoke(this, new SingleProfileEventArgs<EventVM> { Parameter = ev });
            });
            // PopupEvent is set before the popup becomes visible, so the popup never shows the
            // previous event.
            PopupEvent = ev;
            EventPopupVisible = true;
        }

        /// <summary>
        /// The status page records the change (for each profile of the event) and its journal
        /// entry.
        /// </summary>
        void ChangeStatus(OrganizationEventVMList ev)
        {
            // When offline, the popup stays open and nothing changes.
            if (!NetworkControl.GlobalInstance.Connected())
            {
                ShowConnectToInternetAlert?.Invoke(this, EventArgs.Empty);
                return;
            }
            CloseEventPopup();
            // One row a profile, as the web API reports it, with the user's permission checked as the calendar's popup does.
            ev.ProfilesEventStatus = ev.ProfilesEventStatus ?? ev.Profiles.Select(p => new ProfileEventStatusVM
            {
                Id = p.Id, Name = p.Name, Confirmed = p.Confirmed, Cancelled = p.Cancelled,
                UserModifiedProfileDoneStatus = p.Confirmed, UserModifiedProfileCancelledStatus = p.Cancelled,
                HasModifyEventStatusPermission = dbService.PermissionRepository.HasEventPermission(p.Id, ev.OrganizationEvent, JaltaLin.Contracts.ProfileAdditionalPermissions.ModifyEventStatus)
            }).ToList();
            // The handler gets ev with its profile rows built only on the first status change of
            // this event object. Later changes reuse those rows, along with whatever the user
            // changed in them. Both user-modified flags start at the profile's stored Confirmed
            // and Cancelled values.
            onChangeEventStatus?.Invoke(this, ev);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the property name when this is called from a setter such as
        /// PopupEvent's.
        /// </summary>
        public void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
