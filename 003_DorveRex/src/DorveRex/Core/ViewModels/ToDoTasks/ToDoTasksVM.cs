using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Cyvimex;
using DorveRex.Core.LocalModel.ToDoTasks;
using JaltaLin.API.Contracts.ToDoTask;
using static DorveRex.Core.Dependentor;

namespace DorveRex.Core.ViewModels.ToDoTasks
{
    /// <summary>
    /// The organisation user's to-do tasks, a page at a time, as the filters select them. A
    /// tapped task opens in a popup where it is marked done or not done, with a journal entry
    /// when the task asks for one.
    /// </summary>
    public class ToDoTasksVM : INotifyPropertyChanged
    {
        /// <summary>
        /// A page with fewer results than this ends paging.
        /// </summary>
        static readonly int PageSize = 20;

        public event EventHandler ToolbarMoreSelected;
        public event EventHandler<ToDoTasksFilterVM> onShowFilters;
        public event EventHandler OnFilterApplied;
        public event EventHandler ShowConnectToInternetAlert;

        private readonly IDBUserService dbService;
        /// <summary>
        /// The last page loaded; it is set only after that page arrives.
        /// </summary>
        private int pageNumber;
        private bool hasMorePages = true;

        public ToDoTasksVM(IDBUserService dbService)
        {
            this.dbService = dbService;
            FiltersVM = new ToDoTasksFilterVM(dbService.UserId);
            // Any filter change reloads from the first page.
            FiltersVM.OnFiltersChanged += changed =>
            {
                NotifyPropertyChanged(nameof(FilterSelected));
                // A pick on an option page (user, profile, location) closes that page; clearing the filters closes nothing.
                if (changed.AssistingUserFilter || changed.ProfileNameFilter || changed.LocationFilter)
                    OnFilterApplied?.Invoke(this, EventArgs.Empty);
                RefreshModel();
            };

            MoreToolbarCommand = new Command(p => ToolbarMoreSelected?.Invoke(this, EventArgs.Empty));
            ShowFiltersCommand = new Command(p => onShowFilters?.Invoke(this, FiltersVM));
            RefreshCommand = new Command(p => RefreshModel());
            TaskClickedCommand = new Command(p =>
            {
                if (p is ToDoTaskWithAssignmentVM task)
                {
                    // The journal entry is cleared each time the popup opens, not when it closes.
                    task.StatusJournalEntryVisible = false;
                    task.StatusJournalEntryText = string.Empty;
                    ToDoTaskPopup = task;
                    TaskPopupVisible = true;
                }
            });
        }

        public ToDoTasksFilterVM FiltersVM { get; }

        public ICommand CancelCommand { get; set; }
        public ICommand ClearFiltersCommand { get; set; }
        public ICommand MoreToolbarCommand { get; }
        public ICommand ShowFiltersCommand { get; }
        public ICommand RefreshCommand { get; }
        public ICommand TaskClickedCommand { get; }

        public bool ClearFilterButtonVisible { get; set; } = true;
        public bool ShowFilterButtonVisible { get; set; } = true;
        public bool FilterSelected => FiltersVM.FilterSelected;

        public ObservableCollection<ToDoTaskWithAssignmentVM> ToDoTasks { get; } = new ObservableCollection<ToDoTaskWithAssignmentVM>();

        bool _IsLoading;
        public bool IsLoading
        {
            get => _IsLoading;
            set { _IsLoading = value; NotifyPropertyChanged(); }
        }

        bool _LastItemReached;
        /// <summary>
        /// Set by the list when it is scrolled to its end; the next page is loaded then.
        /// </summary>
        public bool LastItemReached
        {
            get => _LastItemReached;
            set
            {
                _LastItemReached = value;
                // The next page loads only while more are expected and none is loading. Both flags
                // are set on the main thread once results arrive.
                if (value && hasMorePages && !IsLoading)
                    _ = LoadPage(pageNumber + 1);
            }
        }

        ToDoTaskWithAssignmentVM _ToDoTaskPopup;
        public ToDoTaskWithAssignmentVM ToDoTaskPopup
        {
            get => _ToDoTaskPopup;
            set { _ToDoTaskPopup = value; NotifyPropertyChanged(); }
        }

        bool _TaskPopupVisible;
        public bool TaskPopupVisible
        {
            get => _TaskPopupVisible;
            set { _TaskPopupVisible = value; NotifyPropertyChanged(); }
        }

        public async Task Initialize()
        {
            await FiltersVM.Initialize(dbService, null);
            await LoadPage(0);
        }

        /// <summary>
        /// Starts again from the first page.
        /// </summary>
        public void RefreshModel()
        {
            _ = LoadPage(0);
        }

        async Task LoadPage(int page)
        {
            if (!NetworkControl.GlobalInstance.Connected())
            {
                ShowConnectToInternetAlert?.Invoke(this, EventArgs.Empty);
                return;
            }
            // IsLoading is set on the main thread, as the list binds to it.
            Platform.GlobalInstance.BeginInvokeOnMainThread(() => IsLoading = true);
            try
            {
                // A null result counts as an empty page, which ends paging.
                var tasks = (await dbService.GetToDoTasksWithAssignment(null, null, null, CreateQuery(page)))?.ToList() ?? new List<ToDoTaskWithAssignmentModel>();
                Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                {
                    // The list is cleared only when the first page arrives, so the old items stay
                    // visible while it loads.
                    if (page == 0)
                        ToDoTasks.Clear();
                    foreach (var task in tasks)
                        ToDoTasks.Add(CreateTaskVM(task));
                    pageNumber = page;
                    // For example, 20 results mean another page is asked for, and 13 mean this was
                    // the last. A full last page costs one more request that comes back empty.
                    hasMorePages = tasks.Count >= PageSize;
                    IsLoading = false;
                });
            }
            catch (Exception e)
            {
                // pageNumber and hasMorePages keep their values, so reaching the end again retries
                // the same page.
                Log("ToDoTasksVM: " + e.Message, true);
                Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                {
                    IsLoading = false;
                    UserDialogs.GlobalInstance.ErrorToast(e.GetBaseException().Message);
                });
            }
        }

        /// <summary>
        /// The "all" options become null, which means no restriction. Importance sets
        /// ImportantOnly, Regular or neither. A location narrows to its sub-location ids.
        /// </summary>
        ToDoTaskQueryFilter CreateQuery(int page)
        {
            var filters = FiltersVM;
            var location = filters.SelectedLocationFilter;
            return new ToDoTaskQueryFilter
            {
                AssignedToUser = filters.SelectedAssistingUserFilter?.Id == BaseFiltersVM.FilterAllIdOption ? null : filters.SelectedAssistingUserFilter?.Id,
                ImportantOnly = filters.SelectedImportanceFilter == ToDoTasksFilterVM.ImportanceFilterOption.Important,
                Regular = filters.SelectedImportanceFilter == ToDoTasksFilterVM.ImportanceFilterOption.Regular,
                NotDoneOnly = filters.ShowNotDoneOnly,
                SortOrder = filters.SelectedSortOrderFilter,
                UnitIds = location == null || location.Id == BaseFiltersVM.FilterAllIdOption ? null : location.SubLocationIds,
                PageNumber = page,
                PageSize = PageSize
            };
        }

        /// <summary>
        /// Done when ConfirmedAt is set. OverDue is fixed when the item is built: not done and past
        /// its due date at that moment.
        /// </summary>
        ToDoTaskWithAssignmentVM CreateTaskVM(ToDoTaskWithAssignmentModel model)
        {
            var vm = new ToDoTaskWithAssignmentVM
            {
                Id = model.Id,
                Title = model.Title,
                Notes = model.Notes,
                Important = model.Important,
                UnitId = model.UnitId,
                DueDate = model.DueDate,
                DueDateText = model.DueDate?.LocalDateTime.ToString("g", CultureSettings.CurrentCulture),
                ConfirmedAt = model.ConfirmedAt,
                ConfirmedByUser = model.ConfirmedByUser,
                ToDoTaskInfoId = model.ToDoTaskInfoId,
                CreatedAtUtc = model.CreatedAtUtc,
                CreatedByOrganizationUser = model.CreatedByOrganizationUser,
                LastModifiedAtUtc = model.LastModifiedAtUtc,
                LastModfiedByOrganizationUser = model.LastModfiedByOrganizationUser,
                ReadOnly = model.ReadOnly,
                Disabled = model.ReadOnly,
                Done = model.ConfirmedAt != null,
                OverDue = model.ConfirmedAt == null && model.DueDate != null && model.DueDate < DateTimeOffset.Now,
                AssignedProiles = model.ProfileAssignment != null ? string.Join(", ", model.ProfileAssignment.Select(p => p.Name)) : null,
                JournalEntryRequiredOnStatusChange = model.JournalEntryRequiredOnStatusChange
            };

            vm.CloseCommand = new Command(p => TaskPopupVisible = false);
            // The entry can't be hidden while a save is running.
            vm.HideStatusEntryCommand = new Command(p => vm.StatusJournalEntryVisible = false, p => !vm.Loading);
            // A task that asks for a journal entry takes it first; the entry's Save stores it.
            vm.ChangeStatusCommand = new Command(p =>
            {
                if (vm.JournalEntryRequiredOnStatusChange)
                    vm.StatusJournalEntryVisible = true;
                else
                    _ = UpdateStatus(vm, !vm.Done, null);
            }, p => !vm.Loading && !vm.ReadOnly);
            // Saving needs non-blank text and flips the task's current Done state.
            vm.UpdateStatusCommand = new Command(p => _ = UpdateStatus(vm, !vm.Done, vm.StatusJournalEntryText),
                p => !vm.Loading && vm.StatusJournalEntryVisible && !string.IsNullOrWhiteSpace(vm.StatusJournalEntryText));
            return vm;
        }

        /// <summary>
        /// Marks the task's occurrence done (now) or not done through the data service.
        /// </summary>
        async Task UpdateStatus(ToDoTaskWithAssignmentVM vm, bool done, string journalEntry)
        {
            // Without an occurrence id nothing is sent and nothing changes.
            if (vm.ToDoTaskInfoId == null)
                return;
            // Loading disables the popup's commands until the call ends.
            vm.Loading = true;
            try
            {
                // The stored info is fetched, changed and sent back, so its other fields are
                // written back as they were read.
                var info = await dbService.GetToDoTaskInfo(null, vm.ToDoTaskInfoId.Value);
                // A null ConfirmedAt means not done.
                info.ConfirmedAt = done ? DateTimeOffset.Now : (DateTimeOffset?)null;
                // A blank entry sends no journal entry.
                info.ToDoTaskJournalEntry = string.IsNullOrWhiteSpace(journalEntry) ? null : new ToDoTaskJournalBaseContract { Entry = journalEntry };
                await dbService.UpdateToDoTaskInfo(null, vm.ToDoTaskInfoId.Value, info);
                Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                {
                    vm.Done = done;
                    vm.ConfirmedAt = info.ConfirmedAt;
                    vm.StatusJournalEntryVisible = false;
                    vm.Loading = false;
                    TaskPopupVisible = false;
                });
            }
            catch (Exception e)
            {
                // On failure the task keeps its state and the popup stays open for another try.
                Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                {
                    vm.Loading = false;
                    UserDialogs.GlobalInstance.ErrorToast(e.GetBaseException().Message);
                });
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
