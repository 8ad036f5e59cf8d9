/*
 * Backs the screen that creates or edits one communication-log entry. The constructor stores its
 * dependencies, and Initialize must run next: it builds the commands and either fills a fresh
 * CommunicationLogModel with defaults or copies an existing entry's fields into the editable
 * properties. Initialize then starts async loads of organizations, external users and journal
 * tags, whose continuations replace lists and raise property changes, some on the main thread. The
 * visibility flags on existingEntry drive which participant lists show and which permissions
 * apply. Save writes the properties back into that same model and inserts or updates it, and a
 * shared completion handler reports the result.
 */
using static DorveRex.Core.Dependentor;
using DorveRex.Core.HelperModels;
using DorveRex.Core.LocalModel;
using JaltaLin.Contracts;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Cyvimex;

namespace DorveRex.Core
{
    public class CommLogEditEntryVM : EditViewModel<IDBSingleProfileService>
    {
        /// <summary>
        /// A selectable row in a participant list, used for an organization or an external user.
        /// </summary>
        public class Participant : INotifyPropertyChanged
        {
            public Guid Id { get; set; }
            public string Name { get; set; }
            public event Action OnSelected;
            private bool _Selected;
            public bool Selected
            {
                get => _Selected;
                set
                {
                    // Only a real change raises OnSelected and PropertyChanged, so assigning the
                    // same value runs neither FillOrganizations' handler nor any binding.
                    if (_Selected != value)
                    {
                        _Selected = value;
                        OnSelected?.Invoke();
                        NotifyPropertyChanged();
                    }
                }
            }
            public bool Enabled { get; set; }

            public event PropertyChangedEventHandler PropertyChanged;

            protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
            {
                // Copying the delegate to a local first means the null check and the call use the
                // same handler list, even if a subscriber detaches in between.
                PropertyChangedEventHandler handler = PropertyChanged;
                if (handler != null)
                {
                    PropertyChangedEventArgs e = new PropertyChangedEventArgs(propertyName);
                    handler(this, e);
                }
            }
        }

        /// <summary>
        /// Used only for the characters-left counter; the VisitRemarks setter does not shorten
        /// longer text.
        /// </summary>
        static readonly int MaxRemarksLength = 3000;

        /// <summary>
        /// Step in minutes handed to the rounding of a new entry's start time in Initialize.
        /// </summary>
        static readonly double ROUND_TO_MINUTES = 5;

        #region Properties

        public string InternalVisibilityText => currentUser.OrganizationUser ? AppResources.MyOrganisation : AppResources.External;

        public bool InternalVisibility => existingEntry?.InternalVisibility ?? false;

        /// <summary>
        /// For a new entry, an organization user needs both modify permissions, and other users
        /// always get true. For an existing entry, an organization user also needs the entry's
        /// write access, and other users need CanEdit plus write access.
        /// </summary>
        public bool ExternalOrganizationsEnabled
        {
            get
            {
                if (isNewEntry)
                {
                    return currentUser.OrganizationUser ? modifyExternalCommLogPermission && modifyCommLogPermission : true;
                }
                else
                {
                    return currentUser.OrganizationUser ? (existingEntry?.WriteAccess ?? false) && modifyExternalCommLogPermission && modifyCommLogPermission  : CanEdit && existingEntry.WriteAccess;
                }
            }
        }

        public string ExternalOrganizationsVisibilityText => currentUser.OrganizationUser ? AppResources.OtherOrganisations : AppResources.CareProviders;

        /// <summary>
        /// Writes are ignored until Initialize has set existingEntry. A change re-raises every
        /// dependent participant and warning property, because their getters read this flag.
        /// </summary>
        public bool ExternalOrganizationsVisibility
        {
            get => existingEntry?.ExternalVisibility ?? false;
            set
            {
                if (existingEntry != null && existingEntry.ExternalVisibility != value)
                {
                    existingEntry.ExternalVisibility = value;
                    NotifyPropertyChanged();
                    NotifyPropertyChanged(nameof(ParticipantListVisible));
                    NotifyPropertyChanged(nameof(ParticipantTitleVisible));
                    NotifyPropertyChanged(nameof(ParticipantTitle));
                    NotifyPropertyChanged(nameof(OrganizationParticipants));
                    NotifyPropertyChanged(nameof(ExternalUserParticipants));
                    NotifyPropertyChanged(nameof(CareProvidersWarningVisible));
                }
            }
        }

        public bool OtherOrganizationsLabelVisible => existingEntry?.Organizations?.Any() == true;

        /// <summary>
        /// True only for organization users, and only once LoadExternalUsers has filled in at least
        /// one name.
        /// </summary>
        public bool ExternalUsersVisible => currentUser.OrganizationUser && externalUsers.Any();

        public bool ExternalUsersEnabled => isNewEntry ? modifyCommLogPermission : CanEdit && existingEntry.WriteAccess;

        /// <summary>
        /// Reads existingEntry without a null guard, so it needs Initialize to have run first.
        /// </summary>
        public bool ExternalUsersVisibility
        {
            get => existingEntry.FamilyVisibility;
            set
            {
                if (existingEntry.FamilyVisibility != value)
                {
                    existingEntry.FamilyVisibility = value;
                    NotifyPropertyChanged();
                    NotifyPropertyChanged(nameof(ParticipantListVisible));
                    NotifyPropertyChanged(nameof(ParticipantTitleVisible));
                    NotifyPropertyChanged(nameof(ParticipantTitle));
                    NotifyPropertyChanged(nameof(OrganizationParticipants));
                    NotifyPropertyChanged(nameof(ExternalUserParticipants));
                    NotifyPropertyChanged(nameof(CareProvidersWarningVisible));
                }
            }
        }

        /// <summary>
        /// The external label is shown only when the entry is family-visible but not externally
        /// visible. In every other case the organization or care-provider label is shown.
        /// </summary>
        public string ParticipantTitle
        {
            get
            {
                if (existingEntry.FamilyVisibility && !existingEntry.ExternalVisibility)
                {
                    return AppResources.External;
                }
                else
                {
                    return currentUser.OrganizationUser ? AppResources.OtherOrganisations : AppResources.CareProviders;
                }
            }
        }

        /// <summary>
        /// Both lists are replaced, not changed in place, by the load methods, so those methods
        /// raise these names themselves.
        /// </summary>
        public List<Participant> OrganizationParticipants => organizations;

        public List<Participant> ExternalUserParticipants => externalUsers;

        private string _ToggleAllOrganizationsText;
        public string ToggleAllOrganizationsText
        {
            get => _ToggleAllOrganizationsText;
            set
            {
                if(_ToggleAllOrganizationsText != value)
                {
                    _ToggleAllOrganizationsText = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Raises a change on every assignment, even when the same list is set again.
        /// </summary>
        private IList<TagVM> _TagList;
        public IList<TagVM> TagList
        {
            get
            {
                return _TagList;
            }
            set
            {
                _TagList = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Checks dbService.OrganizationUser, while the neighbouring properties check currentUser.
        /// </summary>
        public bool CareProvidersWarningVisible => existingEntry.ExternalVisibility && !dbService.OrganizationUser;
        /// <summary>
        /// For organization users the title shows only when exactly one of the two flags is on.
        /// With both on it is hidden, while ParticipantListVisible still returns true.
        /// </summary>
        public bool ParticipantTitleVisible => currentUser.OrganizationUser ? ExternalUsersVisibility ^ ExternalOrganizationsVisibility : ExternalOrganizationsVisibility;

        public bool ParticipantListVisible => currentUser.OrganizationUser ? ExternalUsersVisibility || ExternalOrganizationsVisibility : ExternalOrganizationsVisibility;

        private DateTime _ImportantUntilDate;
        public DateTime ImportantUntilDate
        {
            get
            {
                return _ImportantUntilDate;
            }
            set
            {
                if (_ImportantUntilDate != value)
                {
                    _ImportantUntilDate = value;
                    NotifyPropertyChanged();
                    NotifyPropertyChanged(nameof(ImportantUntilValidated));
                }
            }
        }

        private TimeSpan _ImportantUntilTime;
        public TimeSpan ImportantUntilTime
        {
            get
            {
                return _ImportantUntilTime;
            }
            set
            {
                if (_ImportantUntilTime != value)
                {

                    _ImportantUntilTime = value;
                    NotifyPropertyChanged();
                    NotifyPropertyChanged(nameof(ImportantUntilValidated));
                }
            }
        }

        /// <summary>
        /// Joins each date's day part with its time. Start 10:05 and important-until 23:59 on the
        /// same day gives true. Important-until 09:00 that day gives false. An equal time counts as
        /// valid.
        /// </summary>
        public bool ImportantUntilValidated
        {
            get
            {
                var importantUntilDateTime = ImportantUntilDate.Date.Add(ImportantUntilTime);

                var startTimeDate = StartDate.Date;
                var dateTimeStart = startTimeDate.Add(StartTime);

                return importantUntilDateTime >= dateTimeStart;

            }

        }

        private bool _Important;
        /// <summary>
        /// CanSave checks ImportantUntilValidated only while Important is true, so toggling this
        /// re-raises the validation.
        /// </summary>
        public bool Important
        {
            get
            {
                return _Important;
            }
            set
            {
                if (_Important != value)
                {
                    _Important = value;
                    NotifyPropertyChanged();
                    NotifyPropertyChanged(nameof(ImportantUntilValidated));
                }
            }
        }

        /// <summary>
        /// Entries visible externally or to family require the external permission on top of write
        /// access and the modify permission.
        /// </summary>
        public bool CanEdit
        {
            get
            {
                if((existingEntry.ExternalVisibility || existingEntry.FamilyVisibility) && !modifyExternalCommLogPermission)
                    return false;

                return existingEntry != null ? existingEntry.WriteAccess && modifyCommLogPermission : false;
            }
        }

        /// <summary>
        /// Unlike CanEdit, only ExternalVisibility triggers the extra permission check here;
        /// FamilyVisibility does not. New entries can never be deleted.
        /// </summary>
        public bool DeleteBtnEnabled
        {
            get
            {
                if (isNewEntry)
                    return false;

                if (existingEntry.ExternalVisibility && !modifyExternalCommLogPermission)
                    return false;

                return existingEntry != null ? existingEntry.WriteAccess && modifyCommLogPermission : false;
            }
        }

        private DateTime _StartDate;
        public DateTime StartDate
        {
            get
            {
                return _StartDate;
            }
            set
            {
                if (_StartDate != value)
                {
                    _StartDate = value;
                    NotifyPropertyChanged();
                    NotifyPropertyChanged(nameof(ImportantUntilValidated));
                }
            }
        }

        private TimeSpan _StartTime;
        public TimeSpan StartTime
        {
            get
            {
                return _StartTime;
            }
            // Unlike StartDate, this setter has no equality guard and notifies on every
            // assignment.
            set
            {
                _StartTime = value;
                NotifyPropertyChanged();
                NotifyPropertyChanged(nameof(ImportantUntilValidated));
            }
        }

        /// <summary>
        /// A plain auto-property; the VisitRemarks setter computes it and raises its change by
        /// hand.
        /// </summary>
        public string RemarksCharactersLeft { get; set; }

        private string _VisitRemarks;
        public string VisitRemarks
        {
            get
            {
                return _VisitRemarks;
            }
            set
            {
                if (_VisitRemarks != value)
                {
                    _VisitRemarks = value;
                    if(_VisitRemarks != null)
                    {
                        // Clamped at zero: 2990 characters gives "10", and 3200 characters gives
                        // "0" rather than a negative count.
                        var charactersLeft = MaxRemarksLength - _VisitRemarks.Length >= 0 ? MaxRemarksLength - _VisitRemarks.Length : 0;
                        RemarksCharactersLeft = charactersLeft.ToString();
                    }
                    else
                    {
                        RemarksCharactersLeft = MaxRemarksLength.ToString();
                    }
                    // CanSave requires non-blank remarks, so the save command's can-execute state
                    // is re-evaluated after every text change.
                    NotifyPropertyChanged();
                    NotifyPropertyChanged(nameof(RemarksCharactersLeft));
                    ((Command)SaveCommand).CanActionInvalid();
                }
            }
        }

        private string _JournalNotForMedicalInfo;

        public string JournalNotForMedicalInfo
        {
            get
            {
                return _JournalNotForMedicalInfo;
            }
            set
            {
                if(value != _JournalNotForMedicalInfo)
                {
                    _JournalNotForMedicalInfo = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Hidden for users outside an organization, and when no quick texts were passed to the
        /// constructor.
        /// </summary>
        public bool TextPickerVisible => currentUser.OrganizationUser && CommonTextPicker != null && CommonTextPicker.Any();

        public IEnumerable<string> CommonTextPicker { get; set; }

        private string _CommonTextSelectedItem;
        /// <summary>
        /// Picking a quick text appends it to the remarks. Empty remarks become the text plus a
        /// newline; remarks "A" become "A", a newline, then the text. Picking the same item twice
        /// in a row does nothing, because of the equality guard.
        /// </summary>
        public string CommonTextSelectedItem
        {
            get
            {
                return _CommonTextSelectedItem;
            }
            set
            {
                if(_CommonTextSelectedItem != value)
                {
                    _CommonTextSelectedItem = value;

                    if (string.IsNullOrEmpty(VisitRemarks))
                        VisitRemarks = _CommonTextSelectedItem + Environment.NewLine;
                    else
                        VisitRemarks = VisitRemarks + Environment.NewLine + _CommonTextSelectedItem;

                    NotifyPropertyChanged();
                }
            }
        }

        private bool _Highlighted;
        public bool Highlighted
        {
            get { return _Highlighted; }
            set
            {
                _Highlighted = value;
                NotifyPropertyChanged();
            }
        }

        public bool JournalTagEnabled => TagVM.TagsEnabled(orgConfig, TagType.JournalTag, this.TagList, dbService.OrganizationUser);

        public float FontSize { get; set; }

        public string PageTitle => isNewEntry ? AppResourcesDisplay.CreateJournalEntry : AppResourcesDisplay.JournalEntry;

        private int? _Color;
        /// <summary>
        /// Copied into the entry's TagColor on Save.
        /// </summary>
        public int? Color
        {
            get
            {
                return _Color;
            }
            set
            {
                _Color = value;
                NotifyPropertyChanged();
            }
        }

        private TagVM _DefaultTag;
        /// <summary>
        /// Setting a default tag also sets Color to that tag's ColorValue; a null tag clears Color
        /// to null.
        /// </summary>
        public TagVM DefaultTag
        {
            get
            {
                return _DefaultTag;
            }
            set
            {
                _DefaultTag = value;
                Color = _DefaultTag?.ColorValue;
                NotifyPropertyChanged();
            }
        }

        public bool ShowDefaultTag => SelectedTags?.Any() == true;

        /// <summary>
        /// Rebuilt as a new list on every read; it is null until the tags have loaded.
        /// </summary>
        public IList<TagVM> SelectedTags => TagList?.Where(t => t.Selected).ToList();

        #endregion

        #region Commands

        public ICommand BackCommand { get; set; }

        public ICommand ClearRemarksCommand { get; set; }

        public ICommand DeleteCommand { get; set; }

        public ICommand GoToCommLogLoginCommand { get; set; }

        public ICommand TagClickedCommand { get; set; }

        public ICommand ToggleAllOrganizations { get; set; }

        public ICommand CloseCommand { get; set; }

        #endregion

        /// <summary>
        /// Raised by DeleteEntry so the view can show a confirmation; the deletion itself runs in
        /// the event args' OkAction.
        /// </summary>
        public EventHandler<ShowInfoDialogEventArgs> DeleteEntryClicked;
        public EventHandler EntryDeleted;
        public EventHandler BackToCommLogLogin;
        /// <summary>
        /// Invoked with the entry's Id after every successful save, whether the entry was inserted
        /// or updated.
        /// </summary>
        public event Action<Guid> Inserted;

        readonly ProfileCarerModel currentUser;
        bool modifyExternalCommLogPermission;
        bool modifyCommLogPermission;
        Guid profileId;
        /// <summary>
        /// Never null after Initialize. For a new entry it is a fresh model, and Save fills it
        /// before inserting.
        /// </summary>
        CommunicationLogModel existingEntry;
        bool isNewEntry;
        List<Participant> organizations;
        List<Participant> externalUsers;
        readonly OrganizationConfigModel orgConfig;

        /// <summary>
        /// A non-null InsertFinished replaces any earlier subscribers of Inserted. The quick texts
        /// are copied into a list so later reads do not re-enumerate the caller's sequence.
        /// </summary>
        public CommLogEditEntryVM(Guid profileId, IDBSingleProfileService dbService, float fontSize, ProfileCarerModel currentUser, IEnumerable<string> quickTexts, OrganizationConfigModel orgConfig, Action<Guid> InsertFinished = null)
            :base(dbService)
        {
            if (InsertFinished != null)
                Inserted = InsertFinished;

            if(quickTexts != null)
                CommonTextPicker = quickTexts.ToList();

            FontSize = fontSize;
            this.profileId = profileId;
            this.currentUser = currentUser;
            
            organizations = new List<Participant>();
            externalUsers = new List<Participant>();

            this.orgConfig = orgConfig;
        }

        /// <summary>
        /// Must run after the constructor and before the view uses the commands. Passing no
        /// existing entry switches the model into create mode.
        /// </summary>
        public void Initialize(bool modifyCommLogPermission, bool modifyExternalCommLogPermission, CommunicationLogModel existingEntry = null)
        {
            this.modifyExternalCommLogPermission = modifyExternalCommLogPermission;
            this.modifyCommLogPermission = modifyCommLogPermission;
            this.existingEntry = existingEntry;
            isNewEntry = this.existingEntry == null;

            NotifyPropertyChanged(nameof(PageTitle));
            NotifyPropertyChanged(nameof(CanEdit));

            // The view model itself is passed as sender, which tells TagSelected to flip the tag's
            // Selected flag itself.
            TagClickedCommand = new Command((p) => TagSelected(this, (TagVM)p), (p) =>
            {
                return p != null && ((TagVM)p).Enabled && CanEdit;
            });

            CloseCommand = new Command(p => OnClose());

            ClearRemarksCommand = new Command((p) =>
            {
                VisitRemarks = null;
            }, (p) => true);

            DeleteCommand = new Command((p) =>
            {
                DeleteEntry();
            }, (p) => DeleteBtnEnabled);

            GoToCommLogLoginCommand = new Command((p) =>
            {
                BackToCommLogLogin?.Invoke(this, EventArgs.Empty);
            });

            if (isNewEntry)
            {
                // Default visibility for a new entry: always internally visible, and
                // family-visible only for users outside an organization.
                this.existingEntry = new CommunicationLogModel { WriteAccess = true, InternalVisibility = true, FamilyVisibility = !currentUser.OrganizationUser };

                RemarksCharactersLeft = MaxRemarksLength.ToString();

                // Seconds and milliseconds are dropped first, so 10:07:45 enters the rounding as
                // 10:07.
                TimeSpan t = (DateTime.Now.TimeOfDay);
                DateTime n = DateTime.Now;
                DateTime r = DateAndTime.RoundToNearest(new DateTime(n.Year, n.Month, n.Day, t.Hours, t.Minutes, 0, 0), TimeSpan.FromMinutes(ROUND_TO_MINUTES));
                // Rebuilding from ticks with Unspecified kind removes the Local kind that
                // DateTime.Now carries; Save stores times the same way.
                StartDate = new DateTime(r.Ticks, DateTimeKind.Unspecified);
                StartTime = StartDate.TimeOfDay;

                Important = false;
                // Defaults the important-until moment to 23:59 on the start day.
                ImportantUntilDate = StartDate.Date;
                ImportantUntilTime = new TimeSpan(23, 59, 0);
            }
            else
            {
                // DeleteBtnEnabled depends on the entry just stored, so the delete command's
                // can-execute state is refreshed after these copies.
                VisitRemarks = existingEntry.Entry;
                Highlighted = existingEntry.Highlighted;
                Color = existingEntry.TagColor;
                ((Command)DeleteCommand).CanActionInvalid();

                // Seconds and milliseconds of the stored time are dropped, to match the minute
                // precision of the time picker.
                var d = new DateTime(existingEntry.Time.Year, existingEntry.Time.Month, existingEntry.Time.Day, existingEntry.Time.TimeOfDay.Hours, existingEntry.Time.TimeOfDay.Minutes, 0, 0);
                StartDate = new DateTime(d.Ticks, DateTimeKind.Unspecified);
                StartTime = StartDate.TimeOfDay;

                // An entry counts as important only if it has an ImportantUntil value. Otherwise
                // the same end-of-start-day default as a new entry is used.
                if(existingEntry.ImportantUntil.HasValue)
                {
                    var importantUntil = new DateTime(existingEntry.ImportantUntil.Value.Year, existingEntry.ImportantUntil.Value.Month, existingEntry.ImportantUntil.Value.Day, existingEntry.ImportantUntil.Value.TimeOfDay.Hours, existingEntry.ImportantUntil.Value.TimeOfDay.Minutes, 0, 0);
                    ImportantUntilDate = new DateTime(importantUntil.Ticks, DateTimeKind.Unspecified);
                    ImportantUntilTime = ImportantUntilDate.TimeOfDay;
                    Important = true;
                }
                else
                {                   
                    ImportantUntilDate = StartDate.Date;
                    ImportantUntilTime = new TimeSpan(23, 59, 0);
                }
                
            }

            // With an empty profile id, no organization or user lists are loaded, and both stay
            // empty.
            if (profileId != Guid.Empty)
            {
                LoadExternalOrganizations();
                LoadExternalUsers();
            }

            // The note shows only when the country code is "is". For organization users that code
            // comes from the service; otherwise it comes from the profile, fetched asynchronously
            // and applied on the main thread.
            if (dbService.OrganizationUser)
            {
                JournalNotForMedicalInfo = dbService.CountryCode == "is" ? AppResourcesDisplay.JournalNotForMedicalInfo : string.Empty;
            }
            else
            {
                dbService.GetProfileAsync(dbService.ProfileId).ContinueWith(x =>
                {
                    if (x.IsCompleted && x.Result != null && x.Result.InstitutionProfile && x.Result.OrganizationCountryCode == "is")
                    {
                        Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                        {
                            JournalNotForMedicalInfo = AppResourcesDisplay.JournalNotForMedicalInfo;
                        });
                    }
                });
            }


            // Runs only while no tags have been loaded, so calling Initialize again does not fetch
            // them twice.
            if (TagList == null)
                dbService.AsMultiProfile().GetTagsAsync(profileId).ContinueWith(GetTagsCompleted);



            // Raised last, once existingEntry, the permissions and the times are all in place.
            NotifyPropertyChanged(nameof(InternalVisibility));
            NotifyPropertyChanged(nameof(ExternalOrganizationsEnabled));
            NotifyPropertyChanged(nameof(ExternalUsersEnabled));
            NotifyPropertyChanged(nameof(StartTime));
            NotifyPropertyChanged(nameof(PageTitle));
            NotifyPropertyChanged(nameof(JournalTagEnabled));
        }

        /// <summary>
        /// If the fetch did not run to completion, nothing happens and TagList stays null. Only
        /// journal tags become TagVMs, each marked selected when its Id is in the entry's Tags.
        /// </summary>
        private void GetTagsCompleted(Task<IEnumerable<TagModel>> task)
        {
            List<TagVM> allTags = new List<TagVM>();

            if (task.Status == TaskStatus.RanToCompletion)
            {
                var tags = task.Result;

                allTags.AddRange(tags.Where(t => t.JournalTag).Select(el => new TagVM
                {
                    Id = el.Id,
                    Name = CultureSettings.GetTagName(el.ResourceKey, el.Name),
                    Global = !string.IsNullOrWhiteSpace(el.ResourceKey),
                    Enabled = true,
                    CanEdit = CanEdit,
                    Color = el.Color != null ? Drawing.GlobalInstance.ColorFromUint((uint)((ulong)4278190080 + (uint)el.Color)) : Drawing.GlobalInstance.ColorTransparent,
                    ColorValue = el.Color,
                    Selected = existingEntry.Tags != null && existingEntry.Tags.Contains(el.Id),
                    TagSelected = TagSelected,
                    EventTag = el.EventTag,
                    JournalTag = el.JournalTag,
                    ProfileTag = el.ProfileTag                    
                }));


                // A disabled divider row is added only when at least one global tag exists.
                // Because it is not global, it is sorted among the non-global tags by its name.
                if (allTags.Any(t => t.Global))
                    allTags.Add(new TagVM() { Name = "------------------", Enabled = false, CanEdit = CanEdit, Global = false, Color = Drawing.GlobalInstance.ColorTransparent });

                // Global tags come first, since true sorts above false in descending order, and
                // each group is ordered by name.
                TagList = allTags.OrderByDescending(ct => ct.Global).ThenBy(ct => ct.Name).ToList();

                // Picks as default the selected tag whose color equals the stored TagColor. If
                // none matches, DefaultTag and therefore Color become null.
                Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                {
                    NotifyPropertyChanged(nameof(SelectedTags));
                    NotifyPropertyChanged(nameof(TagList));
                    NotifyPropertyChanged(nameof(ShowDefaultTag), false);
                    NotifyPropertyChanged(nameof(JournalTagEnabled));

                    var selectedTag = SelectedTags.FirstOrDefault(t => t.ColorValue == existingEntry.TagColor);
                    NotifyPropertyChanged(nameof(SelectedTags));

                    DefaultTag = selectedTag;
                    NotifyPropertyChanged(nameof(DefaultTag));
                    NotifyPropertyChanged(nameof(Color));
                });
            }
        }

        /// <summary>
        /// When the sender is not a TagVM, the click came from the command and the tag is toggled
        /// here; a TagVM sender means the tag has already changed itself. The entry's tag ids are
        /// then rebuilt from every selected tag.
        /// </summary>
        private void TagSelected(object sender, TagVM tag)
        {
            if (tag != null)
            {
                if (!(sender is TagVM))
                    tag.Selected = !tag.Selected;

                existingEntry.Tags = TagList.Where(t => t.Selected).Select(t => t.Id).ToList();
                Modified = true;

                // A default that is no longer selected, or is null, gives IndexOf -1, so the first
                // selected tag takes over. If no tag is selected it becomes null.
                if (SelectedTags.IndexOf(DefaultTag) < 0)
                {
                    DefaultTag = SelectedTags.FirstOrDefault();
                }

                // The default is captured and reassigned after the SelectedTags notification,
                // which undoes any change that listeners of that notification make to DefaultTag.
                var defaultTemp = DefaultTag;
                NotifyPropertyChanged(nameof(SelectedTags));
                DefaultTag = defaultTemp;
                NotifyPropertyChanged(nameof(DefaultTag));
                NotifyPropertyChanged(nameof(Color));
                NotifyPropertyChanged(nameof(ShowDefaultTag));
            }
        }

        #region Methods

        /// <summary>
        /// Closing runs the base class's OnSave.
        /// </summary>
        public void OnClose()
        {
            OnSave();
        }

        /// <summary>
        /// Runs only when connected; offline, a toast is shown and nothing is written. PageBusy
        /// stays true until a completion handler or the organization check clears it.
        /// </summary>
        protected override void Save()
        {
            if (CheckIfConnected())
            {
                PageBusy = true;
                UserDialogs.GlobalInstance.ShowLoading(AppResourcesDisplay.Saving);

                existingEntry.CarerId = currentUser.CarerId;
                var d = StartDate.Date;
                d = d.Add(StartTime);
                existingEntry.Time = new DateTime(d.Ticks, DateTimeKind.Unspecified);
                existingEntry.Entry = VisitRemarks;
                existingEntry.Highlighted = Highlighted;
                existingEntry.TagColor = Color;

                if (Important)
                {
                    var importantUntil = ImportantUntilDate.Date;
                    importantUntil = importantUntil.Add(ImportantUntilTime);
                    existingEntry.ImportantUntil = new DateTime(importantUntil.Ticks, DateTimeKind.Unspecified);
                }
                else
                {
                    existingEntry.ImportantUntil = null;
                }

                // Each stored organization takes its participant's selection only while the entry
                // is externally visible; otherwise it is cleared. An organization with no matching
                // participant counts as not selected.
                foreach (var o in existingEntry.Organizations)
                {
                    var selected = organizations.FirstOrDefault(e => e.Id == o.Id)?.Selected;
                    o.Selected = existingEntry.ExternalVisibility ? selected == true : false;
                }

                // All returns true on an empty list. So an externally visible entry with no
                // organizations at all is also blocked, with an alert.
                if (existingEntry.Organizations.All(o => !o.Selected) && existingEntry.ExternalVisibility)
                {
                    UserDialogs.GlobalInstance.HideLoading();
                    UserDialogs.GlobalInstance.AlertAsync(AppResourcesDisplay.ExternalJournalNoOrgSpecified, AppResourcesDisplay.CommunicationLog);
                    PageBusy = false;
                    return;
                }

                // A new entry gets its profile id and a new Guid only here, so the Id exists
                // before the insert and can be passed to Inserted.
                if (isNewEntry)
                {
                    existingEntry.ProfileId = profileId;
                    existingEntry.Id = Guid.NewGuid();
                    dbService.InsertCommunicationLog(existingEntry).ContinueWith(srvc_InsertCommLogCompleted);
                }
                else
                {
                    dbService.UpdateCommunicationLog(existingEntry.Id, existingEntry).ContinueWith(srvc_InsertCommLogCompleted);
                }
            }
        }

        /// <summary>
        /// Externally visible entries skip the remarks and important-until checks; only write
        /// access, a non-busy page and both permissions are needed.
        /// </summary>
        protected override bool CanSave()
        {
            bool basePermissions = existingEntry.WriteAccess && !PageBusy;
            if (ExternalOrganizationsVisibility)
            {
                return basePermissions && modifyExternalCommLogPermission && modifyCommLogPermission;              
            }

            return basePermissions && modifyCommLogPermission && !string.IsNullOrWhiteSpace(VisitRemarks) && (!Important || ImportantUntilValidated);
        }
        
        /// <summary>
        /// Runs on the main thread. It clears the busy state, then shows a 3-second error toast on
        /// any non-success status. On success it shows a toast, runs OnSave and raises Inserted.
        /// </summary>
        private void srvc_InsertCommLogCompleted(Task task)
        {
            Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
            {
                PageBusy = false;
                UserDialogs.GlobalInstance.HideLoading();

                if (task.Status != TaskStatus.RanToCompletion)
                {
                    UserDialogs.GlobalInstance.ErrorToast(AppResources.FailedSaveVisit, 3000);
                    return;
                }

                UserDialogs.GlobalInstance.SuccessToast(isNewEntry ? AppResourcesDisplay.EntrySaved : AppResourcesDisplay.EntryChnaged, 3000);
                OnSave();
                Inserted?.Invoke(existingEntry.Id);
            });
        }

        /// <summary>
        /// The connection is checked before the confirmation is offered. The service call is made
        /// only when the view invokes OkAction.
        /// </summary>
        private void DeleteEntry()
        {
            if (CheckIfConnected())
            {
                DeleteEntryClicked?.Invoke(this, new ShowInfoDialogEventArgs
                {
                    Title = AppResources.Delete,
                    OkBtnText = AppResourcesDisplay._OK,
                    CancelText = AppResources.Cancel,
                    Message = AppResourcesDisplay.DoYouWantToDeleteThatEntry,
                    OkAction = () =>
                    {
                        dbService.DeleteCommunicationLog(existingEntry.Id).ContinueWith(DeleteEntryLogCompleted);
                    }
                });
            }
        }

        /// <summary>
        /// A 3-second toast reports the outcome, and EntryDeleted fires only on success.
        /// </summary>
        private void DeleteEntryLogCompleted(Task task)
        {
            if (task.Status == TaskStatus.RanToCompletion)
            {
                UserDialogs.GlobalInstance.SuccessToast(AppResourcesDisplay.EntryDeleted, 3000);
                EntryDeleted?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                UserDialogs.GlobalInstance.ErrorToast(AppResourcesDisplay.FailedToDeleteEntry, 3000);
            }
        }

        /// <summary>
        /// When offline, it shows a 5-second toast and returns false.
        /// </summary>
        private bool CheckIfConnected()
        {
            bool connected = false;
            if (NetworkControl.GlobalInstance.Connected())
            {
                connected = true;
            }
            else
            {
                UserDialogs.GlobalInstance.InfoToast(AppResourcesDisplay.NotConnectedToInternet, 5000);
            }
            return connected;
        }

        /// <summary>
        /// External users become read-only rows that are always selected and have no Id. The
        /// continuation replaces the whole list.
        /// </summary>
        private void LoadExternalUsers()
        {
            dbService.GetCommunicationLogExternalUsers(15).ContinueWith((task) =>
            {
                if (task.IsCompleted)
                {
                    externalUsers = task.Result.Select(s => new Participant { Name = s, Enabled = false, Selected = true }).ToList();
                    NotifyPropertyChanged(nameof(OrganizationParticipants));
                    NotifyPropertyChanged(nameof(ExternalUserParticipants));
                    NotifyPropertyChanged(nameof(ParticipantListVisible));
                    NotifyPropertyChanged(nameof(ParticipantTitle));
                    NotifyPropertyChanged(nameof(ExternalUsersVisible));
                }
            });
        }

        /// <summary>
        /// An existing entry that already carries organizations reuses them without a service call.
        /// Otherwise the fetched list is stored on the entry, where Save later writes each
        /// organization's selection.
        /// </summary>
        private void LoadExternalOrganizations()
        {
            if(!isNewEntry && existingEntry.Organizations != null && existingEntry.Organizations.Any())
            {
                FillOrganizations();
                NotifyPropertyChanged(nameof(OrganizationParticipants));
                NotifyPropertyChanged(nameof(ExternalUserParticipants));
                NotifyPropertyChanged(nameof(ParticipantListVisible));
                NotifyPropertyChanged(nameof(ParticipantTitle));
                return;
            }

            dbService.GetCommunicationLogExternalOrganizations().ContinueWith((task) =>
            {
                if (task.IsCompleted)
                {
                    existingEntry.Organizations = task.Result;
                    FillOrganizations();
                    NotifyPropertyChanged(nameof(OrganizationParticipants));
                    NotifyPropertyChanged(nameof(ExternalUserParticipants));
                    NotifyPropertyChanged(nameof(ParticipantListVisible));
                    NotifyPropertyChanged(nameof(ParticipantTitle));
                }
            });
        }

        /// <summary>
        /// Organization users see each organization's stored selection and may change it; for
        /// others, every row is selected and disabled. The handler counts the organizations field,
        /// which is assigned below, so a toggle after loading compares selected rows to all rows:
        /// if all are selected, the text becomes DeselectAll.
        /// </summary>
        private void FillOrganizations()
        {
            var tempOrganizations = new List<Participant>();
            foreach (var organization in existingEntry.Organizations)
            {
                // Selected is set in the initializer before the handler is attached, so building
                // the rows does not update ToggleAllOrganizationsText.
                var participant = new Participant { Id = organization.Id, Name = organization.Name, Selected = dbService.OrganizationUser ? organization.Selected : true, Enabled = dbService.OrganizationUser };
                participant.OnSelected += () =>
                {
                    ToggleAllOrganizationsText = organizations.Count(x => x.Selected) == organizations.Count ? AppResourcesDisplay.DeselectAll : AppResourcesDisplay.SelectAll;
                };
                tempOrganizations.Add(participant);
            }
            organizations = tempOrganizations;
            NotifyPropertyChanged(nameof(OtherOrganizationsLabelVisible));
        }
        #endregion
    }
}
