/*
 * Rounds DateTime values to multiples of a TimeSpan using tick arithmetic, keeping the original
 * Kind. Also converts values between UTC, local and unspecified kinds.
 */
using System;

namespace DorveRex.Core
{
    public static class DateAndTime
    {
        public static DateTime RoundUp(DateTime dt, TimeSpan d)
        {
            // The outer modulo makes an already aligned value give delta 0 instead of a full step;
            // e.g. 10:07 rounded to 15 minutes gains 8 minutes and becomes 10:15.
            long delta = (d.Ticks - (dt.Ticks % d.Ticks)) % d.Ticks;
            return new DateTime(dt.Ticks + delta, dt.Kind);
        }

        public static DateTime RoundDown(DateTime dt, TimeSpan d)
        {
            long delta = dt.Ticks % d.Ticks;
            return new DateTime(dt.Ticks - delta, dt.Kind);
        }

        public static DateTime RoundToNearest(DateTime dt, TimeSpan d)
        {
            long delta = dt.Ticks % d.Ticks;
            // An exact half step rounds down, since only a remainder strictly greater than half a
            // step goes up.
            bool roundUp = delta > (d.Ticks / 2);
            return roundUp ? RoundUp(dt, d) : RoundDown(dt, d);
        }

        public static DateTime ConvertUtcToLocatDate(DateTime utcDate) 
        {
            return DateTime.SpecifyKind(utcDate, DateTimeKind.Utc).ToLocalTime();
        }

        /// <summary>
        /// Same wall-clock ticks with Kind Unspecified, so the value is sent as written.
        /// </summary>
        public static DateTime ToUnspecifiedUTC(this DateTime dt)
        {
            return DateTime.SpecifyKind(dt, DateTimeKind.Unspecified);
        }
    }
}
