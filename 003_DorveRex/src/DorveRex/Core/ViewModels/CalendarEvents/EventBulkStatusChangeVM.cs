/*
 * Lets the user pick events from a list and mark every selected one as cancelled in a single save.
 * The constructor copies the supplied events and hooks each item's selection callback to
 * EventSelected, so the save, select-all and deselect-all commands re-check whether they can run
 * whenever a checkbox flips. SaveEventStatus may first prompt for a reason, then sets IsBusy on
 * the main thread and runs the bulk update. Its task goes to CancelBulkCompleted, which clears
 * IsBusy, shows a toast and closes the dialog only on success.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using System.Threading.Tasks;
using static DorveRex.Core.Dependentor;
using Cyvimex;
using DorveRex.Core.ViewModels.HelperModels;
using JaltaLin.API.Business.Contracts;
using JaltaLin.Contracts;
using Xamarin.Essentials;

namespace DorveRex.Core.ViewModels.CalendarEvents
{
    public class EventBulkStatusChangeVM : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// Receives false when the user cancels and true after a successful save, so the host must
        /// assign it before the commands run.
        /// </summary>
        public Action<bool>? OnClose { get; set; }
        protected readonly IDBSingleProfileService dbService;
        protected readonly Guid profileId;
        private string profileName;
        protected readonly IEventInfoHelper eventInfoHelper;
        /// <summary>
        /// System is busy - disable all UI elements
        /// </summary>
        private bool _IsBusy;

        /// <summary>
        /// Holds the list built in the constructor; the item objects are the caller's, only the
        /// sequence is copied.
        /// </summary>
        private IEnumerable<ProfileEventInfoBaseListVM>? _Events;

        public EventBulkStatusChangeVM(IDBSingleProfileService dbService, Guid profileId, string profileName, IEnumerable<ProfileEventInfoBaseListVM> events, IEventInfoHelper eventInfoHelper)
        {
            this.dbService = dbService;
            this.profileId = profileId;
            this.profileName = profileName;
            this.eventInfoHelper = eventInfoHelper;
            this.CancelCommand = new Command(p =>
            {
                OnClose?.Invoke(false);
            }, p => !IsBusy);
            // The comparison with true turns a null Events into false, so Save is disabled until
            // at least one event is selected and nothing is running.
            this.SaveCommand = new Command(p => SaveEventStatus(), p => !IsBusy && Events?.Any(e => e.Selected) == true);
            this.DeselectAllCommand = new Command(p => SelectEvents(false), p => !IsBusy && Events?.Any(e => e.Selected) == true);
            // Enabled while any event is still unselected, so it turns off once everything is
            // ticked.
            this.SelectAllCommand = new Command(p => SelectEvents(true), p => !IsBusy && Events != null && Events.Any(e => e.Selected == false));
            // Materialising into a list makes the items wired below the same instances that
            // SelectEvents and SaveEventStatus later read.
            this._Events = events.Select(e => e).ToList();
            foreach (ProfileEventInfoBaseListVM item in _Events)
            {
                // Every change of Selected on an item calls back here, which is how the commands
                // notice selection changes.
                item.OnSelectedChanged = () => { EventSelected(); };
                item.ChangeSelectedCommand = new Command(p =>
                {
                    item.Selected = !item.Selected;
                });
            }

            // Posted to the main thread so bound views refresh the list after construction has
            // finished.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                //After all is created notify everything
                NotifyPropertyChanged(nameof(this.Events));
            });
        }

        /// <summary>
        /// Select or deselect all events in listview
        /// </summary>
        private void SelectEvents(bool all)
        {
            // Each changed item raises OnSelectedChanged itself, so with 3 of 5 selected,
            // select-all changes 2 items and refreshes the commands twice.
            foreach (var e in Events)
            {
                e.Selected = all;
            }
        }

        /// <summary>
        /// Event selected, can action changed
        /// </summary>
        private void EventSelected()
        {
            ((Command)this.SaveCommand).CanActionInvalid();
            ((Command)this.DeselectAllCommand).CanActionInvalid();
            ((Command)this.SelectAllCommand).CanActionInvalid();
        }

        /// <summary>
        /// System is busy
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return _IsBusy;
            }
            set
            {
                // Skipping equal values avoids redundant command refreshes and change
                // notifications.
                if (value != _IsBusy)
                {
                    _IsBusy = value;
                    //Refresh actions
                    ((Command)this.CancelCommand).CanActionInvalid();
                    ((Command)this.SaveCommand).CanActionInvalid();
                    NotifyPropertyChanged(nameof(IsBusy));
                }
            }
        }
        /// <summary>
        /// Page title shown on top of form
        /// </summary>
        public String PageTitle => AppResources.EventStatus;
        /// <summary>
        /// Text info
        /// </summary>
        public String InfoText => String.Format(AppResources.YouAreGoingToCancelEventsProfile, this.profileName);
        /// <summary>
        /// Events whose status can be changed
        /// </summary>
        public IEnumerable<ProfileEventInfoBaseListVM> Events
        {
            get
            {
                return _Events;
            }
            set
            {
                _Events = value;
                NotifyPropertyChanged(nameof(Events));
            }
        }
        /// <summary>
        /// Command to cancel dialog
        /// </summary>
        public ICommand CancelCommand { get; set; }
        /// <summary>
        /// Command to save settings
        /// </summary>
        public ICommand SaveCommand { get; set; }
        /// <summary>
        /// Command to deselect all
        /// </summary>
        public ICommand DeselectAllCommand { get; set; }
        /// <summary>
        /// Command to select all
        /// </summary>
        public ICommand SelectAllCommand { get; set; }

        /// <summary>
        /// Cancel selected events
        /// </summary>
        private void SaveEventStatus()
        {
            // Organization users must give a reason: pressing Cancel or entering only whitespace
            // ends here with nothing saved and IsBusy still false.
            if (dbService.OrganizationUser)
            {
                //If organization user ask reason
                Dependentor.UserDialogs.GlobalInstance.PromptDefaultAsync(AppResources.PleaseProvideReasonForThisChange, AppResources.EventStatus, AppResources.Ok, AppResources.Cancel, AppResources.EnterRemarksHere).ContinueWith(t =>
                {
                    if (t.Result.Ok && !String.IsNullOrWhiteSpace(t.Result.Text))
                    {
                        // The continuation runs off the UI thread, so the busy flag is posted to
                        // the main thread while the update starts immediately.
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            IsBusy = true;
                        });
                        // The entered text becomes the journal entry stored with the status
                        // change, and the filter is evaluated lazily by the setter.
                        PrepareAndUpdateEventInfoes(this.Events.Where(ei => ei.Selected), t.Result.Text).ContinueWith(CancelBulkCompleted);
                    }
                });
            }
            else
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    IsBusy = true;
                });
                // Non-organization users save without a journal entry, so null is passed.
                PrepareAndUpdateEventInfoes(this.Events.Where(ei => ei.Selected), null).ContinueWith(CancelBulkCompleted);
            }
        }

        /// <summary>
        /// Update event infoes
        /// </summary>
        private async Task PrepareAndUpdateEventInfoes(IEnumerable<ProfileEventInfoBaseListVM> eventInfos, String? journalEntry)
        {
            try
            {
                // Every passed event is given the Cancelled status in one bulk call.
                await ProfleEventInfoSetter.SetProfileEventStatusBulk(this.dbService, this.eventInfoHelper, eventInfos, EventStatuses.Cancelled, journalEntry);
            }
            catch (Exception e)
            {
                // Rethrowing leaves the returned task faulted, which CancelBulkCompleted treats as
                // a failure.
                throw e;
            }
        }

        /// <summary>
        /// When bulk cancel completed - like multiple async functions
        /// </summary>
        private void CancelBulkCompleted(Task task)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                IsBusy = false;
                // A faulted or canceled task shows the failure toast and keeps the dialog open
                // with the selection intact, so the save can be run again.
                if (task.Status == System.Threading.Tasks.TaskStatus.RanToCompletion)
                {
                    Dependentor.UserDialogs.GlobalInstance.SystemToast(AppResources.EventsStatusUpdated, true, true);
                    OnClose?.Invoke(true);
                }
                else
                {
                    Dependentor.UserDialogs.GlobalInstance.SystemToast(AppResources.FailedtoUpdateEventsStatus, true, true);
                }
            });
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name when no name is passed.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
