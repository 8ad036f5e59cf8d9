/*
 * Describes an organization user account with login, contact, admin and role data. A derived
 * profile-user variant adds a role id and an optional group id.
 */
using System;
using System.Collections.Generic;

namespace JaltaLin.Contracts
{
    public class OrganizationUserContract
    {
        public Guid Id { get; set; }
        public string Login { get; set; }
        public string Email { get; set; }

        public string DisplayName { get; set; }

        public bool Admin { get; set; }
        public bool HealthCareUser { get; set; }

        public bool EmailConfirmed { get; set; }

        public bool ExternalAccount { get; set; }

        public DateTime? LastLogin { get; set; }

        /// <summary>
        /// Declared as IEnumerable, so it may be null or lazily evaluated depending on what assigns
        /// it.
        /// </summary>
        public IEnumerable<UserRoleContract> Roles { get; set; }

        public string PhoneNumber { get; set; }
        public string PhoneNumberCountryCode { get; set; }

        public bool HasQrCode { get; set; }
    }

    public class OrganizationProfileUserContract : OrganizationUserContract
    {
        /// <summary>
        /// A string here, unlike the Guid ids used elsewhere in these contracts.
        /// </summary>
        public string UserRoleId { get; set; }
        public Guid? GroupId { get; set; }
    }
}
