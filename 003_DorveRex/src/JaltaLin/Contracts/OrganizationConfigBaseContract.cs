/*
 * Holds an organization's name and address, the feature switches and login restrictions it has
 * enabled, and whether user consent was accepted.
 */
using System;

namespace JaltaLin.Contracts
{
    public class OrganizationConfigBaseContract
    {
        public Guid Id { get; set; }
        public string OrganizationName { get; set; }
        public string Street { get; set; }
        public string City { get; set; }
        public string Province { get; set; }
        /// <summary>
        /// OrganizationContract names the matching switch HasCalendar, and the two classes share no
        /// base type, so property names do not line up one to one.
        /// </summary>
        public bool HasOrganizationCalendar { get; set; }
        public bool HasProfileInfo { get; set; }
        public bool HasADL { get; set; }
        public bool HasIndividualPlan { get; set; }
        public bool HasProgress { get; set; }
        public bool HasCarerPositions { get; set; }
        public bool HasLocations { get; set; }
        public bool HasJournalTags { get; set; }
        public bool HasProfileTags { get; set; }
        public bool HasDefaultTags { get; set; }
        public bool HasHomeLocation { get; set; }
        public bool HasProfilePresence { get; set; }
        public bool HasPrograms { get; set; }

        public bool HasGraduation { get; set; }
        public bool HasProfileVolumeSettings { get; set; }
        public string CountryCode { get; set; }
        public bool ShowSpecialAssistanceNeeded { get; set; }
        public bool HasToDoTasks { get; set; }
        /// <summary>
        /// Both Restrict flags also appear on OrganizationContract under the same names.
        /// </summary>
        public bool RestrictHealthcareUsersToSSNLogin { get; set; }
        public bool RestrictExternalBeneficiaryCarersViaSSN { get; set; }

        public bool UserConsentAccepted { get; set; }
    }
}
