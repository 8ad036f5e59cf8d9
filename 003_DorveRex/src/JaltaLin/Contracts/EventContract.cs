/*
 * Data contract for one calendar occurrence, sent as JSON: its schedule, times, look, flags,
 * carer, status and the profiles it covers. The event type travels as the integer EventTypeValue.
 * EventType only casts to and from that integer and is ignored by Json.NET, so the serialized form
 * holds just the number. The occurrence's Confirmed and Cancelled are timestamps, while each
 * ProfileAssignment keeps its own pair of bools.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace JaltaLin.Contracts
{
    /// <summary>
    /// One occurrence of a scheduled event as shown in calendars, with its status.
    /// </summary>
    public class EventContract
    {
        public Guid EventScheduleId { get; set; }
        public Guid? ProfileEventScheduleId { get; set; }
        public DateTime Time { get; set; }
        public DateTime? LeaveTime { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public int? Color { get; set; }
        public Guid? EventImageId { get; set; }
        public Guid? EventSoundId { get; set; }
        public Guid? InfoCardId { get; set; }
        public bool AutoShowInfoCard { get; set; }
        public EventActions EventAction { get; set; }
        /// <summary>
        /// This is the stored form of the type. Setting it or EventType writes the same field.
        /// </summary>
        public int EventTypeValue { get; set; }

        /// <summary>
        /// Enum view over EventTypeValue, kept out of JSON.
        /// </summary>
        [JsonIgnore]
        public EventTypes EventType
        {
            // This is a plain cast, so an integer that matches no EventTypes member comes back as
            // that number instead of throwing.
            get => (EventTypes)EventTypeValue;
            set => EventTypeValue = (int)value;
        }

        public bool FullDay { get; set; }
        public bool GroupingEvent { get; set; }
        public bool ServiceEvent { get; set; }
        public bool IsVisit { get; set; }
        public bool ProfileEvent { get; set; }
        public bool OrganizationEvent { get; set; }
        public bool ConfirmationRequired { get; set; }
        public bool HideTime { get; set; }
        public bool HideOnCalendar { get; set; }
        public bool DisableModification { get; set; }
        public bool Readonly { get; set; }
        public bool Special { get; set; }
        public bool JournalEntryRequiredOnDone { get; set; }
        public bool AssistanceNeeded { get; set; }
        public bool SpecialAssistanceNeeded { get; set; }
        public Guid? CarerId { get; set; }
        public Guid? CarerPositionId { get; set; }
        public string CarerName { get; set; }
        public string CarerPositionName { get; set; }

        /// <summary>
        /// Null while the occurrence is neither confirmed nor cancelled.
        /// </summary>
        public DateTime? Confirmed { get; set; }
        /// <summary>
        /// Like Confirmed, this stays null until the occurrence is cancelled.
        /// </summary>
        public DateTime? Cancelled { get; set; }
        public string Remarks { get; set; }
        public bool HasTasks { get; set; }
        /// <summary>
        /// HasTasks is a separate flag and is not derived from this list here.
        /// </summary>
        public IEnumerable<EventInfoTaskContract> Tasks { get; set; }
        /// <summary>
        /// Each assignment has its own done and cancelled bools, apart from the occurrence-wide
        /// timestamps above.
        /// </summary>
        public List<ProfileAssignment> Profiles { get; set; }

        public class ProfileAssignmentBase
        {
            public Guid Id { get; set; }
            public string Name { get; set; }
        }

        /// <summary>
        /// A profile of the occurrence with its own done and cancelled state.
        /// </summary>
        public class ProfileAssignment : ProfileAssignmentBase
        {
            public bool Confirmed { get; set; }
            public bool Cancelled { get; set; }
        }

        public class CarerAssignment
        {
        }

        public class PositionAssignment
        {
        }
    }
}
