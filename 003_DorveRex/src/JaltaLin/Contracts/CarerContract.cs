using System;

namespace JaltaLin.Contracts
{
    /// <summary>
    /// A carer of one profile with that profile's notification and access settings.
    /// </summary>
    public class CarerContract
    {
        /// <summary>
        /// One instance per pair of carer and profile, so the same CarerId can come with several
        /// ProfileIds.
        /// </summary>
        public Guid CarerId { get; set; }
        public Guid ProfileId { get; set; }
        public string ProfileName { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string VideoAccount { get; set; }
        public bool HasImage { get; set; }
        public string PhoneNumber { get; set; }
        public string PhoneNumberCountryCode { get; set; }
        public bool Registered { get; set; }
        public bool Guest { get; set; }
        public bool OrganizationUser { get; set; }
        public bool WriteAccess { get; set; }
        public bool AllowVideo { get; set; }
        public bool Deleted { get; set; }
        /// <summary>
        /// Each kind of notification has one flag per channel: email, SMS and push. The flags are
        /// independent, so any combination is possible.
        /// </summary>
        public bool AssistanceNeededNotifyEmail { get; set; }
        public bool AssistanceNeededNotifySMS { get; set; }
        public bool AssistanceNeededNotifyPush { get; set; }
        public bool DisconnectedNotifyEmail { get; set; }
        public bool DisconnectedNotifySMS { get; set; }
        public bool DisconnectedNotifyPush { get; set; }
        public bool EventMissedNotifyEmail { get; set; }
        public bool EventMissedNotifySMS { get; set; }
        public bool EventMissedNotifyPush { get; set; }
        public bool VisitNotifyEmail { get; set; }
        public bool VisitNotifySMS { get; set; }
        public bool VisitNotifyPush { get; set; }
        public bool JournalNotifyEmail { get; set; }
        public bool JournalNotifySMS { get; set; }
        public bool JournalNotifyPush { get; set; }
    }
}
