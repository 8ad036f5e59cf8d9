/*
 * Holds an organization's configuration as a local table row, with feature flags, address fields
 * and country code, and converts it to and from OrganizationConfigBaseContract. FromContract
 * builds a new instance and fills it from the contract. FillFromContract and ToContract copy
 * same-named, same-typed properties through ModelHelper and then set Id directly.
 */
using System;
using JaltaLin.Contracts;
using SQLite;

namespace DorveRex.Core.LocalModel
{
    public class OrganizationConfigModel
    {
        /// <summary>
        /// The key is not generated locally; FillFromContract takes it from the contract.
        /// </summary>
        [PrimaryKey]
        public Guid Id { get; set; }
        public string OrganizationName { get; set; }
        public bool HasOrganizationCalendar { get; set; }
        public bool HasProfileInfo { get; set; }
        public bool HasADL { get; set; }
        public bool HasIndividualPlan { get; set; }
        public bool HasProgress { get; set; }
        public bool HasCarerPositions{ get; set; }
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
        public bool RestrictHealthcareUsersToSSNLogin { get; set; }
        public bool RestrictExternalBeneficiaryCarersViaSSN { get; set; }
        public string Street { get; set; }
        public string City { get; set; }
        public string Province { get; set; }
        public string OperatorNumber { get; set; }

        public void FillFromContract(OrganizationConfigBaseContract contract)
        {
            ModelHelper.CopySimpleProperties(contract, this);
            // Assigned after the reflective copy, so Id comes from the contract even if the
            // name-and-type match did not pick it up.
            Id = contract.Id;
        }

        public OrganizationConfigBaseContract ToContract()
        {
            // Contract properties with no same-named, same-typed property here keep their default
            // values.
            var result = new OrganizationConfigBaseContract();
            ModelHelper.CopySimpleProperties(this, result);
            result.Id = Id;
            return result;
        }

        public static OrganizationConfigModel FromContract(OrganizationConfigBaseContract contract)
        {
            var result = new OrganizationConfigModel();
            result.FillFromContract(contract);
            return result;
        }
    }
}
