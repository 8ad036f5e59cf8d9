/*
 * Adds a personal ID number, link id, organization and raw photo bytes to ProfileBasicContract for
 * a profile offered as a link candidate.
 */
using System;

namespace JaltaLin.Contracts
{
    public class ProfileLinkOptionContract : ProfileBasicContract
    {
        public string PersonalIDNumber { get; set; }
        public Guid? ProfileLinkId { get; set; }
        public Guid? OrganizationId { get; set; }
        public string OrganizationName { get; set; }
        public byte[] Photo { get; set; }
    }
}
