using System;

namespace DorveRex.Core
{
    /// <summary>
    /// Base of the data services: holds the selected profile and hands out copies of the service
    /// bound to another profile. The derived class implements the IDB* interfaces.
    /// </summary>
    public abstract class SingleProfileService
    {
        /// <summary>
        /// Null while no profile is selected.
        /// </summary>
        protected Guid? profileId;

        /// <summary>
        /// Guid.Empty while no profile is selected.
        /// </summary>
        public Guid ProfileId => profileId ?? Guid.Empty;

        /// <summary>
        /// A new service sharing this one's session, with no profile selected yet.
        /// </summary>
        protected abstract SingleProfileService NewSingleInstance();

        /// <summary>
        /// Called on a fresh instance to bind it to the selected profile(s).
        /// </summary>
        protected virtual void SetProfile(ProfileID id)
        {
            profileId = id?.SingleId;
        }

        public IDBSingleProfileService SelectProfile(SingleProfile profile)
        {
            return SelectProfile(profile.Id);
        }

        public IDBSingleProfileService SelectProfile(Guid profileId)
        {
            var service = NewSingleInstance();
            service.SetProfile(new SingleProfileID(profileId));
            return (IDBSingleProfileService)service;
        }
    }
}
