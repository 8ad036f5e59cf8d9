namespace DorveRex.Core
{
    /// <summary>
    /// Adds selection of a profile group (ProfileID) to SingleProfileService.
    /// </summary>
    public abstract class MultiProfileService : SingleProfileService
    {
        /// <summary>
        /// Null while no profile is selected.
        /// </summary>
        public ProfileID ProfileID { get; private set; }

        protected abstract MultiProfileService NewMultiInstance();

        protected override void SetProfile(ProfileID id)
        {
            base.SetProfile(id);
            ProfileID = id;
        }

        public IDBMultiProfileService SelectProfile(ProfileID profileId)
        {
            var service = NewMultiInstance();
            service.SetProfile(profileId);
            return (IDBMultiProfileService)service;
        }

        /// <summary>
        /// The main profile of the selected group.
        /// </summary>
        public IDBSingleProfileService SelectDefaultSingleProfile()
        {
            return SelectProfile(ProfileID.SingleId);
        }

        /// <summary>
        /// The same service seen through the multi-profile contract.
        /// </summary>
        public IDBMultiProfileService AsMultiProfile()
        {
            return (IDBMultiProfileService)this;
        }
    }
}
