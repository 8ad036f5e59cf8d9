/*
 * Reloads the model by requesting the individual plan fields from the database service and passing
 * the finished task to the inherited GetInfoFieldsValueCompleted continuation.
 */
using DorveRex.Core.LocalModel;

namespace DorveRex.Core
{
    public class IndividualPlanVM : LifeStoryVM
    {
        public IndividualPlanVM(SingleProfile profile, IDBSingleProfileService dbService, bool visibleOnDisplay)
            : base(profile, dbService, visibleOnDisplay)
        {
        }

        public override void RefreshModel()
        {
            dbService.GetIndividualPlanFields().ContinueWith(GetInfoFieldsValueCompleted);
        }

        public override string DefaultSectionName => AppResources.IndividualPlan;
    }
}
