/*
 * Holds list-row state for calendar events. EventVMList adds display text, grouping flags, command
 * slots and visibility switches to EventVM. OrganizationEventVMList adds location, tag and
 * per-profile status data, and folds those statuses into a single event status. The computed
 * members read Profiles, Tasks and the base grouping members each time they are read, so they
 * raise no change notification of their own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using JaltaLin;
using JaltaLin.Contracts;
using DorveRex.Core;
using DorveRex.Core.LocalModel;

namespace Cyvimex.Core
{
    public class EventVMList : EventVM
    {
        private bool _Disabled;
        public string AssignedProiles
        {
            get
            {
                // Names are sorted descending and each next name is put in front, so the joined
                // text reads ascending, e.g. "Carl", "Anna" gives "Anna, Carl". A profile list
                // with no non-blank names gives null.
                return Profiles?.Any() == true ? Profiles.Where(p => !string.IsNullOrWhiteSpace(p.Name)).OrderByDescending(c => c.Name).Select(c => c.Name).DefaultIfEmpty().Aggregate((current, next) => next + ", " + current) : null;
            }
        }
        
        public string AssignedProilesText
        {
            get
            {
                // The count prefix appears only for more than two profiles: three profiles give "3
                // " before the Residents label and the colon. A null Profiles leaves the prefix
                // empty, because concatenating null adds nothing.
                string countText = Profiles?.Count > 2 ? Profiles?.Count + " " : null;
                return countText + AppResources.Residents + ": ";
            }
        }

        public bool GroupingEventOpened
        {
            get
            {
                // With grouping allowed on a grouping event, exactly one of GroupingEventOpened
                // and GroupingEventClosed is true, chosen by ShowingGroup. Otherwise both are
                // false.
                return IsGroupingAllowed && GroupingEvent && ShowingGroup;
            }
        }

        public bool GroupingEventClosed
        {
            get
            {
                return IsGroupingAllowed && GroupingEvent && !ShowingGroup;
            }
        }

        public bool GroupedEvent { get; set; }
        public bool ShowingGroup { get; set; }
        public EventVMList Parent { get; set; }
        public bool Disabled 
        {
            get => _Disabled;
            // Unlike the auto-properties around it, Disabled raises a change notification, and
            // only when the value actually changes.
            set
            {
                if(value != _Disabled)
                {
                    _Disabled = value;
                    NotifyPropertyChanged(nameof(Disabled));
                }
            }
        }

        public Guid? InfoCardId { get; set; }
        public ICommand ToggleSubitems { get; set; }
        public Guid? AssistingCarerId { get; set; }
        public bool ProfileEvent { get; set; }
        public bool CalendarTypeIconVisible { get; set; }
        public string ExtendedTimeText { get; set; }
        public Guid? ImageId { get; set; }
        public object ImageSrc { get; set; }
        public ICommand DoneCommand { get; set; }
        public ICommand NotDoneCommand { get; set; }
        public bool InfoVisible { get; set; }
        public ICommand InfoCardCommand { get; set; }
        public string Description { get; set; }
        public bool EditBtnVisible { get; set; }
        public ICommand EditCommand { get; set; }
        public ICommand SignGuestbookCommand { get; set; }
        public bool SignBtnVisible { get; set; }
        public ICommand TasksCommand { get; set; }
        public ICommand CancelEventCommand { get; set; }
        public ICommand ActivateEventCommand { get; set; }
        public ICommand CloseCommand { get;  set; }
        public string AssignedCarers { get; set; }
        public bool SpecialAssistanceNeeded { get; set; }
        public bool AssistanceNeeded { get; set; }

        /// <summary>
        /// Counts tasks that are Done or Checked against all tasks. For example, 5 tasks with 2
        /// done and 1 checked fill the Completed_of_ text with 3 and 5, inside parentheses. The
        /// result is null when Tasks is null or empty.
        /// </summary>
        public string CompletedTasksInfo =>
            Tasks?.Any() == true ? "(" + string.Format(AppResources.Completed_of_, Tasks.Count(t => t.Done || (t.Checked)), Tasks.Count()) + ")" : null;

        public bool LocationVisible { get; set; }
    }

    public class OrganizationEventVMList : EventVMList
    {
        public string AssignedCarerstText
        {
            get => AppResources.Users + ": ";
        }

        /// <summary>
        /// Declared again here, so it hides the base AssistanceNeeded; code holding the object as
        /// EventVMList reads and writes the base property instead.
        /// </summary>
        public bool AssistanceNeeded { get; set; }
        public Guid? LocationId { get; set; }
        public IEnumerable<Guid> Tags { get; set; }
        public IEnumerable<ProfileEventStatusVM> ProfilesEventStatus { get; set; }
        public string LocationName { get; set; }

        public DateTime? ConfirmedByUserAt { get; set; }

        public DateTime? CancelledByUserAt { get; set; }

        public string SpecialAssistanceText { get; set; }

        public string SpecialAssistance { get; set; }

        /// <summary>
        /// Any profile that is neither confirmed nor cancelled makes the event Pending. Otherwise
        /// all-cancelled gives Cancelled, and a mix such as one confirmed and one cancelled gives
        /// Confirmed. An empty ProfilesEventStatus passes the All check and yields Cancelled.
        /// </summary>
        public EventStatuses GetEventStatusForMultipleProfiles()
        {
            if (ProfilesEventStatus.Any(p => !p.Confirmed && !p.Cancelled))
            {
                return EventStatuses.Pending;
            }

            return ProfilesEventStatus.All(p => p.Cancelled) ? EventStatuses.Cancelled : EventStatuses.Confirmed;
        }

        /// <summary>
        /// Same folding as the parameterless overload, but into done states. A still-pending
        /// profile gives NotDoneWithConfirmation only when the base ConfirmationRequested flag is
        /// set and overDue is true, else NotDone. Empty status data again yields Cancelled.
        /// </summary>
        public EventDoneStatus GetEventStatusForMultipleProfiles(bool overDue)
        {
            var confirmationRequested = ConfirmationRequested;
            if(ProfilesEventStatus.Any(p => !p.Confirmed && !p.Cancelled))
            {
                return confirmationRequested && overDue ? EventDoneStatus.NotDoneWithConfirmation : EventDoneStatus.NotDone;
            }
            return ProfilesEventStatus.All(p => p.Cancelled) ? EventDoneStatus.Cancelled : ProfilesEventStatus.Any(p => p.Confirmed) ? EventDoneStatus.Done : EventDoneStatus.NotDone;
            
        }
    }
}
