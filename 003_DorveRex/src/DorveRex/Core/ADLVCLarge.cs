using Cyvimex;

namespace DorveRex.Core
{
    /// <summary>
    /// Tablet variant of the ADL screen; only the page it creates differs from the base controller.
    /// </summary>
    public class ADLVCLarge : ADLVC
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:DorveRex.Core.ADLVCLarge"/> class.
        /// </summary>
        /// <param name="viewLoader">View loader.</param>
        /// <param name="dbService">Db service.</param>
        public ADLVCLarge(IViewLoader viewLoader, IDBSingleProfileService dbService) : base(viewLoader, dbService)
        {

        }

        /// <summary>
        /// The view model is bound before navigation so the page has its data when it first
        /// appears.
        /// </summary>
        protected override void LoadScreen()
        {
            mainPage = viewLoader.CreateADLPageLarge();
            viewLoader.BindModel(mainPage, viewModel);

            viewLoader.NavigateTo(mainPage);
        }
    }
}
