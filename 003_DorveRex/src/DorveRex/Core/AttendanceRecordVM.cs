/*
 * Wraps one InOutOccurence as a bindable row. Name, remarks and a formatted last-seen text are
 * copied from the record at construction, and their setters raise PropertyChanged only on a real
 * change. Photo and EmbeddedPhoto are two alternative image sources, and a non-null Photo clears
 * the embedded one. The journal command and icon flags read straight from Record, which stays
 * fixed for the object's lifetime.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using DorveRex.Core.LocalModel;

namespace DorveRex.Core
{
    public class AttendanceRecordVM : INotifyPropertyChanged
    {
        private string _LastSeen;
        private string _Remarks;
        private string _Name;
        private object _Photo;

        public string _EmbeddedPhoto;
        public Cyvimex.Command OpenJournalCommand { get; set; }
        public AttendanceRecordVM(InOutOccurence record, Action<Guid> openJournal, string journalString, bool showLastSeen = false)
        {
            LastSeenVisible = showLastSeen;
            Record = record;
            _Name = record.ProfileShortName;
            _Remarks = record.Remarks;
            // Reads Record.ProfileId when the command runs, not when it is built; a null
            // openJournal makes the command a no-op.
            OpenJournalCommand = new Cyvimex.Command(x => openJournal?.Invoke(Record.ProfileId));
            ImportantJournalEntries = journalString;
            // Null LastSeen gives an empty string. Otherwise the time is printed in the general
            // "g" format, then a space, then the LastSeenBy name in parentheses when set: time T
            // seen by X yields "T (X)", and with no LastSeenBy it yields "T " with a trailing
            // space.
            _LastSeen = record.LastSeen != null ? $"{record.LastSeen?.ToString("g")} {(string.IsNullOrEmpty(record.LastSeenBy) ? "" : "(" + record.LastSeenBy + ")")}" : "";
        }
        public InOutOccurence Record { get; }
        public string LastSeen
        {
            get => _LastSeen;
            set
            {
                if (_LastSeen != value)
                {
                    _LastSeen = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public bool LastSeenVisible { get; }
        public string Remarks
        {
            get => _Remarks;
            set
            {
                if (_Remarks != value)
                {
                    _Remarks = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public string Name
        {
            get => _Name;
            set
            {
                if (_Name != value)
                {
                    _Name = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public object Photo
        {
            get => _Photo;
            set
            {
                if (_Photo != value)
                {
                    _Photo = value;
                    // Only a non-null photo clears EmbeddedPhoto, whose change is raised before
                    // Photo's own; setting Photo to null leaves the embedded image untouched.
                    if (_Photo != null)
                    {
                        EmbeddedPhoto = null;
                    }
                    NotifyPropertyChanged();
                }
            }
        }

        public string EmbeddedPhoto
        {
            get { return _EmbeddedPhoto; }
            set
            {
                if (_EmbeddedPhoto != value)
                {
                    _EmbeddedPhoto = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The two journal icons are mutually exclusive and both hidden without JournalAccess;
        /// being computed from Record, they raise no change events.
        /// </summary>
        public bool JournalIconVisible => Record.JournalAccess && !Record.JournalModified;
        public bool JournalHighlightedIconVisible => Record.JournalAccess && Record.JournalModified;

        public string ImportantJournalEntries { get; }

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
    }
}
