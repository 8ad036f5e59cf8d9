using System;
using Cyvimex;
using Cyvimex.Core;
using JaltaLin.Contracts;

namespace DorveRex.Core
{
    /// <summary>
    /// The events of a display's profile screen: the popup of the event that was tapped, and the
    /// requests to add or edit an event, which go to the screen controller through
    /// OnShowEventDetails.
    /// </summary>
    public class ProfileEventVC
    {
        readonly ProfileVM model;
        readonly IViewLoader viewLoader;

        public event EventHandler<SingleProfileEventArgs<EventVM>> OnShowEventDetails;

        public ProfileEventVC(ProfileVM model, IViewLoader viewLoader)
        {
            this.model = model;
            this.viewLoader = viewLoader;
        }

        /// <summary>
        /// A grouped event opens the list of its events, any other the event's own popup, whose
        /// edit button opens the event's details and whose done and undo mark the occurrence.
        /// </summary>
        public void ShowEventInPopUpWindow(EventVM calendarEvent)
        {
            if (!(calendarEvent is EventVMList item))
                return;

            item.CloseCommand = new Command(p => HideEventPopUpWindowAction(item));
            if (item is ProfileVM.EventVM ev)
            {
                item.DoneCommand = new Command(p => model.SetEventStatus(ev, EventStatuses.Done), p => item.CanMarkAsDone);
                item.NotDoneCommand = new Command(p => model.SetEventStatus(ev, EventStatuses.NotDone), p => item.CanMarkAsNotDone);
            }
            item.EditCommand = new Command(p =>
            {
                HideEventPopUpWindowAction(item);
                OpenEventEditPage(item, item.ValidFrom, false);
            });
            item.TasksCommand = new Command(p => new EventTasksVC(viewLoader, ApplicationController.Instance.DBService).InitializeScreen(item, item.ForProfile?.ID.SingleId));

            if (item.GroupedEvent)
            {
                model.SelectedGroupingEvent = item;
                model.GroupReminderVisible = true;
            }
            else
            {
                model.SelectedEvent = item;
                model.ReminderVisible = true;
            }
        }

        public void HideEventPopUpWindowAction(EventVM calendarEvent)
        {
            model.ReminderVisible = false;
            model.GroupReminderVisible = false;
        }

        /// <summary>
        /// An empty ID marks the event as new.
        /// </summary>
        public void AddEvent()
        {
            var profile = model.Profile.DefaultSingleProfile;
            OnShowEventDetails?.Invoke(this, new SingleProfileEventArgs<EventVM>
            {
                Profile = profile,
                Parameter = new EventVM { ID = Guid.Empty, ForProfile = profile }
            });
        }

        /// <summary>
        /// A grouped event has no details of its own, so its events are listed instead.
        /// </summary>
        public void OpenEventEditPage(EventVM calendarEvent, DateTime eventStartTime, bool groupedEvent)
        {
            if (viewLoader.Navigating)
                return;

            if (groupedEvent)
            {
                ShowEventInPopUpWindow(calendarEvent);
                return;
            }

            OnShowEventDetails?.Invoke(this, new SingleProfileEventArgs<EventVM>
            {
                Profile = calendarEvent.ForProfile ?? model.Profile.DefaultSingleProfile,
                Parameter = calendarEvent
            });
        }
    }
}
