/*
 * View model for a scrollable weekly calendar screen that shows one week of events and the screen
 * messages for one selected day. The constructor picks the starting week and selected day. The
 * week commands move EventsStartDate and call UpdateView, which either reselects a day from the
 * already loaded CalendarEvents or requests the week's occurrences from dbService. When that
 * request completes on the main thread, CalendarEvents is rebuilt and DaySelected runs, which
 * filters the day's events and requests its screen messages. NavigationEnabled is cleared when a
 * command starts and set again when its work ends, so it gates all commands and the day-label
 * taps.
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
using DorveRex.Core.LocalModel;
using JaltaLin.Contracts;
using Newtonsoft.Json;

namespace DorveRex.Core
{
    public class WeeklyProfileScrollableVM : ProfileVM, INotifyPropertyChanged
    {
        public event EventHandler<EventArgs> CloseView;

        /// <summary>
        /// Holds the events for the whole loaded week; DaySelected filters the visible Events out
        /// of this list.
        /// </summary>
        private IList<EventVM> _CalendarEvents = new List<EventVM>();

        /// <summary>
        /// Starts at 08:00 and is exposed for binding; nothing in this class changes it.
        /// </summary>
        private TimeSpan _FirstVisibleHour = new TimeSpan(8, 0, 0);

        /// <summary>
        /// Default row height exposed for binding; this class never changes it.
        /// </summary>
        private int _RowHeight = 55;

        /// <summary>
        /// Chooses in UpdateTime whether the base time handling runs or only the clock and date
        /// refresh; the constructor argument overrides this field.
        /// </summary>
        private bool runningAsMainDisplayView = false;

        /// <summary>
        /// True only when the last DaySelected call came from a day-label tap; the occurrences
        /// completion handler uses it to keep a user-picked day after a reload.
        /// </summary>
        private bool userDaySelected = false;

        /// <summary>
        /// Backing flag for NavigationEnabled; every command's CanExecute reads it and day-label
        /// taps check it.
        /// </summary>
        private bool _NavigationEnabled;

        public static readonly int FIRST_COLUMN_INDEX = 1;
        public static readonly int FIRST_ROW_INDEX = 0;
        
        /// <summary>
        /// Backing flag for TodayCmdEnabled; it is kept equal to "selected day is not today" after
        /// each selection.
        /// </summary>
        private bool _TodayCmdEnabled;

        /// <summary>
        /// Updated at most once a minute by UpdateTime while the view is active.
        /// </summary>
        private DateTime _CurrentDate = DateTime.Today;

        public WeeklyProfileScrollableVM(
            IDBMultiProfileService dbService,
            Action<Action> uiThreadRunner,
            ITimer timer,
            DateTime startDate, bool runningAsMainDisplayView = true,
            ProfileScreenModulesBarVM modulesBar = null
            )
            : base(dbService, uiThreadRunner, timer)
        {
            // The constructor argument defaults to true, so the field's own false default only
            // matters if a caller passes false.
            this.runningAsMainDisplayView = runningAsMainDisplayView;
            _NavigationEnabled = true;
            TimeMarkerVisible = true;


            // Without a modules bar, ModulesBarSettings keeps whatever commands it already has.
            if (modulesBar != null)
            {
                ModulesBarSettings.AVStreamCmd = modulesBar.AVStreamCmd;
                ModulesBarSettings.ModuleVideoCallCmd = modulesBar.ModuleVideoCallCmd;
                ModulesBarSettings.GuestBookCmd = modulesBar.GuestBookCmd;
                ModulesBarSettings.GamesCmd = modulesBar.GamesCmd;
                ModulesBarSettings.CommLogCmd = modulesBar.CommLogCmd;
                ModulesBarSettings.MenuCmd = modulesBar.MenuCmd;
                ModulesBarSettings.PhotoGalleryCmd = modulesBar.PhotoGalleryCmd;
                ModulesBarSettings.InfoCardsCmd = modulesBar.InfoCardsCmd;
                ModulesBarSettings.WeatherCmd = modulesBar.WeatherCmd;
            }

            // Disables navigation, moves the week forward by DAYS_IN_WEEK days and lets UpdateView
            // re-enable navigation once the new week is shown; PrevWeekCmd mirrors this backwards.
            NextWeekCmd = new Command(
                (s) =>
                {
                    NavigationEnabled = false;
                    EventsStartDate = EventsStartDate.AddDays(DAYS_IN_WEEK).Date;
                    UpdateView();
                },
            (s) => NavigationEnabled);

            PrevWeekCmd = new Command(
                (s) =>
                {
                    NavigationEnabled = false;
                    EventsStartDate = EventsStartDate.AddDays(-DAYS_IN_WEEK).Date;
                    UpdateView();
                },
                (s) => NavigationEnabled);

            // Does nothing when today is already selected, so navigation is only disabled when
            // BackToCurrentDay will run and re-enable it.
            BackTodayCmd = new Command(
            (s) =>
            {
                if (SelectedDay.Date != DateTime.Today)
                {
                    NavigationEnabled = false;
                    BackToCurrentDay();
                }
            },
            (s) => NavigationEnabled && TodayCmdEnabled);

            // Navigation is disabled only when a handler is attached, and nothing here re-enables
            // it, so the view is expected to close.
            CloseCmd = new Command(
            (p) =>
            {
                if (CloseView != null)
                {
                    NavigationEnabled = false;
                    CloseView(this, EventArgs.Empty);
                }
            },
            (p) => NavigationEnabled);

            // If today falls outside the DAYS_IN_WEEK days starting at startDate, the week starts
            // exactly at startDate and startDate is selected. Otherwise today is selected and the
            // week starts at the first date of startDate's week. For example, with startDate on
            // day 1 and today on day 4, today is inside the range, so today becomes the selected
            // day.
            if (DateTime.Now.Date < startDate.Date || DateTime.Now.Date > startDate.Date.AddDays(DAYS_IN_WEEK - 1))
            {
                 SelectedDay = startDate;
                 EventsStartDate = startDate.Date;
            }
            else
            {
                SelectedDay = DateTime.Now;
                EventsStartDate = ProfileVM.GetFirstDateOfWeek(startDate.Date);
            }

            // Messages cover one day, while events cover the half-open range from EventsStartDate
            // to EventsStartDate plus DAYS_IN_WEEK.
            MessagesStartDate = SelectedDay.Date;
            EventsEndDate = EventsStartDate.AddDays(DAYS_IN_WEEK).Date;
            MessagesEndDate = MessagesStartDate.AddDays(1).Date;
            // EventsEndDate is exclusive, so subtracting one minute makes the label show the last
            // day of the week instead of the day after it.
            DateRangeText = EventsStartDate.ToString(CultureSettings.IsIcelandic ? "d. MMM" : "dd MMM",
                CultureSettings.CurrentCulture) + " - " + EventsEndDate.AddMinutes(-1).ToString(
                        CultureSettings.IsIcelandic ? "d. MMM yyyy" : "dd MMM yyyy", CultureSettings.CurrentCulture);

            Status = AppResourcesDisplay.Loading;

            // The labels are built from EventsStartDate, so this call must come after
            // EventsStartDate is set.
            updateWeekDayLabels();
        }

        public IList<EventVM> CalendarEvents
        {
            get
            {
                return _CalendarEvents;
            }

            set
            {
                if (_CalendarEvents != value)
                {
                    _CalendarEvents = value;
                    OnPropertyChanged("CalendarEvents");
                }
            }
        }

        public TimeSpan FirstVisibleHour
        {
            get
            {
                return _FirstVisibleHour;
            }

            set
            {
                if (_FirstVisibleHour != value)
                {
                    _FirstVisibleHour = value;
                    OnPropertyChanged("FirstVisibleHour");
                }
            }
        }

        public int RowHeight
        {
            get
            {
                return _RowHeight;
            }

            set
            {
                if (_RowHeight != value)
                {
                    _RowHeight = value;
                    OnPropertyChanged("RowHeight");
                }
            }
        }

        public IList<WeekDayLabelVM> WeekDayLabels
        {
            get;
            set;
        }

        public override string DateText
        {
            get
            {
                return DateTime.Today.ToString(CultureSettings.IsIcelandic ? "d. MMM yyyy" : "dd MMM yyyy", CultureSettings.CurrentCulture);
            }
        }

        /// <summary>
        /// Only this class can change it; the setter tells each command to re-query CanExecute.
        /// </summary>
        public bool NavigationEnabled
        {
            get
            {
                return _NavigationEnabled;
            }

            private set
            {
                if (_NavigationEnabled != value)
                {
                    // These commands' CanExecute depends on this flag, so they are told to re-query
                    // it.
                    _NavigationEnabled = value;

                    ((Command)BackTodayCmd).CanActionInvalid();
                    ((Command)CloseCmd).CanActionInvalid();
                    ((Command)NextWeekCmd).CanActionInvalid();
                    ((Command)PrevWeekCmd).CanActionInvalid();

                    OnPropertyChanged("NavigationEnabled");
                }
            }
        }

        /// <summary>
        /// Drives BackTodayCmd's CanExecute together with NavigationEnabled.
        /// </summary>
        public bool TodayCmdEnabled
        {
            get
            {
                return _TodayCmdEnabled;
            }

            private set
            {
                if (_TodayCmdEnabled != value)
                {
                    _TodayCmdEnabled = value;

                    ((Command)BackTodayCmd).CanActionInvalid();

                    OnPropertyChanged("TodayCmdEnabled");
                }
            }
        }

        public DateTime CurrentDate
        {
            get
            {
                return _CurrentDate;
            }

            set
            {
                if (_CurrentDate != value)
                {
                    _CurrentDate = value;

                    OnPropertyChanged("CurrentDate");
                }
            }
        }

        public bool TimeMarkerVisible
        {
            get;
            set;
        }

        public ICommand NextWeekCmd
        {
            get;
            set;
        }

        public ICommand PrevWeekCmd
        {
            get;
            set;
        }

        public ICommand ScrollUpCmd
        {
            get;
            set;
        }

        public ICommand ScrollDownCmd
        {
            get;
            set;
        }

        public ICommand CloseCmd
        {
            get;
            set;
        }

        /// <summary>
        /// Jumps to the week that contains today. UpdateView then selects today, either directly or
        /// after reloading that week's occurrences.
        /// </summary>
        protected override void BackToCurrentDay()
        {
            //If user has been navigating we go back to its first date (to date) for the week
            EventsStartDate = ProfileVM.GetFirstDateOfWeek(DateTime.Now.Date);
            
            UpdateView();
        }

        /// <summary>
        /// Selects a day from the loaded week. Events are matched by weekday, not by full date,
        /// which relies on CalendarEvents holding only the DAYS_IN_WEEK consecutive days of the
        /// shown week.
        /// </summary>
        private void DaySelected(DateTime day, bool userAction = false)
        {
            userDaySelected = userAction;

            SelectedDay = day;

            OnPropertyChanged("SelectedDay");

            Events = new ObservableCollection<EventVM>(
               from ev in CalendarEvents where SelectedDay.DayOfWeek == ev.StartTime.DayOfWeek select ev);

            // The empty-day label appears only when there are no events and the profile asks for
            // it; a null ProfileModel hides it.
            EventsLabelVisibility = Events.Count == 0 ? ProfileModel?.ShowNothingHappeningWhenNoEvents ?? false : false;

            // Only today keeps its time of day in MessagesStartDate; the request below still
            // passes the date part, so the query starts at midnight either way.
            MessagesStartDate = day.Date != DateTime.Now.Date ? day.Date : day;
            MessagesEndDate = MessagesStartDate.AddDays(1).Date;

            TodayCmdEnabled = SelectedDay.Date != DateTime.Today;

            // The continuation is not marshalled to the UI thread here;
            // srvc_GetScreenMessagesCompleted receives the task directly.
            dbService.GetScreenMessagesAsync(MessagesStartDate.Date, MessagesEndDate).ContinueWith(srvc_GetScreenMessagesCompleted);
        }

        /// <summary>
        /// Occurrences hidden from the calendar are dropped. The rest are sorted by time, and at
        /// equal times grouping events come first, because false sorts before true in ThenBy. They
        /// are then turned into EventVMs and grouped before replacing CalendarEvents.
        /// </summary>
        protected override void srvc_GetAllCalendarOccurrencesCompleted(Task<IEnumerable<WithProfileId<EventModel>>> task)
        {
            Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
            {
                if (task.Status == TaskStatus.RanToCompletion)
                {
                    var events = task.Result.Where(ev => ev.Item.HideOnCalendar == false).OrderBy(ev => ev.Item.Time)
                            .ThenBy(ev=>ev.Item.GroupingEvent==false).Select(ev => CreateEventVM(ev)).ToList();

                    CalculateGrouping(events);

                    CalendarEvents = events;

                    //If date has been changed and not on a new week, keep today selected or the previous day_date selected
                    if (SelectedDay.Date >= EventsStartDate.Date
                        && SelectedDay <= EventsEndDate.AddDays(-1).Date && (userDaySelected || SelectedDay.Date == DateTime.Today))
                    {
                        DaySelected(SelectedDay);
                    }
                    else
                    {
                        DaySelected(
                            DateTime.Today >= EventsStartDate.Date && DateTime.Today <= EventsEndDate.AddDays(-1).Date ?
                            DateTime.Today : EventsStartDate);
                    }
                }
                else
                {
                    // A faulted load shows the exception message; a cancelled task has no
                    // exception, so Status becomes null.
                    Status = task.Exception?.Message;
                }

                TodayCmdEnabled = SelectedDay.Date != DateTime.Today;
            });
        }

        /// <summary>
        /// Builds local time truncated to whole seconds from the UTC fields plus the local offset.
        /// For example, a UTC time of 10:15:30.7 with a +2h offset gives 12:15:30.
        /// </summary>
        protected override void UpdateTime()
        {
            uiThreadRunner(() =>
            {
                DateTimeOffset t = DateTimeOffset.UtcNow;
                var nowTime = (new DateTime(t.Year, t.Month, t.Day, t.Hour, t.Minute, t.Second, 0)).Add(DateTimeOffset.Now.Offset);

                if (!runningAsMainDisplayView)
                {
                    UpdateClock(nowTime);

                    // A change of calendar date refreshes the date information when this view is
                    // not the main display.
                    if (nowTime.Date != today)
                    {
                        UpdateDateInfo();
                    }
                }
                else
                {
                    base.UpdateTime();
                }

                // CurrentDate changes only when the minute differs and the view is active, so
                // bindings on it update at most once a minute.
                if (nowTime.Minute != CurrentDate.Minute && Active)
                {
                    CurrentDate = nowTime;
                }


            });
        }

        /// <summary>
        /// After inactivity the view returns to the current week unless today is already selected.
        /// </summary>
        protected override void OnUserInactivity(DateTimeOffset nowTime)
        {
            base.OnUserInactivity(nowTime);

            if (SelectedDay.Date != nowTime.Date)
            {
                BackToCurrentDay();
            }

        }

        /// <summary>
        /// Recomputes the week end and range text, then either reuses CalendarEvents or reloads
        /// them. Navigation is re-enabled at the end of whichever path runs.
        /// </summary>
        private void UpdateView()
        {
            EventsEndDate = EventsStartDate.AddDays(DAYS_IN_WEEK).Date;

            DateRangeText = EventsStartDate.ToString(CultureSettings.IsIcelandic ? "d. MMM" : "dd MMM",
                CultureSettings.CurrentCulture) + " - " + EventsEndDate.AddMinutes(-1).ToString(
                        CultureSettings.IsIcelandic ? "d. MMM yyyy" : "dd MMM yyyy", CultureSettings.CurrentCulture);

            //If we nnavigate one week forwards or backwards but it contains today we should keep it
            //If today is not in our resulting week we should select a new day 
            if (SelectedDay.Date >= EventsStartDate.Date
                    && SelectedDay <= EventsEndDate.Date.AddDays(-1))
            {

                // This branch does not reload events; it selects today from the existing
                // CalendarEvents.
                DaySelected(DateTime.Today);
                OnPropertyChanged("DateRangeText");
                NavigationEnabled = true;

                TodayCmdEnabled = SelectedDay.Date != DateTime.Today;
            }
            else
            {
                // Clearing the flag makes the completion handler choose today or the week's first
                // day instead of keeping the old selection.
                userDaySelected = false;
                // The completion handler posts to the main thread again itself. Navigation is
                // re-enabled only after the new events and selection are in place.
                dbService.GetAllCalendarOccurrencesAsync(EventsStartDate.Date, EventsEndDate, true)
                .ContinueWith(res => Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                {
                    srvc_GetAllCalendarOccurrencesCompleted(res);
                    OnPropertyChanged("DateRangeText");
                    NavigationEnabled = true;
                })
                );
            }

            updateWeekDayLabels();

            // The end date is exclusive, so the marker shows only when today lies in the shown
            // week.
            TimeMarkerVisible = DateTime.Today >= EventsStartDate && DateTime.Today < EventsEndDate;

            OnPropertyChanged("TimeMarkerVisible");
        }

        /// <summary>
        /// The base view model is asked first. If it does not find the event, the week list is
        /// searched by ID and StartTime, so only the matching occurrence of an event sharing an ID
        /// is updated; SingleOrDefault throws if two entries match both.
        /// </summary>
        protected override EventVM UpdateEventDoneStatus(EventVM eventVM, EventStatuses done)
        {
            var ev = base.UpdateEventDoneStatus(eventVM, done);

            if (ev == null)
            {
                //look in CalendarEvents
                ev = CalendarEvents.SingleOrDefault(_ev => _ev.ID == eventVM.ID && _ev.StartTime==eventVM.StartTime);
                
                //update its status
                if (ev != null)
                {
                    // Any status other than Done or Cancelled maps to NotDone.
                    ev.Done = done == EventStatuses.Done ? EventDoneStatus.Done
                                : (done == EventStatuses.Cancelled ? EventDoneStatus.Cancelled
                                    : EventDoneStatus.NotDone);
                    
                    // Refreshes the status of the grouping event that contains this one.
                    UpdateGroupingEventStatus(ev);

                    
                }
            }

            return ev;
        }

        /// <summary>
        /// On a day change, the today flag is refreshed first so the CanExecute check below sees
        /// the new value before jumping back to today's week.
        /// </summary>
        protected override void TimeDayChanged()
        {
            TodayCmdEnabled = SelectedDay.Date != DateTime.Today;
            if (BackTodayCmd !=null && BackTodayCmd.CanExecute(null) )
            {
                BackTodayCmd.Execute(null);
            }
        }

        /// <summary>
        /// Builds one label per day for DAYS_IN_WEEK consecutive days from EventsStartDate. Today's
        /// label is bold and gets the hex colour background; every other label is white. The list
        /// is replaced as a whole and announced so bindings reload it.
        /// </summary>
        private void updateWeekDayLabels()
        {
            DateTime day = EventsStartDate;

            List<WeekDayLabelVM> weekDayLabels = new List<WeekDayLabelVM>(DAYS_IN_WEEK);

            for (int i = 0; i < DAYS_IN_WEEK; i++)
            {
                weekDayLabels.Add(new WeekDayLabelVM()
                {
                    Day = day,
                    WeekDay = CultureSettings.IsIcelandic ? CultureSettings.GetCultureShortDayName(day.DayOfWeek).TrimEnd('.') : 
                        CultureSettings.GetCultureFullDayName(day.DayOfWeek, CultureSettings.IsEnglish),
                    Date = day.Month > 0 && day.Month < 13 ? day.ToString(
                        CultureSettings.IsIcelandic ? "d. MMM" : "dd MMM", CultureSettings.CurrentCulture) : string.Empty,
                    IsBold = day.Date == DateTime.Now.Date,
                    BackgroundColor = day.Date != DateTime.Now.Date ? Dependentor.Drawing.GlobalInstance.ColorWhite : Dependentor.Drawing.GlobalInstance.ColorFromHex("#30e930"),
                    DaySelectedCmd = new Command(
                        (s) =>
                        {
                            // Taps are ignored while another navigation runs. The command casts
                            // its parameter to DateTime, so the view must pass the day.
                            // DaySelected runs synchronously, so navigation is re-enabled
                            // immediately while the messages request is still pending.
                            if (NavigationEnabled)
                            {
                                NavigationEnabled = false;
                                DaySelected((DateTime)s, true);
                                NavigationEnabled = true;
                            }
                        }
                    )
                });

                day = day.AddDays(1);
            }

            this.WeekDayLabels = weekDayLabels;

            OnPropertyChanged("WeekDayLabels");
        }

        /// <summary>
        /// Matches by ID only and returns the first occurrence; returns null when CalendarEvents is
        /// null or nothing matches.
        /// </summary>
        protected override EventVM FindEventById(Guid eventId)
        {
            return CalendarEvents?.FirstOrDefault(_e => _e.ID == eventId);
        }

        /// <summary>
        /// Bindable data for one day header; Day is the full date passed back through
        /// DaySelectedCmd.
        /// </summary>
        public class WeekDayLabelVM
        {
            public DateTime Day { get; set; }

            public string WeekDay { get; set; }

            public string Date { get; set; }

            public bool IsBold { get; set; }

            public object BackgroundColor { get; set; }

            public ICommand DaySelectedCmd
            {
                get;
                set;
            }
        }
    }
}
