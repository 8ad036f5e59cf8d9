/*
 * Builds a view model for a month calendar grid of 35 days (five weeks), starting at the week
 * start of the month's first day, and fills it with each profile's calendar occurrences. The
 * current month is kept in _Month. Month commands and swipes move it and reset the grid range,
 * then query the database service. A request counter lets only the newest reply build
 * CalendarEvents. Tapping a cell recolors the selection and publishes that day's events. Pinch and
 * double tap change CalendarViewScale.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Cyvimex;
using DorveRex.Core.LocalModel;

namespace DorveRex.Core
{
    public class MonthlyProfileVM : ProfileVM, IGestureListener
    {
        public EventHandler<ViewScaleChangedEventArgs> ViewScaleChanged;
        /// <summary>
        /// Five rows of seven days. Both the fill loop and the query range are sized from this.
        /// </summary>
        private static readonly int NUMBER_OF_CALENDAR_DAYS = 35;

        public MonthlyProfileVM(IDBMultiProfileService dbService, Action<Action> uiThreadRunner, ITimer timer) : base(dbService, uiThreadRunner, timer)
        {
            // _Month always holds the first of a month, so AddMonths(±1) never has to clamp the
            // day as it would from a 31st.
            _Month = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            // The grid range is set before any query runs, so EventsStartDate and EventsEndDate
            // are never unset.
            setEventsDateRange(_Month);
            NextMonthCmd = new Cyvimex.Command(s =>
            {
                NextMonthSelected();
            });
            PrevMonthCmd = new Cyvimex.Command(s =>
            {
                PreviousMonthSelected();
            });
            BackTodayCmd = new Cyvimex.Command(s =>
            {
                BackToCurrentDay();
            });

            // 1 is the neutral zoom; OnDoubleTap returns to it.
            CalendarViewScale = 1;

            // This calls the base implementation directly. The override below reads the profile
            // (and so a change of its screen) and today's screen messages, not the month's events.
            base.RefreshModel();
        }

        public override void RefreshModel()
        {
            // The inner ContinueWith runs once LoadProfile finishes in any state, so screen
            // messages for today (midnight to the next midnight) are requested even if loading the
            // profile fails.
            Status = AppResourcesDisplay.Loading;
            LoadProfile().ContinueWith(p => dbService.GetScreenMessagesAsync(DateTime.Now.Date, DateTime.Now.Date.AddDays(1)).ContinueWith(t => srvc_GetScreenMessagesCompleted(t)));
        }

        private IList<DayEventsVM> _CalendarEvents;
        public IList<DayEventsVM> CalendarEvents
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
                    OnPropertyChanged(nameof(CalendarEvents));
                }
            }
        }
        protected override void srvc_GetAllCalendarOccurrencesCompleted(Task<IEnumerable<WithProfileId<EventModel>>> task)
        {
            // Cleared before the outcome is checked, so a failed or cancelled query also ends the
            // busy state.
            ViewBusy = false;
            if (task.Status == TaskStatus.RanToCompletion)
            {
                var info = System.Globalization.DateTimeFormatInfo.InvariantInfo;
                // Hidden events are dropped, and the rest are sorted by time before grouping.
                // GroupBy keeps that order, so each day's DayEvents is chronological. One
                // DayEventsVM is made per calendar date that has events.
                List<DayEventsVM> _day_events = task.Result.Where(ev => !ev.Item.HideOnCalendar).OrderBy(ev => ev.Item.Time).GroupBy(ev => ev.Item.Time.Date).
                                                             Select(group => createDayEvents(group, info)).ToList();
                //Add additional empty calendar day fields
                List<DayEventsVM> _tmp = new List<DayEventsVM>();
                // Each cell takes the event group for its date, or a blank cell if there is none.
                // Groups whose date falls outside the 35 cells are never placed.
                var date = EventsStartDate;
                for (int i = 0; i < NUMBER_OF_CALENDAR_DAYS; ++i)
                {
                    var eventday = _day_events.FirstOrDefault(day => day.Date == date.Date);
                    if (eventday != null)
                        _tmp.Add(eventday);
                    else
                    {
                        // A blank cell gets the same color rule as createDayEvents: weekends, then
                        // days outside _Month, then normal white. DayEvents stays null, so
                        // selecting it clears Events.
                        _tmp.Add(new DayEventsVM()
                        {
                            Date = date,
                            DateBackgroundColor = Dependentor.Drawing.GlobalInstance.ColorFromRgb(137, 190, 68),
                            DayBackgroundColor = (date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday) ?
                                                  Dependentor.Drawing.GlobalInstance.ColorFromHex("#80FF0000") :
                                                  _Month.Month == date.Month ? Dependentor.Drawing.GlobalInstance.ColorWhite : Dependentor.Drawing.GlobalInstance.ColorFromHex("#80B8B8B8"),
                            DateLabel = $"{info.GetAbbreviatedDayName(date.DayOfWeek)} {date.Day} {info.GetAbbreviatedMonthName(date.Month)}"
                        });
                        // Blank cells are wired to OnDaySelected too, so every cell in the grid
                        // can be selected.
                        _tmp.Last().SelectedDayChanged += OnDaySelected;
                    }
                    date = date.AddDays(1);
                }
                // A new list is assigned each time, so the setter's reference check always raises
                // CalendarEvents.
                CalendarEvents = _tmp;

            }
            else
            {
                // A cancelled task has no exception, so in that case Status becomes null.
                Status = task.Exception?.Message;
            }
        }

        private DayEventsVM createDayEvents(IGrouping<DateTime, WithProfileId<EventModel>> group, System.Globalization.DateTimeFormatInfo info)
        {
            // A weekend color takes priority over the out-of-month grey. A Saturday in the
            // previous month is therefore colored as a weekend.
            var day_events = new DayEventsVM()
            {
                Date = group.Key,
                DateBackgroundColor = Dependentor.Drawing.GlobalInstance.ColorFromRgb(137, 190, 68),
                DayBackgroundColor = (group.Key.DayOfWeek == DayOfWeek.Saturday || group.Key.DayOfWeek == DayOfWeek.Sunday) ?
                                      Dependentor.Drawing.GlobalInstance.ColorFromHex("#80FF0000") :
                                      _Month.Month == group.Key.Month ? Dependentor.Drawing.GlobalInstance.ColorWhite : Dependentor.Drawing.GlobalInstance.ColorFromHex("#80B8B8B8"),
                DateLabel = $"{info.GetAbbreviatedDayName(group.Key.DayOfWeek)} {group.Key.Day} {info.GetAbbreviatedMonthName(group.Key.Month)}",
                DayEvents = group.Select(sev => CreateEventVM(sev)).ToList()
            };

            day_events.SelectedDayChanged += OnDaySelected;
            return day_events;
        }

        private void NextMonthSelected()
        {
            ViewBusy = true;
            _Month = _Month.AddMonths(1);
            setEventsDateRange(_Month);
            // Each query takes a new number. If two quick swipes issue requests 1 and 2 and reply
            // 1 arrives last, 1 != 2 and that reply is dropped, so the grid cannot fall back to
            // the older month.
            var request = ++_occurrencesRequest;
            dbService.GetAllCalendarOccurrencesAsync(EventsStartDate.Date, EventsEndDate.Date, true).ContinueWith(t => { if (request == _occurrencesRequest) srvc_GetAllCalendarOccurrencesCompleted(t); });
            // Month is a formatted view of _Month, so it is raised by hand after _Month changes.
            OnPropertyChanged(nameof(Month));
        }

        private void PreviousMonthSelected()
        {
            ViewBusy = true;
            _Month = _Month.AddMonths(-1);
            setEventsDateRange(_Month);
            var request = ++_occurrencesRequest;
            dbService.GetAllCalendarOccurrencesAsync(EventsStartDate.Date, EventsEndDate.Date, true).ContinueWith(t => { if (request == _occurrencesRequest) srvc_GetAllCalendarOccurrencesCompleted(t); });
            OnPropertyChanged(nameof(Month));
        }

        protected override void BackToCurrentDay()
        {
            // Nothing is reloaded when the shown month is already the current one.
            if (DateTime.Now.Month != _Month.Month || DateTime.Now.Year != _Month.Year)
            {
                // setEventsDateRange reduces its argument to the 1st, so passing the current time
                // gives the same range as passing the month start.
                setEventsDateRange(DateTime.Now);
                _Month = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                var request = ++_occurrencesRequest;
                dbService.GetAllCalendarOccurrencesAsync(EventsStartDate.Date, EventsEndDate.Date, true).ContinueWith(t => { if (request == _occurrencesRequest) srvc_GetAllCalendarOccurrencesCompleted(t); });
                OnPropertyChanged(nameof(Month));
            }
        }

        public string Month { get { return _Month.ToString("MMMMM yyyy"); } private set { } }

        private DateTime _Month;

        // Counts month queries, so only the latest one lays out the grid.
        private volatile int _occurrencesRequest;

        //Clear events selections
        private void OnDaySelected(object sender, DayEventsVM.SelectedDayEventArgs args)
        {
            // The new cell is highlighted first, and then the previously selected cell gets its
            // normal color back from the weekend and month rule. If the same cell is tapped twice,
            // the restore runs after the highlight, so it loses the highlight while its events
            // stay listed.
            if (args.Day != null)
            {
                // Events gets a fresh ObservableCollection copy, so later changes to the day's
                // list do not show in it.
                Events = args.Day.DayEvents != null ? new System.Collections.ObjectModel.ObservableCollection<EventVM>(args.Day.DayEvents) : null;
                args.Day.DayBackgroundColor = Dependentor.Drawing.GlobalInstance.ColorFromHex("#80FFFF00");
                args.Day.OnPropertyChanged(nameof(args.Day.DayBackgroundColor));
                if (SelectedDay != null)
                {
                    SelectedDay.DayBackgroundColor = (SelectedDay.Date.DayOfWeek == DayOfWeek.Saturday || SelectedDay.Date.DayOfWeek == DayOfWeek.Sunday) ?
                                                     Dependentor.Drawing.GlobalInstance.ColorFromHex("#80FF0000") :
                                                     _Month.Month == SelectedDay.Date.Month ? Dependentor.Drawing.GlobalInstance.ColorWhite : Dependentor.Drawing.GlobalInstance.ColorFromHex("#80B8B8B8");
                    SelectedDay.OnPropertyChanged(nameof(SelectedDay.DayBackgroundColor));
                }
                SelectedDay = args.Day;
            }
            else
            {
                Events = null;
            }
            // Raised in both branches, because Events is replaced or cleared each time.
            OnPropertyChanged(nameof(Events));
        }

        private DayEventsVM SelectedDay { get; set; }

        /// <summary>
        /// Holds one grid cell. Its properties do not notify on their own, so callers that change a
        /// color must call OnPropertyChanged themselves, as OnDaySelected does.
        /// </summary>
        public class DayEventsVM : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;
            public EventHandler<SelectedDayEventArgs> SelectedDayChanged;

            public DateTime Date { get; set; }
            public object DayBackgroundColor { get; set; }
            public object DateBackgroundColor { get; set; }
            public string DateLabel { get; set; }
            public IList<EventVM> DayEvents { get; set; }
            public ICommand DaySelectedCmd { get; set; }
            public DayEventsVM()
            {
                // Tapping a cell raises SelectedDayChanged with the cell itself as Day. With no
                // subscriber the tap does nothing.
                DaySelectedCmd = new Cyvimex.Command(p =>
                {
                    if (SelectedDayChanged != null)
                    {
                        SelectedDayChanged(this, new SelectedDayEventArgs() { Day = this });
                    }
                });
            }

            public void OnPropertyChanged(string propertyName)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }

            public class SelectedDayEventArgs : EventArgs
            {
                public DayEventsVM Day { get; set; }
            }
        }

        public void OnSwipe(SwipeGestureDirection direction)
        {
            // Swiping left moves forward one month, and swiping right moves back one month. Any
            // other direction is ignored.
            if (direction == SwipeGestureDirection.Left)
            {
                NextMonthSelected();
            }
            else if (direction == SwipeGestureDirection.Right)
            {
                PreviousMonthSelected();
            }
        }

        public void OnScale(float scaleFactor)
        {
            // The pinch factor multiplies into the current zoom, which is then held within 0.5 to
            // 2. For example, 1.5 × 1.6 = 2.4 is clamped to 2, and 2 × 0.2 = 0.4 is raised to 0.5.
            CalendarViewScale *= scaleFactor;
            CalendarViewScale = Math.Max(0.5, Math.Min(CalendarViewScale, 2));
            OnPropertyChanged(nameof(CalendarViewScale));
        }

        public double CalendarViewScale { get; set; }

        public void OnDoubleTap()
        {
            CalendarViewScale = 1;
            OnPropertyChanged(nameof(CalendarViewScale));
        }

        public class ViewScaleChangedEventArgs : EventArgs
        {
            public double Scale { get; set; }
        }

        private void setEventsDateRange(DateTime date)
        {
            // Every day of a month gives the same range, because only its year and month are used.
            DateTime _date = new DateTime(date.Year, date.Month, 1);
            // The grid begins on the date that GetFirstDateOfWeek gives for the month's first day,
            // so leading cells may belong to the previous month.
            EventsStartDate = GetFirstDateOfWeek(_date);
            // The end lies NUMBER_OF_CALENDAR_DAYS days after the grid start, so the range covers
            // every cell of the grid.
            EventsEndDate = EventsStartDate.AddDays(NUMBER_OF_CALENDAR_DAYS);
        }

        public ICommand NextMonthCmd { get; set; }
        public ICommand PrevMonthCmd { get; set; }
    }
}
