/*
 * A screen message is edited here, starting from defaults for a new one. The constructor sets up
 * the day and times from the initial date and the clock, creates the child models for repetition
 * and sharing, and makes one DoneCommand finish both of their screens. It then starts LoadMessage
 * with PageBusy set, which blocks saving. LoadMessage fills the fields when the id is non-empty,
 * loads the profiles for sharing, and finally clears PageBusy and Modified. Save hands the fields,
 * the repetition and, when sharing is offered, the sharing choice to ScreenMessageFactory. The
 * factory builds a new message or updates the loaded one, which is then inserted or updated.
 * TitleValidated and DateValidated gate saving and depend on whether the type is birthday.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Cyvimex;
using DorveRex.Core.Business;
using DorveRex.Core.LocalModel;
using JaltaLin.Contracts;
using static DorveRex.Core.Dependentor;

namespace DorveRex.Core
{
    /// <summary>
    /// Edit screen of one screen message (plain message, menu or birthday) of a profile: loads it
    /// when it exists, stores it through the profile's data service with its repetition and the
    /// profiles it is shared with, and deletes it.
    /// </summary>
    public class MessageDetailsVM : EditViewModel<IDBSingleProfileService>
    {
        public class ShowShareWithScreenEventArgs : EventArgs
        {
            public ProfileSharedListVM SharedProfModel { get; set; }
        }

        public class ShowMessageRecurrenceOptScreenEventArgs : EventArgs
        {
            public RecurrenceVM MsgRecccurenceModel { get; set; }
        }

        /// <summary>
        /// The order matches the MessageTypes labels, so picker index 0 is Normal, 1 is Birthday
        /// and 2 is Menu; the two lists must be changed together.
        /// </summary>
        static readonly MessageType[] messageTypeValues = { MessageType.Normal, MessageType.Birthday, MessageType.Menu };

        public event EventHandler<ShowShareWithScreenEventArgs> ShowShareWithScreen;
        public event EventHandler<ShowMessageRecurrenceOptScreenEventArgs> ShowMsgRecurrenceOptScreen;
        public event EventHandler MessageDeleted;
        public event EventHandler InfoScreen;
        public event EventHandler InfoScreenBackPressed;
        public event EventHandler GoToPaymentClicked;
        public event EventHandler<ShowInfoDialogEventArgs> InfoSharringPopup;
        public EventHandler SectionCompleted;

        public ICommand DeleteCommand { get; }
        public ICommand InfoCommand { get; }
        public ICommand InfoBackCommand { get; }
        public ICommand InfoSharringCommand { get; }
        public ICommand NotPurchasedCommand { get; }
        public ICommand RecurrenceTappedCommand { get; }
        public ICommand ShareMsgCommand { get; }
        public ICommand DoneCommand { get; }

        private readonly SingleProfile profile;
        private readonly Action<Action> uiThreadRunner;
        /// <summary>
        /// Together with the stored message's Readonly flag, this decides CanEdit.
        /// </summary>
        private readonly bool modifyAllow;
        /// <summary>
        /// Edited on its own screen, and read by ScreenMessageFactory on Save and by the recurrence
        /// label.
        /// </summary>
        private readonly RecurrenceVM recurrenceVM;
        /// <summary>
        /// Limited to the Notes access module of this profile.
        /// </summary>
        private readonly ProfileSharedListVM sharedProfiles;
        /// <summary>
        /// Null for a new message and also when loading found nothing. Save then inserts a new
        /// message instead of updating one.
        /// </summary>
        private ScreenMessageModel existingMsg;

        public MessageDetailsVM(SingleProfile profile, Action<Action> uiThreadRunner, DateTime initialDate, Guid msgId, bool modifyAllow, IDBSingleProfileService dbService)
            : base(dbService)
        {
            this.profile = profile;
            this.uiThreadRunner = uiThreadRunner;
            this.modifyAllow = modifyAllow;
            ExistingMsgGuid = msgId;
            recurrenceVM = new RecurrenceVM(modifyAllow);
            sharedProfiles = new ProfileSharedListVM(profile.Id, ProfileAccessModules.Notes, dbService);

            _Date = initialDate.Date;
            // The default start is the next full hour, or 23:00 late in the evening: 14:35 gives
            // 15:00, and both 22:10 and 23:10 give 23:00.
            _StartTime = DateTime.Now.TimeOfDay < TimeSpan.FromHours(23) ? new TimeSpan(DateTime.Now.Hour + 1, 0, 0) : new TimeSpan(23, 0, 0);
            // The end is one hour after the start unless that would reach midnight, so 15:00 gives
            // 16:00 and 23:00 gives 23:59.
            _EndTime = _StartTime.Add(TimeSpan.FromHours(1)) < TimeSpan.FromDays(1) ? _StartTime.Add(TimeSpan.FromHours(1)) : new TimeSpan(23, 59, 0);
            // BirthMonth is the picker's zero-based index, so June (month 6) is stored as 5.
            _BirthMonth = initialDate.Month - 1;
            _BirthDay = initialDate.Day.ToString();

            // Calendars with twelve months end their month-name list with an empty entry; that
            // entry is dropped and at most twelve names are kept to line up with the zero-based
            // BirthMonth.
            Months = CultureSettings.CurrentCulture.DateTimeFormat.MonthNames.Where(m => !string.IsNullOrEmpty(m)).Take(12).ToList();
            MessageTypes = new List<string> { AppResources.Message, AppResources.Birthday, AppResources.Menu };

            // Shared by the recurrence screen's done and cancel buttons and the sharing screen's
            // done button. Whichever one is pressed, the recurrence label and shared-profile text
            // are rebuilt from the child models' current state before SectionCompleted is raised.
            DoneCommand = new Command(p =>
            {
                RecurrenceTypeLabel = recurrenceVM.GenerateRecurrenceLabel();
                UpdateSharedProfilesText();
                NotifyPropertyChanged(nameof(RecurrenceTypeLabel));
                SectionCompleted?.Invoke(this, EventArgs.Empty);
            });
            recurrenceVM.DoneCommand = DoneCommand;
            recurrenceVM.CancelCommand = DoneCommand;
            sharedProfiles.DoneCommand = DoneCommand;

            // Enabled only for a stored, editable message. It is re-evaluated once loading ends.
            DeleteCommand = new Command(async p => await DeleteMessage(), p => IsDeleteButtonVisible);
            InfoCommand = new Command(p => InfoScreen?.Invoke(this, EventArgs.Empty));
            InfoBackCommand = new Command(p => InfoScreenBackPressed?.Invoke(this, EventArgs.Empty));
            InfoSharringCommand = new Command(p => InfoSharringPopup?.Invoke(this, new ShowInfoDialogEventArgs
            {
                Title = AppResources.SharingInfo,
                Message = AppResources.SharingEventInfoDescription,
                OkBtnText = AppResourcesDisplay._OK
            }));
            NotPurchasedCommand = new Command(p =>
            {
                // A failed or cancelled dialog, like a declined one, does nothing. On accept, the
                // payment event is raised on the UI thread.
                UserDialogs.GlobalInstance.ConfirmAsync(AppResources.YouCanUpgradeYourSubscriptionToUseThis, AppResources.NotAvailableOnYourSubscription, AppResources.Upgrade, AppResources.Cancel).ContinueWith(t =>
                {
                    if (t.Status == TaskStatus.RanToCompletion && t.Result)
                        uiThreadRunner(() => GoToPaymentClicked?.Invoke(this, EventArgs.Empty));
                });
            });
            // Does nothing on read-only messages. The recurrence model gets the current day and
            // start time as its start before it is shown.
            RecurrenceTappedCommand = new Command(p =>
            {
                if (!CanEdit)
                    return;
                recurrenceVM.StartDate = DateValidFrom.Date;
                recurrenceVM.RefreshModel();
                ShowMsgRecurrenceOptScreen?.Invoke(this, new ShowMessageRecurrenceOptScreenEventArgs { MsgRecccurenceModel = recurrenceVM });
            });
            ShareMsgCommand = new Command(p =>
            {
                // The sharing screen opens only when the message is editable and the profile has
                // events sharing.
                if (CanEdit && !HasEventsSharingNot)
                    ShowShareWithScreen?.Invoke(this, new ShowShareWithScreenEventArgs { SharedProfModel = sharedProfiles });
            });

            RecurrenceTypeLabel = recurrenceVM.GenerateRecurrenceLabel();
            // PageBusy makes CanSave false until LoadMessage's finally block clears it.
            PageBusy = true;
            // LoadMessage is async void, so it returns at its first await; the rest of loading
            // runs after the constructor has finished.
            LoadMessage();
            Modified = false;
        }

        #region Loading

        async void LoadMessage()
        {
            try
            {
                // A new message (empty id) skips the lookup and only loads profiles.
                if (!CreatingNewMessage)
                {
                    existingMsg = await dbService.GetScreenMessageDetailsAsync(ExistingMsgGuid);
                    if (existingMsg != null)
                        uiThreadRunner(() => FillFrom(existingMsg));
                }
                // The continuation is awaited so that a failed profile fetch does not throw here.
                // The task is handed on whatever its outcome, and GetProfilesCompleted reads the
                // result itself.
                var profiles = dbService.GetProfilesAsync();
                await profiles.ContinueWith(t => { });
                uiThreadRunner(() =>
                {
                    sharedProfiles.GetProfilesCompleted(profiles);
                    UpdateSharedProfilesText();
                });
            }
            catch (Exception e)
            {
                uiThreadRunner(() => Status = e.Message);
            }
            finally
            {
                // On success and on error alike, the page is freed and Modified reset, so values
                // set while loading do not count as user edits. Save and Delete re-check
                // CanExecute now that PageBusy and existingMsg have changed.
                uiThreadRunner(() =>
                {
                    PageBusy = false;
                    Modified = false;
                    (SaveCommand as Command)?.CanActionInvalid();
                    (DeleteCommand as Command)?.CanActionInvalid();
                });
            }
        }

        /// <summary>
        /// Writes the backing fields directly so no setter raises per-field notifications or
        /// validation; one full notification at the end refreshes everything.
        /// </summary>
        void FillFrom(ScreenMessageModel msg)
        {
            // A Reminder is edited as a plain message. Any other type missing from
            // messageTypeValues gives IndexOf -1, and Math.Max turns that into 0, a plain message.
            _SelectedMessagageIndex = Math.Max(0, Array.IndexOf(messageTypeValues, msg.Type == MessageType.Reminder ? MessageType.Normal : msg.Type));
            _MessageContent = msg.Message;
            _PrimaryMsgSwitchState = msg.Primary;
            _FullDay = msg.FullDay;
            _Date = msg.ValidFrom.Date;
            _StartTime = msg.ValidFrom.TimeOfDay;
            // With no leave time, the end equals the start, which still passes DateValidated.
            _EndTime = (msg.LeaveTime ?? msg.ValidFrom).TimeOfDay;
            _Birthname = msg.BirthdayName;
            _BirthDay = msg.BirthDay?.ToString();
            // A missing month becomes 1, which is picker index 0 (January).
            _BirthMonth = (msg.BirthMonth ?? 1) - 1;
            _BirthYear = msg.BirthYear?.ToString();
            _ShowAge = msg.ShowAge ?? false;

            recurrenceVM.StartDate = msg.ValidFrom.Date;
            recurrenceVM.RecTypeIndex = msg.IntervalTypeValue;
            // The stored interval counts from 1 and the picker index from 0: an interval of 3
            // gives index 2, while null or 0 gives 0. The same rule applies to the week-of-month
            // number below.
            recurrenceVM.RepEveryIndex = msg.Interval > 0 ? msg.Interval.Value - 1 : 0;
            recurrenceVM.WeekDays = (byte)(msg.WeekDaysValue ?? 0);
            recurrenceVM.RecWeekOfMonthMode = msg.WeekOfMonthMode;
            recurrenceVM.RepEveryMonthIndex = msg.WeekOfMonthNumberValue > 0 ? msg.WeekOfMonthNumberValue.Value - 1 : 0;
            recurrenceVM.NoEndDate = msg.ValidTo == null;
            // The end date falls back to the leave time and then to the start, so the picker
            // always has a date even when NoEndDate is set.
            recurrenceVM.ValidTo = msg.ValidTo ?? msg.LeaveTime ?? msg.ValidFrom;
            RecurrenceTypeLabel = recurrenceVM.GenerateRecurrenceLabel();

            // Null when the message has no profile links.
            sharedProfiles.ExistingProfiles = msg.ProfileScreenMessages?.Select(p => p.ProfileId).ToList();

            if (msg.ModifiedById != null)
            {
                // The editor's name is fetched separately. When the lookup fails, the name is left
                // empty, and ModifiedText appears only when the lookup ends, after the rest of the
                // form.
                dbService.GetCarerAsync(msg.ModifiedById.Value).ContinueWith(t =>
                {
                    var name = t.Status == TaskStatus.RanToCompletion ? (t.Result?.ProfileName ?? t.Result?.Name) : null;
                    uiThreadRunner(() =>
                    {
                        ModifiedText = string.Format(AppResources.LastEditedOn_, msg.ModifiedAt.ToString("D", CultureSettings.CurrentCulture), name ?? string.Empty);
                        NotifyPropertyChanged(nameof(ModifiedText), false);
                    });
                });
            }
            NotifyPropertyChanged(string.Empty, false);
        }

        void UpdateSharedProfilesText()
        {
            // Comma-separated names of the selected visible profiles, or an empty string when none
            // is selected.
            SharedProfilesText = string.Join(", ", sharedProfiles.VisibleProfiles.Where(p => p.ProfSelected).Select(p => p.ProfDisplayName));
            NotifyPropertyChanged(nameof(SharedProfilesText), false);
        }

        #endregion

        #region Save and delete

        protected override bool CanSave()
        {
            // Saving also requires the load to have finished (PageBusy false), not only valid
            // input.
            return CanEdit && !PageBusy && TitleValidated && DateValidated;
        }

        protected override void Save()
        {
            if (!CanSave())
                return;
            PageBusy = true;
            // Without sharing on this profile, the factory gets null instead of the sharing model.
            var factory = new ScreenMessageFactory(ShowEventsSharing ? sharedProfiles : null, recurrenceVM, profile.Id);
            Task save;
            if (existingMsg == null)
            {
                var msg = factory.CreateNew(this, SelectedMessageType);
                save = dbService.InsertScreenMessageAsync(msg);
            }
            else
            {
                factory.Update(existingMsg, this, SelectedMessageType);
                // The modification time is stamped in UTC just before the update is sent.
                existingMsg.ModifiedAt = DateTime.UtcNow;
                save = dbService.UpdateScreenMessageAsync(existingMsg);
            }
            // Runs on every outcome. Success clears Status and calls OnSave; a fault shows the
            // innermost exception's message as a toast.
            save.ContinueWith(t => uiThreadRunner(() =>
            {
                PageBusy = false;
                if (t.Status == TaskStatus.RanToCompletion)
                {
                    Status = string.Empty;
                    OnSave();
                }
                else
                {
                    Status = t.Exception?.GetBaseException().Message;
                    UserDialogs.GlobalInstance.ErrorToast(Status);
                }
            }));
        }

        async Task DeleteMessage()
        {
            // Checks again here, because the command's CanExecute is not consulted when
            // DeleteMessage is reached another way.
            if (!IsDeleteButtonVisible)
                return;
            if (!await UserDialogs.GlobalInstance.ConfirmAsync(AppResourcesDisplay.DoYouWantToDeleteThatEntry, AppResources.Delete, AppResources.Delete, AppResources.Cancel))
                return;
            try
            {
                await dbService.DeleteScreenMessageAsync(ExistingMsgGuid);
                uiThreadRunner(() =>
                {
                    // Modified is cleared before MessageDeleted is raised, so the deleted
                    // message's edits are no longer reported as unsaved.
                    Modified = false;
                    MessageDeleted?.Invoke(this, EventArgs.Empty);
                });
            }
            catch (Exception e)
            {
                // The failure text puts the fixed message before the innermost exception's
                // message.
                uiThreadRunner(() => UserDialogs.GlobalInstance.ErrorToast(AppResourcesDisplay.FailedToDeleteEntry + " " + e.GetBaseException().Message));
            }
        }

        #endregion

        #region Properties

        public Guid ExistingMsgGuid { get; }
        /// <summary>
        /// Guid.Empty as the id means a new message is being created.
        /// </summary>
        public bool CreatingNewMessage => ExistingMsgGuid == Guid.Empty;
        /// <summary>
        /// A stored read-only message blocks editing even when modifyAllow is set. A new message,
        /// or one that was not found, depends only on modifyAllow.
        /// </summary>
        public bool CanEdit => modifyAllow && (existingMsg == null || !existingMsg.Readonly);
        public bool IsDeleteButtonVisible => !CreatingNewMessage && CanEdit;
        public string TitleText => CreatingNewMessage ? AppResources.AddMessage : AppResources.Message;
        public string InfoText => string.Format(AppResources.InfoMessagesList, profile.Name);
        public int MaxMessageLength => 500;
        public string MessageLabel => AppResources.Message;
        public string MessagePlaceholder => AppResources.Message;
        public string BirthdayPlaceholder => AppResources.Birthday;
        public string StartTimeLabel => AppResources.StartAt;
        public string EndTimeLabel => AppResources.EndAt;
        public string RecurrenceTypeLabel { get; private set; }
        public string SharedProfilesText { get; private set; }
        public string ModifiedText { get; private set; }
        public IList<string> MessageTypes { get; }
        public IList<string> Months { get; }
        /// <summary>
        /// Shown when the profile has events sharing or is not an institution profile, and never on
        /// a display-only device.
        /// </summary>
        public bool ShowEventsSharing => (profile.HasEventsSharing || !profile.InstitutionProfile) && !Configuration.Current.DisplayOnly;
        public bool HasEventsSharingNot => !profile.HasEventsSharing;

        MessageType SelectedMessageType => messageTypeValues[SelectedMessagageIndex];
        public bool IsBirthdayMessage => SelectedMessageType == MessageType.Birthday;
        public bool IsMenuMessage => SelectedMessageType == MessageType.Menu;

        int _SelectedMessagageIndex;
        /// <summary>
        /// Values outside 0 to 2 are ignored. For example, -1 from a picker with no selection
        /// leaves the type unchanged.
        /// </summary>
        public int SelectedMessagageIndex
        {
            get => _SelectedMessagageIndex;
            set
            {
                if (_SelectedMessagageIndex != value && value >= 0 && value < messageTypeValues.Length)
                {
                    _SelectedMessagageIndex = value;
                    NotifyPropertyChanged(nameof(SelectedMessagageIndex));
                    NotifyPropertyChanged(nameof(IsBirthdayMessage));
                    NotifyPropertyChanged(nameof(IsMenuMessage));
                    // Changing the type switches which fields both validations read, so both are
                    // re-announced.
                    NotifyPropertyChanged(nameof(TitleValidated));
                    NotifyPropertyChanged(nameof(DateValidated), alsoFullUpdate: true);
                }
            }
        }

        string _MessageContent;
        public string MessageContent
        {
            get => _MessageContent;
            set
            {
                if (_MessageContent != value)
                {
                    _MessageContent = value;
                    NotifyPropertyChanged(nameof(MessageContent));
                    NotifyPropertyChanged(nameof(TitleValidated), alsoFullUpdate: true);
                }
            }
        }

        bool _PrimaryMsgSwitchState;
        public bool PrimaryMsgSwitchState
        {
            get => _PrimaryMsgSwitchState;
            set { if (_PrimaryMsgSwitchState != value) { _PrimaryMsgSwitchState = value; NotifyPropertyChanged(nameof(PrimaryMsgSwitchState)); } }
        }

        bool _FullDay;
        public bool FullDay
        {
            get => _FullDay;
            set
            {
                if (_FullDay != value)
                {
                    _FullDay = value;
                    NotifyPropertyChanged(nameof(FullDay));
                    NotifyPropertyChanged(nameof(DateValidated), alsoFullUpdate: true);
                }
            }
        }

        DateTime _Date;
        TimeSpan _StartTime;
        TimeSpan _EndTime;

        /// <summary>
        /// The chosen day with the start time (midnight for a whole day).
        /// </summary>
        public DateTime DateValidFrom
        {
            // The getter adds the start time only for a timed message. The setter takes just the
            // date part, and the time comes from StartTime.
            get => _Date.Date + (FullDay ? TimeSpan.Zero : StartTime);
            set
            {
                if (_Date != value.Date)
                {
                    _Date = value.Date;
                    NotifyPropertyChanged(nameof(DateValidFrom));
                    NotifyPropertyChanged(nameof(DateValidated), alsoFullUpdate: true);
                }
            }
        }

        /// <summary>
        /// The chosen day with the end time (the last minute of the day for a whole day).
        /// </summary>
        public DateTime DateValidTo => _Date.Date + (FullDay ? new TimeSpan(23, 59, 0) : EndTime);

        public TimeSpan StartTime
        {
            get => _StartTime;
            set
            {
                if (_StartTime != value)
                {
                    _StartTime = value;
                    NotifyPropertyChanged(nameof(StartTime));
                    NotifyPropertyChanged(nameof(DateValidated), alsoFullUpdate: true);
                }
            }
        }

        public TimeSpan EndTime
        {
            get => _EndTime;
            set
            {
                if (_EndTime != value)
                {
                    _EndTime = value;
                    NotifyPropertyChanged(nameof(EndTime));
                    NotifyPropertyChanged(nameof(DateValidated), alsoFullUpdate: true);
                }
            }
        }

        string _Birthname;
        public string Birthname
        {
            get => _Birthname;
            set
            {
                if (_Birthname != value)
                {
                    _Birthname = value;
                    NotifyPropertyChanged(nameof(Birthname));
                    NotifyPropertyChanged(nameof(TitleValidated), alsoFullUpdate: true);
                }
            }
        }

        string _BirthDay;
        public string BirthDay
        {
            get => _BirthDay;
            set
            {
                if (_BirthDay != value)
                {
                    _BirthDay = value;
                    NotifyPropertyChanged(nameof(BirthDay));
                    NotifyPropertyChanged(nameof(DateValidated), alsoFullUpdate: true);
                }
            }
        }

        int _BirthMonth;
        /// <summary>
        /// Zero-based month (the picker's index).
        /// </summary>
        public int BirthMonth
        {
            get => _BirthMonth;
            set
            {
                if (_BirthMonth != value)
                {
                    _BirthMonth = value;
                    NotifyPropertyChanged(nameof(BirthMonth));
                    NotifyPropertyChanged(nameof(DateValidated), alsoFullUpdate: true);
                }
            }
        }

        string _BirthYear;
        public string BirthYear
        {
            get => _BirthYear;
            set
            {
                if (_BirthYear != value)
                {
                    _BirthYear = value;
                    NotifyPropertyChanged(nameof(BirthYear));
                    // ShowAgeCheckBoxEnabled depends on the year text, so it is re-announced as
                    // well.
                    NotifyPropertyChanged(nameof(ShowAgeCheckBoxEnabled), false);
                    NotifyPropertyChanged(nameof(DateValidated), alsoFullUpdate: true);
                }
            }
        }

        bool _ShowAge;
        public bool ShowAge
        {
            get => _ShowAge;
            set { if (_ShowAge != value) { _ShowAge = value; NotifyPropertyChanged(nameof(ShowAge)); } }
        }

        /// <summary>
        /// The age can only be shown with a known birth year.
        /// </summary>
        public bool ShowAgeCheckBoxEnabled => int.TryParse(BirthYear, out _);

        /// <summary>
        /// A birthday needs a name; every other type needs message text.
        /// </summary>
        public bool TitleValidated => IsBirthdayMessage ? !string.IsNullOrWhiteSpace(Birthname) : !string.IsNullOrWhiteSpace(MessageContent);

        /// <summary>
        /// A birthday needs a day that exists in the month (29 February is allowed) and no year
        /// after this one; other messages must not end before they start.
        /// </summary>
        public bool DateValidated
        {
            get
            {
                // A whole-day message always passes (00:00 to 23:59). A timed one needs EndTime
                // not before StartTime, so 15:00 to 14:30 fails and 15:00 to 15:00 passes.
                if (!IsBirthdayMessage)
                    return DateValidTo >= DateValidFrom;
                if (!int.TryParse(BirthDay, out var day) || BirthMonth < 0 || BirthMonth > 11)
                    return false;
                var hasYear = int.TryParse(BirthYear, out var year);
                // A year that is present must be between 1 and the current year. Text that is not
                // a number counts as no year.
                if (hasYear && (year < 1 || year > DateTime.Now.Year))
                    return false;
                // Without a year, the leap year 2000 is used, so 29 February passes. With the year
                // 2023, February has 28 days and 29 fails.
                return day >= 1 && day <= DateTime.DaysInMonth(hasYear ? year : 2000, BirthMonth + 1);
            }
        }

        #endregion
    }
}
