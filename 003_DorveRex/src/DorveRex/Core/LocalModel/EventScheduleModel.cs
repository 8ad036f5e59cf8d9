/*
 * Keeps an event schedule in SQLite and converts it to and from EventScheduleContract. Enum-typed
 * properties are ignored by the table and read and write integer ...Value columns. Dates use
 * paired ...DB properties that keep the ticks and swap only the Kind. Child lists such as profile
 * schedules, tasks and exceptions are ignored columns that the contract conversions fill and read.
 * FillFromContract can limit an update to named properties, which the FromContract overloads leave
 * null so that everything is copied.
 */
using JaltaLin.Contracts;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using System.Linq;

namespace DorveRex.Core.LocalModel
{
    public class EventScheduleModel : IDeletableSynchronizable
    {
        public EventScheduleModel()
        {
            // A fresh schedule gets its own Guid key, unlike EventScheduleMasterModel, whose Id is
            // only set from a contract.
            this.Id = Guid.NewGuid();
        }

        public bool Modified { get; set; }

        public bool Deleted { get; set; }
        
        [PrimaryKey]
        public Guid Id { get; set; }
        
        public bool ProfileEvent { get; set; }

        public bool Readonly { get; set; }

        public bool IsOrganizationEvent { get; set; }

        public bool IsVisit { get; set; }
        
        public int? Color { get; set; }

        [Ignore]
        public DateTime FirstOccurrence { get; set; }

        public DateTime FirstOccurrenceDB
        {
            // Kind relabel only: a FirstOccurrence of 08:30 Unspecified is stored as 08:30 Utc and
            // loaded back as 08:30 Unspecified.
            get { return new DateTime(this.FirstOccurrence.Ticks, DateTimeKind.Utc); }
            set { this.FirstOccurrence = new DateTime(value.Ticks, DateTimeKind.Unspecified); }
        }

        /// <summary>
        /// ValidTo is datetime until which the event occurrences are created.
        /// </summary>
        [Ignore]
        public DateTime? ValidTo { get; set; }

        /// <summary>
        /// DB datetime (= datetime for sqlite in Utc kind) until which the event occurrences are created.
        /// </summary>
        public DateTime? ValidToDB
        {
            get { return ValidTo.HasValue ? new DateTime(this.ValidTo.Value.Ticks, DateTimeKind.Utc) : (DateTime?)null; }
            set { this.ValidTo = value.HasValue ? new DateTime(value.Value.Ticks, DateTimeKind.Unspecified) : (DateTime?)null; }
        }

        public string Title { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Stored integer behind IntervalType; SQLite reads and writes this column directly, so
        /// loading a row does not run the IntervalType setter's clearing.
        /// </summary>
        public int IntervalTypeValue { get; set; }

        public int EventTypeValue { get; set; }

        /// <summary>
        /// Nth hour/day/week... or specifically one day per week, eg. every 2nd monday.
        /// </summary>
        public int? Interval { get; set; }

        /// <summary>
        /// Stored integer behind WeekDays; it can still hold a number while another interval type
        /// is active, and the WeekDays getter then hides it.
        /// </summary>
        public int? WeekDaysValue { get; set; }
        
        public bool ConfirmationRequired { get; set; }

        public int ConfirmationType { get; set; }

        /// <summary>
        /// Stored integer behind WeekOfMonthNumber, readable only while IntervalType is Monthly or
        /// Yearly.
        /// </summary>
        public int? WeekOfMonthNumberValue { get; set; }

        public bool WeekOfMonthMode { get; set; }

        [Ignore]
        public DateTime? LeaveTime { get; set; }

        public DateTime? LeaveTimeDB
        {
            get { return LeaveTime.HasValue ? new DateTime(this.LeaveTime.Value.Ticks, DateTimeKind.Utc) : (DateTime?)null; }
            set { this.LeaveTime = value.HasValue ? new DateTime(value.Value.Ticks, DateTimeKind.Unspecified) : (DateTime?)null; }
        }

        public bool FullDay { get; set; }

        public bool AssistanceNeeded { get; set; }

        public bool HideTime { get; set; }

        public bool HideOnCalendar { get; set; }

        public bool DisableModification { get; set; }

        public Guid? EventImageId { get; set; }

        public Guid? CarerId { get; set; }

        public Guid? CarerPositionId { get; set; }

        [Ignore]
        public string AssistanceCarer { get; set; }

        public Guid? EventSoundId { get; set; }

        public Guid? InfoCardId { get; set; }
        [Ignore]
        public string InfoCardName { get; set; }

        public bool AutoShowInfoCard { get; set; }

        public bool GroupingEvent { get; set; }

        /// <summary>
        /// This is part of event service
        /// </summary>
        public bool ServiceEvent { get; set; }

        public Guid? ModifiedById { get; set; }

        public DateTime ModifiedAt { get; set; }

        /// <summary>
        /// Which action is made instead the alarm signal when the event start-time is reached.
        /// </summary>
        public int ActionValue { get; set; }

        public int RemindersCount { get; set; }

        /// <summary>
        /// Not stored in this table; filled by FillFromContract and turned back into contracts by
        /// ToContract, with null staying null in both directions.
        /// </summary>
        [Ignore]
        public List<ProfileEventScheduleModel> ProfileEventSchedules { get; set; }

        [Ignore]
        public List<EventScheduleTaskModel> Tasks { get; set; }

        /// <summary>
        /// Dates excluded from the series; both conversions assign the same list instance the
        /// contract holds, not a copy.
        /// </summary>
        [Ignore]
        public List<DateTime> Exceptions { get; set; }

        [Ignore]
        public List<Guid> Tags { get; set; }

        [Ignore]
        public EventConfirmationType Confirmation
        {
            get { return (EventConfirmationType)ConfirmationType; }
            set { ConfirmationType = (int)value; }
        }

        [Ignore]
        public IntervalTypes IntervalType
        {
            get { return (IntervalTypes)IntervalTypeValue; }
            set
            {
                // The integer is written first, then dependent fields are cleared. Any type other
                // than WeekDays sets WeekDaysValue to null, and anything but Monthly or Yearly
                // sets WeekOfMonthNumberValue to null.
                IntervalTypeValue = (int)value;
                if (value != IntervalTypes.WeekDays)
                    WeekDays = null;
                if (value != IntervalTypes.Yearly && value != IntervalTypes.Monthly)
                    WeekOfMonthNumber = null;
            }
        }

        [Ignore]
        public EventTypes EventType
        {
            get { return (EventTypes)EventTypeValue; }
            set { EventTypeValue = (int)value;}
        }

        [Ignore]
        public WeekDaysInterval? WeekDays
        {
            get
            {
                // Returns null unless the schedule currently repeats by week days, even if
                // WeekDaysValue still holds a number.
                if (IntervalType != IntervalTypes.WeekDays || !WeekDaysValue.HasValue)
                    return null;
                return (WeekDaysInterval)WeekDaysValue.Value;
            }
            set
            {
                // Null clears the column; a value passes through byte before it lands in the int
                // column.
                WeekDaysValue = (byte?)value;
            }
        }

        [Ignore]
        public WeekOfMonth? WeekOfMonthNumber
        {
            get
            {
                // Only Monthly and Yearly schedules expose a week of month; for any other interval
                // type this is null.
                if ((IntervalType != IntervalTypes.Yearly && IntervalType != IntervalTypes.Monthly) 
                    || !WeekOfMonthNumberValue.HasValue)
                    return null;
                return (WeekOfMonth)WeekOfMonthNumberValue.Value;
            }
            set
            {
                WeekOfMonthNumberValue = (byte?)value;
            }
        }

        [Ignore]
        public EventActions Action
        {
            get { return (EventActions)ActionValue; }
            set { ActionValue = (byte)value; }
        }
        
        /// <summary>
        /// Series this schedule belongs to; the segment FromContract overloads set it from
        /// SeriesId.
        /// </summary>
        public Guid? EventScheduleMasterId { get; set; }
        
        public bool SegmentDateModified { get; set; }

        /// <summary>
        /// Schedule is music based. Having special StateOfMind to be played.
        /// </summary>
        public bool Special { get; set; }

        public bool JournalEntryRequiredOnDone { get; set; }

        public bool SpecialAssistanceNeeded { get; set; }

        private void AddPropertyIfModified<TProperty>(Expression<Func<EventScheduleModel, TProperty>> path, object value, List<string> modifiedProperties)
        {
            var member = ((MemberExpression)path.Body).Member;
            var propertyName = member.Name;
            var currentValue = ((PropertyInfo)member).GetValue(this);

            if (currentValue == null)
            {
                if (value != null)
                    modifiedProperties.Add(propertyName);
            }
            else if (!currentValue.Equals(value))
                modifiedProperties.Add(propertyName);
        }

        public static EventScheduleModel FromContract(EventScheduleContract contract)
        {
            // Full import: there is no property filter, and all profile schedules are kept,
            // deleted ones included.
            var localSchedule = new EventScheduleModel();

            localSchedule.FillFromContract(contract);

            return localSchedule;
        }

        public static EventScheduleModel FromContract(EventScheduleSegmentContract contract, bool excludeDeletedProfileSchedules = false)
        {
            var localSchedule = new EventScheduleModel();

            // The segment contract is handled by the general EventScheduleContract overload. The
            // series link is then stored as EventScheduleMasterId, and the result is a plain
            // EventScheduleModel, not an EventScheduleSegment.
            localSchedule.FillFromContract(contract, excludeDeletedProfileSchedules:excludeDeletedProfileSchedules);
            localSchedule.EventScheduleMasterId = contract.SeriesId;

            return localSchedule;
        }
        
        public void FillFromContract(EventScheduleContract contract, List<string> propertiesToUpdate = null, bool excludeDeletedProfileSchedules = false)
        {
            ModelHelper.CopySimpleProperties(contract, this, propertiesToUpdate);

            // A null list means a full update. When a list is given, Exceptions and Tasks are
            // replaced only if named in it, so a list of just "Title" leaves both untouched.
            if (propertiesToUpdate == null || propertiesToUpdate.Contains("Exceptions"))
                this.Exceptions = contract.Exceptions;
            // Profile schedules are rebuilt on every call regardless of propertiesToUpdate. With
            // excludeDeletedProfileSchedules true, entries marked Deleted are dropped; a null
            // contract list leaves this null, and each rebuilt entry is pointed at contract.Id.
            this.ProfileEventSchedules = contract.ProfileEventSchedules?.Where(pes => !excludeDeletedProfileSchedules || !pes.Deleted).Select(c =>
            {
                var eventScheduleProfile = ProfileEventScheduleModel.FromContract(c);
                eventScheduleProfile.EventScheduleId = contract.Id;
                return eventScheduleProfile;
            }).ToList();
            if (propertiesToUpdate == null || propertiesToUpdate.Contains("Tasks"))
                this.Tasks = contract.Tasks?.Select(c =>
                {
                    var eventScheduleTask = EventScheduleTaskModel.FromContract(c);
                    // Each task is tied to contract.Id so it can be found through the indexed
                    // EventScheduleId column.
                    eventScheduleTask.EventScheduleId = contract.Id;
                    return eventScheduleTask;
                }).ToList();
        }

        public EventScheduleContract ToContract(List<ScreenMessageModel> reminders = null)
        {
            var contract = new EventScheduleContract();

            ModelHelper.CopySimpleProperties(this, contract);
            
            // ModifiedAt is assigned explicitly after the generic copy, so the contract carries
            // this value whatever the copy did.
            contract.ModifiedAt = this.ModifiedAt;
            // Exceptions goes out as the same list instance; profile schedules and tasks become
            // new lists of converted contracts, or null when absent.
            contract.Exceptions = this.Exceptions;
            contract.ProfileEventSchedules = this.ProfileEventSchedules?.Select(c => c.ToContract()).ToList();
            contract.Tasks = this.Tasks?.Select(c => c.ToContract()).ToList();

            return contract;
        }
    }
}
