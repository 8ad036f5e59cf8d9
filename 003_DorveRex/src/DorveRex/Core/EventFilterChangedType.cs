/*
 * Flags marking which event filters changed, adding tag, profile-event, assistance, event-type and
 * cancelled-event flags to the shared base flags.
 */
namespace DorveRex.Core
{
    public class EventFilterChangedType : FilterChangedBaseType
    {
        public bool TagFilter { get; set; }

        public bool ProfileEventsFilter { get; set; }

        public bool AssistanceNeededFilter { get; set; }
        public bool SpecialAssistanceNeededFilter { get; set; }

        public bool EventTypeFilter { get; set; }

        public bool HideCancelledEventsFilter { get; set; }
    }
}
