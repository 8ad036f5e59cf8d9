/*
 * A filter view model for an event list, built on BaseFiltersVM. It keeps the current choices for
 * profile events, special assistance, cancelled events, assistance type, event type, tag, location
 * and profile. Each setter that changes a filter raises OnFiltersChanged with an
 * EventFilterChangedType that flags which filter moved. Initialize loads filter data for either
 * one profile or the organization, then SetupUIProperties appends the loaded tags, carers and
 * locations on the main thread and sets FiltersInitialized. UpdateFilterQuery hands out a
 * predicate that reads the live selections each time it runs. SetDefaultFilters writes backing
 * fields quietly, and ClearAllFilters raises the notifications afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyvimex;
using Cyvimex.Core;
using DorveRex.Core.HelperModels;
using DorveRex.Core.LocalModel;
using JaltaLin.Contracts;

namespace DorveRex.Core
{
    public class EventFiltersVM : BaseFiltersVM
    {
        /// <summary>
        /// Raised by TagFilterTappedCommand with the current TagList, so a view can present the tag
        /// choices.
        /// </summary>
        public EventHandler<IEnumerable<TagVM>> OnShowTagFilterOptions;
        /// <summary>
        /// Starts with a single "All" tag, and SetupUIProperties appends the loaded tags after it,
        /// so the first element stays the default that SetDefaultFilters and FilterSelected compare
        /// against.
        /// </summary>
        public IEnumerable<TagVM> TagList { set; get; }

        /// <summary>
        /// Maps each display label to an event type; the "All" label maps to null, meaning no event
        /// type restriction, and the code takes the first entry as the default.
        /// </summary>
        public Dictionary<string, EventTypes?> EventTypesDict { set; get; }

        /// <summary>
        /// Builds a new list of the labels on every read.
        /// </summary>
        public IEnumerable<string> EventTypesLabels
        {
            get => EventTypesDict.Keys.ToList();
        }

        /// <summary>
        /// Maps options to labels; SelectedAssistanceTypeItem does the reverse lookup, from label
        /// back to option.
        /// </summary>
        private readonly Dictionary<AssistanceFilterOption, string> AssistanceMapper;
        public IEnumerable<string> EventAssistance
        {
            get => AssistanceMapper.Values.ToList();
        }

        /// <summary>
        /// Stays null until Initialize loads the organization config; EventTagsFilterVisible passes
        /// it to TagVM.TagsEnabled.
        /// </summary>
        private OrganizationConfigModel organizationSettings;

        public string SelectedTagFilterOptionName
        {
            // Shows the None resource while no tag is selected.
            get => SelectedTagFilter != null ? SelectedTagFilter.Name : AppResources.None;
        }
        private bool _ShowProfileEvents;
        public bool ShowProfileEvents
        {
            set 
            {
                // Assigning the same value does nothing, so the filter refresh does not run again
                // needlessly.
                if(value != _ShowProfileEvents)
                {
                    _ShowProfileEvents = value;
                    NotifyPropertyChanged(nameof(ShowProfileEvents));
                    // Only ProfileEventsFilter is flagged, so a listener can tell which filter
                    // changed.
                    OnFiltersChanged?.Invoke(new EventFilterChangedType
                    {
                        ProfileEventsFilter = true
                    });
                }
                
            }
            get => _ShowProfileEvents;
        }

        private bool _OnlySpecialAssistanceNeededEvents;
        public bool OnlySpecialAssistanceNeededEvents
        {
            set
            {
                if(value != _OnlySpecialAssistanceNeededEvents)
                {
                    _OnlySpecialAssistanceNeededEvents = value;
                    NotifyPropertyChanged(nameof(OnlySpecialAssistanceNeededEvents));
                    OnFiltersChanged?.Invoke(new EventFilterChangedType
                    {
                        SpecialAssistanceNeededFilter = true
                    });
                }
                
            }
            get => _OnlySpecialAssistanceNeededEvents;
        }

        private bool _ShowSpecialAssistanceOption;
        public bool ShowSpecialAssistanceOption
        {
            set 
            {
                // No equality check here, so every assignment, including the one made in
                // Initialize from the organization config, raises a notification and a
                // SpecialAssistanceNeededFilter change.
                _ShowSpecialAssistanceOption = value;
                NotifyPropertyChanged(nameof(ShowSpecialAssistanceOption));
                OnFiltersChanged?.Invoke(new EventFilterChangedType
                {
                    SpecialAssistanceNeededFilter = true
                });
            }
            get => _ShowSpecialAssistanceOption;
        }

        private bool _HideCancelledEvents;
        public bool HideCancelledEvents
        {
            set
            {
                // Like ShowSpecialAssistanceOption, this raises the change on every assignment,
                // even an unchanged one.
                _HideCancelledEvents = value;
                NotifyPropertyChanged(nameof(HideCancelledEvents));
                OnFiltersChanged?.Invoke(new EventFilterChangedType
                {
                    HideCancelledEventsFilter = true
                });
            }
            get => _HideCancelledEvents;
        }

        public bool AssistanceSwitchStateVisible { private set; get; }

        public AssistanceFilterOption SelectedAssistanceNeededFilter { set; get; }

        public EventTypes? SelectedEventTypeFilter { set; get; }

        public TagVM SelectedTagFilter { set; get; }

        public Command TagClickedCommand { set; get; }

        public Command TagFilterTappedCommand { set; get; }

        private string _SelectedAssistanceTypeItem;
        public string SelectedAssistanceTypeItem
        {
            set
            {
                // Null and repeated labels are ignored, so a picker that clears its selection
                // leaves the current filter in place.
                if(_SelectedAssistanceTypeItem != value && value != null)
                {
                    _SelectedAssistanceTypeItem = value;
                    // Reverse lookup by label, e.g. the Needed label gives
                    // AssistanceFilterOption.Needed; a label not in the map gives the default key,
                    // which is All (the first enum member).
                    SelectedAssistanceNeededFilter = AssistanceMapper
                        .FirstOrDefault(a => a.Value == _SelectedAssistanceTypeItem)
                        .Key;
                    NotifyPropertyChanged(nameof(SelectedAssistanceTypeItem));
                    OnFiltersChanged?.Invoke(new EventFilterChangedType
                    {
                        AssistanceNeededFilter = true
                    });
                }
            }
            get
            {
                return _SelectedAssistanceTypeItem;
            }
        }

        /// <summary>
        /// Starts on the "All" label, so the picker has a value even before the constructor's
        /// defaults run.
        /// </summary>
        private string _SelectedEventTypeItem = AppResources.All;
        public string SelectedEventTypeItem
        {
            set
            {
                if (_SelectedEventTypeItem != value && value != null)
                {
                    _SelectedEventTypeItem = value;
                    // Lookup by label, e.g. the EventTypeCall label gives EventTypes.Call; an
                    // unknown label gives null, the same as "All".
                    SelectedEventTypeFilter = EventTypesDict
                        .FirstOrDefault(a => a.Key == _SelectedEventTypeItem)
                        .Value;
                    NotifyPropertyChanged(nameof(SelectedEventTypeItem));
                    OnFiltersChanged?.Invoke(new EventFilterChangedType
                    {
                        EventTypeFilter = true
                    });
                }
            }
            get
            {
                return _SelectedEventTypeItem;
            }
        }

        public bool EventTagsFilterVisible
        {
            // Worked out on every read from organizationSettings and TagList, which is why
            // SetupUIProperties raises a notification for it once the data is loaded.
            get => TagVM.TagsEnabled(organizationSettings, TagType.EventTag, TagList, true);
        }

        /// <summary>
        /// Builds the commands, the label maps and the initial tag list, then applies the defaults.
        /// SetDefaultFilters reads AssistanceMapper, EventTypesDict, TagList and Locations with
        /// First(), so it must run after they are filled; Locations must already hold at least one
        /// entry at that point.
        /// </summary>
        public EventFiltersVM() : base()
        {
            // Selecting a tag replaces the current tag filter; the can-execute check below turns
            // off separator entries.
            TagClickedCommand = new Command((p) =>
            {
                SelectedTagFilter = (TagVM)p;
                NotifyPropertyChanged(nameof(SelectedTagFilterOptionName));
                OnFiltersChanged?.Invoke(new EventFilterChangedType
                {
                    TagFilter = true
                });
            },
            (p) =>
            {
                var t = (TagVM)p;
                return !t.IsSeparator;
            });

            // Selecting a location rebuilds AvailableProfilesList. A location with id Guid.Empty
            // keeps every profile. Any other location keeps the "all" profile (ProfileId
            // Guid.Empty) plus each profile whose locations all lie in the selection's
            // SubLocationIds. For example, with sublocations {A, B}, a profile on {A} stays and
            // one on {A, C} is dropped; a profile with no locations stays.
            LocationSelectedCommand = new Command((p) =>
            {
                SelectedLocationFilter = (LocationVM)p;
                NotifyPropertyChanged(nameof(SelectedLocationFilterOptionName));
                if(SelectedLocationFilter != null)
                {
                    var newlist = new List<ProfileInfoVM>();
                    if (SelectedLocationFilter.Id == Guid.Empty)
                    {
                        newlist = ProfilesList.ToList();
                    }
                    else
                    {
                        //Find out if any of the current profiles are not included in the new available list
                        if(SelectedProfileNameFilter != null && SelectedProfileNameFilter.LocationIds.Any())
                        {
                            // The current profile choice is kept if at least one of its locations
                            // is within the new selection. This is a looser test than the one used
                            // for the list below; otherwise the choice resets to the first
                            // profile.
                            bool shouldDefault = true;
                            foreach (var locationId in SelectedProfileNameFilter.LocationIds)
                            {
                                if (SelectedLocationFilter.SubLocationIds.Contains(locationId))
                                {
                                    shouldDefault = false;
                                    break;
                                }
                            }
                            if (shouldDefault)
                            {
                                //Set to all default
                                SelectedProfileNameFilter = ProfilesList.First();
                                NotifyPropertyChanged(nameof(SelectedProfileNameFilterOptionName));
                            }
                        }
                        foreach (var profile in ProfilesList)
                        {
                            if(profile.ProfileId == Guid.Empty)
                            {
                                newlist.Add(profile);
                            }
                            else
                            {
                                bool allwithin = true;
                                foreach (var locationId in profile.LocationIds)
                                {
                                    if (!SelectedLocationFilter.SubLocationIds.Contains(locationId))
                                    {
                                        allwithin = false;
                                        break;
                                    }
                                }

                                if (allwithin)
                                {
                                    newlist.Add(profile);
                                }
                            }
                        }
                    }

                    AvailableProfilesList = newlist;
                }
                // Raised even when a null location was passed and the profile list was left
                // unchanged.
                OnFiltersChanged?.Invoke(new EventFilterChangedType
                {
                    LocationFilter = true
                });
            });
            TagFilterTappedCommand = new Command((p) =>
            {
                OnShowTagFilterOptions?.Invoke(this, TagList);
            },
            (p) =>
            {
                // The tag picker cannot open until SetupUIProperties sets FiltersInitialized and
                // calls CanActionInvalid on this command.
                return FiltersInitialized;
            });
            EventTypesDict = new Dictionary<string, EventTypes?>
            {
                { AppResources.All, null },
                { AppResources.EventTypeGeneral, EventTypes.General },
                { AppResources.EventTypeCall, EventTypes.Call }
            };
            // The default "All" tag uses single selection, like the tags Initialize loads later.
            TagList = new List<TagVM>()
            {
                new TagVM(){Enabled = true, Name = AppResources.All, Global = false, Color = Dependentor.Drawing.GlobalInstance.ColorTransparent, SingleSelectionMode = true},
            };
            AssistanceMapper = new Dictionary<AssistanceFilterOption, string>
            {
                 { AssistanceFilterOption.All, AppResources.All},
                 { AssistanceFilterOption.Needed, AppResources.Needed}
            };
            SetDefaultFilters();
        }

        /// <summary>
        /// Writes backing fields directly, so no property notifications or OnFiltersChanged events
        /// fire; callers such as ClearAllFilters raise them afterwards.
        /// </summary>
        protected override void SetDefaultFilters()
        {
            base.SetDefaultFilters();
            _SelectedAssistanceTypeItem = AssistanceMapper.First().Value;
            // Resolves the first label back to its key, which is AssistanceFilterOption.All.
            SelectedAssistanceNeededFilter = AssistanceMapper.FirstOrDefault(a => a.Value == _SelectedAssistanceTypeItem).Key;
            // The event type label goes back to the "All" entry, which maps to a null event type.
            _SelectedEventTypeItem = EventTypesDict.First().Key;
            SelectedEventTypeFilter = EventTypesDict.FirstOrDefault(a => a.Key == _SelectedEventTypeItem).Value;
            // Tag and location both go back to their first entries, the "All" items the lists
            // start with.
            SelectedTagFilter = TagList.First();
            SelectedLocationFilter = Locations.First();
            _ShowProfileEvents = true;
            _OnlySpecialAssistanceNeededEvents = false;
            _HideCancelledEvents = false;
        }

        /// <summary>
        /// Resets first, then raises one AllFilters change instead of one change per filter. Next
        /// comes the base clearing, and last the notifications for each property whose backing
        /// field SetDefaultFilters wrote quietly.
        /// </summary>
        protected override void ClearAllFilters()
        {
            SetDefaultFilters();
            OnFiltersChanged?.Invoke(new EventFilterChangedType
            {
                AllFilters = true
            });
            base.ClearAllFilters();
            NotifyPropertyChanged(nameof(SelectedTagFilterOptionName));
            NotifyPropertyChanged(nameof(ShowProfileEvents));
            NotifyPropertyChanged(nameof(SelectedAssistanceTypeItem));
            NotifyPropertyChanged(nameof(SelectedEventTypeItem));
            NotifyPropertyChanged(nameof(OnlySpecialAssistanceNeededEvents));
            NotifyPropertyChanged(nameof(HideCancelledEvents));
        }

        /// <summary>
        /// Appends the given profiles after the entries ProfilesList already holds. A profile id
        /// selects the per-profile loader; without one, the organization loader runs with the
        /// permission string.
        /// </summary>
        public async Task Initialize(IDBUserService dbService, Guid? profileId, EventFilterType type, string permission, IEnumerable<ProfileInfoVM> profiles)
        {
            //Create the filter query, before initiaite uielemnts
            try
            {
                ProfilesList = ProfilesList.Concat(profiles);
                AvailableProfilesList = ProfilesList;

                // OrganizationEventFilters is used through the ProfileEventFilters type; the cast
                // below holds because both choices test the same profileId.HasValue condition.
                ProfileEventFilters filters = profileId.HasValue ? new ProfileEventFilters(dbService) : new OrganizationEventFilters(dbService);

                EventFiltersResult result = profileId.HasValue ? 
                    await filters.Initialize(type, profileId) :
                    await ((OrganizationEventFilters)filters).Initialize(type, permission);

                organizationSettings = await dbService.GetOrganizationConfig();
                // A missing organization config hides the special-assistance option.
                ShowSpecialAssistanceOption = organizationSettings != null ? organizationSettings.ShowSpecialAssistanceNeeded : false;

                // Loaded tags and carers are switched to single selection before SetupUIProperties
                // hands them to the view.
                foreach (var tag in result.Tags)
                {
                    tag.SingleSelectionMode = true;
                }

                foreach (var user in result.AssistingUsers)
                {
                    user.SingleSelectionMode = true;
                }
                SetupUIProperties(result);

            }
            catch (Exception e)
            {

                throw e;
            }
        }

        private void SetupUIProperties(EventFiltersResult data)
        {
            // The collection updates and notifications run through the platform's main-thread
            // dispatcher, because they drive bound view elements.
            Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
            {
                // Concat appends, so the "All" entries stay first and the First()-based defaults
                // still hold.
                TagList = TagList.Concat(data.Tags);
                CarerList = CarerList.Concat(data.AssistingUsers);
                // Only organization-level results carry locations.
                if (data is OrganizationEventFiltersResult orgData)
                {
                    Locations = Locations.Concat(orgData.Locations);
                }
                FiltersInitialized = true;

                
                NotifyPropertyChanged(nameof(TagList));
                NotifyPropertyChanged(nameof(CarerList));
                NotifyPropertyChanged(nameof(Locations));
                NotifyPropertyChanged(nameof(EventAssistance));
                NotifyPropertyChanged(nameof(ShowProfileEvents));
                NotifyPropertyChanged(nameof(SelectedAssistanceTypeItem));
                NotifyPropertyChanged(nameof(SelectedTagFilterOptionName));
                NotifyPropertyChanged(nameof(SelectedUserFilterOptionName));
                NotifyPropertyChanged(nameof(SelectedProfileNameFilterOptionName));
                NotifyPropertyChanged(nameof(SelectedLocationFilterOptionName));
                NotifyPropertyChanged(nameof(FiltersInitialized));
                NotifyPropertyChanged(nameof(LocationFilterEnabled));
                NotifyPropertyChanged(nameof(EventTagsFilterVisible));
                NotifyPropertyChanged(nameof(HideCancelledEvents));
                // FiltersInitialized is now true, so the can-execute state of each picker command
                // is refreshed.
                TagFilterTappedCommand.CanActionInvalid();
                AssistngUserFilterTappedCommand.CanActionInvalid();
                ProfileNameFilterTappedCommand.CanActionInvalid();
                LocationFilterTappedCommand.CanActionInvalid();
                ClearFiltersCommand.CanActionInvalid();

            });
        }

        public void UpdateFilterQuery(out Func<OrganizationEventVMList, bool> query)
        {
            // The lambda reads the properties each time it is evaluated, so later filter changes
            // apply without calling this again. An event passes when all five tests hold: it is
            // not a profile event, or those are shown; it needs assistance, or that filter is off;
            // the location is "all" (Guid.Empty), or the event's LocationId is among
            // SubLocationIds (a null LocationId fails); no profile is chosen, the "all" id is
            // chosen, or AssignedProiles contains the profile's Name; and it is not cancelled, or
            // cancelled events are shown. Tag, event type and assistance type choices are not
            // tested here.
            query = ev =>
            {
                return (!ev.ProfileEvent || ShowProfileEvents)
                        && (ev.SpecialAssistanceNeeded || !OnlySpecialAssistanceNeededEvents)
                        && (SelectedLocationFilter.Id == Guid.Empty || ev.LocationId != null && SelectedLocationFilter.SubLocationIds.Contains((Guid)ev.LocationId))
                        && (SelectedProfileNameFilter == null || SelectedProfileNameFilter.ProfileId == FilterAllIdOption || (ev.AssignedProiles != null && ev.AssignedProiles.Contains(SelectedProfileNameFilter.Name)))
                        && (!HideCancelledEvents || ev.Done != EventDoneStatus.Cancelled);
            };
        }

        public string GetAssistingCarerNameById(Guid? carerId)
        {
            // Gives null when the list or the id is null, or when no carer has that id.
            return CarerList == null || carerId == null? null : CarerList.FirstOrDefault(c => c.Id == carerId)?.Name;
        }

        /// <summary>
        /// True when any selection differs from its default, e.g. HideCancelledEvents alone being
        /// true. The tag and location checks compare against the first list entries by reference.
        /// </summary>
        public override bool FilterSelected
        {
            get
            {
                return base.FilterSelected
                    || SelectedAssistanceTypeItem != AssistanceMapper.First().Value
                    || SelectedAssistanceNeededFilter != AssistanceMapper.FirstOrDefault(a => a.Value == _SelectedAssistanceTypeItem).Key
                    || SelectedEventTypeFilter != EventTypesDict.First().Value
                    || SelectedTagFilter != TagList.First()
                    || SelectedLocationFilter != Locations.First()
                    || !ShowProfileEvents
                    || OnlySpecialAssistanceNeededEvents
                    || HideCancelledEvents;
            }
        }
        /// <summary>
        /// All comes first, so its value is the enum default; the label lookups fall back to it
        /// when no label matches.
        /// </summary>
        public enum AssistanceFilterOption
        {
            All,
            Needed
        }
    }
}
