/*
 * Shows an organisation's communication log as pages of entries grouped by day. Initialize
 * prepares the filters and loads the first page. RefreshModel resets paging and reloads page 0
 * using the current FiltersVM values. Each result becomes entry view models grouped by date, which
 * either replace the shown groups or are appended to them, merging a shared day at the boundary.
 * Setting LastItemReached requests the next page while no load runs and more entries remain;
 * commands forward clicks, filter and back actions through the public handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using static DorveRex.Core.Dependentor;
using Cyvimex;
using DorveRex.Core.LocalModel;

namespace DorveRex.Core.ViewModels
{
	public class OrgCommunicationLogVM : ToolbarCommands, INotifyPropertyChanged
	{

		public EventHandler<CommunicationLogEntryVM> EntryClicked;
		public EventHandler NewEntryClicked;
		public EventHandler InfoScreenBackPressed;

		public event Action<CommLogFiltersVM> ShowFiltersClicked;



		private bool _IsLoading = false;

		private System.Collections.ObjectModel.ObservableCollection<Grouping<DateTime, CommunicationLogEntryVM>> _CommLogEntries;
		private bool _HasMoreEntries = false;
		private string _UserFeedback;

		private bool _FiltersPopupVisible;
		public CommLogFiltersVM FiltersVM { get; private set; }
		public bool ClearFilterButtonVisible { get; set; } = true;
		public bool ShowFilterButtonVisible { get; set; } = true;
		/// <summary>
		/// Index of the next page to request; ShowEntries advances it only when the last result
		/// signalled more rows.
		/// </summary>
		private int currentEntriesPage = 0;
		/// <summary>
		/// Page size; a result longer than this is read as "more rows exist".
		/// </summary>
		private readonly int entriesPerPage = 20;

		/// <summary>
		/// Holds the most recent page result only, not all loaded entries.
		/// </summary>
		private IEnumerable<CommunicationLogModel> commLogs;

		private readonly IDBUserService dbService;

		public OrgCommunicationLogVM(IDBUserService dbService)
		{
			this.dbService = dbService;
			FiltersVM = new CommLogFiltersVM(false);
			// Copied into every entry and group view model: 20 on desktop, 0 otherwise.
			FontSize = Configuration.Current.DesktopView ? 20f : 0f;
			commLogs = new List<CommunicationLogModel>();
			InitializeCommands();
		}

		public bool IsLoading
		{
			get { return _IsLoading; }
			set
			{
				if (_IsLoading != value)
				{
					_IsLoading = value;
					NotifyPropertyChanged();
				}
			}
		}

		public System.Collections.ObjectModel.ObservableCollection<Grouping<DateTime, CommunicationLogEntryVM>> CommLogEntries
		{
			get { return _CommLogEntries; }
			set
			{
				_CommLogEntries = value;
				NotifyPropertyChanged();
			}
		}

		public bool HasMoreEntries
		{
			get { return _HasMoreEntries; }
			set
			{
				if (_HasMoreEntries != value)
				{
					_HasMoreEntries = value;
					NotifyPropertyChanged();
				}
			}
		}

		public string PageTitle { get; set; }
		public string InfoText { get { return AppResourcesDisplay.InfoCommunicationLog; } }

		/// <summary>
		/// Write-only; setting true requests another page through LoadMoreCommLogs' guard.
		/// </summary>
		public bool LastItemReached
		{
			set
			{
				if (value)
				{
					LoadMoreCommLogs();
				}
			}
		}

		public float FontSize { get; set; }

		public bool FeedbackPopupVisible { get; set; }
		public string UserFeedback
		{
			get { return _UserFeedback; }
			set
			{
				if (_UserFeedback != value)
				{
					_UserFeedback = value;
					((Command)SendFeedbackCommand).CanActionInvalid();
					NotifyPropertyChanged();
				}
			}
		}

		public bool FiltersPopupVisible
		{
			get
			{
				return _FiltersPopupVisible;
			}
			set
			{
				if (_FiltersPopupVisible != value)
				{
					_FiltersPopupVisible = value;
					NotifyPropertyChanged();
				}
			}
		}
		public bool FiltersEnabled { get; set; }
		public bool FilterSelected => FiltersVM?.FilterSelected ?? false;

		public ProfileCarerModel CurrentUser { get; private set; }

		public ICommand RefreshCommand { get; set; }
		public ICommand EntryClickedCommand { get; set; }

		public ICommand ShowFiltersCommand { get; set; }
		public ICommand ClearFiltersCommand { get; set; }
		public ICommand SendFeedbackCommand { get; set; }

		public void Initialize()
		{
			// Filters must be initialized before RefreshModel reads their values for the first
			// request.
			FiltersVM.Initialize(dbService);
			RefreshModel();

			Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
			{
				FiltersEnabled = true;
				NotifyPropertyChanged(nameof(FiltersEnabled));
			});
		}

		public void RefreshModel()
		{
			// FilterSelected is computed from FiltersVM, so it is re-announced on every refresh.
			NotifyPropertyChanged(nameof(FilterSelected));
			// Resetting first makes the request ask for page 0, and clearing HasMoreEntries makes
			// ShowEntries replace the shown groups rather than append.
			ResetPaging();
			GetCommunicationLogs();
		}

		private void GetCommunicationLogs()
		{
			IsLoading = true;

			// The continuation may run off the UI thread; ShowEntries marshals the list updates
			// onto the main thread.
			dbService.GetOrgCommunicationLogs(currentEntriesPage, entriesPerPage, FiltersVM.FilterJournalTagId,
				FiltersVM.FilterUnitId, FiltersVM.FilterProfileTagId, FiltersVM.IsImportant, FiltersVM.Remarks,
				FiltersVM.From, FiltersVM.To)
					.ContinueWith(GetCommLogEntriesCompleted);
		}

		private void LoadMoreCommLogs()
		{
			// Prevents overlapping requests and requests past the last page.
			if (!IsLoading && HasMoreEntries)
			{
				GetCommunicationLogs();
			}
		}

		private void ShowEntries()
		{
			var timeFormat = DateTimeSettings.GlobalInstance.Is24HTimeFormat() ? DateTimeFormatter.Get24hTime : DateTimeFormatter.Get12hTimeAP;

			var count = commLogs.Count();

			// With 20 per page, 21 returned rows show the first 20 and the extra row only signals
			// more; 20 or fewer rows are all shown and HasMoreEntries turns false.
			var grouped = entriesPerPage > 0 && count > entriesPerPage
							? GroupEntries(new System.Collections.ObjectModel.ObservableCollection<CommunicationLogEntryVM>(commLogs.Take(count - 1).Select(ev =>
							{
								return CreateEntryVM(ev, timeFormat);
							}).ToList()))
						  : GroupEntries(new System.Collections.ObjectModel.ObservableCollection<CommunicationLogEntryVM>(commLogs.Select(ev =>
							{
                                return CreateEntryVM(ev, timeFormat);
                            }).ToList()));

			Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
			{
				// Appends only when groups are already shown and the previous page reported more;
				// a refresh or first load goes to the replace branch.
				if (CommLogEntries != null && grouped.Count() > 0 && HasMoreEntries)
				{
					var lastVisibleGroup = CommLogEntries.LastOrDefault();
					var firstNewGroup = grouped.FirstOrDefault();

					// When the previous page ended on the same day the new page starts with, those
					// entries join the existing group so the day heading is not repeated.
					if (lastVisibleGroup != null &&
						firstNewGroup != null &&
						lastVisibleGroup.Key.Date == firstNewGroup.Key.Date)
					{
						foreach (var entry in firstNewGroup)
						{
							lastVisibleGroup.Add(entry);
						}
						grouped.Remove(firstNewGroup);
					}
					// A new collection is assigned so the setter raises the change notification.
					CommLogEntries = new System.Collections.ObjectModel.ObservableCollection<Grouping<DateTime, CommunicationLogEntryVM>>(CommLogEntries.Concat(grouped));
				}
				else
				{
					currentEntriesPage = 0;
					CommLogEntries = grouped;
				}
				// count is the raw result size, so incrementing the page index lets the next
				// request fetch the following page.
				HasMoreEntries = entriesPerPage > 0 && count > entriesPerPage;
				if (HasMoreEntries) currentEntriesPage++;

				IsLoading = false;
			});
		}

		private void GetCommLogEntriesCompleted(Task<IEnumerable<CommunicationLogModel>> task)
		{
			// On fault or cancellation, only the loading flag is cleared; shown entries and paging
			// state stay as they were.
			if (task.Status == TaskStatus.RanToCompletion)
			{
				commLogs = task.Result;
				ShowEntries();
			}
			else
			{
				IsLoading = false;
			}
		}

		private CommunicationLogEntryVM CreateEntryVM(CommunicationLogModel log, string timeFormat)
		{
			string author;
			// Author text: without a display name, the EnteredBy format with the organisation
			// name; without an organisation, the display name; with both, "organisation : name".
			if (string.IsNullOrWhiteSpace(log.DisplayName))
            {
				author = string.Format(AppResources.EnteredBy, log.OrganizationName);
			}
			else if (string.IsNullOrWhiteSpace(log.OrganizationName))
            {
				author = log.DisplayName;
            }
			else
            {
				author = $"{log.OrganizationName} : {log.DisplayName}";
			}

			var ev = new CommunicationLogEntryVM(log)
			{
				ProfileName = log.ProfileShortName,
				Author = author,
				ConfirmedByAt = AppResourcesDisplay.NotConfirmed,
				Confirmed = CommunicationLogEntryStatus.NotConfimred
			};

			// Highlighted entries get a fixed highlight colour; others are white.
			ev.BackgroundColor = log.Highlighted ? Drawing.GlobalInstance.ColorFromHex("#FFFF64") : Drawing.GlobalInstance.ColorWhite;

			var eDate = log.Time;
			// Icelandic culture writes the day without a leading zero followed by a dot; the time
			// part follows the 12- or 24-hour setting.
			ev.DateCreated = eDate.ToString(CultureSettings.IsIcelandic ? "ddd d. MMMMM yyyy " + timeFormat : "ddd dd MMMMM yyyy " + timeFormat, CultureSettings.CurrentCulture);

			ev.HasPersonalNote = false;

			ev.FontSize = FontSize;

			return ev;
		}

		private void InitializeCommands()
		{
			CurrentUser = new ProfileCarerModel()
			{
				CarerId = dbService.UserId,
			};

			RefreshCommand = new Command(p =>
			{
				RefreshModel();
			});

			EntryClickedCommand = new Command(p =>
			{
				// Clicks are forwarded only while online; otherwise a five-second toast is shown.
				if (CheckIfConnected())
					EntryClicked?.Invoke(this, (CommunicationLogEntryVM)p);
			}, p => true);

			CancelCommand = new Command(p =>
			{
				InfoScreenBackPressed?.Invoke(this, EventArgs.Empty);
			});

			ShowFiltersCommand = new Command(p =>
			{
				((Command)CancelCommand)?.CanActionInvalid();
				// The filters view model itself is handed to the listener, so changes made there
				// feed the next RefreshModel.
				ShowFiltersClicked?.Invoke(FiltersVM);
			});

			ClearFiltersCommand = new Command(p =>
			{
				FiltersVM.ClearFilters();
			});
		}

		private System.Collections.ObjectModel.ObservableCollection<Grouping<DateTime, CommunicationLogEntryVM>> GroupEntries(IEnumerable<CommunicationLogEntryVM> entries)
		{
			IEnumerable<Grouping<DateTime, CommunicationLogEntryVM>> groupedEvents = null;

			if (entries != null)
			{
				// Keyed by calendar date; GroupBy keeps the order in which each day first appears,
				// so groups follow the service's order.
				groupedEvents = entries.GroupBy(
				   e => e.Time.Date,
				   e => e,
				   (key, elements) => new Grouping<DateTime, CommunicationLogEntryVM>(key.Date, elements)
				   {
					   GroupDate = key.ToString(CultureSettings.IsIcelandic ? "dddd d. MMMMM" : "dddd dd MMMMM", CultureSettings.CurrentCulture),
					   FontSize = FontSize
				   }
				);
			}

			// Null only when no entries were passed.
			return groupedEvents != null ? new System.Collections.ObjectModel.ObservableCollection<Grouping<DateTime, CommunicationLogEntryVM>>(groupedEvents) : null;
		}

		private bool CheckIfConnected()
		{
			// Check if the user can request new values from the api
			var connected = false;
			if (NetworkControl.GlobalInstance.Connected())
			{
				connected = true;
			}
			else
			{
				// If there is no internet connection, show an info taost:

				UserDialogs.GlobalInstance.InfoToast(AppResourcesDisplay.NotConnectedToInternet, 5000);
			}
			return connected;
		}

		private void ResetPaging()
		{
			// Clearing HasMoreEntries makes the next ShowEntries call take the replace branch.
			HasMoreEntries = false;
			currentEntriesPage = 0;
		}

		public event PropertyChangedEventHandler PropertyChanged;
		protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				var e = new PropertyChangedEventArgs(propertyName);
				handler(this, e);
			}
		}
	}
}
