/*
 * Carries one event schedule as it is exchanged in JSON: identity, timing, display flags,
 * recurrence settings, reminders, tasks and audit fields. Each enum-typed member is a JsonIgnore
 * view over an int property. Only the int values are serialized, and the enum views cast them on
 * read and write. Setting IntervalType also clears the week-day and week-of-month values that the
 * new interval type does not use. The WeekDays and WeekOfMonthNumber getters hide stored numbers
 * whose interval type does not match. Newtonsoft assigns the int properties directly, so that
 * clearing does not run during deserialization.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace JaltaLin.Contracts
{
    public class EventScheduleContract
    {
        public Guid Id { get; set; }
        public bool Deleted { get; set; }

        public bool ProfileEvent { get; set; }

        public bool Readonly { get; set; }

        public bool IsOrganizationEvent { get; set; }

        public Guid? LocationId { get; set; }
        public DateTime FirstOccurrence { get; set; }
        public DateTime? ValidTo { get; set; }

        public bool FullDay { get; set; }
        public bool IsVisit { get; set; }

        public string Title { get; set; }
        public string Description { get; set; }

        public bool GroupingEvent { get; set; }


        public bool ServiceEvent { get; set; }

        public int EventTypeValue { get; set; }

        /// <summary>
        /// Left out of JSON; EventTypeValue is the serialized form, and any int it holds is cast to
        /// EventTypes without a check, whether or not the enum defines that value.
        /// </summary>
        [JsonIgnore]
        public EventTypes EventType
        {
            get => (EventTypes)EventTypeValue;
            set
            {
                EventTypeValue = (int)value;
            }
        }

        public int IntervalTypeValue { get; set; }

        [JsonIgnore]
        public IntervalTypes IntervalType
        {
            get
            {
                return (IntervalTypes)IntervalTypeValue;
            }
            set
            {
                IntervalTypeValue = (int)value;
                // IntervalTypeValue is assigned first, so the WeekDays and WeekOfMonthNumber
                // setters already see the new type; assigning null through them leaves the stored
                // int null in every case.
                if (value != IntervalTypes.WeekDays)
                    WeekDays = null;

                // Only Monthly and Yearly keep a week-of-month value; switching from Monthly to
                // WeekDays clears WeekOfMonthNumberValue but keeps WeekDaysValue.
                if (value != IntervalTypes.Yearly && value != IntervalTypes.Monthly)
                    WeekOfMonthNumber = null;
            }
        }

        public int? Interval { get; set; }

        public int? WeekDaysValue { get; set; }

        [JsonIgnore]
        public WeekDaysInterval? WeekDays
        {
            get
            {
                // Returns null whenever the interval type is not WeekDays, even if WeekDaysValue
                // holds a number; with IntervalType Monthly and WeekDaysValue 5, WeekDays reads
                // null while 5 is still sent in JSON.
                if (IntervalType != IntervalTypes.WeekDays || !WeekDaysValue.HasValue)
                    return null;

                return (WeekDaysInterval)WeekDaysValue.Value;
            }
            set
            {
                if (IntervalType != IntervalTypes.WeekDays || !value.HasValue)
                    WeekDaysValue = null;

                WeekDaysValue = (int?)(byte?)value;
            }
        }
        public bool ConfirmationRequired { get; set; }
        public int ConfirmationType { get; set; }

        public int? WeekOfMonthNumberValue { get; set; } = null;

        [JsonIgnore]
        public WeekOfMonth? WeekOfMonthNumber
        {
            get
            {
                // Same rule as WeekDays: the stored number shows through only when the interval
                // type is Yearly or Monthly.
                if ((IntervalType != IntervalTypes.Yearly && IntervalType != IntervalTypes.Monthly) || !WeekOfMonthNumberValue.HasValue)
                    return null;

                return (WeekOfMonth)WeekOfMonthNumberValue.Value;
            }
            set
            {
                if ((IntervalType != IntervalTypes.Yearly && IntervalType != IntervalTypes.Monthly) || !value.HasValue)
                    WeekOfMonthNumberValue = null;

                WeekOfMonthNumberValue = (int?)(byte?)value;
            }
        }
        public bool WeekOfMonthMode { get; set; }

        public DateTime? LeaveTime { get; set; }

        public bool AssistanceNeeded { get; set; }
        public bool SpecialAssistanceNeeded { get; set; }
        public bool HideTime { get; set; }
        public bool HideOnCalendar { get; set; }
        public bool DisableModification { get; set; }

        public Guid? EventImageId { get; set; }

        public Guid? InfoCardId { get; set; }
        public string InfoCardName { get; set; }

        public bool AutoShowInfoCard { get; set; }

        public Guid? CarerId { get; set; }
        public Guid? CarerPositionId { get; set; }
        public string AssistanceCarer { get; set; }

        public Guid? EventSoundId { get; set; }

        public DateTime ModifiedAt { get; set; }
        public string ModifiedBy { get; set; }
        public Guid? ModifiedById { get; set; }


        public int ActionValue { get; set; }

        /// <summary>
        /// Left out of JSON like the other enum views; ActionValue is the serialized form.
        /// </summary>
        [JsonIgnore]
        public EventActions Action
        {
            get
            {
                return (EventActions)ActionValue;
            }
            set
            {
                ActionValue = (byte)value;
            }
        }

        public List<ScreenMessageContract> Reminders { get; set; }
        public List<ProfileEventScheduleContract> ProfileEventSchedules { get; set; }

        public List<DateTime> Exceptions { get; set; }

        public List<Guid> Tags { get; set; }

        public List<EventScheduleTaskContract> Tasks { get; set; }

        public int? Color { get; set; }


        /// <summary>
        /// Kept apart from Reminders, and nothing in this class keeps it equal to Reminders.Count.
        /// </summary>
        public int RemindersCount { get; set; }
        public bool Special { get; set; }

        public bool JournalEntryRequiredOnDone { get; set; }

        public EventInfoContract TaskEventInfo { get; set; }
    }
}
