/*
 * Formats an event reminder line: the event name with its date, plus the time unless it is
 * full-day, is prefixed by a localized phrase chosen from the whole-day gap between event and
 * message dates.
 */
using System;

namespace DorveRex.Core.Business
{
    public class ReminderContentGenerator
    {
        private readonly bool timeFormat24h;
        private readonly string dateFormat = "d MMM";

        public ReminderContentGenerator(bool format24h = true)
        {
            this.timeFormat24h = format24h;
        }

        public string Generate(string eventName, DateTime eventDate, DateTime msgDate, bool fullDay)
        {
            var eventReminder = eventName + " (" + FormatDateTime(eventDate, fullDay) + ")";

            // Days truncates toward zero: an event at 10 Mar 09:00 and a message at 9 Mar 12:00
            // differ by 21 hours, which gives 0 and the generic "In 0 days" branch; only exactly 1
            // and 7 get special phrases.
            var daysDifference = (eventDate - msgDate).Days;

            switch (daysDifference)
            {
                case 1:
                    return AppResources.Tommorow_ + eventReminder;
                case 7:
                    return AppResources.InOneWeek_ + eventReminder;
                default:
                    return AppResources.In_ + daysDifference.ToString() + " " + AppResources.days + ": " + eventReminder;
            }
        }

        private string FormatDateTime(DateTime dateTime, bool fullDay)
        {
            // No format provider is passed here, so day and month names follow the current thread
            // culture, while the time part uses CultureSettings.CurrentCulture.
            string dateString = dateTime.ToString(this.dateFormat);

            if (fullDay)
            {
                return dateString;
            }
            else if (timeFormat24h)
            {
                return dateString + " " + dateTime.ToString(DateTimeFormatter.Get24hTime, CultureSettings.CurrentCulture);
            }
            else
            {
                return dateString + " " + dateTime.ToString(DateTimeFormatter.Get12hTimeAMPMWithSpace, CultureSettings.CurrentCulture);
            }
        }
    }
}
