/*
 * Holds the display state of one event for a data-bound view and raises change notifications when
 * that state changes. The contract-level status arrives through SetDoneStatus, which stores it in
 * Done. Changing Done, ShowDoneMarkerAlways or ConfirmationRequested re-announces the computed
 * flags that depend on them. The Can* flags combine Done with Readonly and GroupingEvent to decide
 * which actions a view may offer.
 */
using DorveRex.Core;
using JaltaLin.Contracts;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using static JaltaLin.Contracts.EventContract;

namespace Cyvimex.Core
{
    public class EventVM : INotifyPropertyChanged
    {
        public Guid ID { get; set; }
        public string Title { get; set; }
        public string TimeText { get; set; }
        public Object CategoryColor { get; set; }
        
        private EventDoneStatus _Done;
        
        /// <summary>
        /// The computed flags below have no setters of their own, so this setter must announce each
        /// of them. A flag left out here would leave its bindings stale after a status change.
        /// </summary>
        public EventDoneStatus Done
        {
            get
            {
                return _Done;
            }
            set
            {
                if (_Done != value)
                {
                    _Done = value;
                    NotifyPropertyChanged("Done");
                    NotifyPropertyChanged("DoneMarkerVisible");
                    NotifyPropertyChanged(nameof(CanActivate));
                    NotifyPropertyChanged(nameof(CanCancel));
                    NotifyPropertyChanged(nameof(CanMarkAsDone));
                    NotifyPropertyChanged(nameof(CanMarkAsNotDone));
                    NotifyPropertyChanged(nameof(IsCancelled));
                }
            }
        }

        public bool IsCancelled => Done == EventDoneStatus.Cancelled;

        /// <summary>
        /// Readonly and GroupingEvent are plain auto-properties, so these flags are re-announced
        /// only when Done changes. Example: with Done set to Done and both switches false, only
        /// CanMarkAsNotDone is true.
        /// </summary>
        public bool CanActivate => !Readonly && !GroupingEvent && Done == EventDoneStatus.Cancelled;
        public bool CanCancel => !Readonly && !GroupingEvent && Done != EventDoneStatus.Cancelled && Done != EventDoneStatus.Done;
        public bool CanMarkAsDone => !Readonly && !GroupingEvent && Done != EventDoneStatus.Cancelled && Done != EventDoneStatus.Done;
        public bool CanMarkAsNotDone => !Readonly && !GroupingEvent && Done == EventDoneStatus.Done;

        private bool _ShowDoneMarkerAlways = false;
        public bool ShowDoneMarkerAlways
        {
            get
            {
                return _ShowDoneMarkerAlways;
            }
            set
            {
                if (_ShowDoneMarkerAlways != value)
                {
                    _ShowDoneMarkerAlways = value;
                    NotifyPropertyChanged("ShowDoneMarkerAlways");
                    NotifyPropertyChanged("DoneMarkerVisible");
                }
            }
        }

        private bool _ConfirmationRequested;
        /// <summary>
        /// SetDoneStatus reads this value only when it runs, so setting it does not change Done
        /// until the next SetDoneStatus call.
        /// </summary>
        public bool ConfirmationRequested
        {
            get
            {
                return _ConfirmationRequested;
            }
            set
            {
                if (_ConfirmationRequested != value)
                {
                    _ConfirmationRequested = value;
                    NotifyPropertyChanged("DoneMarkerVisible");
                    NotifyPropertyChanged("ConfirmationRequested");
                }
            }
        }

        /// <summary>
        /// True for Done, NotDoneWithConfirmation and Cancelled, and false for NotDone and Future.
        /// </summary>
        public bool DoneMarkerVisible => (Done == EventDoneStatus.Done || Done == EventDoneStatus.NotDoneWithConfirmation || Done == EventDoneStatus.Cancelled);
        public DateTime ValidFrom { get; set; }
        public DateTime? LeaveTime { get; set; }
        public bool GroupingEvent { get; set; }
        public bool IsGroupingAllowed { get; set; }
        public bool Readonly { get; set; }
        public SingleProfile ForProfile { get; internal set; }

        /// <summary>
        /// With no subscribers the null-conditional call does nothing.
        /// </summary>
        public void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Done and Cancelled map directly. NotDone and any other value are resolved by time first
        /// and then by confirmation.
        /// </summary>
        public void SetDoneStatus(EventStatuses status)
        {
            switch (status)
            {
                case EventStatuses.Done:
                    Done = EventDoneStatus.Done;
                    break;
                case EventStatuses.Cancelled:
                    Done = EventDoneStatus.Cancelled;
                    break;

                case EventStatuses.NotDone:
                default:
                    // This compares against local time. If ValidFrom is tomorrow, the result is
                    // Future even when ConfirmationRequested is true.
                    if (ValidFrom > DateTime.Now)
                        Done = EventDoneStatus.Future;
                    else if (ConfirmationRequested)
                        Done = EventDoneStatus.NotDoneWithConfirmation;
                    else
                        Done = EventDoneStatus.NotDone;
                    break;
            }
        }

        public bool Special { get; set; }
        public IEnumerable<EventInfoTaskContract> Tasks { get; set; }
        public bool TasksVisible { get; set; }
        public List<ProfileAssignment> Profiles { get; set; }
        public string Remarks { get; set; }
        public bool JournalEntryRequiredOnDone { get; set; }
        public bool OrganizationEvent { get; set; }
        public EventTypes EventType { get; set; }
    }
}
