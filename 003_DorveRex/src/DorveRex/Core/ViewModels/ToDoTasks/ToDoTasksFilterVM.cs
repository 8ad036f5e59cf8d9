/*
 * Holds the filter state of a to-do task list: done status, importance, sort order and location,
 * plus the carer, profile and location choices it inherits from BaseFiltersVM. The importance and
 * sort order pickers bind to localized label strings, and each label is mapped back to its enum
 * key through a dictionary. Each setter that changes a value raises NotifyPropertyChanged and then
 * OnFiltersChanged, with a flag object that names which filter changed. Initialize loads profiles,
 * users, carer positions and locations from the database service, then appends them to the lists
 * and refreshes bindings on the main thread.
 */
using Cyvimex;
using DorveRex.Core.HelperModels;
using DorveRex.Core.LocalModel;
using JaltaLin.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DorveRex.Core.ViewModels.ToDoTasks
{
    public class ToDoTasksFilterVM : BaseFiltersVM
    {
        /// <summary>
        /// All is value 0, so a failed reverse lookup that falls back to the default key lands on
        /// All.
        /// </summary>
        public enum ImportanceFilterOption
        {
            All = 0,
            Important = 1,
            Regular = 2,
        }

        /// <summary>
        /// Used by SetupAssistingUsers to pick out the signed-in user, who is listed as "Me" rather
        /// than by display name.
        /// </summary>
        protected readonly Guid userId;
        private bool _ShowNotDoneOnly;
        public bool ShowNotDoneOnly
        {
            get { return _ShowNotDoneOnly; }
            set
            {
                if (value != _ShowNotDoneOnly)
                {
                    _ShowNotDoneOnly = value;
                    NotifyPropertyChanged(nameof(ShowNotDoneOnly));
                    // The true flag marks which filter changed; it does not carry the new value,
                    // so a change to false also sends true.
                    OnFiltersChanged?.Invoke(new ToDoTaskFilterChangedType() { ShowNotDoneOnly = true });
                }
            }
        }
        /// <summary>
        /// Keys and Values enumerate in the same order, so the label order seen in the picker
        /// matches the key order.
        /// </summary>
        private readonly Dictionary<ImportanceFilterOption, string> ImportanceMapper = new Dictionary<ImportanceFilterOption, string>()
        {
            { ImportanceFilterOption.All, AppResources.All },
            { ImportanceFilterOption.Important, AppResources.Important },
            { ImportanceFilterOption.Regular, AppResources.NotImportant }
        };
        public IEnumerable<String> Importance
        {
            get => ImportanceMapper.Values.ToArray();
        }
        /// <summary>
        /// A plain auto-property: setting it directly raises neither notification nor
        /// OnFiltersChanged, so UI changes should go through SelectedImportanceTypeItem.
        /// </summary>
        public ImportanceFilterOption SelectedImportanceFilter { get; set; }
        private String _SelectedImportanceTypeItem;
        public string SelectedImportanceTypeItem
        {
            get => _SelectedImportanceTypeItem;
            set
            {
                // Null and unchanged labels are ignored, so a null pushed from the view never
                // clears the filter.
                if (_SelectedImportanceTypeItem != value && value != null)
                {
                    _SelectedImportanceTypeItem = value;
                    // Reverse lookup by label text; a label not in the mapper yields
                    // default(ImportanceFilterOption), which is All.
                    SelectedImportanceFilter = ImportanceMapper.FirstOrDefault(a => a.Value == _SelectedImportanceTypeItem).Key;
                    NotifyPropertyChanged(nameof(SelectedImportanceTypeItem));
                    OnFiltersChanged?.Invoke(new ToDoTaskFilterChangedType() { ImportanceFilter = true });
                }
            }
        }
        /// <summary>
        /// The first entry is the default sort order and also the baseline that FilterSelected
        /// treats as "not filtered".
        /// </summary>
        private readonly Dictionary<ToDoTasksSortOrder, string> SortOrderMapper = new Dictionary<ToDoTasksSortOrder, string>()
        {
            { ToDoTasksSortOrder.CreationDateDescending, AppResources.CreationDateDescending },
            { ToDoTasksSortOrder.CreationDateAscending, AppResources.CreationDateAscending },
            { ToDoTasksSortOrder.DueDateDescending, AppResources.DueDateDescending },
            { ToDoTasksSortOrder.DueDateAscending, AppResources.DueDateAscending }
        };
        public IEnumerable<String> SortOrder
        {
            get => SortOrderMapper.Values.ToArray();
        }
        public ToDoTasksSortOrder SelectedSortOrderFilter { get; set; }
        private String _SelectedSortOrderTypeItem;
        public string SelectedSortOrderTypeItem
        {
            get => _SelectedSortOrderTypeItem;
            set
            {
                if (_SelectedSortOrderTypeItem != value && value != null)
                {
                    _SelectedSortOrderTypeItem = value;
                    SelectedSortOrderFilter = SortOrderMapper.FirstOrDefault(a => a.Value == _SelectedSortOrderTypeItem).Key;
                    NotifyPropertyChanged(nameof(SelectedSortOrderTypeItem));
                    OnFiltersChanged?.Invoke(new ToDoTaskFilterChangedType() { SortOrderFilter = true });
                }
            }
        }
        /// <summary>
        /// True when any filter differs from its default. Locations.First() throws if Locations is
        /// empty, so this relies on Locations holding at least one entry.
        /// </summary>
        public override bool FilterSelected => base.FilterSelected
                                               || SelectedLocationFilter != Locations.First()
                                               || ShowNotDoneOnly
                                               || SelectedImportanceFilter != ImportanceFilterOption.All
                                               || SelectedSortOrderFilter != SortOrderMapper.Keys.First();
        public ToDoTasksFilterVM(Guid userId)
        {
            this.userId = userId;
            LocationSelectedCommand = new Command((p) =>
            {
                // A parameter that is not a LocationVM throws InvalidCastException; null passes
                // the cast.
                SelectedLocationFilter = (LocationVM)p;
                NotifyPropertyChanged(nameof(this.SelectedLocationFilterOptionName));
                OnFiltersChanged?.Invoke(new ToDoTaskFilterChangedType() { LocationFilter = true });
            });
            // Runs before anyone can subscribe, and it writes backing fields, so construction
            // fires no change events.
            SetDefaultFilters();
        }
        /// <summary>
        /// The database calls run one after another; the UI update is only posted, not awaited, so
        /// the returned task can finish before the lists change. An exception thrown inside the
        /// posted action is not caught by this try block.
        /// </summary>
        public async Task Initialize(IDBUserService dbService, Guid? profileId)
        {
            try
            {
                var profiles = await dbService.GetProfilesAsync();
                var profFilters = profiles.Select((p) => new ProfileInfoVM(p.Id, p.ShortName, null));
                var users = await dbService.GetOrganizationUsers();
                var positions = await dbService.GetCarerPositionsAsync();
                var asistingCarers = SetupAssistingUsers(users, positions);
                var carers = await dbService.GetLocationsForUserRoles();
                var locations = LocationVM.BuildLocationTree(carers);
                //START UI ACTIONS
                Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                {
                    // Concat appends to whatever the lists already hold, so calling Initialize
                    // twice adds the loaded entries a second time.
                    this.CarerList = this.CarerList.Concat(asistingCarers);
                    this.Locations = this.Locations.Concat(locations);
                    this.ProfilesList = this.ProfilesList.Concat(profFilters);
                    // Both properties end up referring to the same combined sequence.
                    this.AvailableProfilesList = this.ProfilesList;
                    this.FiltersInitialized = true;
                    NotifyPropertyChanged(nameof(this.CarerList));
                    NotifyPropertyChanged(nameof(this.Locations));
                    NotifyPropertyChanged(nameof(this.SelectedUserFilterOptionName));
                    NotifyPropertyChanged(nameof(this.SelectedProfileNameFilterOptionName));
                    NotifyPropertyChanged(nameof(this.SelectedLocationFilterOptionName));
                    NotifyPropertyChanged(nameof(this.SelectedSortOrderTypeItem));
                    NotifyPropertyChanged(nameof(this.SelectedImportanceTypeItem));
                    NotifyPropertyChanged(nameof(this.FiltersInitialized));
                    NotifyPropertyChanged(nameof(this.LocationFilterEnabled));
                    NotifyPropertyChanged(nameof(this.SelectedImportanceFilter));
                    NotifyPropertyChanged(nameof(this.SelectedSortOrderFilter));
                    NotifyPropertyChanged(nameof(this.ShowNotDoneOnly));
                    AssistngUserFilterTappedCommand.CanActionInvalid();
                    ProfileNameFilterTappedCommand.CanActionInvalid();
                    LocationFilterTappedCommand.CanActionInvalid();
                    ClearFiltersCommand.CanActionInvalid();
                });
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        protected override void SetDefaultFilters()
        {
            base.SetDefaultFilters();
            // The default sort order is the first label mapped back to its key, which equals
            // SortOrderMapper.Keys.First(). That is the value FilterSelected compares against, so
            // defaults read as "no filter selected".
            this._SelectedSortOrderTypeItem = this.SortOrder.First();
            this.SelectedSortOrderFilter = this.SortOrderMapper.FirstOrDefault(a => a.Value == _SelectedSortOrderTypeItem).Key;
            this._SelectedImportanceTypeItem = this.Importance.First();
            this.SelectedImportanceFilter = this.ImportanceMapper.FirstOrDefault(a => a.Value == _SelectedImportanceTypeItem).Key;
            // Backing fields are set here, so no notifications fire; callers that need the UI
            // refreshed must raise them.
            _ShowNotDoneOnly = false;
        }

        protected override void ClearAllFilters()
        {
            // Defaults are restored first so that subscribers to the event and the base clear see
            // the reset values.
            this.SetDefaultFilters();
            OnFiltersChanged?.Invoke(new EventFilterChangedType { AllFilters = true });
            base.ClearAllFilters();
            // These are raised by hand because SetDefaultFilters bypassed the setters.
            NotifyPropertyChanged(nameof(this.SelectedImportanceTypeItem));
            NotifyPropertyChanged(nameof(this.SelectedSortOrderTypeItem));
            NotifyPropertyChanged(nameof(this.ShowNotDoneOnly));
        }
        /// <summary>
        /// Builds one ordered, single-select list: "Me" if the user is found, then carer positions,
        /// then named organization users. Example: users me, Ann and Bob (blank name) with position
        /// Nurse give Me, Nurse, separator, Ann.
        /// </summary>
        protected IEnumerable<CarerInfoVM> SetupAssistingUsers(IEnumerable<OrganizationUserModel> users, IEnumerable<CarerPositionModel> positions)
        {
            var currentUser = users.FirstOrDefault(u => u.Id == userId);
            IEnumerable<CarerInfoVM> carers = new List<CarerInfoVM>();
            List<CarerInfoVM> methodSpecific = new List<CarerInfoVM>();
            if (currentUser != null)
            {
                methodSpecific.Add(new CarerInfoVM
                {
                    Id = currentUser.Id,
                    Name = AppResources.Me,
                    IsOrganizationCarer = true
                });
            }
            // Users with a blank display name and the current user are left out here; the current
            // user already appears as "Me".
            carers = carers.Concat(users.Where(el => !string.IsNullOrWhiteSpace(el.DisplayName) && el.Id != userId)
                .Select(el => new CarerInfoVM
                {
                    Id = el.Id,
                    Name = el.Id == userId ? AppResources.Me : el.DisplayName,
                    IsOrganizationCarer = true
                }).ToList());
            CarerInfoVM separator = new CarerInfoVM()
            {
                Id = Guid.Empty,
                Name = "------------------",
                Enabled = false,
                IsSeparator = true
            };
            // The separator goes between positions and carers only when both groups are non-empty.
            if (positions != null && positions.Any())
            {
                methodSpecific.AddRange(positions.Select(p => new CarerInfoVM()
                {
                    Id = p.Id,
                    Name = p.Name,
                    IsCarerPosition = true
                }).ToList());
                if (carers != null && carers.Any())
                    methodSpecific.Add(separator);
            }
            if (carers != null)
            {
                var orgCarer = carers.Where(c => c.Id.HasValue && c.IsOrganizationCarer).ToList();
                var careOrgCarers = carers.Where(c => c.Id.HasValue && !c.IsOrganizationCarer).ToList();
                methodSpecific.AddRange(orgCarer);
                // A separator is added only when both the organization and the non-organization
                // group have entries.
                if (orgCarer.Any() && careOrgCarers.Any())
                {
                    methodSpecific.Add(separator);
                }
                methodSpecific.AddRange(careOrgCarers);
            }
            // Every entry, including any separator, is switched to single selection before it is
            // returned.
            foreach (var item in methodSpecific)
            {
                item.SingleSelectionMode = true;
            }
            return methodSpecific;
        }
    }
}
