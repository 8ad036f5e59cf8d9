/*
 * Holds the bindable state of the attendance screen: the unit picker, counts for five attendance
 * states, which of five menu filters is selected, which action buttons are visible, the grouped
 * record lists and the selected record. The constructor stores only the units view model, so every
 * command, count and flag keeps its default until other code assigns it. Setters differ in when
 * they notify: counts, UnitsVM, CanShowDetails and MenuButtonsEnabled raise PropertyChanged on
 * every assignment, while the boolean selection and visibility flags raise it only on a real
 * change. Records are shown in AttendanceRecordGroupVM groups, each an observable collection with
 * a computed header.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using DorveRex.Core.LocalModel;

namespace DorveRex.Core
{
    public class AttendanceVM : ToolbarCommands, INotifyPropertyChanged
    {
        public event Action<AttendanceRecordVM> RecordSelected;

        public Cyvimex.Command ShowDetailsCommand { get; set; }
        public Cyvimex.Command OpenJournalCommand { get; set; }


        /// <summary>
        /// One settable command per attendance-state filter; this class never invokes them itself.
        /// </summary>
        public Cyvimex.Command ArrivingSelectedCommand { get; set; }
        public Cyvimex.Command ArrivedSelectedCommand { get; set; }
        public Cyvimex.Command NotComingSelectedCommand { get; set; }
        public Cyvimex.Command LeavingSelectedCommand { get; set; }
        public Cyvimex.Command LeftSelectedCommand { get; set; }

        /// <summary>
        /// Like the filter commands, these are plain stored properties and raise no change
        /// notification when replaced, unlike UndoCommand below.
        /// </summary>
        public Cyvimex.Command ArriveCommand { get; set; }
        public Cyvimex.Command NotComeCommand { get; set; }
        public Cyvimex.Command LeaveCommand { get; set; }
        public Cyvimex.Command SeenCommand { get; set; }

        private Cyvimex.Command _UndoCommand;
        public Cyvimex.Command UndoCommand
        {
            get => _UndoCommand;
            set
            {
                // A null assignment is ignored, so once set the undo command can be replaced but
                // not cleared; any non-null value notifies, even the same command.
                if (value != null)
                {
                    _UndoCommand = value;
                    NotifyPropertyChanged();
                }
            }
        }


        private bool _JournalVisible;
        public bool JournalVisible
        {
            get => _JournalVisible;
            set
            {
                if (_JournalVisible != value)
                {
                    _JournalVisible = value;
                    NotifyPropertyChanged();
                }
            }
        }
        private bool _CanShowDetails;
        public bool CanShowDetails
        {
            get => _CanShowDetails;
            set
            {
                // Notifies even when the value is unchanged, so reassigning the same value still
                // refreshes bound views.
                _CanShowDetails = value;
                NotifyPropertyChanged();
            }
        }
        private bool _MenuButtonsEnabled;
        public bool MenuButtonsEnabled
        {
            get => _MenuButtonsEnabled;
            set
            {
                _MenuButtonsEnabled = value;
                NotifyPropertyChanged();
            }
        }

        private AttendanceUnitsVM _UnitsVM;
        public AttendanceUnitsVM UnitsVM
        {
            get => _UnitsVM;
            set
            {
                // Replacing the units view model notifies the view, but handlers attached to the
                // old instance's UnitSelected stay on that instance and must be attached again to
                // the new one.
                _UnitsVM = value;
                NotifyPropertyChanged();
            }
        }

        private int _ArrivingCount;
        public int ArrivingCount
        {
            get => _ArrivingCount;
            set
            {
                // Like the other counts, raises PropertyChanged on every assignment, including an
                // unchanged value.
                _ArrivingCount = value;
                NotifyPropertyChanged();
            }
        }

        private int _ArrivedCount;
        public int ArrivedCount
        {
            get => _ArrivedCount;
            set
            {
                _ArrivedCount = value;
                NotifyPropertyChanged();
            }
        }

        private int _NotComingCount;
        public int NotComingCount
        {
            get => _NotComingCount;
            set
            {
                _NotComingCount = value;
                NotifyPropertyChanged();
            }
        }

        private int _LeavingCount;
        public int LeavingCount
        {
            get => _LeavingCount;
            set
            {
                _LeavingCount = value;
                NotifyPropertyChanged();
            }
        }

        private int _LeftCount;
        public int LeftCount
        {
            get => _LeftCount;
            set
            {
                _LeftCount = value;
                NotifyPropertyChanged();
            }
        }

        private List<AttendanceRecordGroupVM> _SelectedRecordGroups;
        public List<AttendanceRecordGroupVM> SelectedRecordGroups
        {
            get => _SelectedRecordGroups;
            set
            {
                // Null is ignored. A List raises no change events of its own, so reassigning the
                // same list notifies again, which lets a caller re-raise it after editing the list
                // in place.
                if (value != null)
                {
                    _SelectedRecordGroups = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private AttendanceRecordVM _SelectedRecord;
        public AttendanceRecordVM SelectedRecord
        {
            get => _SelectedRecord;
            set
            {
                // Null is accepted and forwarded, so clearing the selection also fires
                // RecordSelected; bound views see the new value before RecordSelected handlers
                // run.
                if (_SelectedRecord != value)
                {
                    _SelectedRecord = value;
                    NotifyPropertyChanged();
                    RecordSelected?.Invoke(_SelectedRecord);
                }
            }
        }

        private bool _ArrivingMenuButtonSelected;
        public bool ArrivingMenuButtonSelected
        {
            get => _ArrivingMenuButtonSelected;
            set
            {
                // Each menu-button flag notifies only on a real change, and nothing here keeps the
                // five flags mutually exclusive.
                if (_ArrivingMenuButtonSelected != value)
                {
                    _ArrivingMenuButtonSelected = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private bool _ArrivedMenuButtonSelected;
        public bool ArrivedMenuButtonSelected
        {
            get => _ArrivedMenuButtonSelected;
            set
            {
                if (_ArrivedMenuButtonSelected != value)
                {
                    _ArrivedMenuButtonSelected = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private bool _LeavingMenuButtonSelected;
        public bool LeavingMenuButtonSelected
        {
            get => _LeavingMenuButtonSelected;
            set
            {
                if (_LeavingMenuButtonSelected != value)
                {
                    _LeavingMenuButtonSelected = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private bool _LeftMenuButtonSelected;
        public bool LeftMenuButtonSelected
        {
            get => _LeftMenuButtonSelected;
            set
            {
                if (_LeftMenuButtonSelected != value)
                {
                    _LeftMenuButtonSelected = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private bool _NotComingMenuButtonSelected;
        public bool NotComingMenuButtonSelected
        {
            get => _NotComingMenuButtonSelected;
            set
            {
                if (_NotComingMenuButtonSelected != value)
                {
                    _NotComingMenuButtonSelected = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private bool _ButtonsVisible;
        public bool ButtonsVisible
        {
            get => _ButtonsVisible;
            set
            {
                // ButtonsVisible and the per-button flags below are independent; this class does
                // not derive any of them from the others.
                if (_ButtonsVisible != value)
                {
                    _ButtonsVisible = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private bool _ArriveButtonVisible;
        public bool ArriveButtonVisible
        {
            get => _ArriveButtonVisible;
            set
            {
                if (_ArriveButtonVisible != value)
                {
                    _ArriveButtonVisible = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private bool _NotComingButtonVisible;
        public bool NotComingButtonVisible
        {
            get => _NotComingButtonVisible;
            set
            {
                if (_NotComingButtonVisible != value)
                {
                    _NotComingButtonVisible = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private bool _LeaveButtonVisible;
        public bool LeaveButtonVisible
        {
            get => _LeaveButtonVisible;
            set
            {
                if (_LeaveButtonVisible != value)
                {
                    _LeaveButtonVisible = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private bool _UndoButtonVisible;
        public bool UndoButtonVisible
        {
            get => _UndoButtonVisible;
            set
            {
                if (_UndoButtonVisible != value)
                {
                    _UndoButtonVisible = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private bool _SeenButtonVisible;
        public bool SeenButtonVisible
        {
            get => _SeenButtonVisible;
            set
            {
                if (_SeenButtonVisible != value)
                {
                    _SeenButtonVisible = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Only the units view model is stored; the constructor does not subscribe to its
        /// UnitSelected event.
        /// </summary>
        public AttendanceVM(AttendanceUnitsVM unitsVM)
        {
            _UnitsVM = unitsVM;
        }

        #region INotifyPropertyChanged implementation
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                var args = new PropertyChangedEventArgs(propertyName);
                PropertyChanged(this, args);
            }
        }
        #endregion



        /// <summary>
        /// A header plus its records for a grouped list. The group itself is the collection, and
        /// Records returns this so a binding can reach the same items by name.
        /// </summary>
        public class AttendanceRecordGroupVM : ObservableCollection<AttendanceRecordVM>, INotifyPropertyChanged
        {
            public ObservableCollection<AttendanceRecordVM> Records => this;

            /// <summary>
            /// Time becomes a time of day by building a DateTime from its ticks, so Time must be
            /// non-negative and whole days are dropped: 25:00 shows as 01:00. Example: Description
            /// "In", Time 8:30, three records and Total 10 give "In 08:30 (3/10) " in a 24-hour
            /// culture, with a trailing space.
            /// </summary>
            public string Header => $"{Description} {new DateTime(Time.Ticks).ToShortTimeString()} ({Records.Count}/{Total}) ";

            /// <summary>
            /// Setting Total, Time or Description does not refresh Header; call Refresh afterwards.
            /// </summary>
            public int Total { get; set; }

            public TimeSpan Time { get; set; }

            public string Description { get; set; }

            public void Refresh()
            {
                // ObservableCollection raises Count and indexer changes when items change but
                // never Header, so this is the only place Header is announced.
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Header)));
            }
        }
    }
}
