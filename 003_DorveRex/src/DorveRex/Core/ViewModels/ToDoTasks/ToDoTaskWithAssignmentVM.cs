/*
 * Holds the display data and state of one to-do task with its assignments, ready for UI binding.
 * Most members are plain properties. Disabled, Done, Loading, StatusJournalEntryText and
 * StatusJournalEntryVisible raise PropertyChanged, and the last three also re-evaluate the status
 * commands. The commands are assigned from outside and must be Command instances before Loading or
 * the journal-entry properties are set, because those setters cast the commands and call them.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Cyvimex;

namespace DorveRex.Core.ViewModels.ToDoTasks
{
    public class ToDoTaskWithAssignmentVM : INotifyPropertyChanged
    {
        public Guid Id { get; set; }
        public string Title { get; set; }
        public string Notes { get; set; }
        public bool Important { get; set; }
        /// <summary>
        /// Gives a "! " prefix only for important tasks and null otherwise, so a bound label shows
        /// nothing.
        /// </summary>
        public string ImportanceText => Important ? "! " : null;
        public Guid? UnitId { get; set; }
        public string UnitName { get; set; }
        public string DueDateText { get; set; }
        public DateTimeOffset? DueDate { get; set; }
        public DateTimeOffset? ConfirmedAt { get; set; }
        public string ConfirmedByUser { get; set; }
        public Guid? ToDoTaskInfoId { get; set; }
        public DateTime CreatedAtUtc { get; set; }
        public string CreatedByOrganizationUser { get; set; }
        public DateTime? LastModifiedAtUtc { get; set; }
        public string LastModfiedByOrganizationUser { get; set; }
        public bool ReadOnly { get; set; }
        bool _Disabled;
        public bool Disabled
        {
            get => _Disabled; set
            {
                // Only a real change notifies, so setting the same value twice raises no event;
                // Done works the same way.
                if (value != _Disabled)
                {
                    _Disabled = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public string AssignedCarers { get; internal set; }
        public object AssignedProiles { get; internal set; }
        public string AssignedPositions { get; internal set; }
        public bool OverDue { get; internal set; }
        /// <summary>
        /// Null when the task is not overdue, so the overdue text appears only for overdue tasks.
        /// </summary>
        public string OverDueText => OverDue ? AppResources.OverDue : null;
        bool _Done;
        public bool Done
        {
            get => _Done;
            set
            {
                if (_Done != value)
                {
                    _Done = value;
                    NotifyPropertyChanged();
                }
            }
        }
        bool _Loading;
        public bool Loading
        {
            get => _Loading;
            set
            {
                // Notifies on every set, even when the value is unchanged, and refreshes three
                // commands; CloseCommand is not refreshed.
                _Loading = value;
                NotifyPropertyChanged();
                ((Command)ChangeStatusCommand).CanActionInvalid();
                ((Command)UpdateStatusCommand).CanActionInvalid();
                ((Command)HideStatusEntryCommand).CanActionInvalid();
            }
        }

        string _StatusJournalEntryText;
        public string StatusJournalEntryText
        {
            get => _StatusJournalEntryText; set
            {
                // The entry text and its visibility both feed the availability of
                // UpdateStatusCommand, so each change refreshes it.
                _StatusJournalEntryText = value;
                NotifyPropertyChanged();
                ((Command)UpdateStatusCommand).CanActionInvalid();
            }
        }

        bool _StatusJournalEntryVisible;
        public bool StatusJournalEntryVisible
        {
            get => _StatusJournalEntryVisible; set
            {
                _StatusJournalEntryVisible = value;
                NotifyPropertyChanged();
                ((Command)UpdateStatusCommand).CanActionInvalid();
            }
        }
        public bool JournalEntryRequiredOnStatusChange { get; set; }

        public ICommand ChangeStatusCommand { get; set; }
        public ICommand UpdateStatusCommand { get; set; }
        public ICommand CloseCommand { get; set; }
        public ICommand HideStatusEntryCommand { get; set; }

        /// <summary>
        /// CallerMemberName supplies the calling property's name, so the setters call this without
        /// an argument.
        /// </summary>
        public void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
