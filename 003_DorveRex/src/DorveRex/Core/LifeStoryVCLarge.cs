using Cyvimex;
using Cyvimex.Common.Video;

namespace DorveRex.Core
{
    /// <summary>
    /// Tablet variant of the life story screen; only the page it creates differs from the base
    /// controller.
    /// </summary>
    public class LifeStoryVCLarge : LifeStoryVC
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:DorveRex.Core.LifeStoryVCLarge"/> class.
        /// </summary>
        /// <param name="viewLoader">View loader.</param>
        /// <param name="dbService">Db service.</param>
        public LifeStoryVCLarge(IViewLoader viewLoader, IDBSingleProfileService dbService) : base(viewLoader, dbService)
        {
        }

        /// <summary>
        /// The view model is bound before navigation so the life story page shows its data when
        /// first shown.
        /// </summary>
        protected override void LoadScreen()
        {
            mainPage = viewLoader.CreateLifeStoryPageLarge();
            viewLoader.BindModel(mainPage, viewModel);

            viewLoader.NavigateTo(mainPage);
        }
    }
}
