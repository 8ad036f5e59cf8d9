/*
 * Describes a screen message with its validity window, repeat rule, birthday fields and the
 * profiles it is shown on. The repeat rule is stored in integer properties that Newtonsoft.Json
 * serializes, while the enum-typed IntervalType, WeekDays, WeekOfMonthNumber and Type are ignored
 * wrappers over them. Setting IntervalType clears the week-day and week-of-month values that the
 * new interval does not use.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace JaltaLin.Contracts
{
    public class ScreenMessageContract
    {
        /// <summary>
        /// Only ProfileScreenMessages starts as an empty list; Exceptions stays null until
        /// assigned.
        /// </summary>
        public ScreenMessageContract()
        {
            ProfileScreenMessages = new List<ProfileScreenMessageContract>();
        }

        public Guid Id { get; set; }
        public bool Readonly { get; set; }
        public string Message { get; set; }
        public bool Primary { get; set; }
        public DateTime ValidFrom { get; set; }
        public DateTime? ValidTo { get; set; }
        public DateTime? LeaveTime { get; set; }
        public bool FullDay { get; set; }

        public int IntervalTypeValue { get; set; }

        /// <summary>
        /// Setting Monthly keeps WeekOfMonthNumberValue but clears WeekDaysValue; setting WeekDays
        /// clears WeekOfMonthNumberValue. JSON deserialization writes the Value properties
        /// directly, so these side effects do not run then.
        /// </summary>
        [JsonIgnore]
        public IntervalTypes IntervalType { get => (IntervalTypes)IntervalTypeValue; set { IntervalTypeValue = (int)value; if (value != IntervalTypes.WeekDays) WeekDays = null; if (value != IntervalTypes.Yearly && value != IntervalTypes.Monthly) WeekOfMonthNumber = null; } }

        public int? Interval { get; set; }
        public int? WeekDaysValue { get; set; }

        /// <summary>
        /// The getter returns null unless IntervalType is WeekDays, whatever WeekDaysValue holds.
        /// </summary>
        [JsonIgnore]
        public WeekDaysInterval? WeekDays { get => IntervalType != IntervalTypes.WeekDays ? null : (WeekDaysInterval?)WeekDaysValue; set { if (IntervalType != IntervalTypes.WeekDays || value == null) WeekDaysValue = null; WeekDaysValue = (int?)(byte?)value; } }

        public int? WeekOfMonthNumberValue { get; set; }

        /// <summary>
        /// Likewise, the getter returns null unless IntervalType is Yearly or Monthly.
        /// </summary>
        [JsonIgnore]
        public WeekOfMonth? WeekOfMonthNumber { get => IntervalType != IntervalTypes.Yearly && IntervalType != IntervalTypes.Monthly ? null : (WeekOfMonth?)WeekOfMonthNumberValue; set { if ((IntervalType != IntervalTypes.Yearly && IntervalType != IntervalTypes.Monthly) || value == null) WeekOfMonthNumberValue = null; WeekOfMonthNumberValue = (int?)(byte?)value; } }

        public bool WeekOfMonthMode { get; set; }

        public DateTime ModifiedAt { get; set; }
        public string ModifiedBy { get; set; }
        public Guid? ModifiedById { get; set; }

        public IList<ProfileScreenMessageContract> ProfileScreenMessages { get; set; }
        public List<DateTime> Exceptions { get; set; }

        public int? BirthDay { get; set; }
        public int? BirthMonth { get; set; }
        public int? BirthYear { get; set; }
        public string BirthdayName { get; set; }
        public bool? ShowAge { get; set; }

        public int TypeValue { get; set; }
        [JsonIgnore]
        public MessageType Type { get => (MessageType)TypeValue; set => TypeValue = (int)value; }

        public Guid? SettingsId { get; set; }
        public Guid? EventScheduleId { get; set; }
    }
}
