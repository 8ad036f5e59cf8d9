/*
 * Backs a filter screen with three filters (assisting user, profile name, location), each seeded
 * in the constructor with a single "All" entry. Tap commands pass the option lists to callbacks
 * assigned by the view. Selection commands store the picked item, refresh its display name and
 * report which filter changed through OnFiltersChanged. Tap and clear commands can run only once a
 * derived class sets FiltersInitialized, and SetDefaultFilters then selects the first entry of
 * each list.
 */
using Cyvimex;
using DorveRex.Core.HelperModels;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorveRex.Core
{
    public class BaseFiltersVM :  System.ComponentModel.INotifyPropertyChanged
    {
        public Cyvimex.Command UserSelectedCommand { get; set; }
        public Cyvimex.Command ProfileNameSelectedCommand { get; set; }
        public Cyvimex.Command ApplyFiltersCommand { get; set; }
        public Cyvimex.Command AssistngUserFilterTappedCommand { get; set; }
        public Cyvimex.Command ProfileNameFilterTappedCommand { get; set; }
        public Cyvimex.Command CancelCommand { get; set; }
        public Cyvimex.Command CancelFilterCommand { get; set; }
        public Cyvimex.Command ClearFiltersCommand { get; set; }
        public Cyvimex.Command LocationFilterTappedCommand { get; set; }
        public Cyvimex.Command LocationSelectedCommand { get; set; }

        public CarerInfoVM SelectedAssistingUserFilter { get; set; }

        public ProfileInfoVM SelectedProfileNameFilter { get; set; }

        public IEnumerable<CarerInfoVM> CarerList { get; set; }

        public IEnumerable<ProfileInfoVM> ProfilesList { get; set; }

        public IEnumerable<LocationVM> Locations { get; set; }

        /// <summary>
        /// Assigned by the view to show the option list; when unassigned, the tap commands do
        /// nothing.
        /// </summary>
        public Action<IEnumerable<CarerInfoVM>> OnShowUsersFilterOptions;

        public Action<IEnumerable<ProfileInfoVM>> OnShowProfileNameFilterOptions;

        public Action<IEnumerable<LocationVM>> OnShowLocationFilterOptions;

        /// <summary>
        /// Each raised FilterChangedBaseType sets one flag: AssistingUserFilter or
        /// ProfileNameFilter on a single pick, AllFilters on apply.
        /// </summary>
        public Action<FilterChangedBaseType> OnFiltersChanged;

        IEnumerable<ProfileInfoVM> _AvailableProfilesList;
        public IEnumerable<ProfileInfoVM> AvailableProfilesList
        {
            get => _AvailableProfilesList; 
            set 
            {
                // Compares references, so assigning a different collection with equal contents
                // still raises the notification.
                if(_AvailableProfilesList != value)
                {
                    _AvailableProfilesList = value;
                    NotifyPropertyChanged(nameof(AvailableProfilesList));
                }
            }
        }

        /// <summary>
        /// These display names do not raise their own notifications; each command that changes a
        /// selection raises the notification explicitly.
        /// </summary>
        public string SelectedUserFilterOptionName => SelectedAssistingUserFilter != null ? SelectedAssistingUserFilter.Name : AppResources.None;
        public string SelectedProfileNameFilterOptionName => SelectedProfileNameFilter != null ? SelectedProfileNameFilter.Name : AppResources.None;
        public string SelectedLocationFilterOptionName => SelectedLocationFilter != null ? SelectedLocationFilter.Name : AppResources.None;

        public string PageTitle => AppResources.Filter;

        public bool FiltersInitialized { get; protected set; }

        /// <summary>
        /// Shared id of the "All" entries in the three seeded lists.
        /// </summary>
        public static readonly Guid FilterAllIdOption = Guid.Empty;

        public LocationVM SelectedLocationFilter { get; set; }

        public BaseFiltersVM()
        {
            // The parameter must be a CarerInfoVM; separator entries are rejected by the
            // can-execute check, so they cannot become the selection.
            UserSelectedCommand = new Cyvimex.Command((p) =>
            {
                SelectedAssistingUserFilter = (CarerInfoVM)p;
                NotifyPropertyChanged(nameof(SelectedUserFilterOptionName));
                OnFiltersChanged?.Invoke(new FilterChangedBaseType { AssistingUserFilter = true });
            },
            (p)=> !((CarerInfoVM)p).IsSeparator);

            ProfileNameSelectedCommand = new Cyvimex.Command((p) =>
            {
                SelectedProfileNameFilter = (ProfileInfoVM)p;
                NotifyPropertyChanged(nameof(SelectedProfileNameFilterOptionName));
                OnFiltersChanged?.Invoke(new FilterChangedBaseType { ProfileNameFilter = true });
            }, (p) => true);

            // Only reports that every filter should be applied; the work is done by the
            // OnFiltersChanged subscriber.
            ApplyFiltersCommand = new Cyvimex.Command((p) =>
            {
                OnFiltersChanged?.Invoke(new FilterChangedBaseType { AllFilters = true });
            });

            // Disabled until FiltersInitialized becomes true, which only a derived class can set.
            AssistngUserFilterTappedCommand = new Cyvimex.Command((p) =>
            {
                OnShowUsersFilterOptions?.Invoke(CarerList);
            }, (p) => FiltersInitialized);

            // Shows AvailableProfilesList, not ProfilesList, so the options come from whatever a
            // derived class assigns there.
            ProfileNameFilterTappedCommand = new Cyvimex.Command((p) =>
            {
                OnShowProfileNameFilterOptions?.Invoke(AvailableProfilesList);
            }, (p) => FiltersInitialized);

            ClearFiltersCommand = new Cyvimex.Command((p) =>
            {
                ClearAllFilters();
            }, (p) => FiltersInitialized);

            // Each list starts with one "All" entry so that First() in SetDefaultFilters and
            // FilterSelected has an item before real data is loaded.
            CarerList = new[] { new CarerInfoVM { Id = FilterAllIdOption, Name = AppResources.All, SingleSelectionMode = true } }.ToList();
            ProfilesList = new[] { new ProfileInfoVM(FilterAllIdOption, AppResources.All, new List<Guid>()) }.ToList();
            LocationFilterTappedCommand = new Cyvimex.Command((p) =>
            {
                OnShowLocationFilterOptions?.Invoke(Locations);
            }, (p) => FiltersInitialized);

            Locations = new[] { new LocationVM { Name = AppResources.All, Id = FilterAllIdOption } }.ToList();
        }

        /// <summary>
        /// Picks the first entry of each list, which is the "All" entry unless a derived class has
        /// replaced the list; First() throws if a list is empty.
        /// </summary>
        protected virtual void SetDefaultFilters()
        {
            SelectedLocationFilter = Locations.First();
            SelectedAssistingUserFilter = CarerList.First();
            SelectedProfileNameFilter = ProfilesList.First();
        }

        /// <summary>
        /// Resets no selection here; it only refreshes the three display names, so overrides reset
        /// the selections and then call this.
        /// </summary>
        protected virtual void ClearAllFilters()
        {
            NotifyPropertyChanged(nameof(SelectedUserFilterOptionName));
            NotifyPropertyChanged(nameof(SelectedProfileNameFilterOptionName));
            NotifyPropertyChanged(nameof(SelectedLocationFilterOptionName));
        }


		/// <summary>
		/// One entry is just "All", so the location filter is enabled only when at least one real
		/// location exists, e.g. a count of 2.
		/// </summary>
		public bool LocationFilterEnabled => (Locations != null && Locations.Count() > 1);


		#region INotifyPropertyChangedMembers
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        #endregion

        /// <summary>
        /// Compares references against the first entry; the location filter is not considered.
        /// </summary>
        public virtual bool FilterSelected => (SelectedAssistingUserFilter != CarerList.First())
                   || (SelectedProfileNameFilter != ProfilesList.First());
    }
}
