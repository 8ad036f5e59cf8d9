/*
 * Drives a multi-step screen for recording a visit: the user picks guests from the profile's
 * carers, sets start and end times and remarks, and saves the visit as an event schedule plus the
 * event info for its day. Loading is a chain of asynchronous calls: the constructor starts
 * Initialize, which fetches the carers. When they arrive, the schedule details are requested if
 * the schedule id is set, and the profile is always requested. The schedule details then lead to a
 * request for the event info. Each continuation moves UI-facing changes onto the main thread
 * through BeginInvokeOnMainThread. Save inserts or updates the schedule first, and only after that
 * succeeds does it write the event info with the selected guest ids.
 */
using static DorveRex.Core.Dependentor;
using Cyvimex;
using DorveRex.Core.LocalModel;
using JaltaLin.Contracts;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace DorveRex.Core
{
    /// <summary>
    /// View model that holds the visit being edited in two models, dbEventInfoModel and
    /// dbEventScheduleModel. It also keeps the full guest list, the filtered view of it and the
    /// list of frequent guests.
    /// </summary>
    public class GuestbookSignInVM : EditViewModel<IDBSingleProfileService>
    {
        /// <summary>
        /// Navigation events are raised by the commands built in Initialize. The views subscribe to
        /// them and move between the steps.
        /// </summary>
        public EventHandler GoStepTwoClicked;
        public EventHandler GoStepThreeClicked;
        public EventHandler StepBackClicked;
        /// <summary>
        /// Handlers receive ConformRegisterUser as the callback, to call with the guest name the
        /// user entered.
        /// </summary>
        public EventHandler<Action<string>> RegisterUserPressed;
        /// <summary>
        /// Raised on the main thread only when the user accepts the upgrade prompt in
        /// ShowNotPurchasedInfo.
        /// </summary>
        public event EventHandler GoToPaymentClicked;
        #region Auth

        /// <summary>
        /// These display flags are all set together in GetProfileCompleted, and only when the
        /// profile loads with a non-blank ShortName. Until then they stay false.
        /// </summary>
        public bool HasEventDisplayOptions { get; private set; }
        public bool ShowEventDisplayOptions { get; private set; }
        public bool HasEventDisplayOptionsNot { get; private set; }
        public bool ShowEventsStatus { get; private set; }
        public bool HasCarerChangesEventsStatusNot { get; private set; }
        public bool HasCarerChangesEventsStatus { get; private set; }

        /// <summary>
        /// Read once in Initialize. It feeds CanEdit and CanSave, so saving is blocked whenever the
        /// permission repository denies Guestbook modify access.
        /// </summary>
        public bool HasModifyPermission { get; private set; }


        #endregion

        /// <summary>
        /// Starts as a placeholder with an empty Id and a date-only EventTime. It is replaced in
        /// srv_GetEventInfoCompleted and filled with users, remarks and confirmation time just
        /// before SetEventInfo.
        /// </summary>
        private EventInfoModel dbEventInfoModel;
        /// <summary>
        /// Starts with only the schedule id from the caller, and is replaced by the loaded schedule
        /// in GetEventDetailsCompleted. An empty Id marks a new visit, which decides between insert
        /// and update in Save and how VisitDone is computed.
        /// </summary>
        private EventScheduleModel dbEventScheduleModel;
        /// <summary>
        /// Every carer of the profile as a GuestVM, with no search or selection filter applied.
        /// Selection checks, the saved user ids and CanRegisterUser all read this list, not Guests.
        /// </summary>
        private IList<GuestVM> nonFilteredGuests;
        /// <summary>
        /// Pairs of guest id and name for guests with at least one counted visit, with the most
        /// visits first. The picker shows the names, and an index into this list is mapped back to
        /// a guest id.
        /// </summary>
        IEnumerable<Tuple<Guid, string>> _FrequentPickerGuestList;

        /// <summary>
        /// The carer limit and the unlimited flag come from the profile in GetProfileCompleted.
        /// With their starting values (0 and false), CanRegisterUser is false until the profile has
        /// loaded.
        /// </summary>
        int carersLimit = 0;
        bool carersUnlimited = false;
        public GuestbookSignInVM(IDBSingleProfileService dbService, Guid exisitngEntry, DateTime entryTime, Guid exisitngEvSchedule) : base(dbService)
        {
            // Only the date part of entryTime is kept here, because the visit's start time is
            // rebuilt separately in Initialize and srv_GetEventInfoCompleted.
            dbEventInfoModel = new EventInfoModel()
            {
                Id = Guid.Empty,
                ProfileId = dbService.ProfileId,
                EventScheduleId = exisitngEvSchedule,
                EventTime = entryTime.Date
            };

            // ProfileEvent is set now, so a schedule inserted by Save for a new visit carries it.
            dbEventScheduleModel = new EventScheduleModel()
            {
                Id = exisitngEvSchedule,
                ProfileEvent = true
            };

            NotifyPropertyChanged("CanEdit", true);
            // Empty collections are created before Initialize, so the filters, the frequent picker
            // and CanRegisterUser can run before the carers arrive.
            nonFilteredGuests = new List<GuestVM>();
            _FrequentPickerGuestList = new List<Tuple<Guid, string>>();

            Initialize();
        }


        private void Initialize()
        {
            // The service is cast to IDBUserService to reach the permission repository. The result
            // is stored once and is not refreshed later.
            HasModifyPermission = ((IDBUserService)dbService).PermissionRepository.HasModifyPermission(dbService.ProfileId, ProfileAccessModules.Guestbook);
            NotifyPropertyChanged("HasModifyPermission", true);

            // The step-three command can run only while StepThreeButtonEnabled is true. That
            // property's setter re-queries this command each time the value changes.
            GoStepThreeCommand = new Command(p =>
            {
                GoStepThreeClicked?.Invoke(this, EventArgs.Empty);
            }, p => StepThreeButtonEnabled);

            GoStepTwoCommand = new Command(p =>
            {
                GoStepTwoClicked?.Invoke(this, EventArgs.Empty);
            }, p => true);

            BackCommand = new Command(p =>
            {
                StepBackClicked?.Invoke(this, EventArgs.Empty);
            }, p => true);

            // RegisterGuestCommand is gated by CanRegisterUser. Its can-execute state is refreshed
            // after visit counting and after the profile loads, because both can change the
            // answer.
            RegisterGuestCommand = new Command(p =>
            {
                RegisterUser();
            }, p => CanRegisterUser);

            // Toggles the tapped guest. The step-three button is then enabled if any guest in the
            // full list is selected, even one hidden by the current filter.
            GuestSelectedCommand = new Command(p =>
            {
                if (p is GuestVM model)
                {
                    model.Selected = !model.Selected;
                    NotifyPropertyChanged("SelectedGuests", true);
                }
                StepThreeButtonEnabled = nonFilteredGuests.FirstOrDefault(g => g.Selected) != null;
            }, p => true);

            ClearRemarksCommand = new Command(p =>
            {
                VisitRemarks = null;
            }, p => true);

            NotPurchasedCommand = new Command(p =>
            {
                ShowNotPurchasedInfo();
            }, p => true);

            // The default start is today's clock time in hours and minutes, with seconds dropped,
            // placed on the event's date. It is passed through RoundToNearest with a
            // ROUND_TO_MINUTES span, and the end is set one hour later.
            TimeSpan localTimeSpan = DateTime.Now.TimeOfDay;
            DateTime date = DateAndTime.RoundToNearest(new DateTime(dbEventInfoModel.EventTime.Year, dbEventInfoModel.EventTime.Month, dbEventInfoModel.EventTime.Day, localTimeSpan.Hours, localTimeSpan.Minutes, 0, 0), TimeSpan.FromMinutes(ROUND_TO_MINUTES));
            _StartDate = new DateTime(date.Ticks, DateTimeKind.Unspecified);
            _EndDate = new DateTime(date.AddHours(1).Ticks, DateTimeKind.Unspecified);

            HideVisitText = AppResourcesDisplay.HideThisVisitOnTheCalendar;
            RemarksCharactersLeft = MaxRemarksLength.ToString();

            // The backing field is set directly, so no change notification is raised during
            // construction.
            _VisitDone = true;
            // The outcome of the carers request is handled only by srvc_GetCarersCompleted, which
            // starts the rest of the loading chain.
            dbService.AsMultiProfile().GetCarersAsync(null).ContinueWith(srvc_GetCarersCompleted);
        }

        /// <summary>
        /// Limit used only for the remaining-characters counter. VisitRemarks is not cut to this
        /// length.
        /// </summary>
        private static readonly int MaxRemarksLength = 250;
        private static readonly double ROUND_TO_MINUTES = 5;
        /// <summary>
        /// One selectable guest row. A change to Selected raises GuestChecked first and then
        /// PropertyChanged, so the parent view model sees each real change twice through two
        /// different paths.
        /// </summary>
        public class GuestVM : INotifyPropertyChanged
        {
            /// <summary>
            /// Assigned by the parent to its GuestChecked method, so each selection change updates
            /// the step-three button and the SelectedGuests text.
            /// </summary>
            public EventHandler GuestChecked;

            public GuestVM(bool hasModifyPermission)
            {
                HasModifyPermission = hasModifyPermission;
            }

            public Guid Id { get; set; }

            public bool HasModifyPermission { get; }

            public string Name { get; set; }

            bool _Selected;
            public bool Selected
            {
                get { return _Selected; }
                set
                {
                    // Setting the same value again raises nothing, so repeated selections do not
                    // mark the visit as modified.
                    if (_Selected != value)
                    {
                        _Selected = value;
                        GuestChecked?.Invoke(this, EventArgs.Empty);
                        NotifyPropertyChanged(nameof(Selected));
                    }
                }
            }

            public int CountedVisits { get; set; }

            private void NotifyPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            #region INotifyPropertyChanged Members
            public event PropertyChangedEventHandler PropertyChanged;
            #endregion
        }
        /// <summary>
        /// The filtered view shown in the list. It is rebuilt by FilterGuests, except after a guest
        /// is registered, when ConformRegisterUser replaces it with its own ordering.
        /// </summary>
        public IEnumerable<GuestVM> Guests { get; set; }

        public IEnumerable<string> FrequentPickerGuestList
        {
            get
            {
                // Only the names are exposed. The picker index selected in
                // SelectedFrequentGuestIndex points back into the same list, which has the same
                // order.
                return _FrequentPickerGuestList.Select(g => g.Item2).ToList();
            }
        }

        /// <summary>
        /// Set to -1 so no frequent guest starts selected. ElementAtOrDefault returns null for -1
        /// or any out-of-range index, and then nothing is selected.
        /// </summary>
        int _SelectedFrequentGuestIndex = -1;
        public int SelectedFrequentGuestIndex
        {
            get
            {
                return _SelectedFrequentGuestIndex;
            }
            set
            {
                if (_SelectedFrequentGuestIndex != value)
                {
                    _SelectedFrequentGuestIndex = value;
                    // Choosing a guest from the frequent picker only ever adds a selection and
                    // never clears one. The list scrolls to the guest only when that guest is
                    // visible in the current filtered Guests.
                    var guest = _FrequentPickerGuestList.ElementAtOrDefault(_SelectedFrequentGuestIndex);
                    if (guest != null)
                    {
                        var global = nonFilteredGuests.FirstOrDefault(g => g.Id == guest.Item1);
                        if (global != null)
                        {
                            if (!global.Selected)
                            {
                                global.Selected = true;
                                StepThreeButtonEnabled = true;
                                if (Guests != null && Guests.Contains(global))
                                {
                                    ScrollToItem = global;
                                    NotifyPropertyChanged("ScrollToItem", true);
                                }
                            }
                        }
                    }
                    NotifyPropertyChanged(nameof(SelectedFrequentGuestIndex), true);
                }
            }
        }

        /// <summary>
        /// The start date and time of the visit. EndDate is always kept on the same day or the next
        /// day by CorrectEndTimeDate.
        /// </summary>
        private DateTime _StartDate;
        public DateTime StartDate
        {
            get { return _StartDate; }
            set
            {
                if (_StartDate != value)
                {
                    // The duration is measured before the change. The new date is combined with
                    // the old time of day, so picking a date keeps the hour. Example: 10:00 to
                    // 11:30 on the 5th, set the date to the 7th, and the visit becomes 10:00 to
                    // 11:30 on the 7th.
                    var duration = EndDate - StartDate;
                    _StartDate = new DateTime(value.Date.Ticks, DateTimeKind.Unspecified) + _StartDate.TimeOfDay;
                    EndDate = _StartDate.Add(duration);
                    CorrectEndTimeDate();
                    // For a new visit (empty schedule id), VisitDone becomes true when the date is
                    // today or earlier. For an existing schedule it follows whether the event info
                    // has a ConfirmedAt time.
                    VisitDone = (value.Date <= DateTime.Today && dbEventScheduleModel.Id == Guid.Empty) || (dbEventScheduleModel.Id != Guid.Empty && dbEventInfoModel.ConfirmedAt != null);
                    NotifyPropertyChanged(nameof(StartDate), true);
                }
            }
        }

        private DateTime _EndDate;
        public DateTime EndDate
        {
            get { return _EndDate; }
            // Only this class sets EndDate. Users change the end through EndTime, and its date is
            // derived from StartDate.
            private set
            {
                if (_EndDate != value)
                {
                    _EndDate = new DateTime(value.Ticks, DateTimeKind.Unspecified);
                    NotifyPropertyChanged(nameof(EndDate), true);
                }
            }
        }

        public TimeSpan StartTime
        {
            get { return StartDate.TimeOfDay; }
            set
            {
                if (StartDate.TimeOfDay != value)
                {
                    // Moving the start time shifts the end by the same duration. Example: 10:00 to
                    // 11:00, set start to 10:30, and the end becomes 11:30. From 23:30 with one
                    // hour, the end becomes 00:30 on the next day.
                    var duration = EndDate - StartDate;
                    _StartDate = StartDate.Date + value;
                    _EndDate = _StartDate.Add(duration);
                    CorrectEndTimeDate();
                    VisitDone = (_StartDate.Date <= DateTime.Today && dbEventScheduleModel.Id == Guid.Empty) || (dbEventScheduleModel.Id != Guid.Empty && dbEventInfoModel.ConfirmedAt != null);
                    NotifyPropertyChanged(nameof(StartTime), true);
                    NotifyPropertyChanged(nameof(EndTime), true);
                    NotifyPropertyChanged(nameof(EndDate), true);
                }
            }
        }

        public TimeSpan EndTime
        {
            get { return EndDate.TimeOfDay; }
            set
            {
                if (EndDate.TimeOfDay != value)
                {
                    // Only the time of day is replaced here. CorrectEndTimeDate then re-anchors
                    // the date to the start day, or to the next day if the end time is earlier
                    // than the start time.
                    _EndDate = _EndDate.Date + value;
                    CorrectEndTimeDate();
                    NotifyPropertyChanged(nameof(EndTime), true);
                }
            }
        }

        public string _SearchPattern;
        public string SearchPattern
        {
            get
            {
                return _SearchPattern;
            }
            set
            {
                if (_SearchPattern != value)
                {
                    _SearchPattern = value;
                    // A blank or whitespace pattern is passed as an empty string. StartsWith of an
                    // empty string matches every named guest, so the list is reset.
                    FilterGuests(string.IsNullOrWhiteSpace(_SearchPattern) ? string.Empty : _SearchPattern);
                    NotifyPropertyChanged("SearchPattern", true);
                }
            }
        }

        public bool _ShowOnlySelected;
        public bool ShowOnlySelected
        {
            get { return _ShowOnlySelected; }
            set
            {
                if (_ShowOnlySelected != value)
                {
                    _ShowOnlySelected = value;
                    // Re-filters with the current search text, so toggling this keeps the search
                    // applied.
                    FilterGuests(string.IsNullOrWhiteSpace(SearchPattern) ? string.Empty : SearchPattern);
                    NotifyPropertyChanged("ShowOnlySelected", true);
                }
            }
        }

        public bool CanEdit
        {
            get
            {
                // A schedule marked Readonly blocks editing even for users with modify permission.
                // A null schedule model counts as editable.
                return HasModifyPermission && (dbEventScheduleModel == null || !dbEventScheduleModel.Readonly);
            }
        }

        public bool HideOnCalendar
        {
            get { return dbEventScheduleModel.HideOnCalendar; }
            // Writes straight into the schedule model. Save copies it again into FirstOccurrence's
            // model, so the value is persisted with the schedule.
            set
            {
                if (dbEventScheduleModel.HideOnCalendar != value)
                {
                    dbEventScheduleModel.HideOnCalendar = value;
                    NotifyPropertyChanged("HideOnCalendar", true);
                }
            }
        }

        public string HideVisitText
        {
            get;
            set;
        }

        public string RemarksCharactersLeft
        {
            get;
            set;
        }

        private string _VisitRemarks;
        public string VisitRemarks
        {
            get { return _VisitRemarks; }
            set
            {
                if (_VisitRemarks != value)
                {
                    _VisitRemarks = value;
                    if (_VisitRemarks != null)
                    {
                        // The counter is clamped at zero. Example: 100 characters leaves 150, and
                        // 260 characters leaves 0. Clearing the remarks to null resets the counter
                        // to 250.
                        int length = (MaxRemarksLength - _VisitRemarks.Length) >= 0 ? (MaxRemarksLength - _VisitRemarks.Length) : 0;
                        RemarksCharactersLeft = length.ToString();
                    }
                    else
                    {
                        RemarksCharactersLeft = MaxRemarksLength.ToString();
                    }
                    NotifyPropertyChanged(nameof(VisitRemarks), true);
                    NotifyPropertyChanged(nameof(RemarksCharactersLeft), true);
                }
            }
        }

        public string SelectedGuests
        {
            get
            {
                string result = AppResources.NoGuestsSelectedYet;
                if (Guests != null)
                {
                    // Reads the filtered Guests, not the full list, so selected guests hidden by
                    // the filter are left out. Because Aggregate prepends each next name, A, B, C
                    // are joined as "C, B, A".
                    var items = Guests.Where(g => g.Selected).Select(g => g.Name).ToArray();
                    result = items.Count() > 0 ? items.Aggregate((current, next) => next + ", " + current) : AppResources.NoGuestsSelectedYet;
                }
                return result;
            }
        }

        public bool FrequentPickerEnabled
        {
            get
            {
                // True only after CountUserVisists has found at least one guest with visits.
                return _FrequentPickerGuestList != null && _FrequentPickerGuestList.Count() > 0;
            }
        }

        private bool _StepThreeButtonEnabled = false;
        public bool StepThreeButtonEnabled
        {
            get { return _StepThreeButtonEnabled; }
            set
            {
                if (_StepThreeButtonEnabled != value)
                {
                    _StepThreeButtonEnabled = value;
                    ((Command)GoStepThreeCommand).CanActionInvalid();
                    NotifyPropertyChanged(nameof(StepThreeButtonEnabled), false);
                }
            }
        }

        /// <summary>
        /// Set to a guest in SelectedFrequentGuestIndex so the view can scroll to it. It is never
        /// cleared here.
        /// </summary>
        public object ScrollToItem { get; set; }

        private bool _VisitDone;
        /// <summary>
        /// Controls whether Save stamps ConfirmedAt on the event info. In the success path of
        /// srvc_InsertEventScheduleCompleted, true sets the current minute and false writes null.
        /// </summary>
        public bool VisitDone
        {
            get
            {
                return _VisitDone;
            }
            set
            {
                if (_VisitDone != value)
                {
                    _VisitDone = value;
                    NotifyPropertyChanged(nameof(VisitDone), true);
                }
            }
        }

        private string _NewGuestName;
        public string NewGuestName
        {
            get
            {
                return _NewGuestName;
            }
            set
            {
                if (_NewGuestName != value)
                {
                    _NewGuestName = value;
                    NotifyPropertyChanged(nameof(NewGuestName), true);
                }
            }
        }

        #region Commands
        public System.Windows.Input.ICommand GoStepTwoCommand { get; set; }
        public System.Windows.Input.ICommand GoStepThreeCommand { get; set; }
        public System.Windows.Input.ICommand BackCommand { get; set; }
        public System.Windows.Input.ICommand RegisterGuestCommand { get; set; }
        public System.Windows.Input.ICommand GuestSelectedCommand { get; set; }
        public System.Windows.Input.ICommand ClearRemarksCommand { get; set; }
        public System.Windows.Input.ICommand NotPurchasedCommand { get; set; }
        #endregion Commands

        #region Actions

        /// <summary>
        /// Runs on the main thread. On success it rebuilds the full guest list, sorted by profile
        /// name, using the carer's plain Name when the profile name is blank. It reselects users
        /// already on the event info and then re-applies the filter.
        /// </summary>
        void srvc_GetCarersCompleted(Task<IEnumerable<ProfileCarerModel>> task)
        {
            Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
            {
                if (task.Status == TaskStatus.RanToCompletion)
                {
                    // The guests are created with the current CanEdit value, which is read before
                    // any schedule details have loaded.
                    nonFilteredGuests = task.Result
                        .OrderBy(c => c.ProfileName)
                        .Select(p => new GuestVM(CanEdit)
                        {
                            Id = p.CarerId,
                            Name = (!string.IsNullOrWhiteSpace(p.ProfileName)) ? p.ProfileName : p.Name,
                            GuestChecked = GuestChecked
                        }).ToList();

                    foreach (GuestVM guest in nonFilteredGuests)
                    {
                        guest.PropertyChanged += Guest_PropertyChanged;
                    }

                    if (dbEventInfoModel.Users != null)
                    {
                        foreach (Guid user in dbEventInfoModel.Users)
                        {
                            var item = nonFilteredGuests.FirstOrDefault(g => user == g.Id);
                            if (item != null)
                            {
                                item.Selected = true;
                            }
                        }
                        StepThreeButtonEnabled = nonFilteredGuests.Any(g => g.Selected);
                    }

                    FilterGuests(string.IsNullOrWhiteSpace(_SearchPattern) ? string.Empty : _SearchPattern);
                    // Visit counting runs in the background, and its outcome is discarded by the
                    // empty continuation.
                    CountUserVisists().ContinueWith(t => { });
                }

                // These requests are made whether or not the carers loaded, so the screen still
                // gets the schedule and profile if the carers request fails. The schedule details
                // are requested after the guest list exists, so the user selection applied later
                // finds the guests.
                if (dbEventScheduleModel.Id != Guid.Empty && dbEventInfoModel.EventScheduleId != Guid.Empty)
                {
                    dbService.GetEventScheduleDetailsAsync(dbEventScheduleModel.Id).ContinueWith(GetEventDetailsCompleted);
                }
                ((IDBUserService)dbService).GetProfileAsync(dbService.ProfileId).ContinueWith(GetProfileCompleted);
            });
        }

        /// <summary>
        /// Counts visits one guest at a time, with one awaited service call per guest. A guest
        /// whose count did not complete keeps zero and is left out of the frequent list. The list
        /// is then rebuilt and republished on the main thread.
        /// </summary>
        private async Task CountUserVisists()
        {
            foreach (GuestVM user in nonFilteredGuests)
            {
                Task<int> result = dbService.CountUserVisits(user.Id);
                await result;
                if (result.Status == TaskStatus.RanToCompletion)
                {
                    user.CountedVisits = result.Result;
                }
            }

            Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
            {
                _FrequentPickerGuestList = nonFilteredGuests
                    .Where(g => g.CountedVisits > 0)
                    .OrderByDescending(g => g.CountedVisits)
                    .Select(g => Tuple.Create(g.Id, g.Name)).ToList();
                NotifyPropertyChanged(nameof(FrequentPickerGuestList), false);
                NotifyPropertyChanged(nameof(FrequentPickerEnabled), false);
                ((Command)RegisterGuestCommand).CanActionInvalid();
                NotifyPropertyChanged(nameof(CanRegisterUser), false);
            });
        }

        /// <summary>
        /// Case-insensitive prefix match on the guest name. Guests with a blank name never appear
        /// in the filtered list. With ShowOnlySelected, unselected matches are also dropped.
        /// </summary>
        void FilterGuests(string filter)
        {
            Guests = ShowOnlySelected ?
                nonFilteredGuests.Where(t => !string.IsNullOrWhiteSpace(t.Name) && t.Name.ToLower().StartsWith(filter.ToLower()) && t.Selected).ToList() :
                nonFilteredGuests.Where(t => !string.IsNullOrWhiteSpace(t.Name) && t.Name.ToLower().StartsWith(filter.ToLower())).ToList();

            NotifyPropertyChanged("Guests", false);
        }

        /// <summary>
        /// Loads the visit's day record. When no users are stored, it falls back to the schedule's
        /// single CarerId if there is one. Modified is then cleared so that loading does not count
        /// as an edit.
        /// </summary>
        void srv_GetEventInfoCompleted(Task<EventInfoModel> task)
        {
            if (task.Status == TaskStatus.RanToCompletion)
            {
                // A visit not signed yet has no event info for its day: a new one is made for it.
                dbEventInfoModel = task.Result ?? new EventInfoModel { ProfileId = dbService.ProfileId, EventScheduleId = dbEventInfoModel.EventScheduleId, EventTime = dbEventInfoModel.EventTime };
                // The start takes the event info's date and the schedule's time of day. EndDate
                // was already set from LeaveTime in GetEventDetailsCompleted.
                _StartDate = dbEventInfoModel.EventTime.Date.Add(dbEventScheduleModel.FirstOccurrence.TimeOfDay);
                VisitRemarks = dbEventInfoModel.Remarks;

                if (dbEventInfoModel.Users == null || dbEventInfoModel.Users.Count == 0)
                    dbEventInfoModel.Users = dbEventScheduleModel.CarerId == null ? new List<Guid>() : new List<Guid>() { dbEventScheduleModel.CarerId.Value };

                // Selection is applied to the full guest list, which srvc_GetCarersCompleted
                // filled before this call chain began.
                Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                {
                    foreach (Guid user in dbEventInfoModel.Users)
                    {
                        var item = nonFilteredGuests.FirstOrDefault(g => user == g.Id);
                        if (item != null)
                        {
                            item.Selected = true;
                        }
                    }
                    StepThreeButtonEnabled = nonFilteredGuests.FirstOrDefault(g => g.Selected) != null;
                    VisitDone = dbEventInfoModel.ConfirmedAt != null;
                    NotifyPropertyChanged("DateValidFrom", true);
                    NotifyPropertyChanged(nameof(StartTime), true);
                    Modified = false;
                });
            }
        }

        /// <summary>
        /// Copies the edited values into the schedule. The visit is valid only until 23:59 of its
        /// start day. The title is the Visit text, a dash and the first selected guest in list
        /// order, plus the AndOthers text when more than one guest is selected.
        /// </summary>
        protected override void Save()
        {
            PageBusy = true;
            var selectedGuest = nonFilteredGuests.FirstOrDefault(g => g.Selected);
            dbEventScheduleModel.FirstOccurrence = new DateTime(StartDate.Ticks, DateTimeKind.Unspecified);
            dbEventScheduleModel.IsVisit = true;
            dbEventScheduleModel.HideOnCalendar = HideOnCalendar;
            dbEventScheduleModel.LeaveTime = new DateTime(EndDate.Ticks, DateTimeKind.Unspecified);
            var day = new DateTime(dbEventScheduleModel.FirstOccurrence.Year, dbEventScheduleModel.FirstOccurrence.Month, dbEventScheduleModel.FirstOccurrence.Day, 23, 59, 0, DateTimeKind.Unspecified);
            dbEventScheduleModel.ValidTo = new DateTime(day.Ticks, DateTimeKind.Unspecified);
            var name = selectedGuest?.Name;
            var andOthers = nonFilteredGuests.Count(g => g.Selected) > 1 ? " " + AppResources.AndOthers : null;
            dbEventScheduleModel.Title = AppResources.Visit + " - " + name + andOthers;
            dbEventScheduleModel.Description = VisitRemarks;

            // A fresh schedule id is generated only when both the schedule and the event info are
            // new. The new schedule is then linked to the current profile through
            // ProfileEventSchedules before it is inserted.
            if (dbEventScheduleModel.Id == Guid.Empty && dbEventInfoModel.Id == Guid.Empty)
            {
                dbEventScheduleModel.Id = Guid.NewGuid();
                dbEventScheduleModel.ProfileEventSchedules = new List<ProfileEventScheduleModel>()
                {
                    new ProfileEventScheduleModel
                    {
                        ProfileId = dbService.ProfileId,
                        EventScheduleId = dbEventScheduleModel.Id
                    }
                };

                dbService.InsertEventSchedule(dbEventScheduleModel).ContinueWith(t =>
                {
                    srvc_InsertEventScheduleCompleted(t, AppResources.VisitSaved);
                });
            }
            else
            {
                dbService.UpdateEventSchedule(dbEventScheduleModel, false).ContinueWith(t =>
                {
                    srvc_InsertEventScheduleCompleted(t, AppResources.VisitChanged);
                });
            }
        }

        /// <summary>
        /// PageBusy is true from the start of Save until a save path calls OnSave, which blocks a
        /// second save while one is in flight.
        /// </summary>
        protected override bool CanSave()
        {
            return !PageBusy && HasModifyPermission && (dbEventScheduleModel == null || !dbEventScheduleModel.Readonly);
        }

        /// <summary>
        /// On success it replaces the schedule with the loaded one, takes the end from LeaveTime,
        /// and then asks for the event info of the schedule and day. On failure or a null result,
        /// two pages are dismissed and a not-found toast is shown.
        /// </summary>
        void GetEventDetailsCompleted(Task<EventScheduleSegment> task)
        {
            if (task.Status == TaskStatus.RanToCompletion && task.Result != null)
            {
                Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                {
                    dbEventScheduleModel = task.Result;
                    HideOnCalendar = dbEventScheduleModel.HideOnCalendar;
                    if (dbEventScheduleModel.LeaveTime != null)
                    {
                        EndDate = dbEventScheduleModel.LeaveTime.Value;
                    }


                    dbService.GetEventInfo(dbEventInfoModel.EventScheduleId, dbEventInfoModel.EventTime).ContinueWith(srv_GetEventInfoCompleted);

                    NotifyPropertyChanged("DateValidTo", true);
                    NotifyPropertyChanged(nameof(EndTime), true);
                    NotifyPropertyChanged(nameof(CanEdit), true);

                    Modified = false;
                });
            }
            else
            {
                Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                {
                    ApplicationController.viewLoader.DissmisCurrentPage();
                    ApplicationController.viewLoader.DissmisCurrentPage();
                    UserDialogs.GlobalInstance.ErrorToast(AppResources.Error404Message);
                });
            }
        }

        /// <summary>
        /// Writes the event info after the schedule insert or update. The toast text passed in
        /// depends on which of the two ran. A failed schedule save shows a not-found message when
        /// any inner exception carries ItemDoesNotExist, and otherwise a general failure message.
        /// </summary>
        void srvc_InsertEventScheduleCompleted(Task task, string message)
        {
            if (task.Status != TaskStatus.RanToCompletion)
            {
                Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                {
                    var error = task.Exception.InnerExceptions.Any(ex =>
                        (ex as WebExceptionWithStatus)?.ErrorData == ResponseErrorUserData.ItemDoesNotExist) ?
                        AppResources.Error404Message : AppResources.FailedSaveVisit;
                    UserDialogs.GlobalInstance.ErrorToast(error);
                    PageBusy = false;
                    OnSave();
                });
            }
            else
            {
                // The event info is keyed by the schedule and the date of its first occurrence, so
                // it follows a changed start date.
                dbEventInfoModel.EventTime = dbEventScheduleModel.FirstOccurrence.Date;
                if (dbEventInfoModel.EventScheduleId == Guid.Empty)
                {
                    dbEventInfoModel.Id = Guid.NewGuid();
                }

                DateTime now = DateTime.Now;
                // The confirmation time is truncated to the minute. Example: 14:37:52 becomes
                // 14:37:00.
                dbEventInfoModel.ConfirmedAt = VisitDone ? new DateTime(new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0, 0).Ticks, DateTimeKind.Unspecified) : new Nullable<DateTime>();

                // Only event info not yet tied to a schedule is linked to the profile and to the
                // schedule id that Save generated.
                if (dbEventInfoModel.EventScheduleId == Guid.Empty)
                {
                    dbEventInfoModel.ProfileId = dbService.ProfileId;
                    dbEventInfoModel.EventScheduleId = dbEventScheduleModel.Id;
                }
                // Stores the ids of all selected guests from the full list, including any hidden
                // by the current filter.
                dbEventInfoModel.Users = nonFilteredGuests.Where(g => g.Selected).Select(g => g.Id).ToList();
                dbEventInfoModel.Remarks = VisitRemarks;
                dbService.SetEventInfo(dbEventInfoModel, null, true).ContinueWith(t =>
                {
                    Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                    {
                        if (t.Status == TaskStatus.RanToCompletion)
                        {
                            UserDialogs.GlobalInstance.SuccessToast(message);
                        }
                        else
                        {
                            UserDialogs.GlobalInstance.ErrorToast(AppResources.FailedSaveVisit);
                        }
                        OnSave();

                    });
                });
            }
        }

        public bool CanRegisterUser
        {
            // Example: with a limit of 10, nine guests allow registering and ten do not. An
            // unlimited profile always allows it once the guest list exists.
            get { return nonFilteredGuests != null && (carersUnlimited || nonFilteredGuests.Count < carersLimit); }
        }

        void RegisterUser()
        {
            RegisterUserPressed?.Invoke(this, ConformRegisterUser);
        }

        /// <summary>
        /// Registers a new carer under the entered name and ignores blank names. On success the
        /// guest is added already selected, placed at the top of a name-sorted copy of the list,
        /// and shown.
        /// </summary>
        async void ConformRegisterUser(string userName)
        {
            if (!string.IsNullOrWhiteSpace(userName))
            {
                var profileCarer = new ProfileCarerModel()
                {
                    CarerId = Guid.NewGuid(),
                    Name = userName,
                    ProfileId = dbService.ProfileId,
                    ProfileName = userName
                };

                // The carer's id is generated here, so the new GuestVM can use the same id without
                // reading the service's response.
                var res = dbService.InsertCarerAsync(profileCarer);
                // A failed insert is shown by its status below rather than thrown here.
                await res.ContinueWith(t => { });

                Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                {
                    if (res.Status == TaskStatus.RanToCompletion)
                    {
                        NewGuestName = null;
                        UserDialogs.GlobalInstance.SuccessToast(AppResources.GuestRegistered);
                        // GuestChecked is assigned before Selected in this initializer, so the
                        // selection fires it. PropertyChanged is subscribed only afterwards, so
                        // this first selection does not reach Guest_PropertyChanged.
                        GuestVM newGuest = new GuestVM(CanEdit)
                        {
                            Id = profileCarer.CarerId,
                            Name = profileCarer.ProfileName,
                            GuestChecked = GuestChecked,
                            CountedVisits = 0,
                            Selected = true
                        };

                        newGuest.PropertyChanged += Guest_PropertyChanged;
                        // The sorted copy is taken before the Add, so the new guest appears only
                        // once, at index 0. Guests is set directly here, and the current search
                        // and ShowOnlySelected filters are not applied until FilterGuests next
                        // runs.
                        var tempGuests = nonFilteredGuests.OrderBy(g => g.Name).ToList();
                        nonFilteredGuests.Add(newGuest);
                        tempGuests.Insert(0, newGuest);
                        Guests = tempGuests;
                        StepThreeButtonEnabled = nonFilteredGuests.FirstOrDefault(g => g.Selected) != null;
                        NotifyPropertyChanged(nameof(Guests), true);
                        NotifyPropertyChanged(nameof(SelectedGuests), true);
                    }
                    else
                    {
                        NewGuestName = null;
                        UserDialogs.GlobalInstance.ErrorToast(AppResources.FailedRegisterGuest);
                    }
                });
            }
        }

        /// <summary>
        /// Any change to a guest's selection marks the whole visit as modified.
        /// </summary>
        void Guest_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(GuestVM.Selected))
            {
                Modified = true;
            }
        }

        /// <summary>
        /// Keeps the end within a day after the start. Example: start 22:00 with end time 01:00
        /// puts the end at 01:00 on the next day. An end time equal to the start time stays on the
        /// same day.
        /// </summary>
        void CorrectEndTimeDate()
        {
            if (EndTime < StartTime)
            {
                EndDate = _StartDate.Date.AddDays(1) + EndTime;
            }
            else
            {
                EndDate = StartDate.Date + EndTime;
            }
        }

        /// <summary>
        /// Handler that every GuestVM calls when its selection changes. It keeps the step-three
        /// button and the SelectedGuests text in line with the full list.
        /// </summary>
        void GuestChecked(object sender, EventArgs e)
        {
            StepThreeButtonEnabled = nonFilteredGuests.FirstOrDefault(g => g.Selected) != null;
            NotifyPropertyChanged(nameof(SelectedGuests), true);
        }

        /// <summary>
        /// A successful profile with a blank ShortName falls to the else branch. There
        /// task.Exception is null and nothing happens, so the carer limit stays at zero.
        /// </summary>
        void GetProfileCompleted(Task<ProfileModel> task)
        {
            if (task.Status == TaskStatus.RanToCompletion && task.Result != null && !string.IsNullOrWhiteSpace(task.Result.ShortName))
            {
                Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                {
                    HideVisitText = string.Format(AppResources.HideThisVisitOnThe_sCalendar, task.Result.ShortName);
                    // The Show flags are also true for profiles that are not institution profiles.
                    // The Has flags also require CanEdit.
                    ShowEventDisplayOptions = task.Result.HasEventDisplayOptions || !task.Result.InstitutionProfile;
                    HasEventDisplayOptionsNot = !task.Result.HasEventDisplayOptions;
                    HasEventDisplayOptions = task.Result.HasEventDisplayOptions && CanEdit;
                    ShowEventsStatus = task.Result.HasCarerChangesEventsStatus || !task.Result.InstitutionProfile;
                    HasCarerChangesEventsStatusNot = !task.Result.HasCarerChangesEventsStatus;
                    HasCarerChangesEventsStatus = task.Result.HasCarerChangesEventsStatus && CanEdit;
                    // The register command is re-queried after these values change, because
                    // CanRegisterUser depends on them.
                    carersLimit = task.Result.CarersLimit;
                    carersUnlimited = task.Result.CarersUnlimited;
                    NotifyPropertyChanged(nameof(ShowEventDisplayOptions), false);
                    NotifyPropertyChanged(nameof(HasEventDisplayOptionsNot), false);
                    NotifyPropertyChanged(nameof(HasEventDisplayOptions), false);
                    NotifyPropertyChanged(nameof(ShowEventsStatus), false);
                    NotifyPropertyChanged(nameof(HasCarerChangesEventsStatusNot), false);
                    NotifyPropertyChanged(nameof(HasCarerChangesEventsStatus), false);
                    ((Command)RegisterGuestCommand).CanActionInvalid();
                    NotifyPropertyChanged(nameof(CanRegisterUser), false);
                });
            }
            else
            {
                // Only a ProfileDoesNotExist error sends the user back to the profiles list. Other
                // failures are left without a message.
                if (task.Exception?.InnerExceptions?.Any(ex =>
                                                         (ex as WebExceptionWithStatus)?.ErrorData == ResponseErrorUserData.ProfileDoesNotExist) == true)
                {
                    Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                    {
                        ApplicationController.viewLoader.PopToProfilesList();
                        UserDialogs.GlobalInstance.ErrorToast(AppResources.Error404Message);
                    });
                }

            }
        }

        /// <summary>
        /// Asks the user to upgrade. Navigation to payment is raised only when the confirmation
        /// returns true.
        /// </summary>
        private void ShowNotPurchasedInfo()
        {
            UserDialogs.GlobalInstance.ConfirmAsync(AppResources.YouCanUpgradeYourSubscriptionToUseThis, AppResources.NotAvailableOnYourSubscription, AppResources.Upgrade, AppResources.Cancel).ContinueWith(t =>
            {
                if (t.Result)
                {
                    Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                    {
                        GoToPaymentClicked?.Invoke(this, EventArgs.Empty);
                    });
                }
            });
        }
        #endregion
    }
}
