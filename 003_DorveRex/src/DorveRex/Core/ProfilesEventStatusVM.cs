/*
 * Drives an event-status editing screen where a user marks each profile of one organization event
 * as done, not done or cancelled, then saves the result. Each ProfileEventStatusVM row keeps a
 * saved pair (Confirmed, Cancelled) and a pending pair (UserModifiedProfileDoneStatus,
 * UserModifiedProfileCancelledStatus); the commands change only the pending pair, and saving
 * compares the two pairs to find changed rows. DoneCommand goes through ConfirmWithComment, which
 * may ask for a journal comment, and then UpdateEventStatusForProfiles fetches the event info,
 * sends a bulk update when every row ends in one state and a per-profile update otherwise. Each
 * save path ends in EventStatusChangeCompleted, which works on the main thread, commits or rolls
 * back the pending pairs and raises the completion notifications; UpdateEventStatusForUser is a
 * separate path that sets one status on the event itself.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using static DorveRex.Core.Dependentor;
using System.Linq;
using Cyvimex;
using Cyvimex.Core;
using DorveRex.Core.LocalModel;
using JaltaLin.Contracts;
using static JaltaLin.API.Business.EventInfoHelper;
using JaltaLin.API.Business;
using JaltaLin.API.Business.Contracts;

namespace DorveRex.Core
{
    /// <summary>
    /// Implements IModelRefresher only through the empty RefreshModel; all state lives in the
    /// shared eventVM and its rows.
    /// </summary>
    public class ProfilesEventStatusVM : INotifyPropertyChanged, IModelRefresher
    {
        /// <summary>
        /// Used for the one fetch and the three kinds of update that a save can send.
        /// </summary>
        private IDBUserService dbService;
        /// <summary>
        /// Shared with the caller: its ProfilesEventStatus rows are edited in place, and the final
        /// status is pushed back through SetDoneStatus.
        /// </summary>
        private OrganizationEventVMList eventVM;
        /// <summary>
        /// Optional callback, invoked after OnStatusChangeDone with true only when a status was
        /// applied, and false on failure or when nothing changed.
        /// </summary>
        private Action<bool> statusChangeCompleted;
        /// <summary>
        /// Created here rather than passed in, so every instance decides journal rules and entry
        /// types the same way.
        /// </summary>
        private IEventInfoHelper eventInfoHelper;

        /// <summary>
        /// Raised with false by CancelCommand and by failed or empty saves, and with true when a
        /// status was applied.
        /// </summary>
        public event EventHandler<bool> OnStatusChangeDone;

        public ProfilesEventStatusVM(IDBUserService dbService, OrganizationEventVMList eventVM, Action<bool> statusChangeCompleted = null)
        {
            this.statusChangeCompleted = statusChangeCompleted;
            this.dbService = dbService;
            this.eventVM = eventVM;
            this.eventInfoHelper = new EventInfoHelper();
            // Hooks each row so that toggling it re-evaluates button visibility; only rows present
            // at construction get this hook.
            foreach (var s in eventVM.ProfilesEventStatus)
            {
                s.RefreshButtonsAction = RefreshButtons;
            }

            // Discards pending edits by copying the saved pair back into the pending pair, then
            // reports false without calling the service.
            CancelCommand = new Command((p) => {
                foreach (var e in eventVM.ProfilesEventStatus)
                {
                    e.UserModifiedProfileDoneStatus = e.Confirmed;
                    e.UserModifiedProfileCancelledStatus = e.Cancelled;
                }
                OnStatusChangeDone?.Invoke(this, false);
            });

            DoneCommand = new Command((p) => {
                ConfirmWithComment();
            });

            // Executable only while SelectAllVisible holds; RefreshButtons makes the command
            // re-query that predicate.
            SelectAllCommand = new Command((p) => {
                ModifyStatusForAll(eventVM.ProfilesEventStatus, JaltaLin.Contracts.EventStatuses.Done);
            },
            (p) => SelectAllVisible);

            // Has no can-execute predicate, so deselecting is always available.
            DeselectAllCommand = new Command((p) => {
                ModifyStatusForAll(eventVM.ProfilesEventStatus, JaltaLin.Contracts.EventStatuses.NotDone);
            });

            CancelAllCommand = new Command((p) => {
                ModifyStatusForAll(eventVM.ProfilesEventStatus, JaltaLin.Contracts.EventStatuses.Cancelled);
            }, (p) => CancelAllVisible);
        }

        /// <summary>
        /// Raises change notifications for both visibility properties and re-queries the two
        /// commands whose predicates read them; a new visibility-dependent command must be added
        /// here too.
        /// </summary>
        private void RefreshButtons()
        {
            NotifyPropertyChanged("SelectAllVisible");
            NotifyPropertyChanged("CancelAllVisible");
            SelectAllCommand.CanActionInvalid();
            CancelAllCommand.CanActionInvalid();
        }

        private void ConfirmWithComment()
        {
            // The helper decides from the event date, whether the edit marks done or cancelled,
            // the event's own journal flag and the event itself whether a comment is needed.
            if (this.eventInfoHelper.IsJournalEntryRequired(this.eventVM.ValidFrom, 
                                                                IsEventBeingMarkedAsDone(eventVM),
                                                                IsEventBeingMarkedAsCancelled(eventVM), 
                                                                this.eventVM.JournalEntryRequiredOnDone,
                                                                this.eventVM.OrganizationEvent))
            {
                // If the user dismisses the prompt nothing happens: pending edits stay, no save
                // starts and no completion is raised. Blank text shows an alert and likewise saves
                // nothing.
                UserDialogs.GlobalInstance.PromptDefaultAsync(AppResources.PleaseProvideReasonForThisChange, null, AppResources.Ok, AppResources.Cancel)
                    .ContinueWith(r =>
                    {
                        var result = r.Result;
                        if (result.Ok)
                        {
                            if (string.IsNullOrWhiteSpace(result.Text))
                            {
                                UserDialogs.GlobalInstance.AlertAsync(AppResources.CannotSaveMissingJournalEntry, AppResources.Calendar);
                            }
                            else
                            {
                                UpdateEventStatusForProfiles(result.Text);
                            }
                        }
                    });
            }
            else
            {
                UpdateEventStatusForProfiles(null);
            }
        }

        /// <summary>
        /// True when the event already has a user confirmation time, or when some row is pending
        /// done but not saved done; for example a row with pending true and Confirmed false makes
        /// it true.
        /// </summary>
        private bool IsEventBeingMarkedAsDone(OrganizationEventVMList eventVM)
        {
            return eventVM.ConfirmedByUserAt.HasValue || eventVM.ProfilesEventStatus.Any(x => x.UserModifiedProfileDoneStatus && !x.Confirmed);
        }

        /// <summary>
        /// Same test for cancellation: an existing user cancellation time, or a row pending
        /// cancelled but not yet saved cancelled.
        /// </summary>
        private bool IsEventBeingMarkedAsCancelled(OrganizationEventVMList eventVM)
        {
            return eventVM.CancelledByUserAt.HasValue || eventVM.ProfilesEventStatus.Any(x => x.UserModifiedProfileCancelledStatus && !x.Cancelled);
        }

        /// <summary>
        /// Public, so a caller can save directly and skip the journal check in ConfirmWithComment;
        /// comment may be null.
        /// </summary>
        public void UpdateEventStatusForProfiles(string comment)
        {
            // A row counts as modified when either pending flag differs from its saved flag.
            var modifiedStatuses = eventVM.ProfilesEventStatus.Where(es => es.UserModifiedProfileDoneStatus != es.Confirmed || es.UserModifiedProfileCancelledStatus != es.Cancelled).Select(es => es).ToList();
            // With no modified rows the service is not called; completing with null and no task
            // reports false and shows no toast.
            if (modifiedStatuses.Any())
            {
                Dependentor.UserDialogs.GlobalInstance.ShowLoading();
                // Every row must be pending done and permitted; one row without permission rules
                // out the bulk path. Example: three rows all pending done, one without permission,
                // gives false, so the per-profile path runs.
                var allDone = eventVM.ProfilesEventStatus.All(es => es.UserModifiedProfileDoneStatus && es.HasModifyEventStatusPermission);
                var allCancelled = eventVM.ProfilesEventStatus.All(es => es.UserModifiedProfileCancelledStatus && es.HasModifyEventStatusPermission);
                // Every row must be neither pending done nor pending cancelled, and permitted; the
                // !allDone guard keeps it false whenever allDone holds.
                var allNotDone = !allDone && eventVM.ProfilesEventStatus.All(es => !es.UserModifiedProfileDoneStatus && !es.UserModifiedProfileCancelledStatus && es.HasModifyEventStatusPermission);
                // The last argument is true only in the mixed case, which is the case that reads
                // and rewrites EventInfoProfiles below.
                this.dbService.GetOrganizationEventInfo(eventVM.ID, eventVM.ValidFrom.Date, !allDone && !allNotDone && !allCancelled).ContinueWith(task =>
                {
                    // Proceeds on a successful fetch, or, for a profile event only, on a fetch
                    // that failed with HTTP NotFound, in which case a new event info is built
                    // locally.
                    if (task.Status == System.Threading.Tasks.TaskStatus.RanToCompletion || (eventVM.ProfileEvent && task.Exception?.InnerException is WebExceptionWithStatus && (task.Exception?.InnerException as WebExceptionWithStatus).StatusCode == System.Net.HttpStatusCode.NotFound))
                    {
                        var confirmTime = DateTime.Now; // DateTime should be in local time
                        // A completed fetch that returned null is also replaced by a locally built
                        // model, with profile entries for rows whose pending done flag differs
                        // from the saved one.
                        var eventInfo = task.Status == System.Threading.Tasks.TaskStatus.RanToCompletion && task.Result != null ? task.Result : CreateEventInfo(confirmTime, true);
                        // Bulk path: one status for all profiles.
                        if (allDone || allNotDone || allCancelled)
                        {
                            // Precedence is done, then not done, then cancelled.
                            var status = allDone ? JaltaLin.Contracts.EventStatuses.Done : allNotDone ? JaltaLin.Contracts.EventStatuses.NotDone : JaltaLin.Contracts.EventStatuses.Cancelled;
                            // The entry type follows from the status; Entry is null when no
                            // journal comment was required.
                            eventInfo.CalendarJournalEntry = new CalendarJournalBaseContract { Entry = comment, EntryType = this.eventInfoHelper.GetCalendarJournalEntryTypeForEventStatusChange(status) };
                            this.dbService.UpdateOrganizationEventInfoForAllProfiles(eventInfo, status).ContinueWith(t =>
                            {
                                if (t.Status == System.Threading.Tasks.TaskStatus.RanToCompletion)
                                {
                                    // On success every row, not only the modified ones, takes its
                                    // pending pair as saved.
                                    foreach (var es in eventVM.ProfilesEventStatus)
                                    {
                                        es.Confirmed = es.UserModifiedProfileDoneStatus;
                                        es.Cancelled = es.UserModifiedProfileCancelledStatus;
                                    }
                                    // This order (done, cancelled, not done) gives the same status
                                    // as the bulk request, since allNotDone excludes both others
                                    // and done wins over cancelled in both orders.
                                    EventStatusChangeCompleted(allDone ? JaltaLin.Contracts.EventStatuses.Done : allCancelled ? JaltaLin.Contracts.EventStatuses.Cancelled : JaltaLin.Contracts.EventStatuses.NotDone);
                                }
                                else
                                {
                                    EventStatusChangeCompleted(null, t);
                                }
                            });
                        }
                        else
                        {
                            // Mixed path: collects profile entries for the modified rows only.
                            var eventInfoProfiles = new List<ProfileEventInfoContract>();
                            foreach (var modifiedStatus in modifiedStatuses)
                            {
                                // Unlike the bulk path, this journal entry carries no entry type.
                                eventInfo.CalendarJournalEntry = new CalendarJournalBaseContract { Entry = comment };
                                // Reuses the server's entry for this profile when there is one, so
                                // its Id is kept; a pending false clears the matching timestamp to
                                // null.
                                var eventInfoProfile = eventInfo.EventInfoProfiles.FirstOrDefault(eip => eip.ProfileId == modifiedStatus.Id);
                                if (eventInfoProfile != null)
                                {
                                    eventInfoProfile.ConfirmedAt = modifiedStatus.UserModifiedProfileDoneStatus ? (DateTime?)confirmTime : null;
                                    eventInfoProfile.CancelledAt = modifiedStatus.UserModifiedProfileCancelledStatus ? (DateTime?)confirmTime : null;
                                }
                                else
                                {
                                    // Otherwise a new entry is tied to this event schedule and
                                    // date, with both timestamps taken from the pending pair.
                                    eventInfoProfile = new ProfileEventInfoContract
                                    {
                                        Id = Guid.NewGuid(),
                                        ConfirmedAt = modifiedStatus.UserModifiedProfileDoneStatus ? (DateTime?)confirmTime : null,
                                        CancelledAt = modifiedStatus.UserModifiedProfileCancelledStatus ? (DateTime?)confirmTime : null,
                                        EventDate = this.eventVM.ValidFrom.Date,
                                        EventScheduleId = this.eventVM.ID,
                                        ProfileId = modifiedStatus.Id
                                    };
                                }
                                eventInfoProfiles.Add(eventInfoProfile);
                            }
                            // Replaces the list wholesale, so entries for unmodified profiles from
                            // the fetched info are not sent.
                            eventInfo.EventInfoProfiles = eventInfoProfiles.ToList();
                            this.dbService.UpdateOrganizationEventInfoForProfiles(eventInfo).ContinueWith(t =>
                            {
                                if (t.Status == System.Threading.Tasks.TaskStatus.RanToCompletion)
                                {
                                    // Only the modified rows are committed here, and the event's
                                    // status is then derived from all rows by
                                    // GetEventStatusForMultipleProfiles.
                                    foreach (var modifiedStatus in modifiedStatuses)
                                    {
                                        modifiedStatus.Confirmed = modifiedStatus.UserModifiedProfileDoneStatus;
                                        modifiedStatus.Cancelled = modifiedStatus.UserModifiedProfileCancelledStatus;
                                    }
                                    EventStatusChangeCompleted(this.eventVM.GetEventStatusForMultipleProfiles());
                                }
                                else
                                {
                                    EventStatusChangeCompleted(null, t);
                                }
                            });
                        }
                    }
                    else
                    {
                        // Passing the failed task lets the error toast choose its message from the
                        // exception.
                        EventStatusChangeCompleted(null, task);
                    }
                });
            }
            else
            {
                EventStatusChangeCompleted(null);
            }
        }

        /// <summary>
        /// Sets one status on the event itself rather than on rows; unlike the per-profile path, a
        /// NotFound fetch is accepted for any event, and the fetch flag is always false.
        /// </summary>
        internal void UpdateEventStatusForUser(EventStatuses status, string comment)
        {
            Dependentor.UserDialogs.GlobalInstance.ShowLoading();
            this.dbService.GetOrganizationEventInfo(this.eventVM.ID, this.eventVM.ValidFrom.Date, false).ContinueWith(task =>
            {
                if (task.Status == System.Threading.Tasks.TaskStatus.RanToCompletion || (task.Exception?.InnerException is WebExceptionWithStatus && (task.Exception?.InnerException as WebExceptionWithStatus).StatusCode == System.Net.HttpStatusCode.NotFound))
                {
                    // Like the per-profile path, this single-user path uses local
                    // time.
                    var confirmTime = DateTime.Now; // DateTime should be in local time
                    // Building with false leaves EventInfoProfiles null.
                    var eventInfo = task.Status == System.Threading.Tasks.TaskStatus.RanToCompletion && task.Result != null ? task.Result : CreateEventInfo(confirmTime, false);
                    // Done sets only ConfirmedAt, Cancelled sets only CancelledAt, and NotDone
                    // clears both.
                    eventInfo.ConfirmedAt = status == JaltaLin.Contracts.EventStatuses.Done ? (DateTime?)confirmTime : null;
                    eventInfo.CancelledAt = status == JaltaLin.Contracts.EventStatuses.Cancelled ? (DateTime?)confirmTime : null;
                    eventInfo.CalendarJournalEntry = new CalendarJournalBaseContract { Entry = comment, EntryType = this.eventInfoHelper.GetCalendarJournalEntryTypeForEventStatusChange(status) };
                    this.dbService.UpdateOrganizationEventInfo(eventInfo).ContinueWith(t =>
                    {
                        if (t.Status == System.Threading.Tasks.TaskStatus.RanToCompletion)
                        {
                            // Mirrors the saved timestamps onto the view model only after the
                            // update succeeds.
                            this.eventVM.ConfirmedByUserAt = eventInfo.ConfirmedAt;
                            this.eventVM.CancelledByUserAt = eventInfo.CancelledAt;
                            EventStatusChangeCompleted(status);
                        }
                        else
                        {
                            EventStatusChangeCompleted(null, t);
                        }
                    });
                }
                else
                {
                    EventStatusChangeCompleted(null, task);
                }
            });
        }

        /// <summary>
        /// A null doneStatus means failure or no change. The work is posted to the main thread
        /// because the callers are task continuations and may run elsewhere.
        /// </summary>
        private void EventStatusChangeCompleted(EventStatuses? doneStatus, System.Threading.Tasks.Task task = null)
        {
            Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
            {
                Dependentor.UserDialogs.GlobalInstance.HideLoading();
                if (doneStatus != null)
                {
                    // Applies the status to the event, then makes its four status commands
                    // re-query whether they can run.
                    this.eventVM.SetDoneStatus(doneStatus.Value);
                    ((Command)this.eventVM.DoneCommand).CanActionInvalid();
                    ((Command)this.eventVM.NotDoneCommand).CanActionInvalid();
                    ((Command)this.eventVM.CancelEventCommand).CanActionInvalid();
                    ((Command)this.eventVM.ActivateEventCommand).CanActionInvalid();
                    // Raises change notifications for the saved flags on every row so bound views
                    // reread them.
                    foreach (var es in this.eventVM.ProfilesEventStatus)
                    {
                        es.NotifyPropertyChanged("Confirmed");
                        es.NotifyPropertyChanged("Cancelled");
                    }
                }
                else
                {
                    // The toast appears only when a task is given; the pending pairs then roll
                    // back to the saved ones.
                    ShowErrorToast(task);
                    foreach (var e in eventVM.ProfilesEventStatus)
                    {
                        e.UserModifiedProfileDoneStatus = e.Confirmed;
                        e.UserModifiedProfileCancelledStatus = e.Cancelled;
                    }
                }
                // Both notifications fire after the UI updates above, with true only when a status
                // was applied.
                OnStatusChangeDone?.Invoke(this, doneStatus != null);
                statusChangeCompleted?.Invoke(doneStatus != null);
            });
        }

        private void ShowErrorToast(System.Threading.Tasks.Task task)
        {
            if (task != null)
            {
                // Shown with a fixed duration argument of 3000.
                Dependentor.UserDialogs.GlobalInstance.ErrorToast(GetSaveEventErrorMessage(task), 3000);
            }
        }

        private string GetSaveEventErrorMessage(System.Threading.Tasks.Task t)
        {
            // Collects status codes of inner exceptions whose exact type is
            // WebExceptionWithStatus; subclasses do not match GetType().Equals. Example: an inner
            // exception carrying BadRequest yields the missing-journal message, any other code the
            // generic save failure.
            var errorCodes = t?.Exception?.InnerExceptions?.Where(x => x.GetType().Equals(typeof(WebExceptionWithStatus))).Select(x => ((WebExceptionWithStatus)x).StatusCode);
            return errorCodes != null && errorCodes.Any(x => x == System.Net.HttpStatusCode.BadRequest) ? AppResources.CannotSaveMissingJournalEntry : AppResources.FailedSaveEvent;
        }

        /// <summary>
        /// Changes only rows the user may modify; done and cancelled are set so at most one is
        /// true, and NotDone clears both. Visibility is refreshed once at the end.
        /// </summary>
        private void ModifyStatusForAll(IEnumerable<ProfileEventStatusVM> profilesEventStatus, EventStatuses doneStatus)
        {
            foreach (var eventStatus in profilesEventStatus)
            {
                if (eventStatus.HasModifyEventStatusPermission)
                {
                    eventStatus.UserModifiedProfileDoneStatus = doneStatus == JaltaLin.Contracts.EventStatuses.Done;
                    eventStatus.UserModifiedProfileCancelledStatus = doneStatus == JaltaLin.Contracts.EventStatuses.Cancelled;
                }
            }

            RefreshButtons();
        }

        /// <summary>
        /// Builds a new event info when the server has none. With includeProfileStatus it adds one
        /// entry per row whose pending done flag differs from the saved one, each stamped
        /// ConfirmedAt with confirmTime and no CancelledAt.
        /// </summary>
        private OrganizationEventInfoModel CreateEventInfo(DateTime confirmTime, bool includeProfileStatus)
        {
            return new OrganizationEventInfoModel
            {
                Id = Guid.NewGuid(),
                EventDate = this.eventVM.ValidFrom.Date,
                EventScheduleId = this.eventVM.ID,
                EventInfoProfiles = includeProfileStatus ?
                    this.eventVM.ProfilesEventStatus
                        .Where(ei => !(ei.UserModifiedProfileDoneStatus == ei.Confirmed))
                        .Select(ei => new ProfileEventInfoContract
                        {
                            Id = Guid.NewGuid(),
                            ConfirmedAt = confirmTime,
                            EventDate = this.eventVM.ValidFrom.Date,
                            EventScheduleId = this.eventVM.ID,
                            ProfileId = ei.Id
                        }).ToList() : null
            };
        }

        /*
        * This method is needed so that controller methods can be called
        * from this ViewModel. It can be empty.
        */
        public void RefreshModel()
        {
        }

        public string PageTitle => AppResources.EventStatus;
        public IEnumerable<ProfileEventStatusVM> EventStatuses => this.eventVM.ProfilesEventStatus;
        /// <summary>
        /// Among permitted rows, true when at least one is not pending done and none is pending
        /// cancelled; with no permitted rows it is false. Example: permitted rows pending (done)
        /// and (not done) give true.
        /// </summary>
        public bool SelectAllVisible => this.EventStatuses.Where(e => e.HasModifyEventStatusPermission).Any(e => !e.UserModifiedProfileDoneStatus) && this.EventStatuses.Where(e => e.HasModifyEventStatusPermission).All(e => !e.UserModifiedProfileCancelledStatus);
        /// <summary>
        /// The mirror of SelectAllVisible: some permitted row not pending cancelled and no
        /// permitted row pending done.
        /// </summary>
        public bool CancelAllVisible => this.EventStatuses.Where(e => e.HasModifyEventStatusPermission).Any(e => !e.UserModifiedProfileCancelledStatus) && this.EventStatuses.Where(e => e.HasModifyEventStatusPermission).All(e => !e.UserModifiedProfileDoneStatus);
        public Command ProfileClickedCommand { get; set; }
        public Command DoneCommand { get; set; }
        public Command CancelCommand { get; set; }
        public Command SelectAllCommand { get; set; }
        public Command DeselectAllCommand { get; set; }
        public Command CancelAllCommand { get; set; }
        /// <summary>
        /// Without an argument the caller's member name is used; RefreshButtons passes names
        /// explicitly because it is not the property itself.
        /// </summary>
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string propertyName = "")
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
