/*
 * Holds one user's access to a profile, with per-event notification choices over email, SMS and
 * push, and a display name that can include the worksite.
 */
using System;

namespace JaltaLin.Contracts
{
    public class ProfileUserInfoContract
    {
        public int Id { get; set; }
        public Guid ProfileId { get; set; }
        public string UserName { get; set; }
        public string ProfileName { get; set; }
        public bool WriteAccess { get; set; }

        /// <summary>
        /// Each event kind has its own email and SMS flag, with push flags below; all are
        /// independent.
        /// </summary>
        public bool AssistanceNeededNotifyEmail { get; set; }
        public bool AssistanceNeededNotifySMS { get; set; }
        public bool DisconnectedNotifyEmail { get; set; }
        public bool DisconnectedNotifySMS { get; set; }
        public bool EventMissedNotifyEmail { get; set; }
        public bool EventMissedNotifySMS { get; set; }
        public bool VisitNotifyEmail { get; set; }
        public bool VisitNotifySMS { get; set; }
        public bool JournalNotifyEmail { get; set; }
        public bool JournalNotifySMS { get; set; }

        public bool AssistanceNeededNotifyPush { get; set; }
        public bool DisconnectedNotifyPush { get; set; }
        public bool EventMissedNotifyPush { get; set; }
        public bool VisitNotifyPush { get; set; }
        public bool JournalNotifyPush { get; set; }

        public bool InstitutionProfile { get; set; }
        public bool IsWorksiteCarer { get; set; }
        public string WorksiteName { get; set; }
        /// <summary>
        /// Appends the worksite in parentheses only for institution profiles whose user is not a
        /// worksite carer: ProfileName Room 4 with WorksiteName East wing gives Room 4 (East wing),
        /// and a null WorksiteName gives Room 4 ().
        /// </summary>
        public string ProfileNameWithWorksite => InstitutionProfile && !IsWorksiteCarer ? ProfileName + " (" + WorksiteName + ")" : ProfileName;

        public int SMSMonthlyBaseLimit { get; set; }
        public bool SMSUnlimited { get; set; }
    }
}
