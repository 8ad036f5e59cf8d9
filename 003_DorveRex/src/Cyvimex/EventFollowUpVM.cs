/*
 * Exposes two bindable flags taken from an EventScheduleSegment: whether the segment needs
 * confirmation, and whether that confirmation comes at the beginning. Each setter raises
 * PropertyChanged with the caller's property name, so bound views refresh after every assignment,
 * even one that keeps the same value.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using DorveRex.Core.LocalModel;
using JaltaLin.Contracts;

namespace Cyvimex
{
    public class EventFollowUpVM : INotifyPropertyChanged
    {
        public EventFollowUpVM(EventScheduleSegment model)
        {
            RequiresConfirmation = model.ConfirmationRequired;
            // True only when Confirmation equals AtTheBeginning; any other enum value gives false.
            ConfirmationAtTheBeginning = model.Confirmation
                == EventConfirmationType.AtTheBeginning;
        }
        /// <summary>
        /// Leaves both flags false and DoneCommand null.
        /// </summary>
        public EventFollowUpVM()
        {
        }
        public Command DoneCommand { get; set; }

        #region View Bindings

        private bool _RequiresConfirmation;
        public bool RequiresConfirmation
        {
            get => _RequiresConfirmation;
            set
            {
                _RequiresConfirmation = value;
                NotifyPropertyChanged();
            }
        }

        private bool _ConfirmationAtTheBeginning;
        public bool ConfirmationAtTheBeginning
        {
            get => _ConfirmationAtTheBeginning;
            set
            {
                _ConfirmationAtTheBeginning = value;
                NotifyPropertyChanged();
            }
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged([CallerMemberName]String propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

}
