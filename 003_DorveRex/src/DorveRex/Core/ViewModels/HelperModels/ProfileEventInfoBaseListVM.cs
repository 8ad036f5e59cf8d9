using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using JaltaLin.Contracts;

namespace DorveRex.Core.ViewModels.HelperModels
{
    /// <summary>
    /// View model used for list of events in single profile context
    /// </summary>
    public class ProfileEventInfoBaseListVM : EventInfoBaseContract, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        public Action? OnSelectedChanged;
        #region View bindings
        /// <summary>
        /// Event title
        /// </summary>
        public String? Title { get; set; }
        /// <summary>
        /// Journal entry required when done
        /// </summary>
        public bool JournalEntryRequiredOnDone { get; set; }
        /// <summary>
        /// Event selected on view form
        /// </summary>
        private bool _Selected;
        
        /// <summary>
        /// Event selected on view form
        /// </summary>
        public bool Selected
        {
            get
            {
                return _Selected;
            }
            set
            {
                // Because of this guard, select-all over items already selected raises neither
                // PropertyChanged nor OnSelectedChanged.
                if (this._Selected != value)
                {
                    this._Selected = value;
                    NotifyPropertyChanged();
                    // PropertyChanged is raised before the owner's callback, so the owner
                    // re-evaluating its commands already sees the new value.
                    this.OnSelectedChanged?.Invoke();
                }
            }
        }
        /// <summary>
        /// Command changes selection
        /// </summary>
        public ICommand ChangeSelectedCommand { get; set; }
#endregion
        /// <summary>
        /// Only EventDate and EventScheduleId are carried over; title, selection and other view
        /// state are dropped.
        /// </summary>
        public EventInfoBaseContract ToBaseContract()
        {
            return new EventInfoBaseContract() { EventDate = EventDate, EventScheduleId = EventScheduleId }; 
        }

        /// <summary>
        /// CallerMemberName fills in "Selected" when this is called from that setter.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
