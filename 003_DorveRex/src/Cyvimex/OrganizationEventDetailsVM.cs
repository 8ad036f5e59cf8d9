/*
 * A view model that shows one organization calendar event schedule with editing, deletion, status
 * and display options switched off. The constructor builds a fresh non-profile
 * EventScheduleSegment and its reminder, follow-up, recurrence and sharing helpers. It then either
 * loads the saved event through dbService, passing the result to GetEventDetailsCompleted, or sets
 * defaults for a new event. Sharing text and flags come from the selected entries in
 * sharedProfiles. Several loaders return empty results at once, and sounds and event info are
 * filled partly through side effects on fields.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyvimex.Core;
using DorveRex.Core;
using DorveRex.Core.LocalModel;

#endregion

namespace Cyvimex
{
    public class OrganizationEventDetailsVM : EventDetailsVMBase<IDBUserService>, IModelRefresher
    {
        #region Constructors

        public OrganizationEventDetailsVM(Action<Action> uiThreadRunner,
                                          EventVM existingEvent,
                                          DateTime initialDate,
                                          IDBUserService dbService,
                                          IViewLoader viewLoader)
            : base(dbService, uiThreadRunner, viewLoader)
        {
            eventRecurrenceVM = new RecurrenceVM(false);
            sharedProfiles = new ProfileSharedListVM(null,
                                                     JaltaLin.Contracts.ProfileAccessModules.Calendar,
                                                     dbService);
            dbModel = new EventScheduleSegment
            {
                ProfileEvent = false,
                IsOrganizationEvent = IsOrganizationUser
            };
            ReminderVM = new ReminderVM();
            FollowUpVM = new EventFollowUpVM(dbModel);
            // Keeps only the calendar day and marks it Unspecified, so an input of 14:30 on some
            // day becomes midnight of that day with no time-zone kind.
            OccurrenceDate = new DateTime(initialDate.Date.Ticks, DateTimeKind.Unspecified);
            dbModel.FirstOccurrence = OccurrenceDate.Date.Add(StartTime);
            // Remembers the day the view model was opened with, before any later change to
            // OccurrenceDate.
            originalOccurrenceDate = OccurrenceDate;
            // A null existingEvent passes the setter safely, because the backing field starts null
            // and the reference check skips the ID read.
            ExistingEvent = existingEvent;
            SetEditOptions();
            // Runs after the setter, so InitProperties decides the final PageTitle.
            InitProperties();

            // Details are fetched only for an event with a real ID; anything else is treated as a
            // new event.
            if (existingEvent != null && existingEvent.ID != Guid.Empty)
            {
                // Load event details
                dbService.GetOrganizationEventScheduleDetailsAsync(ExistingEvent.ID)
                    .ContinueWith(GetEventDetailsCompleted)
                    .ContinueWith(t =>
                    {
                        // This checks the task returned by GetEventDetailsCompleted, so the toast
                        // appears when that handler throws or is cancelled, including when it
                        // reads a failed fetch.
                        if (t.Status != TaskStatus.RanToCompletion)
                        {
                            Dependentor.UserDialogs.GlobalInstance.ErrorToast(AppResources.Failed, 3000);
                        }
                    })
                    .ConfigureAwait(false);
            }
            else
            {
                // With no existing event, the type falls back to General.
                EventType = ExistingEvent?.EventType ?? JaltaLin.Contracts.EventTypes.General;
                GetInfoCardList();
            }

            // Clears the flag so the setup above does not count as a user edit.
            Modified = false;
        }

        #endregion

        #region Attributes

        private EventVM _ExistingEvent;

        #endregion

        #region Properties

        public override EventVM ExistingEvent
        {
            get { return _ExistingEvent; }
            set
            {
                // Only a different instance is stored, and only one with a non-empty ID switches
                // the title to EventDetails.
                if (!ReferenceEquals(_ExistingEvent, value))
                {
                    _ExistingEvent = value;
                    if (_ExistingEvent.ID != Guid.Empty)
                    {
                        PageTitle = AppResources.EventDetails;
                        NotifyPropertyChanged("PageTitle", false);
                    }
                }
            }
        }

        #endregion

        public override void InitProperties()
        {
            base.InitProperties();
            ReminderTypeLabel = ReminderVM.GenerateLabel();
            // An empty or missing ID means the page is for adding an event.
            PageTitle = ExistingEvent != null && ExistingEvent.ID != Guid.Empty ? AppResources.EventDetails : AppResources.AddNewEvent;
            SetDefaultWeekOfMonth();
            SetEventActions();
            SetEventTypes();
            // Reset again because the setup calls above may set Modified.
            Modified = false;
        }

        protected override void SetEventImage()
        {
            // Without an image ID, the current image selection is left as it is.
            if (dbModel.EventImageId.HasValue)
            {
                _ImageID = dbModel.EventImageId.Value;
                SetSelectedImage(dbModel.EventImageId.Value);
            }
        }
        protected override void SetSharedProfilesText()
        {
            // A null Profiles list yields an empty string instead of an exception.
            SharedProfilesText = string.Join(", ", sharedProfiles.Profiles != null ? sharedProfiles.Profiles.Where(p => p.ProfSelected).Select(p => p.ProfDisplayName) : Enumerable.Empty<string>());
            NotifyPropertyChanged("SharedProfilesText", false);
            NotifyPropertyChanged("IsShared", false);
            NotifyPropertyChanged("ShowEventsSharing", false);
        }

        protected override Task<System.IO.Stream> GetEventImageDataAsync(Guid id)
        {
            return dbService.GetEventImageDataAsync(id);
        }

        /// <summary>
        /// Organization events load no carers or carer positions, so both overrides do nothing.
        /// </summary>
        protected override void GetCarers() { }

        protected override void GetCarerPositions() { }

        protected override Task<IEnumerable<EventSoundModel>> GetEventSoundsAsync()
        {
            // A profile ID is used only when a sound is set, the model is a profile event and it
            // has at least one schedule; otherwise null is passed.
            Guid? profileIDToPull = dbModel.EventSoundId != null ? ((dbModel.ProfileEvent && dbModel.ProfileEventSchedules.Any()) ? (Guid?)dbModel.ProfileEventSchedules.First().ProfileId : null) : null;
            if (dbModel.EventSoundId != null)
            {
                // Not awaited: the label is set later, only if the returned list holds a sound
                // whose ID matches, and it raises its own notification.
                dbService.GetEventSoundsAsync(profileIDToPull).ContinueWith(result =>
                {
                    if (result.Status == TaskStatus.RanToCompletion && result.Result != null && result.Result.Any())
                    {
                        EventSoundLabel = (result.Result.Where(r => r.Id == dbModel.EventSoundId))?.FirstOrDefault()?.Name;
                        NotifyPropertyChanged("EventSoundLabel", false);
                    }
                });
                PlaySoundBtnVisible = dbModel.EventSoundId != null;
                EventSoundId = dbModel.EventSoundId;
            }
            // Raised at once, before the async lookup ends, so the view first shows whatever label
            // is already set.
            NotifyPropertyChanged("EventSoundLabel", false);
            NotifyPropertyChanged("PlaySoundBtnVisible", false);
            ((Command)PlaySoundCommand).CanActionInvalid();
            // Always returns an empty list; the sound data reaches the view only through the
            // properties set above.
            return Task.FromResult(new List<EventSoundModel>().AsEnumerable());
        }

        public override bool DeleteEnabled { get; set; } = false;
        public override bool ProfileEvent { get; set; } = false;
        public override bool IsDeleteButtonVisible => false;
        /// <summary>
        /// Also counts as shared when any entry has an empty profile ID, even if it is not
        /// selected.
        /// </summary>
        public override bool IsShared => sharedProfiles != null && sharedProfiles.Profiles != null && sharedProfiles.Profiles.Any(p => p.ProfSelected || p.ProfID == Guid.Empty);
        public override bool IsDisabled => true;
        public override bool StartDateEnabled => false;
        public override bool CanModify => false;
        public override bool ShowEventsSharing => IsShared;
        public override bool CanHaveInfoCards => true;
        public override bool HasEventsSharingNot => false;
        public override bool ShowEventDisplayOptions => false;
        public override bool HasEventDisplayOptionsNot => false;
        public override bool HasEventDisplayOptionsPurchased => false;
        public override bool ServiceEventOptionVisible => false;
        public override bool ShowEventsStatus => false;
        public override bool HasCarerChangesEventsStatusNot => false;
        public override bool CanEventBeMarkedAsDone => false;
        public override bool CanEventBeMarkedAsCancelled => false;
        public override bool HasInfoCardPurchased => true;
        public override bool ShowInfoCard => true;
        public override bool SingleRecurrenceProfileEvent => eventRecurrenceVM.RecurrenceType == JaltaLin.Contracts.IntervalTypes.Single;

        protected override Task<IEnumerable<TagModel>> GetTagsAsync()
        {
            return dbService.GetTagsAsync(null);
        }

        protected override Task<EventInfoModel> GetEventInfoAsync(Guid eventScheduleId, DateTime date)
        {
            // Stores a placeholder in the eventInfo field from the current model, with an empty
            // profile ID and the first occurrence's date; the returned task is a separate fetch by
            // the given ID and date.
            eventInfo = new EventInfoModel
            {
                ProfileId = Guid.Empty,
                EventScheduleId = dbModel.Id,
                EventTime = dbModel.FirstOccurrence.Date,
            };
            return dbService.GetOrganizationEventInfoAsync(eventScheduleId, date);
        }

        protected override Task<IEnumerable<EventInfoModel>> GetEventInfosAsync()
        {
            // No per-profile event infos exist for organization events, so an empty sequence is
            // returned.
            return Task.FromResult(Enumerable.Empty<EventInfoModel>());
        }

        #region IProfileModelLoader

        public override Task<IEnumerable<ProfileModel>> GetProfilesAsync()
        {
            return dbService.GetProfilesAsync();
        }

        #endregion

        #region IInfoCardLoader

        public override Task<IEnumerable<InfoCardModel>> GetInfoCardsAsync()
        {
            // Returns an empty sequence at once without a service call.
            return Task.FromResult(Enumerable.Empty<InfoCardModel>());
        }

        #endregion

        public override Task<int> GetNoOfSharedProfiles(EventScheduleSegment eventSchedule)
        {
            // Passes only the date part of the first occurrence along with the schedule ID.
            return dbService.GetNoOfSharedOrgProfiles(eventSchedule.Id, eventSchedule.FirstOccurrence.Date);
        }
    }
}
