/*
 * View model for a profile's message list screen. It loads screen messages through the database
 * service for one of three views (active, old, or a single day) and turns each result into a
 * MessageVM with display texts. It also exposes a type-filtered subset for binding. Changing
 * SelectedBtnIndex or ListingDate calls RefreshModel, which starts an async query that continues
 * into srvc_GetScreenMessagesCompleted; that fills Messages, and UpdateFilteredList derives
 * FilteredMessages from the shared filters collection that the four filter-state properties edit.
 * NavigEnabled and PageBusy are switched off when a load starts and back on when it ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Windows.Input;
using DorveRex.Core;
using DorveRex.Core.Business;
using static DorveRex.Core.Dependentor;
using DorveRex.Core.LocalModel;
using JaltaLin.Contracts;

namespace Cyvimex
{
    public class MessagesVM : ProfileToolbarCommands<Profile, IDBMultiProfileService>, INotifyPropertyChanged, IModelRefresher
    {
        /// <summary>
        /// Holds the message types currently shown; each filter-state setter adds or removes its
        /// type here, and UpdateFilteredList reads it.
        /// </summary>
        private ICollection<MessageType> filters;
        private bool _BirthdayFilterState;
        private bool _ReminderFilterState;
        private bool _GeneralFilterState;
        private bool _MenuFilterState;
        private string _Status;
        private DateTime _ListingDate;
        private bool _NavigEnabled;
        private IList<MessageVM> _FilteredMessages;
        private IList<MessageVM> _Messages;
        private int _SelectedBtnIndex;
	    private bool _HintTextVisible;

		public MessagesVM(IDBMultiProfileService dbService, Profile profile)
            : base(dbService, profile)
        {
            Initialize();
        }

        private void Initialize()
        {
            // Fields are set directly here so construction does not trigger the reload that the
            // ListingDate and SelectedBtnIndex setters perform.
            _ListingDate = DateTime.Now.Date;
            // The order of these entries matches the SelectionType values (Active 0, Old 1, Day
            // 2), so a bound selector index maps straight onto SelectedBtnIndex.
            MessagesSelection = new List<string> { AppResources.Active, AppResources.Old, AppResources.DayCapital };
            _SelectedBtnIndex = Configuration.Current.DisplayOnly ? (int) SelectionType.Active : (int)SelectionType.Day;

			MessageClickedCommand = new Command((p) => 
            {
                if (p != null)
                {
                    EditMessage((MessageVM)p);
                }
            });
            CurrentDayCommand = new Command(p => { ShowCurrentDay(DateTime.Now.Date); }, p => true);
	        // The command parameter is cast to DateTime, so the binding must pass the currently
	        // shown date or the cast throws.
	        PrevDayCommand = new Command(p => { ShowPreviousDay((DateTime)p); }, p => true);
	        NextDayCommand = new Command(p => { ShowNextDay((DateTime)p); }, p => true);

            NavigEnabled = true;
			PageBusy = false;
            InfoText = String.Format(AppResources.InfoMessagesList, Profile.Name);
            PageTitle = AppResources.Messages;

            // All four types start in the list, so the setter calls below add nothing;
            // UpdateFilteredList does nothing yet because Messages is still null.
            filters = new List<MessageType>{MessageType.Regular, MessageType.Birthday, MessageType.Reminder, MessageType.Menu};
	        BirthdayFilterState = true;
			ReminderFilterState = true;
			GeneralFilterState = true;
	        MenuFilterState = true;
        }

        public void RefreshModel()
        {
            // Navigation is disabled until the continuation finishes, so day commands cannot start
            // overlapping loads through the bound UI.
            PageBusy = true;
            NavigEnabled = false;

            // The Old query passes null and today as the two bounds, Active passes today and null,
            // and Day asks from ListingDate to the next midnight; for example, listing 5 March
            // queries 5 March 00:00 to 6 March 00:00.
            if (_SelectedBtnIndex == (int) SelectionType.Old)
                dbService.GetScreenMessagesAsync(null, DateTime.Now.Date).ContinueWith(srvc_GetScreenMessagesCompleted);
            else if (_SelectedBtnIndex == (int) SelectionType.Active)
                dbService.GetScreenMessagesAsync(DateTime.Now.Date, null).ContinueWith(srvc_GetScreenMessagesCompleted).ConfigureAwait(false);
            else if (_SelectedBtnIndex == (int) SelectionType.Day)
                dbService.GetScreenMessagesAsync(ListingDate.Date, ListingDate.Date.AddDays(1)).ContinueWith(srvc_GetScreenMessagesCompleted);
        }

	    private void FormatTexts(MessageVM msg, ScreenMessageModel m)
	    {
		    var timeFormat = DateTimeSettings.GlobalInstance.Is24HTimeFormat()
			    ? DateTimeFormatter.Get24hTime
			    : DateTimeFormatter.Get12hTimeAP;

		    // A message counts as whole day if flagged FullDay, or if it starts at midnight and
		    // has no leave time or one at 23:59 or later. Example: ValidFrom 09:30 with LeaveTime
		    // 11:00 in 24h mode gives " 09:30 - 11:00"; ValidFrom 00:00 with no LeaveTime gives
		    // the whole-day text.
		    var timeText = m.FullDay || ((!m.LeaveTime.HasValue || m.LeaveTime.Value.TimeOfDay >= new TimeSpan(23, 59, 0)) && m.ValidFrom.TimeOfDay <= new TimeSpan(0, 0, 0))
			    ? AppResources.WholeDay
			    : " " + m.ValidFrom.ToString(timeFormat) + (m.LeaveTime.HasValue ? " - " + m.LeaveTime.Value.ToString(timeFormat) : "");

			var dateString = m.OccurrenceTime.ToString("d");

		    // Single and any interval type not listed here produce an empty repetition label.
		    var repetitionText = m.IntervalType == IntervalTypes.Weekly
			    ? AppResources.Weekly
			    : m.IntervalType == IntervalTypes.Monthly
				    ? AppResources.Monthly
				    : m.IntervalType == IntervalTypes.Yearly
					    ? AppResources.Yearly
					    : m.IntervalType == IntervalTypes.Daily
						    ? AppResources.Daily
						    : m.IntervalType == IntervalTypes.WeekDays
							    ? AppResources.WeekDays
							    : m.IntervalType == IntervalTypes.Single
						    ? ""
						    : "";

			// In Day view a single message's validity range is left blank, since the selected day
			// already says when it applies; all other cases show "from - to", or only "from" when
			// ValidTo is null.
			var validityText =
			    _SelectedBtnIndex != (int) SelectionType.Day || m.IntervalType != IntervalTypes.Single
				    ? m.ValidFrom.ToString("d") + (m.ValidTo.HasValue ? " - " + m.ValidTo.Value.ToString("d") : "")
				    : "";

		    msg.ValidityText = validityText;
		    msg.TimeText = timeText;
		    msg.DateText = dateString;
		    msg.RepetitionText = repetitionText;
	    }

        /// <summary>
        /// Runs as the continuation of the query started in RefreshModel. A faulted or cancelled
        /// task puts the exception message, or null on cancellation, into Status and leaves the
        /// previous Messages in place.
        /// </summary>
        private async Task srvc_GetScreenMessagesCompleted(Task<IEnumerable<WithProfileId<ScreenMessageModel>>> task)
        {
            if (task.Status == TaskStatus.RanToCompletion)
            {
                try
                {
	                Messages = await MessageVMsFromScreenMessageModels(task.Result);
                    // FilteredMessages briefly points at the full list before UpdateFilteredList
                    // replaces it with a filtered copy.
                    FilteredMessages = Messages;
                    UpdateFilteredList();
                }
                catch (Exception ex)
                {
                    Status = ex.Message;
                }
            }
            else
            {
                Status = task.Exception?.Message;
            }

            // The hint to add a message is hidden in the Old view even when that list is empty.
            HintTextVisible = (Messages == null || Messages.Count == 0) && !(_SelectedBtnIndex == (int)SelectionType.Old);
            NavigEnabled = true;
			PageBusy = false;
        }

	    /// <summary>
	    /// Models are processed one at a time, so each reminder's schedule lookup is awaited before
	    /// the next message is built; the result keeps the input order.
	    /// </summary>
	    private async Task<List<MessageVM>> MessageVMsFromScreenMessageModels(IEnumerable<WithProfileId<ScreenMessageModel>> models)
	    {
		    var vms = new List<MessageVM>();
		    foreach (var model in models)
		    {
			    var msg = model.Item;

			    var vm = new MessageVM
			    {
				    ID = msg.Id,
				    RecurenceImage = msg.IntervalType != IntervalTypes.Single ? "RecurrenceMessage.png" : null,
				    Type = msg.Type,
				    ForProfile = Profile.Select(model.ForProfileId),
			    };

			    switch (msg.Type)
			    {
				    case MessageType.Birthday:
					    vm.Message = BirthdayContentGenerator.Generate(msg.BirthdayName, msg.BirthYear,
						    msg.BirthMonth, msg.BirthDay, msg.ShowAge);
					    break;
				    case MessageType.Reminder:
					    // A reminder without a schedule id only sets Status; its Message stays
					    // unset, and it is still formatted and added to the list.
					    if (!msg.EventScheduleId.HasValue)
					    {
						    Status = "Invalid reminder";
					    }
					    else
					    {
						    // Requires dbService to also implement IDBUserService; otherwise the
						    // cast throws, and the exception surfaces as Status in
						    // srvc_GetScreenMessagesCompleted.
						    var ev = await ((IDBUserService)dbService).SelectProfile(vm.ForProfile.Id)
							    .GetEventScheduleDetailsAsync(msg.EventScheduleId.Value);

						    vm.Message = new ReminderContentGenerator(true)
							    .Generate(ev.Title, ev.FirstOccurrence, msg.ValidFrom, ev.FullDay);
					    }
					    break;
				    default:
					    vm.Message = msg.Message;
					    break;
			    }

			    FormatTexts(vm, msg);
				vms.Add(vm);
		    }

		    return vms;
	    }

        public bool BirthdayFilterState
        {
            get { return _BirthdayFilterState; }
            set
            {
                _BirthdayFilterState = value;
                // Adding only when absent keeps the list free of duplicates when true is assigned
                // repeatedly; the same pattern applies to the other three filter setters.
                if (_BirthdayFilterState && !filters.Contains(MessageType.Birthday))
                {
                    filters.Add(MessageType.Birthday);
                }
                else if (!_BirthdayFilterState)
                {
                    filters.Remove(MessageType.Birthday);
                }
                // Re-filtering happens on every assignment, even when the value is unchanged, and
                // the change notification always fires.
                UpdateFilteredList();
                NotifyPropertyChanged("BirthdayFilterState");
            }
        }

        public bool ReminderFilterState
        {
            get { return _ReminderFilterState; }
            set
            {
                _ReminderFilterState = value;
                if (_ReminderFilterState && !filters.Contains(MessageType.Reminder))
                {
                    filters.Add(MessageType.Reminder);
                }
                else if (!_ReminderFilterState)
                {
                    filters.Remove(MessageType.Reminder);
                }
                UpdateFilteredList();
                NotifyPropertyChanged("ReminderFilterState");
            }
        }

        public bool GeneralFilterState
        {
            get { return _GeneralFilterState; }
            set
            {
                _GeneralFilterState = value;
                if (_GeneralFilterState && !filters.Contains(MessageType.Regular))
                {
                    filters.Add(MessageType.Regular);
                }
                else if (!_GeneralFilterState)
                {
                    filters.Remove(MessageType.Regular);
                }
                UpdateFilteredList();
                NotifyPropertyChanged("GeneralFilterState");
            }
        }

        public bool MenuFilterState
        {
            get { return _MenuFilterState; }
            set
            {
                _MenuFilterState = value;
                if (_MenuFilterState && !filters.Contains(MessageType.Menu))
                {
                    filters.Add(MessageType.Menu);
                }
                else if (!_MenuFilterState)
                {
                    filters.Remove(MessageType.Menu);
                }
                UpdateFilteredList();
                NotifyPropertyChanged("MenuFilterState");
            }
        }

        /// <summary>
        /// When no load has finished, Messages is null and FilteredMessages keeps its old value.
        /// </summary>
        private void UpdateFilteredList()
        {
            if (Messages != null)
                FilteredMessages = Messages.Where(m => filters.Contains(m.Type)).ToList();
        }

        public string Status
        {
            get { return _Status; }
            set
            {
                if (_Status != value)
                {
                    _Status = value;
                    NotifyPropertyChanged("Status");
                }
            }
        }

        public DateTime ListingDate
        {
            // The getter strips the time of day, but the setter compares the raw value, so a
            // different time on the same day still triggers a reload.
            get { return _ListingDate.Date; }
            set
            {
                if (_ListingDate != value)
                {
                    _ListingDate = value;
                    // Reloads before notifying, so bound views see the busy state, then the new
                    // day name and the Today button state.
                    RefreshModel();
                    // CurrentDayText and TodayBtnEnabled are derived from _ListingDate and have no
                    // setters of their own, so they are notified here.
                    NotifyPropertyChanged("CurrentDayText");
                    NotifyPropertyChanged("TodayBtnEnabled");
                    NotifyPropertyChanged("ListingDate");
                }
            }
        }

        public bool NavigEnabled
        {
            get { return _NavigEnabled; }
            set
            {
                if (_NavigEnabled != value)
                {
                    _NavigEnabled = value;
                    NotifyPropertyChanged("NavigEnabled");
                }
            }       
        }

        public IList<MessageVM> FilteredMessages
        {
            get { return _FilteredMessages; }
            set
            {
                if (_FilteredMessages != value)
                {
                    _FilteredMessages = value;
                    NotifyPropertyChanged("FilteredMessages");
                }
            }
        }

        public IList<MessageVM> Messages
        {
            get { return _Messages; }
            set
            {
                if (_Messages != value)
                {
                    _Messages = value;
                    NotifyPropertyChanged("Messages");
                }
            }
        }

        public int SelectedBtnIndex
        {
            get { return _SelectedBtnIndex; }
            set
            {
                if (_SelectedBtnIndex != value)
                {
                    _SelectedBtnIndex = value;
                    NotifyPropertyChanged("SelectedBtnIndex");
                    // IsDayView and IsActiveView derive from the index, so they are notified with
                    // it.
                    NotifyPropertyChanged("IsDayView");
					NotifyPropertyChanged("IsActiveView");
					(AddMsgCommand as Command)?.CanActionInvalid();
                    // Switching views always reloads, because each view queries a different date
                    // range.
                    RefreshModel();
                }
            }
        }

        public bool IsDayView => SelectedBtnIndex == (int)SelectionType.Day;

	    public bool IsActiveView => SelectedBtnIndex == (int) SelectionType.Active;

		public string InfoText { get; set; }
        public string PageTitle { get; set; }

        public ICollection<string> MessagesSelection { get; set; }
        public bool PageBusy { get; set; }

        public bool HintTextVisible
        {
            get { return _HintTextVisible; }
            set
            {
                if (_HintTextVisible != value)
                {
                    _HintTextVisible = value;
                    NotifyPropertyChanged("HintTextVisible");
                }
            }
        }

        public string HintText => AppResources.ToAddMessageToDisplay;

	    /// <summary>
	    /// Uses the unstripped field; only the day of week matters here, so the time part has no
	    /// effect.
	    /// </summary>
	    public string CurrentDayText => CultureSettings.GetCultureFullDayName(_ListingDate.DayOfWeek, true);
        /// <summary>
        /// The Today button is disabled only while the listed date is the current day.
        /// </summary>
        public bool TodayBtnEnabled => _ListingDate.Date != DateTime.Today;

        public ICommand MessageClickedCommand { get; set; }
        public ICommand PrevDayCommand { get; set; }
        public ICommand NextDayCommand { get; set; }
        public ICommand CurrentDayCommand { get; set; }

        #region PropertyChange management

        private void NotifyPropertyChanged(string propertyName)
        {
            // Skips raising when no handler is attached.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        protected override bool CanAddMessage()
        {
			// Adding is allowed in Active view, or in Day view for today or later, and only if the
			// base check also agrees. Example: Day view listing yesterday gives false, so the add
			// command is disabled.
			return (SelectedBtnIndex == (int) SelectionType.Active || (SelectedBtnIndex == (int)SelectionType.Day && ListingDate >= DateTime.Now.Date)) && base.CanAddMessage();
		}

        protected override void ShowInfoScreen()
        {
            PageTitle = AppResources.InfoMessagesTitle;
            base.ShowInfoScreen();
        }

		private enum SelectionType
		{
			Active = 0,
			Old = 1,
			Day = 2
		}

        #region Private Methods

        private void ShowPreviousDay(DateTime currentDate)
        {
            // Rebuilds from ticks with Unspecified kind, so the new ListingDate carries no Local
            // or Utc marking from the incoming value.
            ListingDate = new DateTime(currentDate.AddDays(-1).Ticks, DateTimeKind.Unspecified);
        }

        private void ShowNextDay(DateTime currentDate)
        {
            ListingDate = new DateTime(currentDate.AddDays(1).Ticks, DateTimeKind.Unspecified);
        }

        private void ShowCurrentDay(DateTime currentDate)
        {
            // Passing today's date while already on today changes nothing and triggers no reload.
            ListingDate = new DateTime(currentDate.Ticks, DateTimeKind.Unspecified);
        }
        #endregion
    }
}
