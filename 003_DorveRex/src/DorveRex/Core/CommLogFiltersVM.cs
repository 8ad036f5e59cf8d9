/*
 * Holds the filter state for a communication log screen and tells listeners when it changes. The
 * page binds to its properties and commands, and most setters raise PropertyChanged and then
 * OnFiltersChanged, after which a consumer reads the Filter* values, IsImportant, Remarks, From
 * and To to re-run its query. The constructor selects the "All" importance option and creates
 * commands whose tag and clear actions stay disabled until Initialize finishes. Initialize loads
 * the organization config in the background, then on the main thread creates journal and profile
 * tag filter models only when the config enables them, loads units unless this is a profile
 * filter, and finally sets FiltersInitialized. ClearFilters resets every value together instead of
 * through the individual setters.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using DorveRex.Core.HelperModels;
using DorveRex.Core.LocalModel;
using Xamarin.Essentials;

namespace DorveRex.Core
{
    public class CommLogFiltersVM : INotifyPropertyChanged
    {
        #region Events
        /// <summary>
        /// Raised after a filter value changes; it carries no data, so listeners read the current
        /// property values.
        /// </summary>
        public event Action OnFiltersChanged;
        public event Action OnCancelled;

        /// <summary>
        /// The argument is the matching tag filter model, which is still null before Initialize
        /// creates it or when the organization config has no such tags.
        /// </summary>
        public event Action<TagFilterVM> JournalTagFilterClicked;
        public event Action<TagFilterVM> ProfileTagFilterClicked;

        /// <summary>
        /// Only relays the tag filter model's own change event; the relay does not set
        /// SelectedJournalTagFilter, so a listener must do that itself.
        /// </summary>
        public event Action<TagVM> JournalTagFilterChanged;
        public event Action<TagVM> ProfileTagFilterChanged;
        #endregion
        #region Commands
        public Cyvimex.Command JournalTagFilterTappedCommand { get; set; }
        public Cyvimex.Command ProfileTagFilterTappedCommand { get; set; }
        public Cyvimex.Command ClearFiltersCommand { get; set; }
        public Cyvimex.Command CancelCommand { get; set; }
        public Cyvimex.Command SearchRemarksCommand { get; set; }
        #endregion
        #region Properties
        public string PageTitle => AppResources.CommLogFilters;
        #region Tag Filters

        /// <summary>
        /// Stays false until Initialize copies OrganizationUser from the service on the main
        /// thread.
        /// </summary>
        private bool isOrganizationUser = false;
        /// <summary>
        /// Fixed at construction; when true, the profile tag filter and the units filter are hidden
        /// and units are never loaded.
        /// </summary>
        private readonly bool isProfileFilter = false;

        public bool ShowJournalTagFilter
        {
            // Depends on fields that raise no change events of their own, so Initialize and
            // TagFiltersInitialized raise ShowJournalTagFilter by hand once the config and tag
            // list are available.
            get => TagVM.TagsEnabled(organizationConfig, TagType.JournalTag, tagFilterVM?.TagList, isOrganizationUser);
        }

        public bool ShowProfileTagFilter
        {
            get => !isProfileFilter && TagVM.TagsEnabled(organizationConfig, TagType.ProfileTag, profileTagFilterVM?.TagList, isOrganizationUser);
        }


        /// <summary>
        /// A tag whose Id is Guid.Empty counts as the "All" entry and maps to null, meaning no
        /// journal tag filter; a real tag returns its Id.
        /// </summary>
        public Guid? FilterJournalTagId
        {
            get =>
                SelectedJournalTagFilter == null ||
                SelectedJournalTagFilter.Id == Guid.Empty
                    ? ((Guid?) null)
                    : SelectedJournalTagFilter.Id;
        }

        public Guid? FilterProfileTagId
        {
            get =>
                SelectedProfileTagFilter == null ||
                SelectedProfileTagFilter.Id == Guid.Empty
                    ? ((Guid?)null)
                    : SelectedProfileTagFilter.Id;
        }

        /// <summary>
        /// ClearFilters writes this backing field directly so the reset does not fire one
        /// OnFiltersChanged per field.
        /// </summary>
        TagVM _SelectedJournalTagFilter = null;
        public TagVM SelectedJournalTagFilter
        {
            get { return _SelectedJournalTagFilter; }
            set
            {
                if (_SelectedJournalTagFilter != value)
                {
                    _SelectedJournalTagFilter = value;
                    NotifyPropertyChanged();
                    // The display name is derived from the selection, so its binding must be
                    // refreshed by name.
                    NotifyPropertyChanged("SelectedJournalTagFilterOptionName");
                    OnFiltersChanged?.Invoke();
                }
            }
        }

        TagVM _SelectedProfileTagFilter = null;
        public TagVM SelectedProfileTagFilter
        {
            get { return _SelectedProfileTagFilter; }
            set
            {
                if (_SelectedProfileTagFilter != value)
                {
                    _SelectedProfileTagFilter = value;
                    NotifyPropertyChanged();
                    NotifyPropertyChanged("SelectedProfileTagFilterOptionName");
                    OnFiltersChanged?.Invoke();
                }
            }
        }

        /// <summary>
        /// Shows the tag name, or the localized "All" text when nothing or the Guid.Empty entry is
        /// selected.
        /// </summary>
        public string SelectedJournalTagFilterOptionName =>
            SelectedJournalTagFilter != null && SelectedJournalTagFilter.Id != Guid.Empty ? SelectedJournalTagFilter.Name : AppResources.All;

        public string SelectedProfileTagFilterOptionName =>
          SelectedProfileTagFilter != null && SelectedProfileTagFilter.Id != Guid.Empty ? SelectedProfileTagFilter.Name : AppResources.All;

        #endregion

        #region Units Filters

        public AttendanceUnitsVM UnitsVM { get; set; }

        public bool ShowUnitsFilter { get => !isProfileFilter; }
        /// <summary>
        /// Set only by the UnitsVM.UnitSelected handler and ClearFilters; it raises no
        /// PropertyChanged.
        /// </summary>
        public Guid? FilterUnitId { get; set; }

        #endregion

        #region Importance Filters

        /// <summary>
        /// Three fixed options; "All" leaves Id null, which IsImportant passes on as "no importance
        /// filter".
        /// </summary>
        List<ImportanceViewModel> _Importance = new List<ImportanceViewModel>(){
            new ImportanceViewModel(){Name=AppResources.All,},
            new ImportanceViewModel(){Name=AppResources.Important, Id=true },
            new ImportanceViewModel(){Name=AppResources.NotImportant,Id=false }
        };
        /// <summary>
        /// Each read builds a new collection, but the items are the same instances from
        /// _Importance, so Importance[0] compares equal by reference to an earlier "All" selection.
        /// </summary>
        public ObservableCollection<ImportanceViewModel> Importance => new ObservableCollection<ImportanceViewModel>(_Importance);

        private CommLogFiltersVM.ImportanceViewModel _SelectedImportance;
        public CommLogFiltersVM.ImportanceViewModel SelectedImportance
        {
            get => _SelectedImportance;
            set
            {
                // A null value is ignored, so after the constructor SelectedImportance always
                // holds one of the three options and IsImportant can read its Id.
                if (_SelectedImportance != value && value != null)
                {
                    _SelectedImportance = value;
                    NotifyPropertyChanged("IsImportant");
                    NotifyPropertyChanged("SelectedImportanceName");
                    OnFiltersChanged?.Invoke();
                }
            }
        }

        public bool? IsImportant
        {
            // null for "All", true for important, false for not important.
            get => SelectedImportance.Id;
        }

        public string SelectedImportanceName
        {
            get => SelectedImportance?.Name ?? AppResources.All;
        }


        #endregion

        #region Search Filters
        /// <summary>
        /// Remarks is the applied search text that drives OnFiltersChanged; SearchString is the
        /// text as typed and reaches Remarks only through the commands or when it is emptied.
        /// </summary>
        private string _Remarks;
        public string Remarks
        {
            get
            {
                return _Remarks;
            }
            set
            {
                if (_Remarks != value)
                {
                    _Remarks = value;
                    NotifyPropertyChanged();
                    OnFiltersChanged?.Invoke();
                }
            }
        }

        private string _SearchString;
        public string SearchString
        {
            get
            {
                return _SearchString;
            }
            set
            {
                if (_SearchString != value)
                {
                    _SearchString = value;
                    NotifyPropertyChanged();
                    // Emptying the search box applies at once: setting SearchString to "" copies
                    // "" into Remarks, which raises OnFiltersChanged.
                    if (string.IsNullOrEmpty(_SearchString))
                    {
                        Remarks = SearchString;
                    }
                }
            }
        }
        #endregion

        #region Date Filters

        /// <summary>
        /// null means no lower bound; the setter does not compare From with To.
        /// </summary>
        private DateTime? _From;
        public DateTime? From
        {
            get
            {
                return _From;
            }
            set
            {
                if (_From != value)
                {
                    _From = value;
                    NotifyPropertyChanged();
                    OnFiltersChanged?.Invoke();
                }
            }
        }

        private DateTime? _To;
        public DateTime? To
        {
            get
            {
                return _To;
            }
            set
            {
                if (_To != value)
                {
                    _To = value;
                    NotifyPropertyChanged();
                    OnFiltersChanged?.Invoke();
                }
            }
        }
        #endregion

        TagFilterVM tagFilterVM;
        TagFilterVM profileTagFilterVM;

        public bool FiltersInitialized { get; private set; }

        /// <summary>
        /// True when any filter differs from its default, for example only From set. It checks
        /// SearchString rather than Remarks, so text typed but not yet applied also counts.
        /// </summary>
        public bool FilterSelected
        {
            get
            {
                if (FilterJournalTagId.HasValue ||
                    FilterProfileTagId.HasValue ||
                    FilterUnitId.HasValue ||
                    IsImportant.HasValue ||
                    !string.IsNullOrEmpty(SearchString) ||
                    From.HasValue ||
                    To.HasValue)
                {
                    return true;
                }

                return false;
            }
        }
        #endregion

        /// <summary>
        /// Stays null until the config load in Initialize succeeds.
        /// </summary>
        DorveRex.Core.LocalModel.OrganizationConfigModel organizationConfig;

        public CommLogFiltersVM(bool isProfileFilter)
        {
            // Runs before any handler can subscribe, so the OnFiltersChanged it raises reaches no
            // one.
            SelectedImportance = Importance[0];

            // The can-execute predicate reads FiltersInitialized, which is why Initialize asks
            // these commands to re-check it at the end.
            JournalTagFilterTappedCommand = new Cyvimex.Command((object p) =>
            {
                JournalTagFilterClicked?.Invoke(tagFilterVM);
            }, (object p) => FiltersInitialized);

            ProfileTagFilterTappedCommand = new Cyvimex.Command((object p) =>
            {
                ProfileTagFilterClicked?.Invoke(profileTagFilterVM);
            }, (object p) => FiltersInitialized);

            ClearFiltersCommand = new Cyvimex.Command((object p) =>
            {
                ClearFilters();
            }, (object p) => FiltersInitialized);

            // Applies the typed text as the active remarks filter.
            SearchRemarksCommand = new Cyvimex.Command((object text) =>
            {
                Remarks = SearchString;
            });

            // Cancel also applies the typed text before raising OnCancelled.
            CancelCommand = new Cyvimex.Command((object p) =>
            {
                Remarks = SearchString;
                OnCancelled?.Invoke();
            });

            this.isProfileFilter = isProfileFilter;
        }

        public void Initialize(IDBUserService dbService)
        {
            // If loading the config fails or returns null, nothing below runs: FiltersInitialized
            // stays false and the gated commands stay disabled.
            dbService.GetOrganizationConfig().ContinueWith((result) =>
            {
                if (result.Status == TaskStatus.RanToCompletion &&
                        result.Result != null)
                {
                    organizationConfig = result.Result;

                    // The tag filter models are created and wired on the main thread; their
                    // onInitialized callback refreshes the visibility flags once their tag lists
                    // have loaded.
                    Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                    {
                        NotifyPropertyChanged("ShowJournalTagFilter");
                        NotifyPropertyChanged("ShowProfileTagFilter");
                        NotifyPropertyChanged("ShowUnitsFilter");
                        isOrganizationUser = dbService.OrganizationUser;

                        if (organizationConfig.HasJournalTags)
                        {
                            tagFilterVM = new TagFilterVM(null, dbService);
                            tagFilterVM.OnFiltersChanged += (vm) =>
                            {
                                JournalTagFilterChanged?.Invoke(vm);
                            };
                            // The journal filter turns on custom filter tags, while the profile
                            // filter below turns on service tags instead.
                            tagFilterVM.Initialize(customFilterTagEnabled: true, serviceTagEnabled: null, locationTagEnabled: null, onInitialized: TagFiltersInitialized);
                        }

                        if (organizationConfig.HasProfileTags)
                        {
                            profileTagFilterVM = new TagFilterVM(null, dbService);
                            profileTagFilterVM.OnFiltersChanged += (vm) =>
                            {
                                ProfileTagFilterChanged?.Invoke(vm);
                            };
                            profileTagFilterVM.Initialize(customFilterTagEnabled: null, serviceTagEnabled: true, locationTagEnabled: null, onInitialized: TagFiltersInitialized);
                        }
                    });

                    // get the units
                    if (!isProfileFilter)
                    {
                        // Only locations the user may view journals for are offered as units.
                        dbService.GetLocationsForPermission("View_Journal").ContinueWith((x) =>
                        {
                            if (x.Status == TaskStatus.RanToCompletion &&
                                x.Result != null)
                            {
                                UnitsVM = new AttendanceUnitsVM(x.Result.ToList());
                                // A unit choice updates FilterUnitId and raises OnFiltersChanged
                                // directly; null is passed through unchanged.
                                UnitsVM.UnitSelected += (Guid? unitId) =>
                                {
                                    FilterUnitId = unitId;
                                    OnFiltersChanged?.Invoke();
                                };

                                Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                                {
                                    // UnitsVM is assigned off the main thread, so the binding
                                    // refresh is posted to the main thread.
                                    NotifyPropertyChanged("UnitsVM");
                                });
                            }
                        });
                    }



                    // The units request may still be running when this block executes, so UnitsVM
                    // can appear after FiltersInitialized is already true.
                    Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                    {
                        // let them know that we are finished initializing so they can force the commands to be disabled and such
                        FiltersInitialized = true;
                        NotifyPropertyChanged("SelectedJournalTagFilterOptionName");
                        NotifyPropertyChanged("SelectedJournalTagFilterOptionName");
                        NotifyPropertyChanged("ShowJournalTagFilter");
                        NotifyPropertyChanged("ShowProfileTagFilter");
                        NotifyPropertyChanged("ShowUnitsFilter");
                        NotifyPropertyChanged("FiltersInitialized");
                        ClearFiltersCommand.CanActionInvalid();

                        JournalTagFilterTappedCommand.CanActionInvalid();
                        ProfileTagFilterTappedCommand.CanActionInvalid();
                    });
                }
            });
        }

        /// <summary>
        /// Writes the backing fields directly and then raises the change notifications and
        /// OnFiltersChanged at the end; the UnitsVM and SelectedImportance setters can still raise
        /// their own events first.
        /// </summary>
        public void ClearFilters()
        {
            if (UnitsVM != null)
            {
                // Resets the unit picker to the first unit in its list, so Units must hold at
                // least one entry.
                UnitsVM.SelectedUnit = UnitsVM.Units[0];
            }

            FilterUnitId = null;
            _SelectedJournalTagFilter = null;
            _SelectedProfileTagFilter = null;
            SelectedImportance = Importance[0];
            _SearchString = null;
            _Remarks = null;
            _From = null;
            _To = null;

            NotifyPropertyChanged("SearchString");
            NotifyPropertyChanged("Remarks");
            NotifyPropertyChanged("SelectedProfileTagFilter");
            NotifyPropertyChanged("SelectedJournalTagFilterOptionName");
            NotifyPropertyChanged("SelectedProfileTagFilterOptionName");
            NotifyPropertyChanged("From");
            NotifyPropertyChanged("To");

            OnFiltersChanged?.Invoke();
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name when a setter calls this with no
        /// argument.
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Callback handed to both tag filter models; it posts to the main thread because the
        /// thread the callback arrives on is not known here.
        /// </summary>
        void TagFiltersInitialized()
        {
            Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
               {
                   NotifyPropertyChanged("ShowJournalTagFilter");
                   NotifyPropertyChanged("ShowProfileTagFilter");
               });
        }

        #region HelperClasses


        /// <summary>
        /// One importance choice; Name is the label shown and Id is the filter value, with null
        /// meaning "All".
        /// </summary>
        public class ImportanceViewModel
        {
            public string Name { get; set; }
            public bool? Id { get; set; }

            /// <summary>
            /// Returning Name lets a picker bound without a display path show the label.
            /// </summary>
            public override string ToString()
            {
                return Name;
            }
        }

        #endregion
    }

}
