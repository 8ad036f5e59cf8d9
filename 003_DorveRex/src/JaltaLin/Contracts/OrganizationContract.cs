/*
 * Splits organization data into a base and a derived full contract. The base holds id, contact
 * email, address and operator number. The derived contract adds name, client and registration
 * references, feature switches, session length, dates, and attendance and dashboard options.
 */
using System;

namespace JaltaLin.Contracts
{
    /// <summary>
    /// Contact and address part, which OrganizationContract inherits.
    /// </summary>
    public class OrganizationContractBase
    {
        public Guid Id { get; set; }

        public string Email { get; set; }
        public string Street { get; set; }
        public string City { get; set; }
        public string CountryCode { get; set; }
        public string Province { get; set; }

        public string OperatorNumber { get; set; }
    }

    public class OrganizationContract : OrganizationContractBase
    {
        public string Name { get; set; }
        public Guid? ClientId { get; set; }
        public string RegistrationNumber { get; set; }
        public string ContractID { get; set; }

        public bool HasCalendar { get; set; }
        public bool HasProfileInfo { get; set; }
        public bool HasADL { get; set; }
        public bool HasIndividualPlan { get; set; }
        public bool HasProgress { get; set; }
        public bool HasCarerPositions { get; set; }
        public bool HasLocations { get; set; }
        public bool HasProfileTags { get; set; }
        public bool HasJournalTags { get; set; }
        public bool HasWebVideo { get; set; }
        public bool HasCallCentre { get; set; }
        /// <summary>
        /// HasCallCentre and HasCallCentreOld are separate flags, and nothing in this class ties
        /// one to the other.
        /// </summary>
        public bool HasCallCentreOld { get; set; }


        public bool HasHomeLocation { get; set; }
        public bool HasProfilePresence { get; set; }
        public bool HasPrograms { get; set; }
        public bool HasGraduation { get; set; }
        public bool HasProfileVolumeSettings { get; set; }
        public bool HasSIService { get; set; }
        public bool UseSIServiceLive { get; set; }
        public bool RestrictHealthcareUsersToSSNLogin { get; set; }
        public bool RestrictExternalBeneficiaryCarersViaSSN { get; set; }

        /// <summary>
        /// Web app session length in minutes as a plain int; this class does not reject zero or
        /// negative values.
        /// </summary>
        public int WebAppSessionExpireMinutes { get; set; }
        /// <summary>
        /// Both dates are nullable, so an organization may have neither a creation date nor a
        /// start-of-service date.
        /// </summary>
        public DateTime? CreationDate { get; set; }
        public DateTime? StartOfServiceDate { get; set; }

        public bool AutoCloseOpenAttendance { get; set; }
        public bool ShowSpecialAssistanceNeeded { get; set; }

        public bool OpenDashboard { get; set; }

        public bool HasToDoTasks { get; set; }
    }
}
