/*
 * A LifeStoryVM variant whose RefreshModel fetches the ADL fields asynchronously and passes the
 * result to the inherited GetInfoFieldsValueCompleted handler.
 */
namespace DorveRex.Core
{
    public class ADLVM : LifeStoryVM
    {
        public ADLVM(SingleProfile profile, IDBSingleProfileService dbService, bool visibleOnDisplay) : base(profile, dbService, visibleOnDisplay)
        {
        }

        public override void RefreshModel()
        {
            dbService.GetADLFields().ContinueWith(GetInfoFieldsValueCompleted);
        }

        public override string DefaultSectionName => AppResources.ADL;
    }
}
