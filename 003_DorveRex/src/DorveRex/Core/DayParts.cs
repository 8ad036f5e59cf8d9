/*
 * Classifies a time of day as night, morning, daytime or evening using hour thresholds taken from
 * a profile.
 */
using System;
using DorveRex.Core.LocalModel;

namespace DorveRex.Core
{
    public static class DayParts
    {
        public enum DayPart {Nighttime, Morning, Evening, Daytime };

        public static DayPart CurrentDayPart(ProfileModel profile)
        {
            return DayPartForTime(profile, DateTime.Now);
        }

        private static DayPart DayPartForTime(ProfileModel profile, DateTime time)
        {
            // Without a profile there are no thresholds, so the result is Daytime.
            if (profile == null)
            {
                return DayPart.Daytime;
            }
            // Compares fractional hours against thresholds that are expected to ascend; e.g. with
            // 6, 9, 17 and 22, 07:30 (7.5) is Morning and 23:00 is Nighttime.
            return (time.TimeOfDay.TotalHours < profile.MorningStartsAt ? DayPart.Nighttime :
                    time.TimeOfDay.TotalHours < profile.DaytimeStartsAt ? DayPart.Morning :
                    time.TimeOfDay.TotalHours < profile.EveningStartsAt ? DayPart.Daytime :
                    time.TimeOfDay.TotalHours < profile.NighttimeStartsAt ? DayPart.Evening :
                                                                            DayPart.Nighttime);
        }
    }
}
