/*
 * Adds two user-editable flags, done and cancelled, to a profile assignment so a view can bind to
 * them. Each flag setter does nothing when the value is unchanged. Otherwise it stores the value,
 * raises change notice and then calls RefreshButtonsAction, so the owner recomputes its buttons
 * with the new value already in place.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DorveRex.Core
{
    public class ProfileEventStatusVM : JaltaLin.Contracts.EventContract.ProfileAssignment, INotifyPropertyChanged
    {
        /// <summary>
        /// The owner sets this; while it is null, the flag setters skip the button refresh.
        /// </summary>
        public Action RefreshButtonsAction;
        bool _UserModifiedProfileDoneStatus;
        bool _UserModifiedProfileCancelledStatus;

        public bool UserModifiedProfileDoneStatus
        {
            get => _UserModifiedProfileDoneStatus;
            set
            {
                if (_UserModifiedProfileDoneStatus != value)
                {
                    _UserModifiedProfileDoneStatus = value;
                    NotifyPropertyChanged(nameof(UserModifiedProfileDoneStatus));
                    RefreshButtonsAction?.Invoke();
                }
            }
        }

        public bool UserModifiedProfileCancelledStatus
        {
            get => _UserModifiedProfileCancelledStatus;
            set
            {
                if (_UserModifiedProfileCancelledStatus != value)
                {
                    _UserModifiedProfileCancelledStatus = value;
                    NotifyPropertyChanged(nameof(UserModifiedProfileCancelledStatus));
                    RefreshButtonsAction?.Invoke();
                }
            }
        }

        public bool HasModifyEventStatusPermission { get; set; }

        /// <summary>
        /// Reads HasModifyEventStatusPermission on each get, so it always follows the current
        /// permission value.
        /// </summary>
        public bool Enabled => HasModifyEventStatusPermission;

        public void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
