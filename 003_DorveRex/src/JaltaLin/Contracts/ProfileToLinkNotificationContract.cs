/*
 * Describes a proposed link between a shared profile and the profiles it could be linked to, and
 * derives whether any candidates exist, whether a single candidate matches by personal ID number,
 * and whether linking is allowed. The two constructors fill different parts: one sets the
 * candidate list, the other the two blocking flags.
 */
using System.Collections.Generic;
using System.Linq;

namespace JaltaLin.Contracts
{
    public class ProfileToLinkNotificationContract
    {
        public ProfileToLinkNotificationContract()
        {
        }

        /// <summary>
        /// Leaves both blocking flags false, so LinkPossible is true for objects built this way.
        /// </summary>
        public ProfileToLinkNotificationContract(ProfileLinkOptionContract sharedProfile, int profileUserId, bool doNotShowNotification, IEnumerable<ProfileLinkOptionContract> availableLinks)
        {
            SharedProfile = sharedProfile;
            ProfileUserId = profileUserId;
            AvailableLinks = availableLinks;
            DoNotShowNotification = doNotShowNotification;
        }

        /// <summary>
        /// Leaves AvailableLinks null, so AnyProfilesToLink and SSNMatch are false for objects
        /// built this way.
        /// </summary>
        public ProfileToLinkNotificationContract(ProfileLinkOptionContract sharedProfile, int profileUserId, bool doNotShowNotification, bool groupAlreadyExists = false, bool notAllowedToLink = false)
        {
            SharedProfile = sharedProfile;
            ProfileUserId = profileUserId;
            NotAccessiblePrivateProfileAlreadyLinked = groupAlreadyExists;
            CurrentUserNotPermittedToPerformLink = notAllowedToLink;
            DoNotShowNotification = doNotShowNotification;
        }

        public ProfileLinkOptionContract SharedProfile { get; set; }
        public int ProfileUserId { get; set; }
        public IEnumerable<ProfileLinkOptionContract> AvailableLinks { get; set; }
        public bool NotAccessiblePrivateProfileAlreadyLinked { get; set; }
        public bool CurrentUserNotPermittedToPerformLink { get; set; }
        public bool DoNotShowNotification { get; set; }

        public bool AnyProfilesToLink => AvailableLinks != null && AvailableLinks.Any();
        /// <summary>
        /// True only for exactly one candidate whose PersonalIDNumber equals the shared profile's
        /// non-blank one; SharedProfile is read only after the count check, so it must be set
        /// whenever there is exactly one candidate.
        /// </summary>
        public bool SSNMatch => AvailableLinks != null && AvailableLinks.Count() == 1 && !string.IsNullOrWhiteSpace(SharedProfile.PersonalIDNumber) && SharedProfile.PersonalIDNumber == AvailableLinks.First().PersonalIDNumber;
        public bool LinkPossible => !NotAccessiblePrivateProfileAlreadyLinked && !CurrentUserNotPermittedToPerformLink;
    }
}
