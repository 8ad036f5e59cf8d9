/*
 * Backs a paged communication log screen for one profile, with entries grouped by calendar day.
 * After Initialize creates the current user and commands, RefreshModel resets paging and fetches
 * the carer record first if the user has no profile name. It then requests one page of logs using
 * the page index, the page size and the FiltersVM criteria. The completion handler turns each log
 * into an entry view model and groups the entries by day. On the main thread it either replaces
 * the list or appends to it, merging a new first day into the last shown day. Setting
 * LastItemReached to true fetches the next page when one exists and no load is running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using static DorveRex.Core.Dependentor;
using Cyvimex;
using DorveRex.Core.LocalModel;
using JaltaLin.Contracts;
namespace DorveRex.Core;

public class CommunicationLogVM : ProfileModuleVM<Profile, IDBMultiProfileService>
{
	#region Fields

	public event EventHandler ToolbarMoreSelected;
	public EventHandler<CommunicationLogEntryVM> EntryClicked;
	public event Action<CommLogFiltersVM> ShowFiltersClicked;
	public EventHandler NewEntryClicked;
	public EventHandler InfoScreen;
	public EventHandler InfoScreenBackPressed;

	private IEnumerable<CommunicationLogModel> commLogs;
	private bool _FiltersPopupVisible;
	public bool ClearFilterButtonVisible { get; set; } = true;

	public bool ShowFilterButtonVisible { get; set; } = true;

	private bool _HasMoreEntries;
	/// <summary>
	/// Zero-based page index sent to the service. It is reset by ResetPaging and when a result
	/// replaces the list, and it is advanced only after a page that signalled more rows.
	/// </summary>
	private int currentEntriesPage = 0;
	/// <summary>
	/// Page size. A result longer than this means another page exists, and the extra row is not
	/// shown.
	/// </summary>
	private readonly int entriesPerPage = 20;
	private string _UserFeedback;
	private bool _IsLoading;


	#endregion

	#region Public Classes

	/// <summary>
	/// Selectable copy of a group model. Only HasUserSelected raises PropertyChanged; changes to
	/// IsSelected and FontSize are silent.
	/// </summary>
	public class GroupFilter : GroupModel, INotifyPropertyChanged
	{
		public bool IsSelected { get; set; }

		private bool _HasUserSelected;

		public float FontSize { get; set; }

		public GroupFilter()
		{

		}

		public GroupFilter(GroupModel model)
		{
			// Starts the filter with the simple property values of the given group model.
			ModelHelper.CopySimpleProperties(model, this);
		}

		public bool HasUserSelected
		{
			get { return _HasUserSelected; }
			set
			{
				if (_HasUserSelected != value)
				{
					_HasUserSelected = value;

					NotifyPropertyChanged(nameof(HasUserSelected));
				}
			}
		}

		protected void NotifyPropertyChanged(string propertyName, bool modelModified = true)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}


		public event PropertyChangedEventHandler PropertyChanged;
	}



	#endregion

	#region Constructors

	public CommunicationLogVM(Profile profile, IDBMultiProfileService dbService) : base(dbService)
	{
		Profile = profile;
		this.dbService = dbService;
	
		// Desktop views get font size 20 and other views get 0; CreateEntryVM and GroupEntries
		// pass this value to every entry and day group.
		FontSize = Configuration.Current.DesktopView ? 20 : 0;

		commLogs = new List<CommunicationLogModel>();

		FiltersVM = new CommLogFiltersVM(true);

		// Hands over the same FiltersVM instance that GetCommunicationLogs reads, so criteria set
		// in the filters view apply to the next fetch.
		ShowFiltersCommand = new Command((p) =>
		{
			CancelCommand?.CanActionInvalid();
			ShowFiltersClicked?.Invoke(FiltersVM);
		});
		ClearFiltersCommand = new Command((p) =>
		{
			FiltersVM.ClearFilters();

		});
		RefreshCommand = new Command((p) =>
		{
			RefreshModel();
		});
	}

	#endregion

	#region Public properties

	public IEnumerable<GroupFilter> GroupFilters { get; set; }

	/// <summary>
	/// View model for the filter
	/// </summary>
	public CommLogFiltersVM FiltersVM { get; private set; }

	/// <summary>
	/// Controls whether the filters popup is visible when the page is displayed.
	/// </summary>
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

				NotifyPropertyChanged("FiltersPopupVisible");
			}
		}
	}

	/// <summary>
	/// Controls whether the filters button is active or not. Called when the entire page is disabled to ensure the popup button is also disabled.
	/// </summary>
	public bool FiltersEnabled { get; set; }

	/// <summary>
	/// Indicator on whether filters are in use
	/// </summary>
	public bool FilterSelected => FiltersVM?.FilterSelected == true;

	public Command RefreshCommand { get; set; }


	public ObservableCollection<Grouping<DateTime, CommunicationLogEntryVM>> FilteredEntries { get; set; }

	private void ApplyFilter()
	{
		// Builds a new collection each time and announces it through FilteredEntries. It skips
		// groups with no entries; the filter criteria themselves are applied by the service query.
		FilteredEntries = new ObservableCollection<Grouping<DateTime, CommunicationLogEntryVM>>();

		foreach (var group in CommLogEntries)
		{
			var entryGroup = group;

			if (entryGroup.Any())
			{
				FilteredEntries.Add(new Grouping<DateTime, CommunicationLogEntryVM>(group.Key, entryGroup));
			}
		}

		NotifyPropertyChanged(nameof(FilteredEntries));
	}
	public ObservableCollection<Grouping<DateTime, CommunicationLogEntryVM>> CommLogEntries { get; set; }

	public bool HasMoreEntries
	{
		get {
			return _HasMoreEntries;
		}
		set
		{
			if (_HasMoreEntries != value)
			{
				_HasMoreEntries = value;

				NotifyPropertyChanged(nameof(HasMoreEntries));
			}
		}
	}


	public string PageTitle { get; set; }
	//
	// Informational text about the journal.
	//
	public string InfoText => AppResourcesDisplay.InfoCommunicationLog;

	/// <summary>
	/// Write-only trigger for scrolling to the end of the list: true asks for the next page, and
	/// false does nothing.
	/// </summary>
	public bool LastItemReached
	{
		set
		{
			if (value == true)
			{
				LoadMoreCommLogs();
			}
		}
	}

	public float FontSize { get; set; }

	public bool FeedbackPopupVisible { get; set; }

	public string UserFeedback
	{
		get
		{
			return _UserFeedback;
		}
		set
		{
			if (_UserFeedback != value)
			{
				_UserFeedback = value;
				(SendFeedbackCommand as Command).CanActionInvalid();
				NotifyPropertyChanged(nameof(UserFeedback));
			}
		}
	}

	public bool IsLoading
	{
		get
		{
			return _IsLoading;
		}
		set
		{
			if (_IsLoading != value)
			{
				_IsLoading = value;
				NotifyPropertyChanged(nameof(IsLoading));
			}
		}
	}

	public IEnumerable<RoleModel> Roles { get; private set; }

	public ProfileCarerModel CurrentUser { get; private set; }

	public RoleModel CurrentUserRole { get; private set; }

	public ICommand EntryClickedCommand { get; set; }

	public ICommand CreateEntryCommand { get; set; }

	public ICommand ShowFiltersCommand { get; set; }

	public ICommand ClearFiltersCommand { get; set; }

	public ICommand MoreToolbarCommand { get; set; }

	public ICommand InfoCommand { get; set; }

	public Command CancelCommand { get; set; }
	public ICommand FeedbackCommand { get; set; }
	public ICommand CancelFeedbackCommand { get; set; }
	public ICommand SendFeedbackCommand { get; set; }

	#endregion

	#region Public methods

	/// <summary>
	/// Initialize must run first, because CurrentUser is created there. ResetPaging clears
	/// HasMoreEntries so that ShowEntries replaces the list instead of appending to it.
	/// </summary>
	public override void RefreshModel()
	{
		NotifyPropertyChanged(nameof(FilterSelected));
	

		ResetPaging();

		if (CurrentUser.ProfileName == null)
		{
			// The carer is looked up through the default single profile, and the logs are loaded
			// once that lookup finishes.
			dbService.SelectProfile(Profile.DefaultSingleProfile.Id).GetCarerAsync(CurrentUser.CarerId).ContinueWith(GetCarerCompleted);
		}
		else
		{
			GetCommunicationLogs();
		}
	}

	private void GetCommunicationLogs()
	{
		IsLoading = true;
		// Marks loading before the query so LoadMoreCommLogs cannot start a second overlapping
		// request.
		dbService.GetCommunicationLogs(currentEntriesPage, entriesPerPage, FiltersVM.FilterJournalTagId, FiltersVM.IsImportant, FiltersVM.Remarks, FiltersVM.From, FiltersVM.To).ContinueWith(GetCommLogEntriesCompleted);
	}

	private void LoadMoreCommLogs()
	{
		// Skips the request while a load is running or after the last page.
		if (IsLoading == false && HasMoreEntries)
		{
			GetCommunicationLogs();
		}
	}

	/// <summary>
	/// Loads the logs even when the carer lookup failed or returned null, keeping the earlier
	/// CurrentUser.
	/// </summary>
	private void GetCarerCompleted(Task<ProfileCarerModel> task)
	{
		if (task.Status == TaskStatus.RanToCompletion)
		{
			if (task.Result != null)
			{
				CurrentUser = task.Result;
			}
		}
		GetCommunicationLogs();
	}

	private void ShowEntries()
	{
		var timeFormat = Dependentor.DateTimeSettings.GlobalInstance.Is24HTimeFormat() ? DateTimeFormatter.Get24hTime : DateTimeFormatter.Get12hTimeAP;
		var count = commLogs.Count();

		// With a page size of 20, 21 returned rows show the first 20, and the extra row only
		// signals another page; 20 or fewer rows are all shown.
		var grouped = entriesPerPage > 0 && count > entriesPerPage ? GroupEntries(new ObservableCollection<CommunicationLogEntryVM>(commLogs.Take(count - 1).Select(ev => CreateEntryVM(ev, timeFormat)).ToList())) : GroupEntries(new ObservableCollection<CommunicationLogEntryVM>(commLogs.Select(ev => CreateEntryVM(ev, timeFormat)).ToList()));

		// The bound collections are replaced on the main thread.
		Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
		{
			// Appends only when the previous page reported more rows; after RefreshModel,
			// HasMoreEntries is false, so the else branch replaces the list.
			if (CommLogEntries != null && grouped.Count() > 0 && HasMoreEntries)
			{
				var last = CommLogEntries.LastOrDefault();
				var first = grouped.FirstOrDefault();

				// If page one ends with Monday entries and page two starts with Monday, the new
				// Monday entries join the existing Monday group and their duplicate group is
				// dropped.
				if (last != null && first != null && last.Key.Date == first.Key.Date)
				{
					foreach (var item in first)
					{
						last.Add(item);
					}
					grouped.Remove(first);
				}
				CommLogEntries = new ObservableCollection<Grouping<DateTime, CommunicationLogEntryVM>>(CommLogEntries.Concat(grouped));
			}
			else
			{
				currentEntriesPage = 0;
				CommLogEntries = grouped;
			}

			ApplyFilter();

			// Evaluated after the append decision above, which used the previous page's value.
			HasMoreEntries = entriesPerPage > 0 && count > entriesPerPage;

			if (HasMoreEntries)
			{
				currentEntriesPage++;
			}

			NotifyPropertyChanged(nameof(CommLogEntries));

			IsLoading = false;
		});
	}

	private void GetCommLogEntriesCompleted(Task<IEnumerable<CommunicationLogModel>> task)
	{

		// A faulted or cancelled query keeps the shown entries and only clears the loading flag.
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
		// Empty display name gives the EnteredBy text with the organization; empty organization
		// gives the display name alone; with both, the result is "Org : Name".
		string author = "";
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
			author = string.Format("{0} : {1}", log.OrganizationName, log.DisplayName);
		}

		var vm = new CommunicationLogEntryVM(log)
		{
			Author = author,
			ConfirmedByAt = AppResourcesDisplay.NotConfirmed,
			Confirmed = CommunicationLogEntryStatus.NotConfimred
		};

		// Highlighted logs get a color made from the hex string; all others get white.
		vm.BackgroundColor = log.Highlighted ? Dependentor.Drawing.GlobalInstance.ColorFromHex("#FFFF64") : Dependentor.Drawing.GlobalInstance.ColorWhite;

		// The Icelandic format uses a day without a leading zero followed by a period, for example
		// 5. instead of 05. Both formats end with the 12- or 24-hour time format chosen in
		// ShowEntries.
		vm.DateCreated = log.Time.ToString(CultureSettings.IsIcelandic ? "ddd d. MMMMM yyyy " + timeFormat : "ddd dd MMMMM yyyy " + timeFormat, CultureSettings.CurrentCulture);
		vm.HasPersonalNote = false;
		vm.FontSize = FontSize;

		return vm;
	}

	public void Initialize(Guid currentUserId)
	{
		FiltersVM.Initialize(dbService);

		Roles = new List<RoleModel>();

		CurrentUser = new ProfileCarerModel { CarerId = currentUserId };
		PageTitle = AppResourcesDisplay.CommunicationLog;
		// Can execute only when the user has modify permission on the Journal module for this
		// profile. It also checks the connection when executed.
		CreateEntryCommand = new Command((p) =>
		{
			if (CheckIfConnected())
				NewEntryClicked?.Invoke(this, EventArgs.Empty);
		}, (p) => dbService.PermissionRepository.HasModifyPermission(Profile.ID, ProfileAccessModules.Journal));
		// The command parameter must be a CommunicationLogEntryVM, or the cast throws.
		EntryClickedCommand = new Command((p) =>
		{
			if (CheckIfConnected())
				EntryClicked?.Invoke(this, (CommunicationLogEntryVM)p);
		}, (p) => true);

		MoreToolbarCommand = new Command((p) =>
		{
			ToolbarMoreSelected?.Invoke(this, EventArgs.Empty);
		});
		InfoCommand = new Command((p) =>
		{
			if (InfoScreen != null)
			{
				// The title switches to the info title only when a handler is subscribed to
				// InfoScreen.
				PageTitle = AppResourcesDisplay.InfoCommunicationLogTitle;
				InfoScreen(this, EventArgs.Empty);
			}
		});
		CancelCommand = new Command((p) =>
		{
			InfoScreenBackPressed?.Invoke(this, EventArgs.Empty);
		});
	}

	private ObservableCollection<Grouping<DateTime, CommunicationLogEntryVM>> GroupEntries(IEnumerable<CommunicationLogEntryVM> entries)
	{
		IEnumerable<Grouping<DateTime, CommunicationLogEntryVM>> entryGroup = null;

		if (entries != null)
		{
			// GroupBy keeps the order in which each day first appears, so the day order follows
			// the order the service returned.
			entryGroup = entries.GroupBy(e => e.Time.Date,
				e => e,
				(key, elements) => new Grouping<DateTime, CommunicationLogEntryVM>(key.Date, elements) { GroupDate = key.ToString(CultureSettings.IsIcelandic ? "dddd d. MMMMM" : "dddd dd MMMMM", CultureSettings.CurrentCulture), FontSize = FontSize });
		}

		// Returns null only for null input.
		return entryGroup != null ? new ObservableCollection<Grouping<DateTime, CommunicationLogEntryVM>>(entryGroup) : null;
	}

	private bool CheckIfConnected()
	{
		var connected = false;



		if (Dependentor.NetworkControl.GlobalInstance.Connected())
		{
			connected = true;
		}
		else
		{
			// Shows a toast with a duration of 5000 when offline. The caller then skips its
			// action.
			Dependentor.UserDialogs.GlobalInstance.InfoToast(AppResourcesDisplay.NotConnectedToInternet, 5000);
		}

		return connected;

	}

	/// <summary>
	/// Clearing HasMoreEntries here both blocks LoadMoreCommLogs and makes the next ShowEntries
	/// replace the list.
	/// </summary>
	private void ResetPaging()
	{
		HasMoreEntries = false;
		currentEntriesPage = 0;
	}

	#endregion
}
