/*
 * Turns message edit view-model data into ScreenMessageModel records. ScreenMessageFactory sends
 * birthday messages to BirthdayFactory and others to RegularMessageFactory, copies recurrence
 * settings from the shared RecurrenceVM for non-birthday messages, and then rebuilds the profile
 * links for every message. Create builds a new model; Update overwrites fields of an existing one.
 */
using Cyvimex;
using DorveRex.Core.LocalModel;
using JaltaLin.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorveRex.Core.Business
{
    public class BirthdayFactory
    {
        /// <summary>
        /// birthMonth is zero-based: every stored month and date adds 1, so 0 means January.
        /// </summary>
        public ScreenMessageModel Create(string name, int birthDay, int birthMonth, int? birthYear, bool showAge)
        {
            var calculatedYear = CalculateValidYear(birthYear, birthMonth + 1, birthDay);

            // ShowAge is forced false without a year, and ValidFrom uses the birth year or, when
            // there is none, the year from CalculateValidYear; the message repeats yearly as a
            // full-day item.
            var birthday = new ScreenMessageModel
            {
                Type = MessageType.Birthday,
                Message = "",
                BirthdayName = name,
                BirthDay = birthDay,
                BirthMonth = birthMonth + 1,
                BirthYear = birthYear,
                ShowAge = (birthYear == null) ? false : showAge,
                ValidFrom = new DateTime(calculatedYear, birthMonth + 1, birthDay),
                LeaveTime = DateTime.UtcNow,
                WeekOfMonthMode = false,
                IntervalTypeValue = (int)IntervalTypes.Yearly,  /// yearly means birthday every year
                Interval = 1,
                FullDay = true,
                ModifiedAt = DateTime.UtcNow
            };

            return birthday;
        }

        /// <summary>
        /// Changes only the birthday fields, ValidFrom and Message; Type, recurrence and the other
        /// fields keep their values.
        /// </summary>
        public void Update(ScreenMessageModel msg, string name, int birthDay, int birthMonth, int? birthYear, bool? showAge)
        {
            var calculatedYear = CalculateValidYear(birthYear, birthMonth + 1, birthDay);

            msg.BirthDay = birthDay;
            msg.BirthMonth = birthMonth + 1;
            msg.BirthYear = birthYear;
            msg.ShowAge = (birthYear == null) ? false : showAge;
            msg.ValidFrom = new DateTime(calculatedYear, birthMonth + 1, birthDay); ;
            msg.BirthdayName = name;
            msg.Message = "";
        }

        /// <summary>
        /// Without a birth year the current year is used, except that 29 February is moved back to
        /// a year divisible by 4 so the date can be built: 2023 - 3 = 2020.
        /// </summary>
        private int CalculateValidYear(int? birthYear, int birthMonth, int birthDay)
        {
            if (birthYear == null)
            {
                birthYear = DateTime.Now.Year;

                // handle 29th of February
                if (birthMonth == 2 && birthDay == 29)
                {
                    birthYear = birthYear - (birthYear % 4);
                }
            }

            return (int)birthYear;
        }
    }
    
    public class RegularMessageFactory
    {
        public ScreenMessageModel Create(MessageDetailsVM vm)
        {
            var newMsg = new ScreenMessageModel();
            RemapDataFromVM(newMsg, vm);

            return newMsg;
        }

        public void Update(ScreenMessageModel msg, MessageDetailsVM vm)
        {
            RemapDataFromVM(msg, vm);
            // The existing guid is set after remapping, so the profile links built later in
            // ScreenMessageFactory.Update refer to it.
            msg.Id = vm.ExistingMsgGuid;
        }

        /// <summary>
        /// Rebuilding from Ticks keeps the clock value but marks the kind as Unspecified, whatever
        /// kind the view model held.
        /// </summary>
        private void RemapDataFromVM(ScreenMessageModel msg, MessageDetailsVM vm)
        {
            var validFrom = new DateTime(vm.DateValidFrom.Ticks, DateTimeKind.Unspecified);
            var leaveTime = new DateTime(vm.DateValidTo.Ticks, DateTimeKind.Unspecified);

            msg.Message = vm.MessageContent;
            msg.Primary = vm.PrimaryMsgSwitchState;
            msg.ValidFrom = validFrom;
            msg.LeaveTime = leaveTime;
            msg.FullDay = vm.FullDay;
        }
    }

    public class ScreenMessageFactory
    {
        BirthdayFactory birthdayFactory;
        RegularMessageFactory regularMessageFactory;

        ProfileSharedListVM profileSharedList;
        RecurrenceVM recurrenceVM;
        Guid profileId;

        public ScreenMessageFactory(ProfileSharedListVM profileSharedList, RecurrenceVM recurrenceVM, Guid profileId)
        {
            birthdayFactory = new BirthdayFactory();
            regularMessageFactory = new RegularMessageFactory();

            this.profileSharedList = profileSharedList;
            this.recurrenceVM = recurrenceVM;
            this.profileId = profileId;
        }

        public ScreenMessageModel CreateNew(MessageDetailsVM vm, MessageType type)
        {
            ScreenMessageModel msg;

            if (type == MessageType.Birthday)
            {
                // A blank or non-numeric year parses false and becomes null, which gives a
                // birthday with no age; BirthDay goes through int.Parse, so it must hold a number
                // or a FormatException is thrown.
                var parseOk = int.TryParse(vm.BirthYear, out var birthYear);

                msg = birthdayFactory.Create(vm.Birthname, int.Parse(vm.BirthDay), vm.BirthMonth, parseOk ? birthYear : (int?)null, vm.ShowAge);
            }
            else
            {
                msg = regularMessageFactory.Create(vm);
                // Any non-birthday type other than Menu is stored as Normal.
                msg.Type = type == MessageType.Menu ? MessageType.Menu : MessageType.Normal;

                UpdateRecurrenceProperties(msg);
            }

            UpdateProfileSharedList(msg);

            return msg;
        }

        public void Update(ScreenMessageModel msg, MessageDetailsVM vm, MessageType type)
        {
            if (type == MessageType.Birthday)
            {
                var parseOk = int.TryParse(vm.BirthYear, out var birthYear);
                birthdayFactory.Update(msg, vm.Birthname, int.Parse(vm.BirthDay), vm.BirthMonth, parseOk ? birthYear : (int?)null, vm.ShowAge);
            }
            else
            {
                regularMessageFactory.Update(msg, vm);
                UpdateRecurrenceProperties(msg);
            }

            UpdateProfileSharedList(msg);
        }

        /// <summary>
        /// When the shared list has profiles, links go to each selected profile with a non-empty
        /// id, which may be none at all; otherwise the message links only to the constructor's
        /// profile id. The list is replaced, not merged.
        /// </summary>
        void UpdateProfileSharedList(ScreenMessageModel msg)
        {
            if (profileSharedList?.Profiles != null)
            {
                msg.ProfileScreenMessages =
                    profileSharedList.Profiles.Where(el => el.ProfSelected && el.ProfID != Guid.Empty).Select(el => new ProfileScreenMessageModel
                    {
                        ProfileId = el.ProfID,
                        ScreenMessageId = msg.Id
                    }).ToList();
            }
            else
            {
                msg.ProfileScreenMessages = new List<ProfileScreenMessageModel>();
                msg.ProfileScreenMessages.Add(new ProfileScreenMessageModel
                {
                    ProfileId = this.profileId,
                    ScreenMessageId = msg.Id
                });
            }
        }

        void UpdateRecurrenceProperties(ScreenMessageModel msg)
        {
            // No end date gives null; a repeating rule ends at the recurrence end date, and a
            // single occurrence ends at its own LeaveTime.
            msg.ValidTo = recurrenceVM.NoEndDate ? (DateTime?)null : (recurrenceVM.RecurrenceType != IntervalTypes.Single ? new DateTime(recurrenceVM.ValidTo.Ticks, DateTimeKind.Unspecified) : msg.LeaveTime);
            msg.IntervalType = recurrenceVM.RecurrenceType;
            // RepEveryIndex is zero-based: index 0 means every 1 interval and index 2 every 3;
            // single events have no interval.
            msg.Interval = recurrenceVM.RecurrenceType.Equals(IntervalTypes.Single) ? (int?)null : recurrenceVM.RepEveryIndex + 1;
            // Week-of-month mode and number apply only to monthly and yearly rules, even when the
            // switch is on for other types.
            msg.WeekOfMonthMode = recurrenceVM.RecWeekOfMonthMode && (recurrenceVM.RecurrenceType.Equals(IntervalTypes.Monthly) || (recurrenceVM.RecurrenceType.Equals(IntervalTypes.Yearly)));
            msg.WeekOfMonthNumber = recurrenceVM.RecWeekOfMonthMode && (recurrenceVM.RecurrenceType == IntervalTypes.Monthly || recurrenceVM.RecurrenceType == IntervalTypes.Yearly) ? (WeekOfMonth?)recurrenceVM.RepEveryMonth : null;
            // The raw weekday flags are always kept, but the typed WeekDays value is set only for
            // the WeekDays rule.
            msg.WeekDaysValue = (int?)recurrenceVM.WeekDays;
            msg.WeekDays = recurrenceVM.RecurrenceType != IntervalTypes.WeekDays ? (WeekDaysInterval?)null : (WeekDaysInterval)recurrenceVM.WeekDays;
        }
    }
}
