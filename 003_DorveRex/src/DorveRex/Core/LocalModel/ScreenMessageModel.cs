/*
 * Local SQLite rows for screen messages and their exception dates, with conversions to and from
 * the screen message contracts. Each date is held in an [Ignore]d property and persisted through a
 * companion ...DB property. When the row is read for saving, that property re-tags the ticks as
 * Utc, and when a row is loaded it re-tags them as Unspecified, so only the kind changes and never
 * the ticks. Type and interval settings are stored as ints behind typed [Ignore]d wrappers. Child
 * profile links and exception dates are [Ignore]d and are not kept in the message row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JaltaLin.Contracts;
using SQLite;

namespace DorveRex.Core.LocalModel
{
    /// <summary>
    /// One stored exception date for a screen message, joined to it through ScreenMessageId; SQLite
    /// assigns the int key.
    /// </summary>
    public class ScreenMessageExceptionModel
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public Guid ScreenMessageId { get; set; }
        public DateTime? DateTimeDB
        {
            // Same Utc/Unspecified re-tagging as the ValidFrom pair below, with null passed
            // through in both directions.
            get { return DateTime == null ? null : (DateTime?)new DateTime(DateTime.Value.Ticks, DateTimeKind.Utc); }
            set { if (value == null) DateTime = null; else DateTime = new DateTime(value.Value.Ticks, DateTimeKind.Unspecified); }
        }

        [Ignore]
        public DateTime? DateTime { get; set; }
    }
    public class ScreenMessageModel : IDeletableSynchronizable
    {
        public ScreenMessageModel()
        {
            Id = System.Guid.NewGuid();
        }

        public static ScreenMessageModel FromContract(ScreenMessageOccurrenceContract contract)
        {
            var result = new ScreenMessageModel();
            result.FillFromContract(contract);
            return result;
        }

        public static ScreenMessageModel FromContract(ScreenMessageContract contract)
        {
            var result = new ScreenMessageModel();
            result.FillFromContract(contract);
            return result;
        }

        /// <summary>
        /// Copies the scalar fields, then rebuilds the child profile links so that each one's
        /// ScreenMessageId equals this contract's Id. A null ProfileScreenMessages list stays null
        /// rather than becoming empty.
        /// </summary>
        public void FillFromContract(ScreenMessageContract contract)
        {
            ModelHelper.CopySimpleProperties(contract, this);
            Exceptions = contract.Exceptions;
            ProfileScreenMessages = contract.ProfileScreenMessages?.Select(c =>
            {
                var model = ProfileScreenMessageModel.FromContract(c);
                model.ScreenMessageId = contract.Id;
                return model;
            }).ToList();
        }

        /// <summary>
        /// Same steps as the ScreenMessageContract overload, with Id taken from the occurrence
        /// contract.
        /// </summary>
        public void FillFromContract(ScreenMessageOccurrenceContract contract)
        {
            ModelHelper.CopySimpleProperties(contract, this);
            Exceptions = contract.Exceptions;
            ProfileScreenMessages = contract.ProfileScreenMessages?.Select(c => {
                var model = ProfileScreenMessageModel.FromContract(c);
                model.ScreenMessageId = contract.Id;
                return model;
            }).ToList();
        }

        /// <summary>
        /// Each child is converted with its own ToContract, and a null child list is sent as null.
        /// </summary>
        public ScreenMessageContract ToContract()
        {
            var result = new ScreenMessageContract();
            ModelHelper.CopySimpleProperties(this, result);
            result.ProfileScreenMessages = ProfileScreenMessages?.Select(c => c.ToContract()).ToList();
            result.Exceptions = Exceptions;
            return result;
        }

        public bool Modified { get; set; }
        public bool Deleted { get; set; }

        [PrimaryKey]
        public Guid Id { get; set; }
        public bool Readonly { get; set; }
        public string Message { get; set; }
        public bool Primary { get; set; }
        /// <summary>
        /// SQLite reads this getter when saving and calls the setter when loading. The ticks never
        /// change, only the kind, so a loaded ValidFrom is always Unspecified.
        /// </summary>
        public DateTime ValidFromDB
        {
            get { return new DateTime(ValidFrom.Ticks, DateTimeKind.Utc); }
            set { ValidFrom = new DateTime(value.Ticks, DateTimeKind.Unspecified); }
        }

        [Ignore]
        public DateTime ValidFrom { get; set; }

        public DateTime? ValidToDB
        {
            get { return ValidTo == null ? null : (DateTime?)new DateTime(ValidTo.Value.Ticks, DateTimeKind.Utc); }
            set { if(value == null) ValidTo = null; else ValidTo = new DateTime(value.Value.Ticks, DateTimeKind.Unspecified); }
        }

        [Ignore]
        public DateTime? ValidTo { get; set; }

        public DateTime? LeaveTimeDB
        {
            get { return LeaveTime == null ? null : (DateTime?)new DateTime(LeaveTime.Value.Ticks, DateTimeKind.Utc); }
            set { if (value == null) LeaveTime = null; else LeaveTime = new DateTime(value.Value.Ticks, DateTimeKind.Unspecified); }
        }

        [Ignore]
        public DateTime? LeaveTime { get; set; }

        public bool FullDay { get; set; }
        public int IntervalTypeValue { get; set; }
        public int? Interval { get; set; }
        public int? WeekDaysValue { get; set; }
        public int? WeekOfMonthNumberValue { get; set; }
        public bool WeekOfMonthMode { get; set; }
        public Guid? ModifiedById { get; set; }
        public DateTime ModifiedAt { get; set; }

        public int? BirthDay { get; set; }
        public int? BirthMonth { get; set; }
        public int? BirthYear { get; set; }
        public bool? ShowAge { get; set; }
        public string BirthdayName { get; set; }
        public int TypeValue { get; set; }
        public Guid? EventScheduleId { get; set; }

        /// <summary>
        /// Casts the stored int directly, so a TypeValue with no matching MessageType member still
        /// yields that numeric value instead of failing.
        /// </summary>
        [Ignore]
        public MessageType Type
        {
            get { return (MessageType)TypeValue; }
            set { TypeValue = (int)value; }
        }
        [Ignore]
        public List<ProfileScreenMessageModel> ProfileScreenMessages { get; set; }
        [Ignore]
        public List<DateTime> Exceptions { get; set; }

        [Ignore]
        public IntervalTypes IntervalType {
            get => (IntervalTypes)IntervalTypeValue;
            // IntervalTypeValue is written first, so the WeekDays and WeekOfMonthNumber setters
            // below see the new type. Leaving WeekDays clears the weekday value, and any type
            // other than Yearly or Monthly clears the week-of-month value.
            set
            {
                IntervalTypeValue = (int)value;
                if (value != IntervalTypes.WeekDays) WeekDays = null;
                if (value != IntervalTypes.Yearly && value != IntervalTypes.Monthly) WeekOfMonthNumber = null;
            }
        }

        [Ignore]
        public WeekDaysInterval? WeekDays
        {
            // Reports the stored weekdays only while IntervalType is WeekDays. Under any other
            // type it reads as null, even if WeekDaysValue holds a number.
            get => IntervalType != IntervalTypes.WeekDays || WeekDaysValue == null ? null : (WeekDaysInterval?)WeekDaysValue;
            set
            {
                if (IntervalType != IntervalTypes.WeekDays || value == null) WeekDaysValue = null;
                WeekDaysValue = (int?)(byte?)value;
            }
        }
        [Ignore]
        public WeekOfMonth? WeekOfMonthNumber
        {
            // Likewise, this reads as non-null only under Yearly or Monthly intervals.
            get => (IntervalType != IntervalTypes.Yearly && IntervalType != IntervalTypes.Monthly) || WeekOfMonthNumberValue == null ? null : (WeekOfMonth?)WeekOfMonthNumberValue;
            set
            {
                if ((IntervalType != IntervalTypes.Yearly && IntervalType != IntervalTypes.Monthly) || value == null) WeekOfMonthNumberValue = null;
                WeekOfMonthNumberValue = (int?)(byte?)value;
            }
        }

        /// <summary>
        /// Not persisted, and none of the conversions here set it.
        /// </summary>
        [Ignore]
        public DateTime OccurrenceTime { get; set; }
    }
}
