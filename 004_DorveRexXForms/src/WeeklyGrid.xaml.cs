/*
 * Draws a scrollable week view: a 24-row hour column, seven day columns, and one cell per event
 * segment, placed by proportional bounds in an absolute layout 1680 pixels tall. Bindable property
 * callbacks drive it: EventsSource rebuilds the event cells and a per-weekday list of pixel top
 * and bottom bounds, WeekDayLabelSource fills the header, SelectedDay moves the header highlight,
 * CurrentDate and CurrentHourMarkerVisible move the current-time lines and the hour highlight, and
 * Is24hTime relabels the hours. Scrolling reads those per-weekday bounds to show each column's up
 * and down indicators, and the indicator commands read them to scroll to the next hidden event.
 * Indicator columns run Monday-first when the configured first day is Monday and Sunday-first
 * otherwise.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DorveRex.Core;
using Xamarin.Forms;

namespace DorveRex.XForms
{
    public partial class WeeklyGrid : AbsoluteLayout
    {
        /// <summary>
        /// Read once in the constructor. The indicator mappings compare it only against Monday,
        /// while the header highlight and the event placement use its numeric DayOfWeek value.
        /// </summary>
        private readonly DayOfWeek firstDayOfWeek;
        /// <summary>
        /// Header highlight created in InitDaysGrid. It enters DayLabelsGrid only when
        /// WeekDayLabelSource first builds the labels, and OnSelectedDayChanged moves its column.
        /// </summary>
        private AbsoluteLayout daySelectionView;
        /// <summary>
        /// The 24 hour labels in column 0 of CalendarGrid, where list index equals hour.
        /// OnIs24hTimeChanged relabels them and UpdateTimeMarkers highlights them.
        /// </summary>
        private ICollection<Label> hourLabels;
        /// <summary>
        /// For each weekday, the pixel top and bottom (Item1, Item2) of each event segment starting
        /// that day, in the 1680-pixel space of the events layout and in the order the segments
        /// were added. Filled by OnEventsSourceChanged and read by the scroll indicators.
        /// </summary>
        private readonly IDictionary<DayOfWeek, ICollection<Tuple<double, double>>> weekEventsBounds;

        /// <summary>
        /// Items become, in order, the binding contexts of the header WeekDayLabels.
        /// </summary>
        public IEnumerable WeekDayLabelSource
        {
            get { return (IEnumerable)GetValue(WeekDayLabelSourceProperty); }
            set { SetValue(WeekDayLabelSourceProperty, value); }
        }

        /// <summary>
        /// Items are cast to ProfileVM.EventVM when the events are rebuilt, and each accepted
        /// change replaces all event cells.
        /// </summary>
        public IEnumerable EventsSource
        {
            get { return (IEnumerable)GetValue(EventsSourceProperty); }
            set { SetValue(EventsSourceProperty, value); }
        }

        /// <summary>
        /// Set by a tap on a day column, which moves the header highlight. With the two-way default
        /// binding, the tap also reaches a bound source.
        /// </summary>
        public DateTime SelectedDay
        {
            get { return (DateTime)GetValue(SelectedDayProperty); }
            set { SetValue(SelectedDayProperty, value); }
        }

        public bool Is24hTime
        {
            get { return (bool)GetValue(Is24hTimeProperty); }
            set { SetValue(Is24hTimeProperty, value); }
        }

        /// <summary>
        /// Drives the current-time lines, the hour highlight and the scroll position.
        /// </summary>
        public DateTime CurrentDate
        {
            get { return (DateTime)GetValue(CurrentDateProperty); }
            set { SetValue(CurrentDateProperty, value); }
        }

        public bool CurrentHourMarkerVisible
        {
            get { return (bool)GetValue(CurrentHourMarkerVisibleProperty); }
            set { SetValue(CurrentHourMarkerVisibleProperty, value); }
        }

        public WeeklyGrid()
        {
            this.firstDayOfWeek = Configuration.Current.FirstDayOfWeek;
            InitializeComponent();

            InitDaysGrid();
            this.ScrollView.Scrolled += ScrollView_Scrolled;
            weekEventsBounds = new Dictionary<DayOfWeek, ICollection<Tuple<double, double>>>();
            var nextDate = ProfileVM.GetFirstDateOfWeek(DateTime.Today);
            // Seven consecutive dates cover each DayOfWeek once, so the dictionary holds one list
            // per weekday whatever date GetFirstDateOfWeek returns. Add would throw on a repeated
            // key.
            for (int i = 1; i <= DAYS_IN_WEEK; ++i)
            {
                weekEventsBounds.Add(nextDate.DayOfWeek, new List<Tuple<double, double>>());
                nextDate = nextDate.AddDays(1);
            }

            // The events layout and CalendarGrid both span the full width at the same fixed
            // 1680-pixel height, so their 70-pixel hour rows line up. The 60-pixel left padding
            // keeps event cells clear of the hour-label column.
            AbsoluteLayout.SetLayoutBounds(this.eventsLayout, new Rectangle(0, 0, 1, EVENTS_LAYOUT_HEIGHT));
            AbsoluteLayout.SetLayoutFlags(this.eventsLayout, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);
            this.eventsLayout.Padding = EVENTS_LAYOUT_HOUR_COLUMN_PADDING;

            AbsoluteLayout.SetLayoutBounds(this.CalendarGrid, new Rectangle(0, 0, 1, EVENTS_LAYOUT_HEIGHT));
            AbsoluteLayout.SetLayoutFlags(this.CalendarGrid, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);
            // The time lines get the same 60-pixel left inset and a proportional position with a
            // fixed 2-pixel height. UpdateTimeMarkers sets their vertical position.
            this.BottomTimeMarker.Margin = EVENTS_LAYOUT_HOUR_COLUMN_PADDING;
            this.TopTimeMarker.Margin = EVENTS_LAYOUT_HOUR_COLUMN_PADDING;
            AbsoluteLayout.SetLayoutBounds(this.BottomTimeMarker, new Rectangle(0, 0, 1, TIMELINE_MARKER_HEIGHT));
            AbsoluteLayout.SetLayoutFlags(this.BottomTimeMarker, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);
            AbsoluteLayout.SetLayoutBounds(this.TopTimeMarker, new Rectangle(0, 0, 1, TIMELINE_MARKER_HEIGHT));
            AbsoluteLayout.SetLayoutFlags(this.TopTimeMarker, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);

            // Each column's up and down indicators target one weekday: columns run Monday to
            // Sunday when the first day is Monday, else Sunday to Saturday.
            // UpdateMoreEventsIndicatorsVisibility uses the same mapping, so the two must change
            // together.
            FirstDayScrollDownIndicator.Command = new Command(s => ScrollIndicatorClicked(FirstDayScrollDownIndicator, firstDayOfWeek == DayOfWeek.Monday ? DayOfWeek.Monday : DayOfWeek.Sunday, true), s => true);
            FirstDayScrollUpIndicator.Command = new Command(s => ScrollIndicatorClicked(FirstDayScrollUpIndicator, firstDayOfWeek == DayOfWeek.Monday ? DayOfWeek.Monday : DayOfWeek.Sunday, false), s => true);

            SecondDayScrollDownIndicator.Command = new Command(s => ScrollIndicatorClicked(SecondDayScrollDownIndicator, firstDayOfWeek == DayOfWeek.Monday ? DayOfWeek.Tuesday : DayOfWeek.Monday, true), s => true);
            SecondDayScrollUpIndicator.Command = new Command(s => ScrollIndicatorClicked(SecondDayScrollUpIndicator, firstDayOfWeek == DayOfWeek.Monday ? DayOfWeek.Tuesday : DayOfWeek.Monday, false), s => true);

            ThirdDayScrollDownIndicator.Command = new Command(s => ScrollIndicatorClicked(ThirdDayScrollDownIndicator, firstDayOfWeek == DayOfWeek.Monday ? DayOfWeek.Wednesday : DayOfWeek.Tuesday, true), s => true);
            ThirdDayScrollUpIndicator.Command = new Command(s => ScrollIndicatorClicked(ThirdDayScrollUpIndicator, firstDayOfWeek == DayOfWeek.Monday ? DayOfWeek.Wednesday : DayOfWeek.Tuesday, false), s => true);

            FourthDayScrollDownIndicator.Command = new Command(s => ScrollIndicatorClicked(FourthDayScrollDownIndicator, firstDayOfWeek == DayOfWeek.Monday ? DayOfWeek.Thursday : DayOfWeek.Wednesday, true), s => true);
            FourthDayScrollUpIndicator.Command = new Command(s => ScrollIndicatorClicked(FourthDayScrollUpIndicator, firstDayOfWeek == DayOfWeek.Monday ? DayOfWeek.Thursday : DayOfWeek.Wednesday, false), s => true);

            FifthDayScrollDownIndicator.Command = new Command(s => ScrollIndicatorClicked(FifthDayScrollDownIndicator, firstDayOfWeek == DayOfWeek.Monday ? DayOfWeek.Friday : DayOfWeek.Thursday, true), s => true);
            FifthDayScrollUpIndicator.Command = new Command(s => ScrollIndicatorClicked(FifthDayScrollUpIndicator, firstDayOfWeek == DayOfWeek.Monday ? DayOfWeek.Friday : DayOfWeek.Thursday, false), s => true);

            SixthDayScrollDownIndicator.Command = new Command(s => ScrollIndicatorClicked(SixthDayScrollDownIndicator, firstDayOfWeek == DayOfWeek.Monday ? DayOfWeek.Saturday : DayOfWeek.Friday, true), s => true);
            SixthDayScrollUpIndicator.Command = new Command(s => ScrollIndicatorClicked(SixthDayScrollUpIndicator, firstDayOfWeek == DayOfWeek.Monday ? DayOfWeek.Saturday : DayOfWeek.Friday, false), s => true);

            SeventhDayScrollDownIndicator.Command = new Command(s => ScrollIndicatorClicked(SeventhDayScrollDownIndicator, firstDayOfWeek == DayOfWeek.Monday ? DayOfWeek.Sunday : DayOfWeek.Saturday, true), s => true);
            SeventhDayScrollUpIndicator.Command = new Command(s => ScrollIndicatorClicked(SeventhDayScrollUpIndicator, firstDayOfWeek == DayOfWeek.Monday ? DayOfWeek.Sunday : DayOfWeek.Saturday, false), s => true);

            // Taps on the events layout select a day.
            this.eventsLayout.Tapped += Handle_Tapped;
        }

        /// <summary>
        /// Scrolls to the nearest hidden event segment of one weekday; the visible area spans
        /// ScrollY to ScrollY plus the viewport height. Down takes the first segment in list order
        /// (insertion order, not sorted by time) whose top is below that area, and places its top
        /// one hour row above the bottom edge. For example, ScrollY 0, height 600 and top 900 give
        /// a new ScrollY of 900 - 600 + 70 = 370. Up takes the last segment ending above the area
        /// and scrolls its top to the top edge. The scroll is neither awaited nor animated.
        /// </summary>
        private void ScrollIndicatorClicked(View sender, DayOfWeek day, bool down)
        {
            var visibleArea = new Rectangle(0, ScrollView.ScrollY, 0, ScrollView.Height);
            // Nothing happens for a hidden indicator, or when no segment qualifies and
            // FirstOrDefault or LastOrDefault gives null.
            if (sender.IsVisible &&
                weekEventsBounds.TryGetValue(day, out var events))
            {
                var selectedEvent = down ?
                    events.FirstOrDefault(ev => ev.Item1 > visibleArea.Bottom) :
                    events.LastOrDefault(ev => ev.Item2 < visibleArea.Top);
                if (selectedEvent != null && !ScrollView.IsDisposed)
                    ScrollView.ScrollToAsync(ScrollView.ScrollX, down ? ScrollView.ScrollY + (selectedEvent.Item1 - visibleArea.Bottom) + EVENTS_LAYOUT_HOUR_ROW_HEIGHT : selectedEvent.Item1, false).
                        ConfigureAwait(false);
            }
        }

        private void Handle_Tapped(object sender, MR.Gestures.TapEventArgs e)
        {
            // The tapped day column, counted from the left edge of the day columns, becomes the
            // selected day of the shown week.
            double left = eventsLayout.Padding.Left;
            // Example: width 760 with 60-pixel left padding and no right padding gives 100-pixel
            // columns, and a tap at x 385 gives (385 - 60) / 100 = 3, the fourth day. Math.Min
            // keeps a tap on the far right edge in the last column.
            double dayWidth = (eventsLayout.Width - left - eventsLayout.Padding.Right) / DAYS_IN_WEEK;
            if (dayWidth <= 0 || e.Center.X < left)
                return;
            int day = Math.Min(DAYS_IN_WEEK - 1, (int)((e.Center.X - left) / dayWidth));
            // The offset is added to the week start of the current SelectedDay, so the selection
            // stays within the shown week. The setter then triggers OnSelectedDayChanged.
            SelectedDay = ProfileVM.GetFirstDateOfWeek(SelectedDay).AddDays(day);
        }

        void ScrollView_Scrolled(object sender, ScrolledEventArgs e)
        {
            // Indicator visibility is recomputed on each scroll from the stored bounds.
            UpdateMoreEventsIndicatorsVisibility();
        }

        /// <summary>
        /// A null source is ignored. Once the header holds more than one child, the existing
        /// WeekDayLabels are reused and given the new items in child order; surplus items are
        /// dropped and surplus labels keep their old context. Otherwise one label is created per
        /// item in columns 1 onwards, and the selection view is added after them.
        /// </summary>
        private static void OnWeekDayLabelSourceChanged(BindableObject bindable, IEnumerable oldvalue, IEnumerable newvalue)
        {
            var weeklyGrid = bindable as WeeklyGrid;
            if (newvalue != null)
            {
                if (weeklyGrid.DayLabelsGrid.Children.Count > 1)
                {
                    var newValuesEnumerator = newvalue.GetEnumerator();
                    foreach (var child in weeklyGrid.DayLabelsGrid.Children)
                    {
                        if (child is WeekDayLabel dayLabel &&
                            newValuesEnumerator.MoveNext())
                            dayLabel.BindingContext = newValuesEnumerator.Current;
                    }
                }
                else
                {
                    int columnIndex = EVENT_FIRST_COLUMN_INDEX;
                    foreach (var weekDayLabelItem in newvalue)
                    {
                        var weekDayLabel = new WeekDayLabel { BindingContext = weekDayLabelItem };
                        weekDayLabel.SetValue(Grid.ColumnProperty, columnIndex);
                        weeklyGrid.DayLabelsGrid.Children.Add(weekDayLabel);
                        columnIndex++;
                    }

                    // The selection view is added last, after every label.
                    weeklyGrid.DayLabelsGrid.Children.Add(weeklyGrid.daySelectionView);
                }
            }
        }

        /// <summary>
        /// Rebuilds every event cell from scratch when the new source is non-null and either cells
        /// already exist or the source has items. Otherwise, while CalendarGrid holds no more than
        /// the 24 hour labels, it adds the 24 by 7 background cells instead. Either path ends by
        /// scrolling to the current hour of DateTime.Now.
        /// </summary>
        private static void OnEventsSourceChanged(BindableObject bindable, IEnumerable oldvalue, IEnumerable newvalue)
        {
            var weeklyGrid = bindable as WeeklyGrid;
            if (newvalue != null && (weeklyGrid.eventsLayout.Children.Count > 0 || ((IEnumerable<object>)newvalue).Count() > 0))
            {
                // Old bounds and cells are cleared before any new segment is placed, so the
                // per-day bounds and the layout hold only the new events.
                foreach (var dayEventBounds in weeklyGrid.weekEventsBounds.Values)
                {
                    dayEventBounds.Clear();
                }
                weeklyGrid.eventsLayout.Children.Clear();
                // Grouped events are left out and get no cell.
                var events = (newvalue as IEnumerable<ProfileVM.EventVM>).Where(ev => !ev.GroupedEvent).ToList();
                // Room for two segments per event, the most the midnight split produces.
                var visibilityMatrix = new List<EventItem>(events.Count() * 2);
                if (events != null)
                {
                    foreach (var ev in events)
                    {
                        // An event whose leave time of day is earlier than its start is treated as
                        // crossing midnight and drawn as two segments. For example, 22:00 to 02:00
                        // becomes 22:00 to 23:59 and next day 00:00 to 02:00. Events longer than
                        // that are not split further.
                        // An event without a leave time ends at its start.
                        var leaveTime = ev.LeaveTime ?? ev.StartTime;
                        var daySpan = leaveTime.TimeOfDay < ev.StartTime.TimeOfDay ? 1 : 0; // in particular the events passes through midnight
                        for (int i = 0; i <= daySpan; ++i)
                        {
                            DateTime evStart = i == 0 ? ev.StartTime : ev.StartTime.Date.AddDays(i);
                            DateTime evEnd = i == daySpan ? leaveTime : ev.StartTime.Date.AddDays(daySpan).AddMinutes(-1);

                            int numOfOverlappingViews = 0;
                            // CategoryColor is used only when it holds a Color; any other value
                            // leaves the default color.
                            var callendarEvent = new CallendarEventCell()
                            {
                                BindingContext = ev,
                                BackgroundColor = ev.CategoryColor is Color color ? color : Color.Default
                            };

                            // Counts already-placed segments of other events whose time ranges
                            // strictly overlap this one. Full DateTimes are compared, so segments
                            // on different dates never overlap, and the two halves of one event
                            // share an ID and are skipped. Only earlier segments count, so the
                            // first event of an overlapping group keeps full width, a second
                            // overlapping it is drawn half width, and a third overlapping both is
                            // drawn a third.
                            foreach (var otherEvent in visibilityMatrix)
                            {
                                if (otherEvent.evID != ev.ID)
                                    if (evEnd > otherEvent.startTime && evStart < otherEvent.endTime)
                                        numOfOverlappingViews++;
                            }
                            var currentEvent = new EventItem { startTime = evStart, endTime = evEnd, evID = ev.ID };
                            visibilityMatrix.Add(currentEvent);
                            weeklyGrid.updateEventViewBounds(callendarEvent, ev, evStart, evEnd, numOfOverlappingViews);
                            weeklyGrid.eventsLayout.Children.Add(callendarEvent);
                            // The segment is filed under the weekday of its start. Example: 09:30
                            // to 11:00 gives top (9 + 30 / 60) * 70 = 665 and bottom 665 + 1.5 *
                            // 70 = 770 pixels.
                            if (weeklyGrid.weekEventsBounds.TryGetValue(currentEvent.startTime.DayOfWeek, out var eventsBounds))
                            {
                                double top = (evStart.Hour + evStart.Minute / MINUTES_IN_HOUR) * EVENTS_LAYOUT_HOUR_ROW_HEIGHT;
                                double bottom = top + (evEnd - evStart).TotalHours * EVENTS_LAYOUT_HOUR_ROW_HEIGHT;
                                eventsBounds.Add(Tuple.Create(top, bottom));
                            }
                        }
                    }
                    // The time lines and hour highlight are refreshed from CurrentDate after each
                    // rebuild.
                    UpdateTimeMarkers(weeklyGrid, weeklyGrid.CurrentDate, true);
                }
            }
            else if (weeklyGrid.CalendarGrid.Children.Count <= HOURS_IN_DAY)
            {
                // Adds one BoxView per hour row and day column 1 to 7, behind the event cells;
                // weekend columns and the seventh column get the hex color instead of white.
                // Because j advances as an enum, it reaches 7 rather than Sunday in the last
                // column of a Monday-first week, and the col test covers that column.
                for (int row = 0; row < HOURS_IN_DAY; row++)
                {
                    var j = weeklyGrid.firstDayOfWeek;
                    for (int col = 1; col <= DAYS_IN_WEEK; col++)
                    {
                        var b = new BoxView
                        {
                            Color = (j == DayOfWeek.Saturday || j == DayOfWeek.Sunday || col == DAYS_IN_WEEK) ? Color.FromHex("B0F9F9F9") : Color.White,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand
                        };
                        b.SetValue(Grid.RowProperty, row);
                        b.SetValue(Grid.ColumnProperty, col);
                        weeklyGrid.CalendarGrid.Children.Add(b);
                        j++;
                    }
                    j = weeklyGrid.firstDayOfWeek;
                }
                UpdateTimeMarkers(weeklyGrid, weeklyGrid.CurrentDate, true);
            }
            // Runs on every source change, including null, so each reload also returns the view to
            // the current hour.
            weeklyGrid?.ScrollToCurrentHour(DateTime.Now.Hour);
        }

        /// <summary>
        /// Scrolls so the given hour's row is at the top, unless too little content lies below it;
        /// bottomMargin is the height from that row to the end of the 1680-pixel content. With a
        /// 600-pixel viewport, hour 8 gives 1120 &gt; 600 and so ScrollY 560. Hour 22 gives 140,
        /// and so 1540 - 460 = 1080, which is 1680 - 600, the bottom of the content.
        /// </summary>
        private void ScrollToCurrentHour(int hour)
        {
            var bottomMargin = ((HOURS_IN_DAY - hour) * EVENTS_LAYOUT_HOUR_ROW_HEIGHT);
            var newScrollPosition = bottomMargin > ScrollView.Height ? EVENTS_LAYOUT_HOUR_ROW_HEIGHT * hour : EVENTS_LAYOUT_HOUR_ROW_HEIGHT * hour - (ScrollView.Height - bottomMargin);
            // Skipped once the ScrollView is disposed; the scroll is not awaited.
            if (!ScrollView.IsDisposed)
                ScrollView.ScrollToAsync(ScrollView.ScrollX, newScrollPosition, false).ConfigureAwait(false);
        }

        /// <summary>
        /// Maps the new date to a header column. A weekday numbered below the first day, such as
        /// Sunday (0) in a Monday-first week (1), goes to the last offset, 6. Otherwise the offset
        /// is the difference, so Tuesday in a Monday-first week lands in column 1 + 1 = 2. Only the
        /// weekday is used, not which week the date falls in.
        /// </summary>
        private static void OnSelectedDayChanged(BindableObject bindable, DateTime oldvalue, DateTime newvalue)
        {
            var weeklyGrid = bindable as WeeklyGrid;
            var daysDifference = (int)weeklyGrid.firstDayOfWeek - (int)newvalue.DayOfWeek > 0 ? DAYS_IN_WEEK - 1 : Math.Abs((int)weeklyGrid.firstDayOfWeek - (int)newvalue.DayOfWeek);
            weeklyGrid.daySelectionView.SetValue(Grid.RowProperty, 0);
            weeklyGrid.daySelectionView.SetValue(Grid.ColumnProperty, EVENT_FIRST_COLUMN_INDEX + daysDifference);
        }

        /// <summary>
        /// Builds the 24 hour labels in column 0 of CalendarGrid from hours 00:00 to 23:00 of a
        /// fixed date, in the format chosen by Is24hTime at this point; later changes go through
        /// OnIs24hTimeChanged. It also creates the header selection view at column 1 and loads the
        /// add button image from an embedded resource.
        /// </summary>
        private void InitDaysGrid()
        {
            this.hourLabels = new List<Label>();
            var period = new DateTime(DateTime.MinValue.Year, DateTime.MinValue.Month, DateTime.MinValue.Day, 0, 0, 0);
            for (int i = 0; i < HOURS_IN_DAY; i++)
            {
                var timeLabel = new StyledLabel
                {
                    Text = period.ToString(Is24hTime ? DateTimeFormatter.Get24hTime : DateTimeFormatter.Get12hTimeAMPM),
                    TextColor = FormsParams.ProfileScreenPrimaryTextColor,
                    BackgroundColor = Color.White,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontNormalizedSize = 16.0f
                };
                timeLabel.SetValue(Grid.RowProperty, i);
                timeLabel.SetValue(Grid.ColumnProperty, 0);
                this.hourLabels.Add(timeLabel);
                this.CalendarGrid.Children.Add(timeLabel);
                period = period.AddHours(1);
            }
            // After 24 one-hour steps period is back at 00:00, so only CurrentHourMarkerVisible
            // decides whether the midnight label starts highlighted. UpdateTimeMarkers later
            // recomputes every label.
            if (period.Hour == 0 && CurrentHourMarkerVisible)
                this.hourLabels.First().BackgroundColor = FormsParams.ProfileScreenWeekDaySelection;

            this.daySelectionView = new DaySelectionView();
            this.daySelectionView.SetValue(Grid.RowProperty, 0);
            this.daySelectionView.SetValue(Grid.ColumnProperty, 1);

            AddEventBtn.Source = ImageSource.FromResource("DorveRex.XForms.Images.AddBtn.png");
        }

        /// <summary>
        /// Sets proportional bounds for one event segment. AbsoluteLayout places a proportional x
        /// at x * (W - w), so x = (columnEnd - widthFactor) / (1 - widthFactor) puts the cell's
        /// right edge at the end of its day column; narrower overlapping cells therefore sit
        /// right-aligned. Example: column 3 with one overlap gives width 1/14 and left edge 3/7 -
        /// 1/14 = 5/14. The same form for y puts the top edge at the start: 09:30 lasting 1.5 hours
        /// gives height 0.0625 and a top at 9.5 / 24 of the day.
        /// </summary>
        private void updateEventViewBounds(View evView, ProfileVM.EventVM ev, DateTime evStart, DateTime evEnd, int numOfOverlappingViews)
        {
            // The 1-based column of the segment's end weekday, counted from the first day.
            // Weekdays numbered below the first day, such as Sunday in a Monday-first week, go to
            // column 7.
            var daySpan = (int)firstDayOfWeek - (int)evEnd.DayOfWeek > 0 ? DAYS_IN_WEEK : Math.Abs((int)firstDayOfWeek - (int)evEnd.DayOfWeek) + 1;
            var timeSpan = (evEnd - evStart).TotalHours;
            AbsoluteLayout.SetLayoutFlags(evView, AbsoluteLayoutFlags.All);

            var widthFactor = DAY_WIDTH_FACTOR / (numOfOverlappingViews + 1d);
            //compute the x-position of the leftmost corner of the desired view
            var x = ((daySpan * DAY_WIDTH_FACTOR) - widthFactor) / (1 - widthFactor);
            // A segment with no leave time has zero duration and so gets zero height.
            var heightFactor = HOUR_HEIGHT_FACTOR * timeSpan;

            var y = (((evStart.Hour + (evStart.Minute / MINUTES_IN_HOUR)) + timeSpan) * HOUR_HEIGHT_FACTOR - heightFactor) / (1 - heightFactor);

            AbsoluteLayout.SetLayoutBounds(evView, new Rectangle(x, y, widthFactor, heightFactor));
        }

        /// <summary>
        /// Rewrites the hour labels in index order in the 24-hour or AM/PM format, from the same
        /// fixed-date hours as InitDaysGrid.
        /// </summary>
        private static void OnIs24hTimeChanged(BindableObject bindable, bool oldvalue, bool newvalue)
        {
            var weeklyGrid = bindable as WeeklyGrid;
            if (weeklyGrid != null)
            {
                var hourEnumerator = weeklyGrid.hourLabels.GetEnumerator();
                var period = new DateTime(DateTime.MinValue.Year, DateTime.MinValue.Month, DateTime.MinValue.Day, 0, 0, 0);
                while (hourEnumerator.MoveNext())
                {
                    hourEnumerator.Current.Text = period.ToString(newvalue ? DateTimeFormatter.Get24hTime : DateTimeFormatter.Get12hTimeAMPM);
                    period = period.AddHours(1);
                }
            }
        }

        /// <summary>
        /// The hour highlight is recomputed only when the hour changes, while the time lines move
        /// and the view scrolls to the new hour on every change.
        /// </summary>
        private static void OnCurrentDateChanged(BindableObject bindable, DateTime oldvalue, DateTime newvalue)
        {
            var weeklyGrid = bindable as WeeklyGrid;
            if (weeklyGrid != null)
            {
                UpdateTimeMarkers(weeklyGrid, newvalue, newvalue.Hour != oldvalue.Hour);
                weeklyGrid.ScrollToCurrentHour(newvalue.Hour);
            }
        }

        /// <summary>
        /// Reapplies the markers so both the hour highlight and the time lines follow the new
        /// visibility.
        /// </summary>
        private static void OnCurrentHourMarkerVisibleChanged(BindableObject bindable, bool oldvalue, bool newvalue)
        {
            var weeklyGrid = bindable as WeeklyGrid;
            if (weeklyGrid != null)
            {
                UpdateTimeMarkers(weeklyGrid, weeklyGrid.CurrentDate, true);
            }
        }

        /// <summary>
        /// Positions both current-time lines and, when asked, highlights the label whose index
        /// equals the hour. topMargin is a proportional y: the time as a fraction of the day plus
        /// one minute's fraction, 1 / 1440. For example, 14:30 gives 14.5 / 24 + 1 / 1440, about
        /// 0.6049. Both lines get the same bounds and are shown only while CurrentHourMarkerVisible
        /// is true.
        /// </summary>
        private static void UpdateTimeMarkers(WeeklyGrid weeklyGrid, DateTime currentDate, bool includeHourMarker)
        {
            if (includeHourMarker)
            {
                var i = 0;
                foreach (var hourLabel in weeklyGrid.hourLabels)
                {
                    // With the marker hidden, every label returns to white.
                    hourLabel.BackgroundColor = i == currentDate.Hour && weeklyGrid.CurrentHourMarkerVisible ? FormsParams.ProfileScreenWeekDaySelection : Color.White;
                    i++;
                }
            };
            var topMargin = ((currentDate.Hour + (currentDate.Minute / MINUTES_IN_HOUR)) * HOUR_HEIGHT_FACTOR) + (TIMELINE_MARKER_HEIGHT_TIME_UNIT);
            AbsoluteLayout.SetLayoutBounds(weeklyGrid.BottomTimeMarker, new Rectangle(0, topMargin, 1, TIMELINE_MARKER_HEIGHT));
            AbsoluteLayout.SetLayoutBounds(weeklyGrid.TopTimeMarker, new Rectangle(0, topMargin, 1, TIMELINE_MARKER_HEIGHT));
            weeklyGrid.BottomTimeMarker.IsVisible = weeklyGrid.CurrentHourMarkerVisible;
            weeklyGrid.TopTimeMarker.IsVisible = weeklyGrid.CurrentHourMarkerVisible;
        }

        /// <summary>
        /// For each column's weekday, the up indicator shows when any segment ends above the
        /// visible area and the down indicator when any segment starts below it. It uses the same
        /// bounds and day mapping as ScrollIndicatorClicked, and a weekday with no segments hides
        /// both.
        /// </summary>
        private void UpdateMoreEventsIndicatorsVisibility()
        {
            var visibleArea = new Rectangle(0, ScrollView.ScrollY, 0, ScrollView.Height);

            if (weekEventsBounds.TryGetValue(firstDayOfWeek == DayOfWeek.Monday ? DayOfWeek.Monday : DayOfWeek.Sunday, out var eventBounds))
            {
                FirstDayScrollUpIndicator.IsVisible = (eventBounds.Any(ev => ev.Item2 < visibleArea.Top));
                FirstDayScrollDownIndicator.IsVisible = (eventBounds.Any(ev => ev.Item1 > visibleArea.Bottom));
            }

            if (weekEventsBounds.TryGetValue(firstDayOfWeek == DayOfWeek.Monday ? DayOfWeek.Tuesday : DayOfWeek.Monday, out eventBounds))
            {
                SecondDayScrollUpIndicator.IsVisible = (eventBounds.Any(ev => ev.Item2 < visibleArea.Top));
                SecondDayScrollDownIndicator.IsVisible = (eventBounds.Any(ev => ev.Item1 > visibleArea.Bottom));
            }
            if (weekEventsBounds.TryGetValue(firstDayOfWeek == DayOfWeek.Monday ? DayOfWeek.Wednesday : DayOfWeek.Tuesday, out eventBounds))
            {
                ThirdDayScrollUpIndicator.IsVisible = (eventBounds.Any(ev => ev.Item2 < visibleArea.Top));
                ThirdDayScrollDownIndicator.IsVisible = (eventBounds.Any(ev => ev.Item1 > visibleArea.Bottom));
            }
            if (weekEventsBounds.TryGetValue(firstDayOfWeek == DayOfWeek.Monday ? DayOfWeek.Thursday : DayOfWeek.Wednesday, out eventBounds))
            {
                FourthDayScrollUpIndicator.IsVisible = (eventBounds.Any(ev => ev.Item2 < visibleArea.Top));
                FourthDayScrollDownIndicator.IsVisible = (eventBounds.Any(ev => ev.Item1 > visibleArea.Bottom));
            }
            if (weekEventsBounds.TryGetValue(firstDayOfWeek == DayOfWeek.Monday ? DayOfWeek.Friday : DayOfWeek.Thursday, out eventBounds))
            {
                FifthDayScrollUpIndicator.IsVisible = (eventBounds.Any(ev => ev.Item2 < visibleArea.Top));
                FifthDayScrollDownIndicator.IsVisible = (eventBounds.Any(ev => ev.Item1 > visibleArea.Bottom));
            }
            if (weekEventsBounds.TryGetValue(firstDayOfWeek == DayOfWeek.Monday ? DayOfWeek.Saturday : DayOfWeek.Friday, out eventBounds))
            {
                SixthDayScrollUpIndicator.IsVisible = (eventBounds.Any(ev => ev.Item2 < visibleArea.Top));
                SixthDayScrollDownIndicator.IsVisible = (eventBounds.Any(ev => ev.Item1 > visibleArea.Bottom));
            }
            if (weekEventsBounds.TryGetValue(firstDayOfWeek == DayOfWeek.Monday ? DayOfWeek.Sunday : DayOfWeek.Saturday, out eventBounds))
            {
                SeventhDayScrollUpIndicator.IsVisible = (eventBounds.Any(ev => ev.Item2 < visibleArea.Top));
                SeventhDayScrollDownIndicator.IsVisible = (eventBounds.Any(ev => ev.Item1 > visibleArea.Bottom));
            }
        }

        /// <summary>
        /// Time range and event ID of one placed segment, used only to count overlaps during a
        /// rebuild.
        /// </summary>
        private class EventItem
        {
            public Guid evID;
            public DateTime startTime;
            public DateTime endTime;
        }

        /// <summary>
        /// Column 0 holds the hour labels, so day columns start at 1.
        /// </summary>
        static readonly int EVENT_FIRST_COLUMN_INDEX = 1;
        static readonly int DAYS_IN_WEEK = 7;
        static readonly int HOURS_IN_DAY = 24;
        static readonly double MINUTES_IN_HOUR = 60.0;
        /// <summary>
        /// Fractions of the events layout for one day column and one hour row, used in proportional
        /// bounds.
        /// </summary>
        static readonly double DAY_WIDTH_FACTOR = 1.0 / 7;
        static readonly double HOUR_HEIGHT_FACTOR = 1.0 / 24;
        static readonly double EVENTS_LAYOUT_HEIGHT = 1680; // 24 * 70
        /// <summary>
        /// 70 pixels per hour row. Static fields initialize in declaration order, so this must stay
        /// below the values it uses.
        /// </summary>
        static readonly double EVENTS_LAYOUT_HOUR_ROW_HEIGHT = EVENTS_LAYOUT_HEIGHT / HOURS_IN_DAY;
        static readonly GridLength EVENTS_LAYOUT_HOUR_ROW_HEIGHT_GRID = new GridLength(EVENTS_LAYOUT_HOUR_ROW_HEIGHT);
        public static readonly double TIMELINE_MARKER_HEIGHT = 2;
        /// <summary>
        /// One minute as a fraction of the day, 1 / 1440.
        /// </summary>
        public static readonly double TIMELINE_MARKER_HEIGHT_TIME_UNIT = 1 / MINUTES_IN_HOUR * HOUR_HEIGHT_FACTOR;
        /// <summary>
        /// The hour-label column width, reused as the left inset of the events layout and the time
        /// lines.
        /// </summary>
        public static readonly GridLength EVENTS_LAYOUT_HOUR_COLUMN_WIDTH = new GridLength(60);
        static readonly Thickness EVENTS_LAYOUT_HOUR_COLUMN_PADDING = new Thickness(EVENTS_LAYOUT_HOUR_COLUMN_WIDTH.Value, 0, 0, 0);

        #region BindableProperties

        public static BindableProperty WeekDayLabelSourceProperty = BindableProperty.Create(
                propertyName: "WeekDayLabelSource",
                returnType: typeof(IEnumerable),
                declaringType: typeof(WeeklyGrid),
                defaultValue: default(IEnumerable),
                defaultBindingMode: BindingMode.TwoWay,
                validateValue: null,
                propertyChanged: (bindable, oldValue, newValue) => OnWeekDayLabelSourceChanged(bindable, (IEnumerable)oldValue, (IEnumerable)newValue));

        /// <summary>
        /// Xamarin.Forms calls propertyChanged only when the new value differs from the old, so
        /// assigning the same collection instance again does not rebuild.
        /// </summary>
        public static BindableProperty EventsSourceProperty = BindableProperty.Create(
                   propertyName: "EventsSource",
                   returnType: typeof(IEnumerable),
                   declaringType: typeof(WeeklyGrid),
                   defaultValue: default(IEnumerable),
                   defaultBindingMode: BindingMode.TwoWay,
                   validateValue: null,
                   propertyChanged: (bindable, oldValue, newValue) => OnEventsSourceChanged(bindable, (IEnumerable)oldValue, (IEnumerable)newValue));

        /// <summary>
        /// This default is taken once, when the type is first initialized, not per instance; the
        /// same holds for DateTime.Today as the CurrentDate default.
        /// </summary>
        public static BindableProperty SelectedDayProperty = BindableProperty.Create(
                    propertyName: "SelectedDay",
                    returnType: typeof(DateTime),
                    declaringType: typeof(WeeklyGrid),
                    defaultValue: DateTime.Now,
                    defaultBindingMode: BindingMode.TwoWay,
                    validateValue: null,
                    propertyChanged: (bindable, oldValue, newValue) => OnSelectedDayChanged(bindable, (DateTime)oldValue, (DateTime)newValue));

        public static readonly BindableProperty Is24hTimeProperty = BindableProperty.Create(
                    propertyName: "Is24hTime",
                    returnType: typeof(bool),
                    declaringType: typeof(WeeklyGrid),
                    defaultValue: true,
                    defaultBindingMode: BindingMode.TwoWay,
                    validateValue: null,
                    propertyChanged: (bindable, oldValue, newValue) => OnIs24hTimeChanged(bindable, (bool)oldValue, (bool)newValue));

        public static readonly BindableProperty CurrentDateProperty = BindableProperty.Create(
                    propertyName: "CurrentDate",
                    returnType: typeof(DateTime),
                    declaringType: typeof(WeeklyGrid),
                    defaultValue: DateTime.Today,
                    defaultBindingMode: BindingMode.TwoWay,
                    validateValue: null,
                    propertyChanged: (bindable, oldValue, newValue) => OnCurrentDateChanged(bindable, (DateTime)oldValue, (DateTime)newValue));

        public static readonly BindableProperty CurrentHourMarkerVisibleProperty = BindableProperty.Create(
                    propertyName: "CurrentHourMarkerVisible",
                    returnType: typeof(bool),
                    declaringType: typeof(WeeklyGrid),
                    defaultValue: true,
                    defaultBindingMode: BindingMode.TwoWay,
                    validateValue: null,
                    propertyChanged: (bindable, oldValue, newValue) => OnCurrentHourMarkerVisibleChanged(bindable, (bool)oldValue, (bool)newValue));

        #endregion

    }
}
