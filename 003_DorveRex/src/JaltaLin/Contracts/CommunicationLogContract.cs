using System;
using System.Collections.Generic;

namespace JaltaLin.Contracts
{
    /// <summary>
    /// One communication log entry of a profile with its visibility and tags.
    /// </summary>
    public class CommunicationLogContract
    {
        public Guid Id { get; set; }
        public Guid ProfileId { get; set; }
        public Guid CarerId { get; set; }
        public DateTime Time { get; set; }
        public string Entry { get; set; }
        public bool Highlighted { get; set; }
        public int? TagColor { get; set; }
        /// <summary>
        /// Null when the entry is not marked important.
        /// </summary>
        public DateTime? ImportantUntil { get; set; }
        public List<Guid> Tags { get; set; }
        public bool WriteAccess { get; set; }
        public bool InternalVisibility { get; set; }
        public bool FamilyVisibility { get; set; }
        public bool ExternalVisibility { get; set; }
        public IEnumerable<CommunicationLogOrganizationContract> Organizations { get; set; }
        public string DisplayName { get; set; }
        public string OrganizationName { get; set; }
        public string ProfileShortName { get; set; }
    }
}
