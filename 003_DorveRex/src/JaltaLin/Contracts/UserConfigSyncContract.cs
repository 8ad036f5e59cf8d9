/*
 * Carries a snapshot of a user's configuration: identity and display data, login options, contact
 * details and language, video account, two-factor state, global permissions and several feature
 * flags.
 */
using JaltaLin.Contracts;
using System;
using System.Collections.Generic;

namespace JaltaLin.Contracts
{
    public class UserConfigSyncContract
    {
        public Guid Id { get; set; }
        public int ResultVersion { get; set; }
        public string UserDisplayName { get; set; }
        public Guid? OwnProfile { get; set; }
        public bool HasImage { get; set; }
        /// <summary>
        /// PIN-or-QR logins and PIN-only logins are separate flags and can be set independently.
        /// </summary>
        public bool EnablePINOrQrCodeLogins { get; set; }
        public bool EnablePINLogins { get; set; }
        public string PhoneNumber { get; set; }
        public string PhoneNumberCountryCode { get; set; }
        public string PreferredLanguage { get; set; }
        public string Email { get; set; }
        public bool ExternalAccount { get; set; }
        public string VideoAccount { get; set; }
        /// <summary>
        /// Nullable, so it has a third state apart from true and false.
        /// </summary>
        public bool? TwoFactorEnabled { get; set; }
        public IEnumerable<string> GlobalPermissions { get; set; }
        public bool HealthCareUser { get; set; }
        public bool HasJournalTags { get; set; }
        public bool HasProfileTags { get; set; }
    }
}
