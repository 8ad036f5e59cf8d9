/*
 * Builds the streams overview model and page, wires the model's events, pushes the page and only
 * then asks the model to refresh. Choosing a stream pushes a player page bound to a fresh model
 * built from the chosen item, and the player's close event dismisses the top page. The overview
 * page is kept in mainPage, which is set only by InitializeScreen, so that method has to run
 * before CloseStreamsPage can pop back to it.
 */
using System;
using Cyvimex;

namespace DorveRex.Core
{
    /// <summary>
    /// The display profile's audio and video streams: the overview page and the player page it
    /// opens.
    /// </summary>
    public class ProfileAVStreamsOverviewVC
    {
        readonly IViewLoader viewLoader;
        readonly IDBMultiProfileService dbService;
        /// <summary>
        /// The overview page that CloseStreamsPage pops back to.
        /// </summary>
        object mainPage;

        public ProfileAVStreamsOverviewVC(IViewLoader viewLoader, IDBMultiProfileService dbService)
        {
            this.viewLoader = viewLoader;
            this.dbService = dbService;
        }

        public object InitializeScreen(Profile profile, ProfileScreenModulesBarVM modulesBarSettings)
        {
            // The model is handed the platform's main-thread dispatch method as a delegate.
            var model = new ProfileAVStreamsOverviewVM(Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread, profile, dbService)
            {
                ModulesBarSettings = modulesBarSettings
            };
            model.ReturnToCalendarScreen += (s, e) => CloseStreamsPage();
            model.StreamSelected += Model_StreamSelected;

            mainPage = viewLoader.CreateProfileAVStreamsOverviewPage();
            viewLoader.BindModel(mainPage, model);
            viewLoader.NavigateTo(mainPage);
            // Refresh runs after binding and navigation, so the page is already bound and shown
            // when the model loads.
            model.RefreshModel();
            return mainPage;
        }

        void Model_StreamSelected(object sender, StreamItemVM stream)
        {
            // A tap during a running page transition is ignored, so a quick double tap does not
            // push two player pages.
            if (viewLoader.Navigating)
                return;
            var model = new AVStreamVM(stream);
            // Dismissal is posted to the main thread, so it runs there whichever thread raises the
            // close event.
            model.CloseEvent += (s, e) => Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() => viewLoader.DissmisCurrentPage());
            var page = viewLoader.CreateProfileAVStreamPage();
            viewLoader.BindModel(page, model);
            viewLoader.NavigateTo(page);
            model.RefreshModel();
        }

        /// <summary>
        /// Closes the overview and any stream opened from it.
        /// </summary>
        public void CloseStreamsPage()
        {
            Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() => viewLoader.PopToPage(mainPage, true));
        }
    }
}
