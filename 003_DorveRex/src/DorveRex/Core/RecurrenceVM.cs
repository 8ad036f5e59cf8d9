/*
 * Holds the repetition settings for a picker page and derives the visibility, enabled state,
 * labels and validation texts that the page binds to. Pickers bind to list indexes, which are
 * turned into IntervalTypes and WeekOfMonth by casting, and week-day switches read and write
 * single bits of WeekDays. Each backing field is changed through Set, which announces only a real
 * change. Changes to the type, week days, dates or end flag then call RefreshModel, which
 * announces every property, so computed labels and flags such as IsRepCountError update with them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using JaltaLin.Contracts;

namespace DorveRex.Core
{
    /// <summary>
    /// Repetition settings of an event or message: the interval type (list index = IntervalTypes
    /// value), every how many units, the week-of-month mode for monthly and yearly repeats, the
    /// week days (WeekDaysInterval bits) and the end of the series.
    /// </summary>
    public class RecurrenceVM : INotifyPropertyChanged
    {
        /// <summary>
        /// Upper end of the "repeat every" picker: RepEveryList runs from "1" to "30".
        /// </summary>
        static readonly int MaxRepeatEvery = 30;

        public RecurrenceVM(bool hasModifyPermission)
        {
            HasModifyPermission = hasModifyPermission;
            // RecurrenceType casts the index straight to IntervalTypes, so this order has to match
            // the enum values, and index 0 has to be the value IsRecurrence treats as Single.
            RecTypeList = new List<string> { AppResources.None, AppResources.Daily, AppResources.Weekly, AppResources.Monthly, AppResources.Yearly, AppResources.WeekDays };
            // Index i stands for an interval of i + 1 units: index 0 means every unit, index 29
            // every 30.
            RepEveryList = Enumerable.Range(1, MaxRepeatEvery).Select(i => i.ToString()).ToList();
            RepMonthList = new List<string> { AppResources.First, AppResources.Second, AppResources.Third, AppResources.Fourth, AppResources.Last };
            // Start and end both begin as today, so a new series has no end-before-start error,
            // and the fields are set directly without notifications.
            _StartDate = DateTime.Today;
            _ValidTo = DateTime.Today;
        }

        public bool HasModifyPermission { get; }
        public ICommand DoneCommand { get; set; }
        public ICommand CancelCommand { get; set; }

        public IList<string> RecTypeList { get; }
        public IList<string> RepEveryList { get; }
        public IList<string> RepMonthList { get; }

        int _RecTypeIndex;
        public int RecTypeIndex
        {
            get => _RecTypeIndex;
            // A new type changes which rows are shown and which unit label applies, so everything
            // is announced again.
            set { if (Set(ref _RecTypeIndex, value)) RefreshModel(); }
        }

        /// <summary>
        /// Index 5 (WeekDays) and any other index are cast the same way; nothing here checks the
        /// range.
        /// </summary>
        public IntervalTypes RecurrenceType => (IntervalTypes)RecTypeIndex;

        int _RepEveryIndex;
        public int RepEveryIndex
        {
            get => _RepEveryIndex;
            set => Set(ref _RepEveryIndex, value);
        }

        int _RepEveryMonthIndex;
        public int RepEveryMonthIndex
        {
            get => _RepEveryMonthIndex;
            set => Set(ref _RepEveryMonthIndex, value);
        }

        /// <summary>
        /// Shifted by one: picker index 0 (First) gives WeekOfMonth value 1, index 4 (Last) gives
        /// value 5.
        /// </summary>
        public WeekOfMonth RepEveryMonth => (WeekOfMonth)(RepEveryMonthIndex + 1);

        bool _RecWeekOfMonthMode;
        public bool RecWeekOfMonthMode
        {
            get => _RecWeekOfMonthMode;
            set
            {
                // Both dependent properties are computed from this one, so they are announced only
                // when it really changes.
                if (Set(ref _RecWeekOfMonthMode, value))
                {
                    NotifyPropertyChanged(nameof(RecDayOfMonthMode));
                    NotifyPropertyChanged(nameof(IsRepWeekOfMonthEnabled));
                }
            }
        }

        /// <summary>
        /// The other choice of the monthly mode: the same day number each month.
        /// </summary>
        public bool RecDayOfMonthMode
        {
            get => !RecWeekOfMonthMode;
            // Goes through RecWeekOfMonthMode, so a single field holds both radio choices and the
            // notifications are raised there.
            set => RecWeekOfMonthMode = !value;
        }

        public bool IsRepWeekOfMonthEnabled => HasModifyPermission && RecWeekOfMonthMode;

        byte _WeekDays;
        public byte WeekDays
        {
            get => _WeekDays;
            // The seven day switches are computed from this byte and have no fields of their own,
            // so a full refresh is what updates them on screen.
            set { if (Set(ref _WeekDays, value)) RefreshModel(); }
        }

        DateTime _StartDate;
        public DateTime StartDate
        {
            get => _StartDate;
            // The start date feeds the formatted start, the day number, the weekday and month
            // labels and the end check.
            set { if (Set(ref _StartDate, value)) RefreshModel(); }
        }

        DateTime _ValidTo;
        public DateTime ValidTo
        {
            get => _ValidTo;
            set { if (Set(ref _ValidTo, value)) RefreshModel(); }
        }

        bool _NoEndDate;
        public bool NoEndDate
        {
            get => _NoEndDate;
            // Toggling the end flag changes IsValidToEnabled and whether an early end date counts
            // as an error.
            set { if (Set(ref _NoEndDate, value)) RefreshModel(); }
        }

        public bool IsRecurrence => RecurrenceType != IntervalTypes.Single;
        /// <summary>
        /// Single and WeekDays have no "every n" interval; the week-days type uses WeekDays bits
        /// instead.
        /// </summary>
        bool HasInterval => RecurrenceType == IntervalTypes.Daily || RecurrenceType == IntervalTypes.Weekly || RecurrenceType == IntervalTypes.Monthly || RecurrenceType == IntervalTypes.Yearly;
        public bool RepeatEveryLabelVisible => HasInterval;
        public bool RepeatEveryPickerVisible => HasInterval;
        public bool RecMonthlyVisible => RecurrenceType == IntervalTypes.Monthly || RecurrenceType == IntervalTypes.Yearly;
        public bool RecWeekdaysVisible => RecurrenceType == IntervalTypes.WeekDays;
        public bool IsValidToEnabled => HasModifyPermission && !NoEndDate;
        public bool NoEndDateEnabled => HasModifyPermission;

        public string RecurringLabel => AppResources.RepetitionSettheEventRepeat;
        public string RepeatEveryLabel => AppResources.RepetitionSettheEventRepeat;
        public string ValidToLabel => AppResources.SeriesEndDate;
        public string StartDateFormatted => AppResources.StartAt + " " + StartDate.ToString("ddd, d MMM yyyy", CultureSettings.CurrentCulture);

        public string RepeatEveryUnitLabel
        {
            get
            {
                switch (RecurrenceType)
                {
                    case IntervalTypes.Daily: return AppResources.days_braces;
                    case IntervalTypes.Weekly: return AppResources.weeks_braces;
                    case IntervalTypes.Monthly: return AppResources.monthsOn;
                    case IntervalTypes.Yearly: return AppResources.yearsOn;
                    default: return string.Empty;
                }
            }
        }

        public string RecMonthlyDayMonthLabel => AppResources.DayCapital + " " + StartDate.Day;
        public string RecTheMonthlyDayWeekLabel => CultureSettings.GetCultureFullDayName(StartDate.DayOfWeek, true);
        /// <summary>
        /// A yearly repeat by week of month also names the month.
        /// </summary>
        public string RecCounterLabel => RecurrenceType == IntervalTypes.Yearly ? StartDate.ToString("MMMM", CultureSettings.CurrentCulture) : string.Empty;

        public string RecWeekdayMondayLabel => CultureSettings.GetCultureFullDayName(DayOfWeek.Monday, true);
        public string RecWeekdayTuesdayLabel => CultureSettings.GetCultureFullDayName(DayOfWeek.Tuesday, true);
        public string RecWeekdayWednesdayLabel => CultureSettings.GetCultureFullDayName(DayOfWeek.Wednesday, true);
        public string RecWeekdayThursdayLabel => CultureSettings.GetCultureFullDayName(DayOfWeek.Thursday, true);
        public string RecWeekdayFridayLabel => CultureSettings.GetCultureFullDayName(DayOfWeek.Friday, true);
        public string RecWeekdaySaturdayLabel => CultureSettings.GetCultureFullDayName(DayOfWeek.Saturday, true);
        public string RecWeekdaySundayLabel => CultureSettings.GetCultureFullDayName(DayOfWeek.Sunday, true);

        public bool RecWeekdayMondaySwitch { get => HasDay(WeekDaysInterval.Monday); set => SetDay(WeekDaysInterval.Monday, value); }
        public bool RecWeekdayTuesdaySwitch { get => HasDay(WeekDaysInterval.Tuesday); set => SetDay(WeekDaysInterval.Tuesday, value); }
        public bool RecWeekdayWednesdaySwitch { get => HasDay(WeekDaysInterval.Wednesday); set => SetDay(WeekDaysInterval.Wednesday, value); }
        public bool RecWeekdayThursdaySwitch { get => HasDay(WeekDaysInterval.Thursday); set => SetDay(WeekDaysInterval.Thursday, value); }
        public bool RecWeekdayFridaySwitch { get => HasDay(WeekDaysInterval.Friday); set => SetDay(WeekDaysInterval.Friday, value); }
        public bool RecWeekdaySaturdaySwitch { get => HasDay(WeekDaysInterval.Saturday); set => SetDay(WeekDaysInterval.Saturday, value); }
        public bool RecWeekdaySundaySwitch { get => HasDay(WeekDaysInterval.Sunday); set => SetDay(WeekDaysInterval.Sunday, value); }

        bool HasDay(WeekDaysInterval day) => (WeekDays & (byte)day) != 0;

        void SetDay(WeekDaysInterval day, bool on)
        {
            // Sets or clears only this day's bit: with two days chosen, turning one off keeps the
            // other, since & ~ masks out a single bit; the int result of ~ is cast back to byte.
            WeekDays = (byte)(on ? WeekDays | (byte)day : WeekDays & ~(byte)day);
        }

        /// <summary>
        /// An end before the start is an error; week days without a day chosen is a warning;
        /// otherwise the repetition hint is shown.
        /// </summary>
        public bool IsRepCountError => IsRecurrence && !NoEndDate && ValidTo.Date < StartDate.Date;
        /// <summary>
        /// Only dates are compared, so an end on the start day is allowed; with start on the 10th
        /// and end on the 9th, the error shows unless NoEndDate is on or the type is none.
        /// </summary>
        public bool IsRepCountWarning => !IsRepCountError && RecurrenceType == IntervalTypes.WeekDays && WeekDays == 0;
        /// <summary>
        /// At most one of the error, warning and info flags is true, and for the none type all
        /// three are false.
        /// </summary>
        public bool IsRepCountInfo => IsRecurrence && !IsRepCountError && !IsRepCountWarning;

        public string RepetitionCountMessage => IsRepCountError ? AppResources.RecurrenceDateMustbeLater
            : IsRepCountWarning ? AppResources.SelectDayWeekRecurrence
            : AppResources.RepetitionSettheEventRepeat;

        /// <summary>
        /// The type name, with the interval when it is more than one unit.
        /// </summary>
        public string GenerateRecurrenceLabel()
        {
            // The index is clamped into the list, so -1 shows the first entry and 9 shows the last
            // instead of throwing.
            var label = RecTypeList[Math.Max(0, Math.Min(RecTypeIndex, RecTypeList.Count - 1))];
            // Index 0 means one unit and adds nothing; Weekly with RepEveryIndex 2 gives the
            // Weekly text followed by " (3 ", the weeks unit label and ")".
            if (HasInterval && RepEveryIndex > 0)
                label += " (" + (RepEveryIndex + 1) + " " + RepeatEveryUnitLabel + ")";
            return label;
        }

        /// <summary>
        /// Announces every property again, for the labels that follow the dates and the type.
        /// </summary>
        public void RefreshModel()
        {
            // By the INotifyPropertyChanged convention an empty property name tells bindings that
            // all properties changed.
            NotifyPropertyChanged(string.Empty);
        }

        bool Set<V>(ref V field, V value, [CallerMemberName] string propertyName = "")
        {
            // An unchanged value returns false, so callers skip RefreshModel and no notification
            // is raised.
            if (Equals(field, value))
                return false;
            field = value;
            NotifyPropertyChanged(propertyName);
            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
