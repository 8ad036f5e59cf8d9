using System.ComponentModel;
using System.Runtime.CompilerServices;
using System;
using Cyvimex;
using DorveRex.Core.LocalModel;
using JaltaLin.Contracts;

namespace DorveRex.Core.ViewModels.HelperModels
{
    /// <summary>
    /// Display wrapper around an EventInfoModel. Only the two selection flags raise change
    /// notifications; other properties must be set before the view binds them.
    /// </summary>
    public class EventInfoVM : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Event model
        /// </summary>
        public EventInfoModel EventInfo { get; set; }
        /// <summary>
        /// Schedule date
        /// </summary>
        public String Date { get; set; }
        /// <summary>
        /// Wheter event is done or cancelled
        /// </summary>
        public Boolean DoneOrCancelled { get; set; }
        /// <summary>
        /// User can change status to done
        /// </summary>
        public Boolean CanEventBeMarkedAsDone { get; set; }
        /// <summary>
        /// User can change status to cancelled
        /// </summary>
        public Boolean CanEventBeMarkedAsCancelled { get; set; }
        /// <summary>
        /// Wheter Done field selected by user
        /// </summary>
        private Boolean _DoneSelected;
        /// <summary>
        /// Done selected
        /// </summary>
        public Boolean DoneSelected
        {
            get
            {
                return _DoneSelected;
            }
            set
            {
                // Notifies only on a real change, so two-way bindings writing back the same value
                // do not cause repeated notifications.
                if (_DoneSelected != value)
                {
                    _DoneSelected = value;
                    NotifyPropertyChanged(nameof(DoneSelected));
                }
            }
        }
        /// <summary>
        /// Wheter Cancelled field selected by user
        /// </summary>
        private Boolean _CancelledSelected;

        /// <summary>
        /// Cancelled selected
        /// </summary>
        public Boolean CancelledSelected
        {
            get
            {
                return _CancelledSelected;
            }
            set
            {
                if (_CancelledSelected != value)
                {
                    _CancelledSelected = value;
                    NotifyPropertyChanged(nameof(CancelledSelected));
                }
            }
        }
        /// <summary>
        /// Wheter selection boxes should be visible
        /// </summary>
        public Boolean SelectionVisible { get; set; }
        /// <summary>
        /// Wheter field should be disabled - used for front end
        /// </summary>
        public bool IsDisabled { get; set; }
        /// <summary>
        /// Status changed by - name and date formatted
        /// </summary>
        public String StatusChangedBy
        {
            get
            {
                // Confirmation takes precedence. When ConfirmedAt is set, any cancellation is not
                // shown. A missing name switches to the "on" text with the date only, and "D"
                // gives the current culture's long date. The result is null when EventInfo is null
                // or neither date is set.
                return EventInfo?.ConfirmedAt != null ? (String.IsNullOrEmpty(EventInfo.ConfirmedBy) ? String.Format(AppResources.StatusConfirmedOn, EventInfo.ConfirmedAt?.ToString("D")) : String.Format(AppResources.StatusConfirmedBy, EventInfo.ConfirmedBy, EventInfo.ConfirmedAt?.ToString("D"))) : EventInfo?.CancelledAt != null ? (String.IsNullOrEmpty(EventInfo.CancelledBy) ? String.Format(AppResources.EventCancelledOn, EventInfo.CancelledAt?.ToString("D")) : String.Format(AppResources.EventCancelledBy, EventInfo.CancelledBy, EventInfo.CancelledAt?.ToString("D"))) : null;
            }
        }
        /// <summary>
        /// Cancelled by - name and date formatted
        /// </summary>
        public String? EventCancelledBy
        {
            get
            {
                // This is the cancellation part of StatusChangedBy, but it ignores confirmation.
                // It is null unless CancelledAt is set.
                return EventInfo?.CancelledAt != null ? (String.IsNullOrEmpty(EventInfo.CancelledBy) ? String.Format(AppResources.EventCancelledOn, EventInfo.CancelledAt?.ToString("D")) : String.Format(AppResources.EventCancelledBy, EventInfo.CancelledBy, EventInfo.CancelledAt?.ToString("D"))) : null;
            }
        }

        protected void NotifyPropertyChanged(String propertyName = "")
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
