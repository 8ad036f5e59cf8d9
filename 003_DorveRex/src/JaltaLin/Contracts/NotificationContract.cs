/*
 * Carries a notification for a profile and user, typed by the nested enum, with text, title, time
 * and the related event schedule id and title.
 */
using System;

namespace JaltaLin.Contracts
{
    public class NotificationContract
    {
        /// <summary>
        /// Values are set explicitly from 0 to 5, so the numbers stay the same if members are
        /// reordered.
        /// </summary>
        public enum NotificationType
        {
            Connection = 0,
            Visit = 1,
            Assistance = 2,
            MissingEvent = 3,
            Journal = 4,
            Subscription = 5
        }

        public NotificationType Type { get; set; }
        public string Text { get; set; }
        public string Title { get; set; }
        public Guid ProfileId { get; set; }
        public Guid UserId { get; set; }
        public Guid EventScheduleId { get; set; }
        public DateTime Time { get; set; }

        public string EventTitle { get; set; }
    }
}
