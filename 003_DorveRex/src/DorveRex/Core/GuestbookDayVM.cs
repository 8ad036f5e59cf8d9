using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Cyvimex;
using static DorveRex.Core.Dependentor;

namespace DorveRex.Core
{
	/// <summary>
	/// GuestbookDayVM contains all the properties and methods needed to present a day overview of the guestbooks for a patient, 
	/// including reporting changes back to the views referencing this ViewModel
	/// </summary>
	public class GuestbookDayVM : INotifyPropertyChanged, IModelRefresher
	{
		#region Events
		#region GuestbookEntrySignEventArgs
		/// <summary>
		/// Provides arguments from the attended event for a visit
		/// </summary>
		/// The ProfileId also identifies the profile that the attends the visit
		/// If the attends profile is this.profile, then it is a visit created by this profile
		/// If not, it is a visit created by someone else
		/// <param name="profileId">The profile that attends the event</param>
		/// <param name="ProfileEventScheduleId">The unique identifier of the visit-connection between the ProfileEvent and EventSchedule</param>
		/// <param name="Time">The due time of the visit</param>
		/// <param name="EventScheduleId">The unique identifier of the visit (EventSchedule)</param>
		public class GuestbookEntrySignEventArgs : EventArgs
		{
			/// <summary>
			/// The unique identoifier of the profile that attends the event
			/// </summary>
			public Guid ProfileId { get; set; }
			/// <summary>
			/// The unique identifier of the Visit-connection between the event and the profile that should attend the event
			/// </summary>
			/// It is used on the backend as the entry for the approve event
			public Guid ProfileEventScheduleId { get; set; }
			/// <summary>
			/// The due time of the visit
			/// </summary>
			public DateTime Time { get; set; }
			/// <summary>
			/// The unique identifier of the visit
			/// </summary>
			public Guid EventScheduleId { get; set; }
		}

		/// <summary>
		/// For Visit Event Logic:
		/// This event should be raised by whatever presenter that is active at the time the Guestbook is clicked on
		/// </summary>
		public EventHandler<GuestbookEntrySignEventArgs> SignInClicked;
		#endregion
		#endregion

		#region Variables
		protected Profile profile;
		protected IDBMultiProfileService dbService;
		private IEnumerable<GuestbookEntryVM> _Visits;
		private bool _HintTextVisible;
		private string _TitleDate;
		private string _Title;
		private bool _PageBusy;
		#endregion

		#region Constructor + Initialization
		/// <summary>
		/// Initialize and instantiate the Viewmodel
		/// </summary>
		/// <param name="dbService">The database instance to use for contacting the local database</param>
		/// <param name="profile">The profile this Viewmodel belongs to</param>
		/// <param name="startDate">From which date to look for guestbooks to display</param>
		/// <param name="endDate">Until which date to look for guestbooks to display. This date is inclusive</param>
		public GuestbookDayVM(IDBMultiProfileService dbService, Profile profile, DateTime startDate, DateTime endDate)
		{
			this.profile = profile;
			this.dbService = dbService;
			// The dates must be set before Initialize, because SetDateLabel formats BeginDate. The
			// constructor loads nothing; RefreshModel has to be called to fetch visits.
			BeginDate = startDate;
			EndDate = endDate; 
			Initialize();
		}

		/// <summary>
		/// Perform the actual initialize
		/// As the parameters needed to initialize the instance is passed through the constructor
		/// this method only performs the common code for the Constructor and the Initialize method
		/// </summary>
		protected void Initialize()
		{
			// The command parameter must be a GuestbookEntryVM, because any other type throws
			// InvalidCastException in the cast.
			EntryClickedCommand = new Command(p => EntryClicked((GuestbookEntryVM)p));
			SetDateLabel();
		}

		public virtual void RefreshModel()
		{
			// Only srvc_GetVisistsCompleted sets this back to false.
			PageBusy = true;
			// ContinueWith with default options runs the handler however the task ends, including
			// on failure or cancellation. It runs off the UI thread, which is why the handler
			// marshals back to the main thread.
			this.dbService.GetVisits(BeginDate, EndDate).ContinueWith(srvc_GetVisistsCompleted);
		}
		#endregion

		#region Variables
		/// <summary>
		/// Used to store where this Viewmodel should start looking for guestbooks
		/// </summary>
		public DateTime BeginDate { get; protected set; }
		/// <summary>
		/// Used to store where this Viewmodel should stop looking for guestbooks
		/// </summary>
		public DateTime EndDate { get; protected set; }

		/// <summary>
		/// This is the collection of guestbook contents. Each time this collection is changed, the Visits property
		/// will check to see if this collection is empty and updates accordingly
		/// </summary>
		public virtual IEnumerable<GuestbookEntryVM> Visits
		{
			get
			{
				return this._Visits;
			}
			set
			{
				// The hint is recalculated even when the same instance is assigned again. It is
				// visible for null or for a collection with no items.
				if (this._Visits != value)
				{
					this._Visits = value;
					NotifyPropertyChanged("Visits");
				}
				// Update the hint text
				HintTextVisible = this._Visits == null || this._Visits.Count() == 0;
			}
		}

		public bool HintTextVisible
		{
			get { return this._HintTextVisible; }
			set
			{
				if (this._HintTextVisible != value)
				{
					this._HintTextVisible = value;
					NotifyPropertyChanged("HintTextVisible");
				}
			}
		}
		public string HintText
		{
			get { return AppResources.ToSignTheGuestbook; }
		}

		/// <summary>
		/// This is the variable that stores the label of the label above the list of events
		/// </summary>
		public string TitleDate
		{
			get
			{
				return this._TitleDate;
			}
			set
			{
				if (this._TitleDate != value)
				{
					this._TitleDate = value;
					NotifyPropertyChanged("TitleDate");
				}
			}
		}

		/// <summary>
		/// This is the variable that stores the label ontop of the titledate label (if any)
		/// </summary>
		public string Title
		{
			get
			{
				return this._Title;
			}
			set
			{
				if (this._Title != value)
				{
					this._Title = value;
					NotifyPropertyChanged("Title");
				}
			}
		}

		public bool PageBusy
		{
			get { return this._PageBusy; }
			set
			{
				if (this._PageBusy != value)
				{
					this._PageBusy = value;
					NotifyPropertyChanged("PageBusy");
				}
			}
		}

		/// <summary>
		/// This property fulfills the requirement set by the iconcalendarwidget to be able to communicate with
		/// its containing viewmodel
		/// </summary>
		public DateTime StartDate
		{
			// This is a read-only alias of BeginDate.
			get
			{
				return this.BeginDate;
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Notifies the views that need to know that this viewmodel has changed
		/// </summary>
		/// <param name="propertyName">The property of this viewmodel that the notification is about</param>
		protected void NotifyPropertyChanged(string propertyName = "")
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		#endregion

		#region Navigation Bar
		public ICommand EntryClickedCommand { get; set; }

		public virtual void PreviousVisits()
		{ }

		public virtual void NextVisits()
		{ }
		#endregion

		#region Database Events
		/// <summary>
		/// Used to process the Completed visitslist
		/// </summary>
		/// <param name="task">The task holding a collection of visits</param>
		protected virtual void srvc_GetVisistsCompleted(System.Threading.Tasks.Task<IEnumerable<WithProfileId<VisitModel>>> task)
		{
			// In order for the changes registered to update the UI properly, we'll have to invoke it on the main thread
			Platform.GlobalInstance.BeginInvokeOnMainThread(
				() =>
				{
					// Result is read only after a successful run, because reading it on a faulted
					// or cancelled task would throw. On failure the previous Visits stay in place
					// and only the hint is shown.
					if (task.Status != System.Threading.Tasks.TaskStatus.RanToCompletion)
					{
						this.HintTextVisible = true;
					}
					else
					{
						// The list is materialized once, so the Count() in the Visits setter and
						// the view's enumeration don't query the visits again. Each load produces
						// a new list instance, so Visits always raises a change notification.
						Visits = task.Result.Select(ev => CreateEntryVM(ev.Item, ev.ForProfileId)).ToList();
					}

				// This runs after either branch, so the busy indicator is cleared even when
				// loading failed.
				PageBusy = false;
				});
		}
		#endregion

		#region Helper Methods
		/// <summary>
		/// Helper method that takes a visit from the model and puts it into a suitable format for the VM
		/// </summary>
		/// <param name="visit">The visit to translate</param>
		/// <returns>A VM with the contents of the visit</returns>
		protected GuestbookEntryVM CreateEntryVM(VisitModel visit, Guid profileId)
		{
			// Create the entry from the visit
			string timeFormatString = DateTimeSettings.GlobalInstance.Is24HTimeFormat() ? DateTimeFormatter.Get24hTime : DateTimeFormatter.Get12hTimeAP;

			// Hours holds the start time alone, or the start and leave times joined by " - " when
			// LeaveTime has a value. Guests falls back to NoGuestsAssigned only when Users is
			// null; an empty list gives an empty string. In the Icelandic format the day has no
			// leading zero and is followed by a period, for example "5." instead of "05".
			GuestbookEntryVM newEntry = new GuestbookEntryVM()
			{
				ForProfileId = profileId,
				ProfileEventScheduleId = visit.ProfileEventScheduleId,
				Time = visit.Time,
				Date = visit.Time.ToString((CultureSettings.IsIcelandic ? "ddd d. MMMMM yyyy" : "ddd dd MMMMM yyyy"), CultureSettings.CurrentCulture),
				Hours = visit.LeaveTime == null ? visit.Time.ToString(timeFormatString) : visit.Time.ToString(timeFormatString) + " - " + visit.LeaveTime.Value.ToString(timeFormatString),
				EventScheduleId = visit.EventScheduleId,
				Guests = visit.Users != null ? string.Join(", ", visit.Users) : AppResources.NoGuestsAssigned,
				Remarks = visit.Remarks,
				Signed = visit.Confirmed ? EventDoneStatus.Done : EventDoneStatus.NotDone
			};

			return newEntry;
		}

		/// <summary>
		/// Invoked when a visit has been clicked in the UI
		/// </summary>
		/// <param name="entry">The visit that has been clicked</param>
		protected void EntryClicked(GuestbookEntryVM entry)
		{
			// Raise the SignInClicked event and provide it with all the needed data
			if (SignInClicked != null)
			{
				// ProfileId is the profile the visit was loaded for, taken from the WithProfileId
				// wrapper in the query result.
				SignInClicked(this, new GuestbookEntrySignEventArgs() { ProfileId = entry.ForProfileId, ProfileEventScheduleId = entry.ProfileEventScheduleId, Time = entry.Time, EventScheduleId = entry.EventScheduleId });
			}
		}

		/// <summary>
		/// For the header above the list of events
		/// </summary>
		protected virtual void SetDateLabel()
		{
			// Writes the backing field directly, so no PropertyChanged is raised. This is only
			// reached from the constructor, before any view can have subscribed, and views read
			// TitleDate once they bind.
			this._TitleDate = BeginDate.ToString((CultureSettings.IsIcelandic ? "d. MMMMM yyyy" : "dd MMMMM yyyy"), CultureSettings.CurrentCulture);
		}
		#endregion

		#region Event Vm helper class
		/// <summary>
		/// This inherits VisitModel so that it carries the schedule ids, Time and Remarks copied in
		/// CreateEntryVM. ForProfileId can only be assigned inside this assembly.
		/// </summary>
		public class GuestbookEntryVM : VisitModel
		{
			#region Variables
			/// <summary>
			/// Used to store the string that will be assigned to the Guest label
			/// </summary>
			public string Guests { get; set; }

			/// <summary>
			/// Used to store the string that will be assigned to the Date label
			/// </summary>
			public string Date { get; set; }

			/// <summary>
			/// Used to store the string that will be assigned to the Hours label
			/// </summary>
			public string Hours { get; set; }

			/// <summary>
			/// Used to store the (and display) if the event has been signed by the assigned profile or not
			/// </summary>
			public EventDoneStatus Signed { get; set; }

			/// <summary>
			/// Used to store whos guestbook entry this is
			/// </summary>
			public Guid ForProfileId { get; internal set; }
			#endregion

			/// <summary>
			/// Create a new instance
			/// </summary>
			public GuestbookEntryVM()
			{ }
		}
		#endregion
		#region INPC impl
		/// <summary>
		/// The event that should be raised if this viewmodel changes, triggering the views that are referring to its properties 
		/// to update their UI representation
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;
		#endregion
	}
}
