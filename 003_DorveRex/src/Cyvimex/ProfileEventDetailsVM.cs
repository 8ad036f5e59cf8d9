/*
 * Drives the add and edit screen for one profile's calendar event. It either loads an existing
 * event schedule or starts a blank one, exposes visibility flags based on permissions and
 * purchases, and raises handlers the page uses to open sub-screens. Saving runs Save, then
 * CheckIsValid, then (for a series) an action sheet built from editOptions, then SaveEvent.
 * SaveEvent copies the screen state into dbModel and inserts or updates the schedule.
 * srvc_InsertEventScheduleCompleted then writes any done or cancelled status changes, asking for a
 * journal comment when one is required. Deleting reuses the same editOptions codes, and the shared
 * fields dbModel, eventInfo, tasks and sharedProfiles carry state between these steps, with
 * background continuations hopping back through uiThreadRunner or BeginInvokeOnMainThread.
 */
using DorveRex.Core;
using DorveRex.Core.ViewModels.HelperModels;
using DorveRex.Core.HelperModels;

using DorveRex.Core.ViewModels;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DorveRex.Core.LocalModel;
using JaltaLin.API.Business;
using JaltaLin.Contracts;
using Cyvimex.Core;
using Dependentor = DorveRex.Core.Dependentor;

namespace Cyvimex
{
    /// <summary>
    /// Specialises the event-details base for a single profile, with dbService typed as the
    /// single-profile service. The visibility overrides read the profile's purchase flags
    /// (HasEventsSharing, HasEventDisplayOptions, InfoCards, HasCarerChangesEventsStatus), and a
    /// non-institution profile passes most of those gates whatever it has bought.
    /// </summary>
    public class ProfileEventDetailsVM : EventDetailsVMBase<IDBSingleProfileService>, IModelRefresher
    {
        /// <summary>
        /// Holds just the three values eventInfoHelper.IsJournalEntryRequired needs for one
        /// occurrence, so ConfirmWithComment can check a single event and a batch of series
        /// occurrences the same way.
        /// </summary>
        private class JournalEntryRequiredParams
        {
            public DateTime EventTime { get; set; }
            public bool IsDone { get; set; }
            public bool IsCancelled { get; set; }
        }

        /// <summary>
        /// Raised only after the user accepts the upgrade prompt in ShowNotPurchasedInfo, and
        /// always from the main thread.
        /// </summary>
        public event EventHandler GoToPaymentClicked;
        /// <summary>
        /// The handlers from here on are plain delegate fields that the page assigns. Most are
        /// called through ?.Invoke, so one left unassigned is skipped.
        /// </summary>
        public EventHandler EventDeleted;
        public EventHandler ShowNotesScreen;
        public EventHandler ShowAssistanceScreen;
        public EventHandler ShowFollowUpScreen;
        public EventHandler AssistanceCarerSelected;
        public EventHandler ShowTagsScreen;
        public EventHandler ShowEventSoundScreen;
        public EventHandler EventSoundSelected;
        public EventHandler ShowEditSeriesScreen;
        /// <summary>
        /// Raised by DoneCommand with this view model as sender, and by the follow-up screen's done
        /// command with that command's parameter as sender.
        /// </summary>
        public EventHandler SectionCompleted;
        public EventHandler InfoCardTapped;
        public EventHandler InfoCardSelected;
        public EventHandler EventReminderSelected;

        /// <summary>
        /// Every command below is created in InitProperties, and each run of InitProperties
        /// replaces all of them with new instances.
        /// </summary>
        public ICommand DeleteCommand { get; set; }
        public ICommand RecurrenceTappedCommand { get; set; }
        public ICommand ShareEventCommand { get; set; }
        public ICommand OnImageTapped { get; set; }
        public ICommand ClearNotesCommand { get; set; }
        public ICommand NotesTappedCommand { get; set; }
        public ICommand CarerClickedCommand { get; set; }
        public ICommand FollowUpTappedCommand { get; set; }
        public ICommand TagTappedCommand { get; set; }
        public ICommand TagClickedCommand { get; set; }
        public ICommand SharedProfileClickedCommand { get; set; }
        public ICommand SoundTappedCommand { get; set; }
        public ICommand EventSoundClickedCommand { get; set; }
        public ICommand EditSeriesStatusCommand { get; set; }
        public ICommand EventSeriesDoneStatusClickedCommand { get; set; }
        public ICommand EventSeriesCancelledStatusClickedCommand { get; set; }
        public ICommand DoneCommand { get; set; }
        public ICommand InfoCardTappedCommand { get; set; }
        public ICommand InfoCardSelectedCommand { get; set; }
        public ICommand ReminderTappedCommand { get; set; }
        public ICommand NotPurchasedCommand { get; set; }

        /// <summary>
        /// The profile whose calendar holds the event; its Id scopes permissions, tags, info cards
        /// and the default share target.
        /// </summary>
        public SingleProfile Profile { get; internal set; }
        bool _HasDeletePermission;
        /// <summary>
        /// The value arrives later, from GetDeletePermissionCompleted on the main thread.
        /// DeleteEnabled includes this flag, so its change is raised too, and DeleteCommand is told
        /// to re-check whether it can execute.
        /// </summary>
        public override bool HasDeletePermission
        {
          get => _HasDeletePermission;
          set
          {
            _HasDeletePermission = value;
            NotifyPropertyChanged(nameof(HasDeletePermission), false);
            NotifyPropertyChanged(nameof(DeleteEnabled), false);
            ((Command)DeleteCommand).CanActionInvalid();
          }
        }

        /// <summary>
        /// Local half of DeleteEnabled. It starts false, the delete flows clear it while a delete
        /// is running, and they set it back afterwards.
        /// </summary>
        bool _DeleteEnabled = false;
        EventVM _ExistingEvent;
        /// <summary>
        /// The setter reads value.ID, so it expects a non-null event. Each new value gets a fresh
        /// image list whose loaded handler picks the displayed image.
        /// </summary>
        public override EventVM ExistingEvent
        {
            get => _ExistingEvent;
            set
            {
                if (_ExistingEvent != value)
                {
                    _ExistingEvent = value;
                    if (_ExistingEvent.ID != Guid.Empty)
                    {
                        PageTitle = AppResources.EventDetails;
                        NotifyPropertyChanged(nameof(PageTitle), false);
                    }
                    eventTypeImages = new EventImageListVM(uiThreadRunner, dbService);
                    eventTypeImages.EventImagesLoaded += EventImageListLoaded;
                }
            }
        }

        /// <summary>
        /// &amp;&amp; binds before ||, so an entry counts when it is selected and not this profile,
        /// or when its ID is Guid.Empty whether selected or not. Own profile selected plus another
        /// unselected gives false; another profile selected gives true.
        /// </summary>
        public override bool IsShared => sharedProfiles != null && sharedProfiles.Profiles != null &&
          sharedProfiles.Profiles.Any(p => p.ProfSelected && p.ProfID != Profile.Id || p.ProfID == Guid.Empty);

        public float FontSize 
        { 
          get; 
          set; 
        } = 0f;

        /// <summary>
        /// The screen is read-only when editing is not allowed or when the base class reports the
        /// occurrence as past.
        /// </summary>
        public override bool IsDisabled
        {
          get => !CanModify || IsPastEvent();
        }

        public override bool CanModify 
        {
          // Needs calendar modify permission, a model present and a model not marked read-only.
          get => HasModifyPermission && dbModel != null && !dbModel.Readonly; 
        }

        public override bool ShowEventsSharing
        {
          // The purchase gate is skipped for non-institution profiles. The event must also be a
          // non-grouping profile event, and display-only mode hides the option. It reads dbModel
          // directly, which the constructor always creates.
          get => (Profile.HasEventsSharing || !Profile.InstitutionProfile) && (NotGroupingEvent && dbModel.ProfileEvent) && !Configuration.Current.DisplayOnly;
        }

        /// <summary>
        /// The "Not" and "Purchased" flags below mirror the raw purchase flags, without the
        /// non-institution override the Show flags apply.
        /// </summary>
        public override bool HasEventsSharingNot
        {
          get => !Profile.HasEventsSharing;
        }

        public override bool ShowEventDisplayOptions
        {
          get => Profile.HasEventDisplayOptions || !Profile.InstitutionProfile;
        }

        public override bool HasEventDisplayOptionsNot
        {
          get => !Profile.HasEventDisplayOptions;
        }

        public override bool HasEventDisplayOptionsPurchased
        {
          get => Profile.HasEventDisplayOptions;
        }

        public override bool ServiceEventOptionVisible
        {
          get => Profile.InstitutionProfile;
        }

        public override bool ShowEventsStatus
        {
          // Besides purchase and permission, the event must already exist or be a single event.
          // For example, a new weekly event has an empty ID and a Weekly recurrence, so no status
          // section is shown.
          get => (Profile.HasCarerChangesEventsStatus || !Profile.InstitutionProfile) && HasEventStatusPermission && NotGroupingEvent &&
            (ExistingEvent.ID != Guid.Empty || eventRecurrenceVM.RecurrenceType == IntervalTypes.Single);
        }

        public override bool HasCarerChangesEventsStatusNot
        {
          get => !Profile.HasCarerChangesEventsStatus;
        }

        public override bool CanEventBeMarkedAsDone
        {
          // Unlike ShowEventsStatus, this always needs the status purchase flag, even for
          // non-institution profiles. It also needs a single schedule, a loaded eventInfo whose
          // tasks are all done (or that has none), and no cancelled status.
          get => CanModify && Profile.HasCarerChangesEventsStatus && !EventCancelledStatus && (dbModel.IntervalType == IntervalTypes.Single && eventInfo != null && eventInfo.HasNoTasksOrAllDone);
        }

        public override bool CanEventBeMarkedAsCancelled
        {
          // Only an existing event can be cancelled, and not while marked done, so done and
          // cancelled exclude each other from both sides.
          get => CanModify && Profile.HasCarerChangesEventsStatus && !EventDoneStatus && ExistingEvent.ID != Guid.Empty;
        }

        public override bool HasInfoCardPurchased
        {
          get => Profile.InfoCards;
        }

        public override bool ShowInfoCard
        {
          // Non-institution profiles always show the info card; institution profiles need the
          // purchase and a profile event.
          get => Profile.InstitutionProfile ? Profile.InfoCards && dbModel != null && dbModel.ProfileEvent : true;
        }

        public override bool DeleteEnabled
        {
            get
            {
                // Every part must hold: the local flag, the permission, a writable model and a
                // non-past occurrence.
                return _DeleteEnabled && HasDeletePermission && dbModel != null && !dbModel.Readonly && !IsPastEvent();
            }
            set
            {
                // Change is raised only on a real change, and DeleteCommand is re-checked only
                // when switching on.
                if (_DeleteEnabled != value)
                {
                    _DeleteEnabled = value;
                    if (_DeleteEnabled)
                    {
                        ((Command)DeleteCommand).CanActionInvalid();
                    }
                    NotifyPropertyChanged(nameof(DeleteEnabled), false);
                }
            }
        }

        public override bool ProfileEvent
        {
            // With no model yet the event is treated as a profile event. The setter ignores its
            // value and only re-raises change notices for this flag and
            // SingleRecurrenceProfileEvent.
            get
            {
                if (dbModel == null)
                    return true;

                return dbModel.ProfileEvent;
            }
            set
            {
                NotifyPropertyChanged(nameof(ProfileEvent), false);
                NotifyPropertyChanged(nameof(SingleRecurrenceProfileEvent), true);
            }
        }

        public override bool SingleRecurrenceProfileEvent
        {
          // True for a single event when the service is bound to a real profile ID.
          get => eventRecurrenceVM.RecurrenceType == IntervalTypes.Single && Guid.Empty != dbService.ProfileId;
        }  

        public bool CanEdit
        {
          get => CanModify;
        }

        /// <summary>
        /// Filled by LoadTasks and read by srvc_InsertEventScheduleCompleted, which sends tasks
        /// along when occurrences are marked done.
        /// </summary>
        List<EventInfoTaskModel> tasks = new List<EventInfoTaskModel>();
        /// <summary>
        /// Makes the recurrence screen's cancel dismiss the page once per visit; ShowRecurrencePage
        /// and InitProperties clear it.
        /// </summary>
        bool isGoingBack = false;

        /// <summary>
        /// Order matters. Permissions come first because RecurrenceVM takes HasModifyPermission.
        /// dbModel exists before EventFollowUpVM receives it. OccurrenceDate is set before
        /// FirstOccurrence and originalOccurrenceDate are derived from it. existingEvent is read
        /// for OrganizationEvent right away, so a non-null event is expected.
        /// </summary>
        public ProfileEventDetailsVM(SingleProfile profile, Action<Action> uiThreadRunner, EventVM existingEvent, DateTime initialDate,
            IDBSingleProfileService dbService, IViewLoader viewLoader) : base(dbService, uiThreadRunner, viewLoader)
        {
            Profile = profile;
            this.HasModifyPermission = dbService.PermissionRepository.HasModifyPermission(profile.Id, ProfileAccessModules.Calendar);
            this.HasEventStatusPermission = dbService.PermissionRepository.HasEventPermission(profile.Id, existingEvent.OrganizationEvent, ProfileAdditionalPermissions.ModifyEventStatus);
            this.eventRecurrenceVM = new RecurrenceVM(HasModifyPermission);
            this.sharedProfiles = new ProfileSharedListVM(profile.Id, ProfileAccessModules.Calendar, dbService);
            this.dbModel = new EventScheduleSegment()
            {
                ProfileEvent = true, IsOrganizationEvent = dbService.OrganizationUser
            };

            // The first carer row has a null Id and stands for nobody; CarerSelected turns the
            // assistance switch off when it is chosen.
            this.carersAndPositions.Add(new CarerInfoVM() { Id = null, Name = AppResourcesDisplay.PickerEmptySelection, CarerSelected = CarerSelected });
            this.ReminderVM = new ReminderVM();
            this.FollowUpVM = new EventFollowUpVM(this.dbModel);

            // Only the day of initialDate is kept. FirstOccurrence then becomes that day plus
            // StartTime, so a 09:30 start on day D gives D 09:30.
            OccurrenceDate = initialDate.Date.ToUnspecifiedUTC();
            dbModel.FirstOccurrence = OccurrenceDate.Date.Add(StartTime);
            // Kept unchanged from here on; edit options, series checks and the update call compare
            // the possibly edited OccurrenceDate against it.
            this.originalOccurrenceDate = OccurrenceDate;

            // Goes through the setter, which may set the title and creates the image list for this
            // event.
            ExistingEvent = existingEvent;

            // editOptions depend on the dates set above; InitProperties then builds the commands
            // and wires the sub-view-model done commands.
            SetEditOptions();
            InitProperties();

            if (existingEvent != null && existingEvent.ID != Guid.Empty)
            {
                // GetEventDetailsCompleted from the base class handles the loaded details. The
                // second continuation checks that handler's own task, so the toast appears when
                // the handler does not run to completion.
                dbService.GetEventScheduleDetailsAsync(ExistingEvent.ID)
                         .ContinueWith(GetEventDetailsCompleted)
                         .ContinueWith(t =>
                         {
                             if (t.Status != TaskStatus.RanToCompletion)
                             {
                                 Dependentor.UserDialogs.GlobalInstance.ErrorToast(AppResources.Failed, 3000);
                             }
                         });
            }
            else
            {
                // A new event takes its type from the passed event, or General. Its info card list
                // loads at once because there is no details load to wait for.
                this.EventType = ExistingEvent?.EventType ?? EventTypes.General;
                this.GetInfoCardList();
            }

            // The setup above raises property changes, so Modified is cleared to start from an
            // unmodified state.
            Modified = false;
        }

        /// <summary>
        /// Runs the base setup, then sets actions, types, the reminder label and the title. It then
        /// builds the commands and gives the recurrence, reminder and share sub-view-models the
        /// same DoneCommand, so confirming any of them takes one refresh path.
        /// </summary>
        public override void InitProperties()
        {
            base.InitProperties();

            SetEventActions();

            SetEventTypes();
            this.ReminderTypeLabel = this.ReminderVM.GenerateLabel();

            PageTitle = (ExistingEvent != null && ExistingEvent.ID != Guid.Empty) ? AppResources.EventDetails : AppResources.AddNewEvent;

            NotPurchasedCommand = new Command((p) => { this.ShowNotPurchasedInfo(); }, (p) => true);
            ShareEventCommand = new Command((param) =>
            {
                ShareEvent();
            }, (param) => true);

            // DeleteEvent is started without awaiting. A fault shows a toast and re-enables the
            // buttons on the UI thread. Execution is gated by DeleteEnabled, which is why its
            // setters re-check the command.
            DeleteCommand = new Command((param) =>
            {
                DeleteEvent().ContinueWith(t =>
                {
                    if (t.Exception != null)
                    {
                        DisplayErrorToast(AppResources.Failed);
                        uiThreadRunner(() =>
                        {
                            ButtonsEnabled = true;
                            DeleteEnabled = true;
                        });
                    }
                });
            }, (param) => DeleteEnabled);

            RecurrenceTappedCommand = new Command((p) =>
            {
                ShowRecurrencePage();
            });

            ReminderTappedCommand = new Command((p) =>
            {
                ShowEventReminderPage();
            });

            OnImageTapped = new Command((p) =>
            {
                ShowImageList();
            }, (p) => true);

            ClearNotesCommand = new Command((p) =>
            {
                EventDescription = string.Empty;
            }, (p) => true);

            NotesTappedCommand = new Command((p) =>
            {
                ShowNotesScreen?.Invoke(this, EventArgs.Empty);
            }, (p) => true);

            CarerClickedCommand = new Command((p) =>
            {
                CarerSelected(this, (CarerInfoVM)p);
            }, (p) => true);

            // Executable only once CarerList is loaded; even then it does nothing when the user
            // cannot modify or the event is disabled.
            AsistanceTappedCommand = new Command((p) =>
            {
                if (!HasModifyPermission || IsDisabled)
                    return;
                ShowAssistanceScreen?.Invoke(this, EventArgs.Empty);
            }, (p) => this.CarerList != null);

            FollowUpTappedCommand = new Command((p) =>
            {
                if (!HasModifyPermission || IsDisabled)
                    return;

                // A new done command is built on each tap. It copies the follow-up choices into
                // dbModel: whether confirmation is required, and at the beginning or the end.
                FollowUpVM.DoneCommand = new Command(x =>
                {
                    dbModel.ConfirmationRequired = FollowUpVM.RequiresConfirmation;
                    dbModel.Confirmation = FollowUpVM.ConfirmationAtTheBeginning ? EventConfirmationType.AtTheBeginning : EventConfirmationType.AtTheEnd;
                    SectionCompleted?.Invoke(x, EventArgs.Empty);
                });

                ShowFollowUpScreen?.Invoke(this, EventArgs.Empty);
            });
            TagTappedCommand = new Command((p) =>
            {
                ShowTagsScreen?.Invoke(this, EventArgs.Empty);
            }, (p) => true);
            TagClickedCommand = new Command((p) =>
            {
                // Only a non-null tag marked Enabled can be clicked.
                TagSelected(this, (TagVM)p);
            }, (p) => p != null && ((TagVM)p).Enabled);
            SoundTappedCommand = new Command((p) =>
            {
                if (!HasModifyPermission || IsDisabled)
                    return;
                ShowEventSoundScreen?.Invoke(this, EventArgs.Empty);
            }, (p) => true);
            EventSoundClickedCommand = new Command((p) =>
            {
                EvSoundSelected(this, (EventSoundVM)p);
            }, (p) => true);

            // Series status is fetched on the first opening only, and only when the page listens
            // for ShowEditSeriesScreen.
            EditSeriesStatusCommand = new Command((p) =>
            {
                if (ShowEditSeriesScreen != null)
                {
                    if (SeriesStatus == null)
                    {
                        GetSeriesStatus();
                    }

                    ShowEditSeriesScreen?.Invoke(this, EventArgs.Empty);
                }
            }, (p) => !IsDisabled && Profile.HasCarerChangesEventsStatus && StatusSeriesBtnVisible);

            EventSeriesDoneStatusClickedCommand = new Command((p) =>
            {
                var eventInfo = (EventInfoVM)p;
                // Done toggles off when already done and only turns on for an occurrence that is
                // neither cancelled nor blocked. done=false, cancelled=false, allowed=true gives
                // true; done=true gives false; cancelled=true keeps false.
                eventInfo.DoneSelected = !eventInfo.DoneSelected && !eventInfo.CancelledSelected && eventInfo.CanEventBeMarkedAsDone;
            }, (p) => true);

            EventSeriesCancelledStatusClickedCommand = new Command((p) =>
            {
                var eventInfo = (EventInfoVM)p;
                // Same toggle for cancelled, without the allowed check: it turns on only when
                // neither status is set.
                eventInfo.CancelledSelected = !eventInfo.DoneSelected && !eventInfo.CancelledSelected;
            }, (p) => true);

            // The sub-screens change recurrence and sharing choices, so the flags derived from
            // them are re-raised before SectionCompleted. Nothing happens when no one handles
            // SectionCompleted.
            DoneCommand = new Command((p) =>
            {
                if (SectionCompleted != null)
                {
                    NotifyPropertyChanged(nameof(SingleRecurrenceProfileEvent), true);
                    NotifyPropertyChanged(nameof(ProfileEvent), true);
                    NotifyPropertyChanged(nameof(StatusSeriesBtnVisible), true);
                    NotifyPropertyChanged(nameof(ShowEventsStatus), true);
                    SectionCompleted.Invoke(this, EventArgs.Empty);
                }
            });

            // Disabled for shared events. The title switches to InfoCards while the card screen is
            // open, and HandleInfoCardSelected restores it.
            InfoCardTappedCommand = new Command((p) =>
            {
                if (InfoCardTapped != null)
                {
                    PageTitle = AppResources.InfoCards;
                    InfoCardTapped.Invoke(this, EventArgs.Empty);
                }
            }, (p) => !IsShared);

            InfoCardSelectedCommand = new Command((p) =>
            {
                HandleInfoCardSelected(p);
            });

            eventRecurrenceVM.DoneCommand = DoneCommand;
            isGoingBack = false;
            // Guarded by isGoingBack so repeated cancels dismiss the page only once.
            eventRecurrenceVM.CancelCommand = new Command((p) =>
            {
                if (!isGoingBack) {
                    viewLoader.DissmisCurrentPage();
                    isGoingBack = true;
                }
            });
            ReminderVM.DoneCommand = DoneCommand;
            sharedProfiles.DoneCommand = DoneCommand;

            SetDefaultWeekOfMonth();
            Modified = false;
        }

        /// <summary>
        /// Snapshot of (profile ID, selected) pairs, taken when the share list first loads or its
        /// count changes; IsEventModified compares against it.
        /// </summary>
        IList<Tuple<Guid, bool>> copiedSharedProfiles;
        protected override void SetSharedProfilesText()
        {
            // A null or empty list leaves SharedProfilesText as it was.
            if (sharedProfiles.Profiles?.Any() == true)
            {
                // Uses the same filter as IsShared, so an entry with an empty ID is always named.
                SharedProfilesText = String.Join(", ",
                        sharedProfiles.Profiles.Where(p => p.ProfSelected && p.ProfID != Profile.Id || p.ProfID == Guid.Empty)
                            .Select(p => p.ProfDisplayName));

                NotifyPropertyChanged(nameof(SharedProfilesText), false);
                NotifyPropertyChanged(nameof(IsShared), false);

                if (copiedSharedProfiles == null || sharedProfiles.Profiles.Count != copiedSharedProfiles.Count)
                {
                    copiedSharedProfiles = sharedProfiles.Profiles.Select(p => Tuple.Create(p.ProfID, p.ProfSelected)).ToList();
                }
            }
        }

        /// <summary>
        /// A sharing change does not set Modified, so any snapshot pair without an exact
        /// ID-and-selection match in the current list counts as a change. For example, snapshot (B,
        /// unselected) while B is now selected has no match, so the result is true.
        /// </summary>
        protected override bool IsEventModified()
        {
            if (Modified)
                return Modified;
            else if (copiedSharedProfiles != null &&
                sharedProfiles.Profiles != null &&
                copiedSharedProfiles.Count(spc => !sharedProfiles.Profiles.Any(sp => sp.ProfID == spc.Item1 && sp.ProfSelected == spc.Item2)) > 0)
                return true;

            return Modified;
        }

        /// <summary>
        /// The numeric codes are what Save(string) and DeleteEvent switch on: 0 this occurrence, 1
        /// this and future, 2 whole series, 3 today and future, 4 cancel. Cancel is always added
        /// last, which the action sheets rely on.
        /// </summary>
        protected override void SetEditOptions()
        {
            var fill = this.AllowModifyWholeSeries();

            editOptions = new List<Tuple<string, int>>();
            // Option 0 needs whole-series rights or an occurrence not in the past.
            if (fill || OccurrenceDate.Date >= DateTime.Today)
                editOptions.Add(Tuple.Create(AppResources.OnlyThisEventOn + " " + originalOccurrenceDate.ToString("D"), 0));
            // Option 1 is offered for new or non-organisation events, or when the original
            // occurrence lies after today.
            if ((ExistingEvent == null || ExistingEvent.ID == Guid.Empty || !dbModel.IsOrganizationEvent) || originalOccurrenceDate.Date > DateTime.Today)
                editOptions.Add(Tuple.Create(string.Format(AppResources.ThisFutureEvents, originalOccurrenceDate.ToString("D")), 1));
            if (fill)
                editOptions.Add(Tuple.Create(AppResources.WholeSeries, 2));
            // allow to modify events for today
            else if (originalOccurrenceDate.Date == DateTime.Now.Date)
                editOptions.Add(Tuple.Create(AppResources.TodayFutureEvents, 3));

            editOptions.Add(Tuple.Create(AppResources.Cancel, 4));
        }

        protected override void SetDeletePermissions()
        {
            // The answer is applied on the main thread by GetDeletePermissionCompleted; a failed
            // lookup leaves HasDeletePermission unchanged.
            dbService.PermissionRepository.HasDeleteEventPermissionAsync(Profile.Id, dbModel.IsOrganizationEvent).ContinueWith(GetDeletePermissionCompleted);
        }

        protected override Task<Stream> GetEventImageDataAsync(Guid id)
        {
            return dbService.GetEventImageDataAsync(id);
        }

        protected override Task<IEnumerable<ProfileCarerModel>> GetCarersAsync()
        {
            return dbService.AsMultiProfile().GetCarersAsync();
        }

        protected override async Task<IEnumerable<EventSoundModel>> GetEventSoundsAsync()
        {
            var sounds = await dbService.GetEventSoundsAsync();
            // The sound page lists and plays the sounds kept on this device: one not kept yet is
            // fetched (the local copy, else the web API's) and kept where the page looks for it.
            var storage = FileStorage.GetInstance();
            // Downloads run one after another, so the list is returned only after every missing
            // file is stored; an exception from any download ends the call.
            foreach (var sound in sounds.Where(s => !storage.SoundFileExists(s.Id + MediaFileExtension.Mp3)))
                await storage.StoreSoundFile(await dbService.GetEventSoundDataAsync(sound.Id), sound.Id + MediaFileExtension.Mp3);
            return sounds;
        }

        protected override Task<IEnumerable<CarerPositionModel>> GetCarerPositionsAsync()
        {
            return dbService.GetCarerPositionsAsync();
        }

        protected override Task<IEnumerable<TagModel>> GetTagsAsync()
        {
            return dbService.AsMultiProfile().GetTagsAsync(Profile.Id);
        }

        protected override Task<EventInfoModel> GetEventInfoAsync(Guid eventScheduleId, DateTime date)
        {
            eventInfo = new EventInfoModel()
            {
                ProfileId = Profile.Id,
                EventScheduleId = dbModel.Id,
				EventTime = dbModel.FirstOccurrence.Date,
                HasNoTasksOrAllDone = dbModel.Tasks?.Any() != true
            };
            return dbService.GetEventInfo(eventScheduleId, date);
        }

        protected override Task<IEnumerable<EventInfoModel>> GetEventInfosAsync()
        {
            // Asks for occurrences between the chosen status date range and passes whether tasks
            // are shown for this event.
            return dbService.GetEventInfos(dbModel.Id, EditSeriesStatusDateFrom.Date, EditSeriesStatusDateTo.Date, ExistingEvent.TasksVisible);
        }

        public override Task<IEnumerable<ProfileModel>> GetProfilesAsync()
        {
            return dbService.GetProfilesAsync();
        }

        public override Task<IEnumerable<InfoCardModel>> GetInfoCardsAsync()
        {
            return dbService.AsMultiProfile().GetInfoCardsAsync(Profile.Id);
        }

        public override Task<int> GetNoOfSharedProfiles(EventScheduleSegment eventSchedule)
        {
            // Profile events count their share list locally, giving 0 when none is loaded;
            // organisation events ask the service for the occurrence's day.
            if (eventSchedule.ProfileEvent)
            {
                return Task.FromResult(sharedProfiles.ExistingProfiles?.Count ?? 0);
            }
            else
            {
                return dbService.GetNoOfSharedOrgProfiles(eventSchedule.Id, eventSchedule.FirstOccurrence.Date);
            }
        }

        /// <summary>
        /// Separator rows are ignored. Exactly the chosen row ends up selected, and a null Id means
        /// nobody, which also switches assistance off.
        /// </summary>
        protected override void CarerSelected(object sender, CarerInfoVM carer)
        {
            if (carer != null && !carer.IsSeparator)
            {
                AssistanceCarrer = carer.Id == null ? AppResources.NoOneSelected : carer.Name;
                foreach (var c in CarerList)
                {
                    c.Selected = c.Id == carer.Id;
                }

                AssistanceSwitchState = carer.Id != null;
                NotifyPropertyChanged(nameof(AssistanceCarrer), true);
                AssistanceCarerSelected?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The tag toggles itself unless the sender is a TagVM. If a deselected tag held the event
        /// colour, the colour passes to the first other selected tag with a colour, or to null.
        /// </summary>
        protected override void TagSelected(object sender, TagVM tag)
        {
            if (tag != null)
            {
                if (!(sender is TagVM))
                {
                    tag.Selected = !tag.Selected;
                }

                if (!tag.Selected && tag.ColorValue != null && tag.ColorValue == dbModel.Color)
                {
                    int? color = null;
                    for (int i = 0; i < TagList.Count; i++)
                    {
                        if (TagList[i].Selected && TagList[i].ColorValue != null)
                        {
                            color = TagList[i].ColorValue;
                            break;
                        }
                    }
                    dbModel.Color = color;
                }
                if (tag.Selected && dbModel.Color == null && tag.ColorValue != null)
                {
                    dbModel.Color = tag.ColorValue;
                }
                // The default tag must stay among the selected tags; otherwise the first selected
                // tag, or null, takes its place.
                if ( SelectedTags.IndexOf(DefaultTag) < 0 )
                {
                    DefaultTag = SelectedTags.FirstOrDefault();
                }

                // DefaultTag is kept across the SelectedTags notification and assigned back, so
                // whatever that notification does, the chosen default survives.
                var defTag = DefaultTag;
                NotifyPropertyChanged(nameof(SelectedTags), true);
                DefaultTag = defTag;
                NotifyPropertyChanged(nameof(DefaultTag), true);
                NotifyPropertyChanged(nameof(ShowDefaultTag), true);

                // In the end dbModel.Color takes the default tag's colour, or null when no tag is
                // selected.
                Color = DefaultTag != null ? DefaultTag.Color : Dependentor.Drawing.GlobalInstance.ColorTransparent;
                dbModel.Color = DefaultTag?.ColorValue;
                Modified = true;
            }
            // Runs even for a null tag, so the shown tag name is always refreshed.
            SetTagName();
        }

        /// <summary>
        /// Single choice: exactly the chosen row is selected. A null Id is the no-sound entry and
        /// hides the play button.
        /// </summary>
        protected override void EvSoundSelected(object sender, EventSoundVM evSnd)
        {
            if (evSnd != null)
            {
                foreach (var snd in SoundList)
                {
                    snd.Selected = snd.Id == evSnd.Id;
                }

                EventSoundLabel = evSnd.Name;
                PlaySoundBtnVisible = evSnd.Id != null;
                EventSoundId = evSnd.Id;

                if (EventSoundSelected != null)
                {
                    EventSoundSelected.Invoke(this, EventArgs.Empty);
                }
                NotifyPropertyChanged(nameof(EventSoundLabel), true);
            }
        }

        protected override void Save()
        {
            var msg = string.Empty;
            // Every validation problem is joined into one message, so one dialog reports them all.
            if (!CheckIsValid(out msg))
            {
                ShowInfoDialog?.Invoke(this, new ShowInfoDialogEventArgs()
                {
                    Title = AppResources.InvalidData,
                    Message = msg,
                    OkBtnText = AppResourcesDisplay._OK
                });
                return;
            }

            // A single event saves directly. A series needs an edit option unless nothing changed.
            if (dbModel.IntervalType != IntervalTypes.Single)
            {
                if (!IsEventModified())
                {
                    // Task.CompletedTask has RanToCompletion status, so the completion handler
                    // takes its success path and still writes any status changes made on the
                    // series screen.
                    srvc_InsertEventScheduleCompleted(Task.CompletedTask).ConfigureAwait(false);
                }
                else
                {
                    // The last option (Cancel) is passed as the sheet's cancel button and the rest
                    // as choices. The chosen text returns in t.Result and is mapped back to its
                    // code.
                    Dependentor.UserDialogs.GlobalInstance.ActionSheetAsync(AppResources.EditEventSeries, editOptions.Last().Item1, null, null, editOptions.Take(editOptions.Count - 1).Select(op => op.Item1).ToArray()).ContinueWith((t) =>
                    {
                        Save(t.Result);
                    });
                }
            }
            else
            {
                SaveEvent(false, false);
            }
            
        }

        /// <summary>
        /// Collects tasks to attach when occurrences are marked done. It blocks on each service
        /// call until it returns, once per series occurrence in SeriesStatus, or once for the
        /// single eventInfo.
        /// </summary>
        protected override void LoadTasks()
        {         
            tasks = new List<EventInfoTaskModel>();
            if (ExistingEvent.ID != Guid.Empty)
            {
                if (dbModel.IntervalType != IntervalTypes.Single)
                {
                    foreach (var evi in SeriesStatus)
                    {
                        var eventTasks = Task.Run(async () => await dbService.GetEventInfoTasksAsync(evi.EventInfo.EventScheduleId, evi.EventInfo.EventTimeDB, Profile.Id)).Result;
                        if (eventTasks != null && eventTasks.Any())
                        {
                            tasks.AddRange(eventTasks.Select(t => EventInfoTaskModel.FromContract(t)));
                        }
                    }
                }
                else
                {
                    var eventTasks = Task.Run(async () => await dbService.GetEventInfoTasksAsync(eventInfo.EventScheduleId, eventInfo.EventTimeDB, Profile.Id)).Result;
                    if (eventTasks != null && eventTasks.Any())
                    {
                        tasks.AddRange(eventTasks.Select(t => EventInfoTaskModel.FromContract(t)));
                    }
                }
            }
        }

        /// <summary>
        /// Appends each message followed by a space, so an empty title together with a weekday
        /// recurrence that has no days yields both texts.
        /// </summary>
        private bool CheckIsValid(out string message)
        {
            var isvalid = true;
            message = string.Empty;
            if (EventTitle.Length == 0)
            {
                isvalid = false;
                message = message + AppResources.EnterEventTitle + " ";
            }

            if (eventRecurrenceVM.RecurrenceType != IntervalTypes.Single)
            {
                var validTo = eventRecurrenceVM.ValidTo;
                // An end day equal to the occurrence day passes; only an earlier one fails.
                if (validTo.CompareTo(OccurrenceDate.Date) < 0)
                {
                    message = message + AppResources.RecurrenceDateMustbeLater + " ";
                    isvalid = false;
                }

                if (eventRecurrenceVM.RecurrenceType == IntervalTypes.WeekDays && eventRecurrenceVM.WeekDays == 0)
                {
                    message = message + AppResources.SelectDayWeekRecurrence + " ";
                    isvalid = false;
                }
            }

            return isvalid;
        }

        void Save(string option)
        {
            uiThreadRunner(() =>
            {
                bool fromDate = false, includeFuture = false, modifyForToday = false;

                // Maps the chosen text back to its code. Code 4 (Cancel) reaches the default
                // branch and returns without saving.
                var optionItem = editOptions.First(op => op.Item1 == option);               
                switch (optionItem.Item2)
                {
                    case 0:
                        fromDate = true;
                        includeFuture = false;
                        break;
                    case 1:
                        fromDate = true;
                        includeFuture = true;
                        break;
                    case 3:
                        fromDate = true;
                        includeFuture = true;
                        modifyForToday = true;
                        break;
                    case 2:
                        fromDate = false;
                        includeFuture = false;
                        break;
                    default:
                        return;
                }

                // An edit of one occurrence may not move the series end. The recalculated end must
                // equal the stored SeriesValidTo, so changing the recurrence end while choosing
                // option 0 is refused.
                if (fromDate && !includeFuture && dbModel.SeriesValidTo != CalculateScheduleEndDate())
                {
                    ShowInfoDialog?.Invoke(this, new ShowInfoDialogEventArgs()
                    {                       
                        Title = AppResources.InvalidData,                      
                        Message = AppResources.YouCannotChangeEndDateOfEventSeriesForSingleEvent,
                        OkBtnText = AppResourcesDisplay._OK
                    });
                    return;
                }

                // The third argument is true only for option 0, which makes SaveEvent check that
                // the occurrence stays inside the series.
                SaveEvent(fromDate, includeFuture, fromDate && !includeFuture, modifyForToday);
            });
        }

        /// <summary>
        /// New or non-organisation events always allow it. For organisation events, the series
        /// start (or the first occurrence when there is no master schedule) must be today or later,
        /// and a recurring series also needs the edited occurrence to be today or later.
        /// </summary>
        private bool AllowModifyWholeSeries()
        {
            if ((ExistingEvent == null || ExistingEvent.ID == Guid.Empty) ||
                !dbModel.IsOrganizationEvent) {
                return true;
            }
            else
            {
                if (dbModel.IntervalType == IntervalTypes.Single)
                {
                    return (dbModel.EventScheduleMasterId.HasValue ? dbModel.SeriesStart.Date : dbModel.FirstOccurrence.Date) >= DateTime.Today;
                }
                else
                {
                    return (dbModel.EventScheduleMasterId.HasValue ? dbModel.SeriesStart.Date : dbModel.FirstOccurrence.Date) >= DateTime.Today &&
                        OccurrenceDate.Date >= DateTime.Today;
                }
            }
        }

        /// <summary>
        /// A card with an empty ID is the none entry and is stored as a null InfoCardId. The work
        /// runs on the main thread because the dialog's OK action may call it from elsewhere.
        /// </summary>
        private void HandleInfoCardSelected(object p)
        {
            var selectedCard = (InfoCardModel)p;
            Action doAction = () =>
            {
                Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                {
                    dbModel.InfoCardId = selectedCard.Id == Guid.Empty ? (Guid?)null : (Guid?)selectedCard.Id;
                    dbModel.InfoCardName = selectedCard.Title ?? AppResources.NoneSelectedBraces;

                    InfoCardSelected?.Invoke(this, EventArgs.Empty);
                    PageTitle = ExistingEvent.ID != Guid.Empty ? AppResources.EventDetails : AppResources.AddNewEvent;
                    InfoCardName = dbModel.InfoCardName;
                    NotifyPropertyChanged(nameof(InfoCardName), true);
                    NotifyPropertyChanged(nameof(PageTitle), true);
                    NotifyPropertyChanged(nameof(HasInfoCard), true);
                });
            };

            // A card that is neither a media link nor a converted file gets a warning first;
            // pressing OK still applies it.
            if (selectedCard.Id != Guid.Empty && (!selectedCard.ContainsMediaLink.HasValue || !selectedCard.ContainsMediaLink.Value) && (!selectedCard.FileConverted.HasValue || !selectedCard.FileConverted.Value))
            {
                this.ShowInfoDialog?.Invoke(this, new ShowInfoDialogEventArgs()
                {
                    Title = AppResources.InfoCards,
                    Message = AppResources.InfoCardCorrupted,
                    OkBtnText = AppResourcesDisplay._OK,
                    CancelText = AppResources.Cancel,
                    OkAction = doAction
                });
            }
            else
            {
                doAction.Invoke();
            }
        }

        /// <summary>
        /// When any occurrence needs a journal entry, the prompt is posted to the main thread and
        /// the method returns without waiting for it. OK with blank text shows an alert and saves
        /// nothing, Cancel saves nothing, and text runs confirmedAction. Otherwise the action is
        /// awaited with a null comment.
        /// </summary>
        async Task ConfirmWithComment(IEnumerable<JournalEntryRequiredParams> eventInfoes, Func<string, Task> confirmedAction)
        {
            if (eventInfoes.Any(ei => eventInfoHelper.IsJournalEntryRequired(ei.EventTime, ei.IsDone, ei.IsCancelled, JournalEntryRequiredOnDone, dbModel.IsOrganizationEvent)))
            {
                Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                {
                    Dependentor.UserDialogs.GlobalInstance.PromptDefaultAsync(AppResources.PleaseProvideReasonForThisChange, AppResources.EventStatus, AppResourcesDisplay._OK, AppResources.Cancel, "").ContinueWith(r =>
                    {
                        var result = r.Result;
                        if (result.Ok)
                        {
                            if (String.IsNullOrWhiteSpace(result.Text))
                            {
                                Dependentor.UserDialogs.GlobalInstance.AlertAsync(AppResources.CannotSaveMissingJournalEntry, AppResources.Calendar, null);
                            }
                            else
                            {
                                confirmedAction.Invoke(result.Text);
                            }
                        }
                    });
                });
            }
            else
            {
                await confirmedAction.Invoke(null);
            }
        }

        /// <summary>
        /// Picks the follow-up after the schedule write. A failed write gets a toast. A new event
        /// marked done has its prepared eventInfo written. An existing series writes the
        /// occurrences whose status changed, and an existing single event writes a changed status.
        /// Anything else just completes the save.
        /// </summary>
        async Task srvc_InsertEventScheduleCompleted(Task task)
        {
            if (task.Status == TaskStatus.RanToCompletion)
            {
                if (ExistingEvent.ID == Guid.Empty)
                {
                    uiThreadRunner(() =>
                    {
                        Dependentor.UserDialogs.GlobalInstance.HideLoading();
                    });

                    if (EventDoneStatus)
                    {
                        await ConfirmWithComment(new List<JournalEntryRequiredParams>()
                        {
                            new JournalEntryRequiredParams()
                            {
                                // SaveEvent always stamps ConfirmedAt for a new event, so IsDone
                                // is true here, and CancelledAt is unset.
                                EventTime = eventInfo.EventTimeDB.Date,
                                IsDone = eventInfo.ConfirmedAt.HasValue,
                                IsCancelled = eventInfo.CancelledAt.HasValue
                            }
                        }, comment =>
                        {
                            eventInfo.JournalEntryRequiredOnDone = ExistingEvent.JournalEntryRequiredOnDone;
                            eventInfo.CalendarJournalEntry = new CalendarJournalBaseContract()
                            {
                                Entry = comment,
                                EntryType = CalendarJournalEntryTypes.EventDone
                            };

                            return dbService.SetEventInfo(eventInfo)
                                .ContinueWith(innerTask =>
                                {
                                    Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                                    {
                                        HandleEventInfoPutResponse(innerTask, AppResources.EventSaved);
                                    });
                                });
                        });
                    }
                    else
                    {
                        EventSaveCompleted(task, AppResources.EventSaved);
                    }
                }
                else
                {
                    uiThreadRunner(() =>
                    {
                        Dependentor.UserDialogs.GlobalInstance.HideLoading();
                    });

                    if (dbModel.IntervalType != IntervalTypes.Single)
                    {
                        if (SeriesStatus != null)
                        {
                            var now = DateTime.Now;
                            // An occurrence counts as changed when its selection differs from the
                            // stored stamp. For example, done selected while ConfirmedAt is null
                            // is a change.
                            var changed = SeriesStatus.Where(evi => (evi.DoneSelected != evi.EventInfo.ConfirmedAt.HasValue || evi.CancelledSelected != evi.EventInfo.CancelledAt.HasValue)).ToList();
                            if (changed.Any())
                            {
                                await ConfirmWithComment(changed.Select(ei => new JournalEntryRequiredParams()
                                {
                                    EventTime = ei.EventInfo.EventTimeDB.Date,
                                    IsDone = ei.DoneSelected,
                                    IsCancelled = ei.CancelledSelected
                                }), comment =>
                                {
                                    var addTasks = new List<EventInfoTaskModel>();
                                    foreach (var evi in changed)
                                    {
                                        // All changed occurrences share one time taken before the
                                        // prompt, cut to the minute: 14:37:52 becomes 14:37:00,
                                        // with Unspecified kind.
                                        evi.EventInfo.ConfirmedAt = evi.DoneSelected ? new DateTime(new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0).Ticks, DateTimeKind.Unspecified) : (DateTime?)null;
                                        evi.EventInfo.CancelledAt = evi.CancelledSelected ? new DateTime(new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0).Ticks, DateTimeKind.Unspecified) : (DateTime?)null;
                                        evi.EventInfo.JournalEntryRequiredOnDone = ExistingEvent.JournalEntryRequiredOnDone;
                                        evi.EventInfo.CalendarJournalEntry = new CalendarJournalBaseContract()
                                        {
                                            Entry = comment,
                                            EntryType = eventInfoHelper.GetCalendarJournalEntryTypeForEventStatusChange(evi.DoneSelected, evi.CancelledSelected)
                                        };
                                        if (evi.DoneSelected)
                                        {
                                            // Only tasks of occurrences now marked done are sent
                                            // with the batch.
                                            addTasks.AddRange(tasks.Where(t => t.EventInfoId == evi.EventInfo.EventInfoId).ToList());
                                        }
                                    }
                                    var result = dbService.SetEventInfos(changed.Select(x => x.EventInfo), addTasks)
                                        .ContinueWith(innerTask =>
                                        {
                                            Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                                            {
                                                HandleEventInfoPutResponse(innerTask, AppResources.EventChanged);
                                            });
                                        });
                                    return result;
                                });
                            }
                            else
                            {
                                EventSaveCompleted(task, AppResources.EventSaved);
                            }
                        }
                        else
                        {
                            EventSaveCompleted(task, AppResources.EventSaved);
                        }
                    }
                    else
                    {
                        // A change is written only when eventInfo is loaded and a stored stamp
                        // differs from the screen's flag.
                        if (eventInfo != null && (eventInfo.ConfirmedAt.HasValue != EventDoneStatus || eventInfo.CancelledAt.HasValue != EventCancelledStatus))
                        {
                            await ConfirmWithComment(new List<JournalEntryRequiredParams>()
                            {
                                new JournalEntryRequiredParams()
                                {
                                    EventTime = eventInfo.EventTimeDB.Date,
                                    IsDone = EventDoneStatus,
                                    IsCancelled = EventCancelledStatus
                                }
                            }, comment =>
                            {
                                var now = DateTime.Now;
                                eventInfo.ConfirmedAt = EventDoneStatus ? new DateTime(new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0).Ticks, DateTimeKind.Unspecified) : (DateTime?)null;
                                eventInfo.CancelledAt = EventCancelledStatus ? new DateTime(new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0).Ticks, DateTimeKind.Unspecified) : (DateTime?)null;
                                eventInfo.JournalEntryRequiredOnDone = ExistingEvent.JournalEntryRequiredOnDone;
                                eventInfo.CalendarJournalEntry = new CalendarJournalBaseContract()
                                {
                                    Entry = comment,
                                    EntryType = eventInfoHelper.GetCalendarJournalEntryTypeForEventStatusChange(EventDoneStatus, EventCancelledStatus)
                                };
                                // Tasks go along only when marking done and some were loaded.
                                return dbService.SetEventInfo(eventInfo, (EventDoneStatus && tasks != null && tasks.Any()) ? tasks : null)
                                    .ContinueWith(innerTask =>
                                    {
                                        Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                                        {
                                            HandleEventInfoPutResponse(innerTask, AppResources.EventChanged);
                                        });
                                    });
                            });
                        }
                        else
                        {
                            EventSaveCompleted(task, AppResources.EventSaved);
                        }
                    }
                }
            }
            else
            {
                DisplayEventSaveFailed();
            }
        }

        /// <summary>
        /// The missing-journal rejection is recognised by its message text. It shows that text and
        /// goes back to the list, while other faults show the generic save failure.
        /// </summary>
        void HandleEventInfoPutResponse(Task task, string successMessage)
        {
            if (task.Exception?.InnerExceptions?.Any(x => x.Message == AppResources.CannotSaveMissingJournalEntry) == true)
            {
                DisplayErrorToast(AppResources.CannotSaveMissingJournalEntry);
                BackToEventsList();
            }
            else if (task.Status == TaskStatus.RanToCompletion)
            {
                EventSaveCompleted(task, successMessage);

            }
            else
            {
                DisplayEventSaveFailed();
            }
        }

        void DisplayEventSaveFailed()
        {
            DisplayErrorToast(AppResources.FailedSaveEvent);
        }

        /// <summary>
        /// Also hides the loading indicator, so every failure path clears the spinner.
        /// </summary>
        void DisplayErrorToast(string message)
        {
            uiThreadRunner(() =>
            {
                Dependentor.UserDialogs.GlobalInstance.HideLoading();
                Dependentor.UserDialogs.GlobalInstance.ErrorToast(message, 3000);
            });
        }

        /// <summary>
        /// Only a completed lookup changes the flag, so a failure keeps the previous value.
        /// </summary>
        void GetDeletePermissionCompleted(Task<bool> task)
        {
            if (task.Status == TaskStatus.RanToCompletion)
            {
                Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                {
                    HasDeletePermission = task.Result;
                });
            }
        }

        void DeleteEventCompleted(Task task, string message)
        {
            // The toast and the hiding of the loading indicator run on the calling thread.
            // Re-enabling the buttons and raising EventDeleted happen on the UI thread, and the
            // event is raised only after a completed task.
            Dependentor.UserDialogs.GlobalInstance.HideLoading();
            Dependentor.UserDialogs.GlobalInstance.SuccessToast(message, 3000);

            uiThreadRunner(() =>
            {
                ButtonsEnabled = true;
                DeleteEnabled = true;

                if (task.Status == TaskStatus.RanToCompletion)
                {
                    EventDeleted?.Invoke(this, EventArgs.Empty);
                }
            });
        }

        /// <summary>
        /// Takes the recurrence end day, adds a day when the event runs past midnight, and ends it
        /// at 23:59. An end of day D with a 22:00 to 02:00 event gives D+1 23:59. A recurring event
        /// with no end date gives null.
        /// </summary>
        DateTime? CalculateScheduleEndDate()
        {
            var result = eventRecurrenceVM.ValidTo;

            if (StartTime > EndTime)
                result = result.AddDays(1);

            result = new DateTime(result.Year, result.Month, result.Day, 23, 59, 0, DateTimeKind.Unspecified);
            if (eventRecurrenceVM.RecurrenceType != IntervalTypes.Single && eventRecurrenceVM.NoEndDate)
            {
                return null;
            }

            return result;
        }

        /// <summary>
        /// Only an edit of one occurrence is checked. The alert is shown without waiting, and true
        /// tells SaveEvent to stop before anything is written.
        /// </summary>
        private bool CheckOutOfSeriesError(bool singleOccorrenceInSeries)
        {
            if (singleOccorrenceInSeries)
            {
                if (dbModel.SeriesValidTo.HasValue && OccurrenceDate.Date > dbModel.SeriesValidTo.Value.Date)
                {
                    Dependentor.UserDialogs.GlobalInstance.AlertAsync(string.Format(AppResources.YouAreChangingEventOutsideTheSeries,
                        AppResources.SeriesEndDate, dbModel.SeriesValidTo.Value.ToString("d")), AppResources.EditEventSeries,
                        AppResourcesDisplay._OK).ContinueWith(t =>
                        {
                        });
                    return true;
                }
                else if (OccurrenceDate.Date < dbModel.SeriesStart.Date)
                {
                    Dependentor.UserDialogs.GlobalInstance.AlertAsync(string.Format(AppResources.YouAreChangingEventOutsideTheSeries,
                        AppResources.SeriesStartDate, dbModel.SeriesStart.ToString("d")), AppResources.EditEventSeries,
                        AppResourcesDisplay._OK).ContinueWith(t =>
                        {
                        });
                    return true;
                }
            }
            return false;
        }

        private void SaveEvent(bool fromDate, bool includeFuture, bool singleOccorrenceInSeries = false, bool saveToday = false)
        {
            // Stops before the loading indicator appears, so an out-of-series edit leaves no
            // spinner.
            if (CheckOutOfSeriesError(singleOccorrenceInSeries))
                return;

            Dependentor.UserDialogs.GlobalInstance.ShowLoading(AppResourcesDisplay.Saving);
            try
            {
                var eventGuid = ExistingEvent.ID == Guid.Empty ? Guid.NewGuid() : ExistingEvent.ID;
                AssignCarer();
                var fillWholeSeries = AllowModifyWholeSeries();
                // Without whole-series rights the occurrence keeps its original day. A date moved
                // from D to D+2 is then saved on D.
                var allowedNewOccurrenceDate = !fillWholeSeries ? originalOccurrenceDate.Date : OccurrenceDate.Date;
                AssignStartEndDate(allowedNewOccurrenceDate);
                // Runs after the start and end dates are set and before the ID is stored, because
                // each share row is given eventGuid directly.
                AssignProfileEventSchedules(eventGuid);

                dbModel.Title = EventTitle;
                dbModel.Description = EventDescription;
                if (TagList != null)
                {
                    dbModel.Tags = TagList.Where(ec => ec.Selected).Select(t => t.Id).ToList();
                }
                // FirstOccurrence keeps its day and takes StartTime as its time.
                dbModel.FirstOccurrence = dbModel.FirstOccurrence.Date.Add(StartTime);
                dbModel.SeriesValidTo = CalculateScheduleEndDate();

                // With no end date, a recurring event clears ValidTo only when new. New or single
                // events take SeriesValidTo. An existing recurring event keeps its stored ValidTo,
                // which the delete options trim.
                if (eventRecurrenceVM.NoEndDate && eventRecurrenceVM.RecurrenceType != IntervalTypes.Single)
                {
                    if (ExistingEvent == null || ExistingEvent.ID == Guid.Empty)
                    {
                        dbModel.ValidTo = null;
                    }
                }
                else if (ExistingEvent == null || ExistingEvent.ID == Guid.Empty || eventRecurrenceVM.RecurrenceType == IntervalTypes.Single)
                {
                    dbModel.ValidTo = dbModel.SeriesValidTo;
                }

                dbModel.IntervalType = eventRecurrenceVM.RecurrenceType;
                // The repeat picker is zero-based: index 0 means every 1, and index 2 means every
                // 3.
                dbModel.Interval = eventRecurrenceVM.RecurrenceType.Equals(IntervalTypes.Single) ? (int?)null : eventRecurrenceVM.RepEveryIndex + 1;

                // Week-of-month mode and its number are kept only for monthly or yearly
                // recurrence.
                dbModel.WeekOfMonthMode = eventRecurrenceVM.RecWeekOfMonthMode && ((eventRecurrenceVM.RecurrenceType.Equals(IntervalTypes.Monthly) || eventRecurrenceVM.RecurrenceType.Equals(IntervalTypes.Yearly)));
                dbModel.WeekOfMonthNumber = (eventRecurrenceVM.RecWeekOfMonthMode && ((eventRecurrenceVM.RecurrenceType == IntervalTypes.Monthly) ||
                                         (eventRecurrenceVM.RecurrenceType == IntervalTypes.Yearly)))
                                         ? (WeekOfMonth?)eventRecurrenceVM.RepEveryMonth : null;

                // The raw weekday bits are always stored; the typed WeekDays value is set only for
                // a weekday recurrence.
                dbModel.WeekDaysValue = (int)eventRecurrenceVM.WeekDays;
                dbModel.WeekDays = eventRecurrenceVM.RecurrenceType == IntervalTypes.WeekDays ? (WeekDaysInterval)eventRecurrenceVM.WeekDays : (WeekDaysInterval?)null;

                dbModel.Id = eventGuid;
                // A selected image with a non-empty ID wins, then _ImageID if non-empty, otherwise
                // no image.
                dbModel.EventImageId = (eventTypeImages != null && eventTypeImages.SelItem != null &&
                    eventTypeImages.SelItem.ID != Guid.Empty) ? eventTypeImages.SelItem.ID : (_ImageID != Guid.Empty ? (Guid?)_ImageID : null);
                dbModel.HideTime = HideEvTimeSwitchState;
                dbModel.HideOnCalendar = HideEventSwitchState;
                dbModel.DisableModification = DisableModificationSwitchState;
                dbModel.EventType = EventType;
                dbModel.ServiceEvent = ServiceEventSwitchState;
                dbModel.ActionValue = EventActionIndex;
                // Reminders are counted only for single events; a series stores 0.
                if ( eventRecurrenceVM.RecurrenceType == IntervalTypes.Single )
                {
                    dbModel.RemindersCount = ReminderVM.RemindersCount;
                }
                else
                {
                    dbModel.RemindersCount = 0;
                }
                if (SoundList != null)
                {
                    dbModel.EventSoundId = SoundList.FirstOrDefault(snd => snd.Selected)?.Id;
                }
                // A new event gets an eventInfo stamped now, which
                // srvc_InsertEventScheduleCompleted writes when the event was created as done.
                if (ExistingEvent.ID == Guid.Empty)
                {
                    var now = DateTime.Now;
                    eventInfo = new EventInfoModel()
                    {
                        Id = Guid.NewGuid(),
                        ConfirmedAt = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0).ToUnspecifiedUTC(),
                        EventTime = dbModel.FirstOccurrence.Date,
                        EventScheduleId = dbModel.Id,
                        ProfileId = Profile.Id,
                    };

                    new EventSchedules(dbService).InsertEventSchedule(dbModel)
                      .ContinueWith(async (t) => {
                          await srvc_InsertEventScheduleCompleted(t);
                      });
                }
                else
                {
                    // The first date names the stored occurrence being edited and the second is
                    // where it moves. fromDate, includeFuture and saveToday carry the chosen edit
                    // option.
                    new EventSchedules(dbService).UpdateEventScheduleOccurrence(dbModel, (fillWholeSeries || originalOccurrenceDate == allowedNewOccurrenceDate) ?
                            originalOccurrenceDate : allowedNewOccurrenceDate, allowedNewOccurrenceDate, fromDate, includeFuture, saveToday)
                        .ContinueWith(async (t) => { 
                            await srvc_InsertEventScheduleCompleted(t); 
                        });
                }
            }
            catch (Exception)
            {
                Dependentor.UserDialogs.GlobalInstance.HideLoading();
                throw;
            }
        }

        void AssignProfileEventSchedules(Guid eventGuid)
        {
            // Only profile events get share rows. Selected profiles with a real ID are used, so
            // empty-ID entries counted by IsShared are left out. With no list loaded, the event
            // belongs to this profile alone.
            if (dbModel.ProfileEvent)
            {
                dbModel.ProfileEventSchedules = sharedProfiles != null && sharedProfiles.Profiles != null ?
                     sharedProfiles.Profiles.Where(el => el.ProfSelected && el.ProfID != Guid.Empty).
                         Select(el => new ProfileEventScheduleModel() { ProfileId = el.ProfID, EventScheduleId = eventGuid }).ToList() :
                     new List<ProfileEventScheduleModel>() { new ProfileEventScheduleModel() { ProfileId = Profile.Id, EventScheduleId = eventGuid } };
            }
        }

        /// <summary>
        /// The end day is never earlier than the start day. A start of D 09:00 with an EndDate of
        /// D-1 leaves on day D at EndTime.
        /// </summary>
        private void AssignStartEndDate(DateTime allowedNewOccurrenceDate)
        {
            DateTime startDate, endDate;

            startDate = allowedNewOccurrenceDate.Date.Add(StartTime).ToUnspecifiedUTC();
            endDate = EndDate.ToUnspecifiedUTC();

            dbModel.SeriesStart = startDate;

            dbModel.LeaveTime = ((endDate < startDate ? startDate : endDate)).Date.Add(EndTime);
            dbModel.FullDay = FullDay;
        }

        /// <summary>
        /// Runs only for a writable model with a loaded list. A position row's Id goes to
        /// CarerPositionId and a person's Id to CarerId; both are null when assistance is off.
        /// </summary>
        private void AssignCarer()
        {
            if (CarerList != null && !dbModel.Readonly)
            {
                var carer = CarerList.FirstOrDefault(c => c.UserSelected);
                dbModel.AssistanceNeeded = AssistanceSwitchState;
                dbModel.CarerId = dbModel.AssistanceNeeded ? (carer.IsCarerPosition ? null : carer.Id) : null;
                dbModel.CarerPositionId = dbModel.AssistanceNeeded ? (carer.IsCarerPosition ? carer.Id : null) : null;
            }
        }

        /// <summary>
        /// A series asks which part to delete, using the same option codes as saving; a single
        /// event only asks for confirmation. Both hide the loading indicator before an error is
        /// rethrown.
        /// </summary>
        private async Task DeleteEvent()
        {
            try
            {
                if (dbModel != null && dbModel.IntervalType != IntervalTypes.Single)
                {
                    var select = await Dependentor.UserDialogs.GlobalInstance.ActionSheetAsync(AppResources.DeleteEventSeries, editOptions.Last().Item1, null, null, editOptions.Take(editOptions.Count - 1).Select(op => op.Item1).ToArray());

                    // An organisation user deleting an organisation event that profiles use must
                    // confirm, unless Cancel was chosen.
                    if (select != editOptions.Last().Item1 && !dbModel.ProfileEvent && dbService.OrganizationUser)
                    {
                        var hasProfileEvents = await dbService.HasProfileEvents(null, false, dbModel.Id);

                        if (hasProfileEvents)
                        {
                            var deleteAgreed = await Dependentor.UserDialogs.GlobalInstance.ConfirmAsync(AppResources.PleaseNoteThisEventIsAssignedToProfiles, AppResources.DeleteEvent, AppResourcesDisplay._OK, AppResources.Cancel);
                            if (!deleteAgreed)
                                return;
                        }                           
                    }

                    Dependentor.UserDialogs.GlobalInstance.ShowLoading(AppResourcesDisplay.Saving);
                    ButtonsEnabled = false;
                    DeleteEnabled = false;
                    var option = editOptions.First(op => op.Item1 == select).Item2;

                    switch (option)
                    {
                        case 0:
                            {
                                // Option 0 keeps the series and adds this occurrence's day as an
                                // exception.
                                dbModel.Exceptions.Add(ExistingEvent.ValidFrom.ToUnspecifiedUTC().Date);
                                var delRes = dbService.UpdateEventSchedule(dbModel);
                                await delRes;
                                // An update goes through the save completion handler, which ends
                                // with the saved toast and OnSave rather than EventDeleted.
                                await srvc_InsertEventScheduleCompleted(delRes);
                            }

                            break;
                        case 1:

                        case 3:
                            // Options 1 and 3 end the series one minute before the cut day. The
                            // cut day is this occurrence's day, or today when whole-series rights
                            // are missing and the occurrence is past or option 3 was chosen. A cut
                            // day D gives a ValidTo of D-1 23:59 and drops exceptions after D-1.
                            var allowedNewOccurrenceDate = ExistingEvent.ValidFrom.ToUnspecifiedUTC().Date;
                            if (!AllowModifyWholeSeries() && (ExistingEvent.ValidFrom.ToUnspecifiedUTC().Date < DateTime.Today || option == 3))
                                allowedNewOccurrenceDate = DateTime.Today;

                            dbModel.ValidTo = ((allowedNewOccurrenceDate.Date).AddMinutes(-1)).ToUnspecifiedUTC();
                            dbModel.Exceptions.RemoveAll(ex => ex.Date > dbModel.ValidTo.Value.Date);
                            {
                                var delRes = dbService.UpdateEventSchedule(dbModel);
                                await delRes;
                                await srvc_InsertEventScheduleCompleted(delRes);
                            }
                            Dependentor.UserDialogs.GlobalInstance.HideLoading();

                            break;
                        case 2:
                            // Option 2 removes the whole schedule.
                            var res = dbService.DeleteEventSchedule(ExistingEvent.ID);
                            await res;
                            DeleteEventCompleted(res, AppResources.EventDeleted);
                            break;

                        // Cancel, or any unmatched code, undoes the busy state set above.
                        default:
                            Dependentor.UserDialogs.GlobalInstance.HideLoading();
                            ButtonsEnabled = true;
                            DeleteEnabled = true;
                            break;
                    }
                }
                else
                {
                    var warningText = AppResources.SureDeleteEvent;
                    // For an organisation event used by profiles, the plain question is replaced
                    // with that warning.
                    if (!dbModel.ProfileEvent && dbService.OrganizationUser)
                    {
                        var hasProfileEvents = await dbService.HasProfileEvents(null, false, dbModel.Id);

                        if (hasProfileEvents)
                        {
                            warningText = AppResources.PleaseNoteThisEventIsAssignedToProfiles;
                        }
                    }

                    var res = await Dependentor.UserDialogs.GlobalInstance.ConfirmAsync(warningText, AppResources.DeleteEvent, AppResourcesDisplay._OK, AppResources.Cancel);
                    if (res)
                    {
                        Dependentor.UserDialogs.GlobalInstance.ShowLoading(AppResourcesDisplay.Saving);
                        ButtonsEnabled = false;
                        DeleteEnabled = false;

                        var delRes = dbService.DeleteEventSchedule(ExistingEvent.ID);
                        await delRes;
                        DeleteEventCompleted(delRes, AppResources.EventDeleted);
                    }
                }
            }
            catch (Exception)
            {
                Dependentor.UserDialogs.GlobalInstance.HideLoading();
                throw;
            }
        }

        private void ShowRecurrencePage()
        {
            if (this.ShowEventRecurrenceOptScreen != null)
            {
                // The series base is SeriesStart when a master schedule exists, else
                // FirstOccurrence. If it is the original occurrence day, the possibly moved
                // OccurrenceDate is shown instead, so a date moved to D+1 opens the recurrence
                // screen at D+1.
                var baseDate = (dbModel.EventScheduleMasterId.HasValue ? dbModel.SeriesStart : dbModel.FirstOccurrence).Date;
                eventRecurrenceVM.StartDate = baseDate == originalOccurrenceDate.Date ? OccurrenceDate.Date : baseDate;
                eventRecurrenceVM.RefreshModel();
                isGoingBack = false;

                this.ShowEventRecurrenceOptScreen(this, new ShowEventRecurrenceOptScreenEventArgs() { EventRecccurenceModel = eventRecurrenceVM });
            }
        }

        private void ShareEvent()
        {
            if (!HasModifyPermission || IsDisabled)
                return;

            // An event with an info card cannot be shared; an info dialog is shown instead of the
            // share screen.
            if (HasInfoCard)
            {
                ShowInfoDialog?.Invoke(this, new ShowInfoDialogEventArgs()
                {
                    Title = AppResources.ShareEvent,
                    Message = AppResources.ShareEventWithInfoCard,
                    OkBtnText = AppResourcesDisplay._OK
                });
            }
            else
            {
                if (sharedProfiles == null)
                {
                    sharedProfiles = new ProfileSharedListVM(Profile.Id, ProfileAccessModules.Calendar, dbService);
                }
                // A new event has not loaded the profiles it can be shared with yet.
                if (sharedProfiles.Profiles == null)
                    GetProfilesAsync().ContinueWith(GetProfilesCompleted);

                ShowShareWithScreen?.Invoke(this, new ShowShareWithScreenEventArgs() { SharedProfModel = sharedProfiles });
            }
        }

        /// <summary>
        /// Created here when the ExistingEvent setter has not made one yet.
        /// </summary>
        private void ShowImageList()
        {
            if (eventTypeImages == null)
            {
                eventTypeImages = new EventImageListVM(uiThreadRunner, dbService);
            }
            this.ShowEventImageListScreen(this, new ShowEventImageListScreenEventArgs { EventImagesModel = eventTypeImages });
        }

        private void EventImageListLoaded(object sender, EventArgs args)
        {
            // Unsubscribes at once, so only the first load sets the image. The stored image ID is
            // matched, and when nothing matches the image falls back to a bundled picture chosen
            // by event type.
            eventTypeImages.EventImagesLoaded -= EventImageListLoaded;
            var imageVM = eventTypeImages.EventImages.FirstOrDefault(i => i.ID == (dbModel?.EventImageId ?? Guid.Empty));
            var resName = EventType == EventTypes.Call ? Constants.DefaultCallEventImage : Constants.DefaultGeneralEventImage;

            ImageSrc = (imageVM == null || imageVM.ID == Guid.Empty) ? (Dependentor.ImageUtility.GlobalInstance.ImageSourceFromResourceFile(resName)) : imageVM.ImageData;
        }

        private void EventSaveCompleted(Task task, string message)
        {
            // Every caller reaches this only after a successful write, so the task's status is not
            // checked.
            uiThreadRunner(() =>
            {
                Dependentor.UserDialogs.GlobalInstance.HideLoading();
                Dependentor.UserDialogs.GlobalInstance.SuccessToast(message, 3000);
                OnSave();
            });
        }

        private void ShowEventReminderPage()
        {
            EventReminderSelected?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The confirm continuation runs off the UI thread, so the payment handler is raised on the
        /// main thread.
        /// </summary>
        void ShowNotPurchasedInfo()
        {
            Dependentor.UserDialogs.GlobalInstance.ConfirmAsync(AppResources.YouCanUpgradeYourSubscriptionToUseThis, AppResources.NotAvailableOnYourSubscription, AppResources.Upgrade, AppResources.Cancel).ContinueWith((t) =>
            {
                if (t.Result)
                {
                    Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                    {
                        GoToPaymentClicked?.Invoke(this, new EventArgs());
                    });
                }
            });
        }

    }

}
