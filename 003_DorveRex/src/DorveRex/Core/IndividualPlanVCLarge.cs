using Cyvimex;

namespace DorveRex.Core
{
    /// <summary>
    /// Tablet variant of the individual plan screen; only the page it creates differs from the base
    /// controller.
    /// </summary>
    public class IndividualPlanVCLarge : IndividualPlanVC
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:DorveRex.Core.IndividualPlanVCLarge"/> class.
        /// </summary>
        /// <param name="viewLoader">View loader.</param>
        /// <param name="dbService">Db service.</param>
        public IndividualPlanVCLarge(IViewLoader viewLoader, IDBSingleProfileService dbService) : base(viewLoader, dbService)
        {
        }

        /// <summary>
        /// The view model is bound before navigation so the plan page shows its data on first
        /// display.
        /// </summary>
        protected override void LoadScreen()
        {
            mainPage = viewLoader.CreateIndividualPlanPageLarge();
            viewLoader.BindModel(mainPage, viewModel);
            viewLoader.NavigateTo(mainPage);
        }
    }
}
