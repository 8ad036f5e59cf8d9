/*
 * Builds the games overview model with the platform's main-thread dispatch method, wires its
 * return and game-selected events, then creates, binds and shows the page before refreshing the
 * model. Selecting a game pushes a game page whose model is built over the same database service.
 * The overview page is kept in mainPage, which is set only by InitializeScreen, and CloseGamesPage
 * pops back to it.
 */
using System;
using Cyvimex;

namespace DorveRex.Core
{
    /// <summary>
    /// The display profile's games: the overview page and the game page it opens. A game's state
    /// is saved when its page is closed.
    /// </summary>
    public class ProfileGamesOverviewVC
    {
        readonly IViewLoader viewLoader;
        readonly IDBMultiProfileService dbService;
        object mainPage;

        public ProfileGamesOverviewVC(IViewLoader viewLoader, IDBMultiProfileService dbService)
        {
            this.viewLoader = viewLoader;
            this.dbService = dbService;
        }

        public object InitializeScreen(Profile profile, ProfileScreenModulesBarVM modulesBarSettings)
        {
            var model = new ProfileGamesOverviewVM(Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread, profile, dbService)
            {
                ModulesBarSettings = modulesBarSettings
            };
            model.ReturnToCalendarScreen += (s, e) => CloseGamesPage();
            model.GameSelected += Model_GameSelected;

            mainPage = viewLoader.CreateProfileGamesOverviewPage();
            viewLoader.BindModel(mainPage, model);
            viewLoader.NavigateTo(mainPage);
            model.RefreshModel();
            return mainPage;
        }

        void Model_GameSelected(object sender, GameItemVM game)
        {
            // A tap during a running page transition is ignored, so a double tap does not push two
            // game pages.
            if (viewLoader.Navigating)
                return;
            var model = new GameVM(dbService, game);
            model.CloseEvent += (s, e) =>
            {
                // The state is saved before the page is dismissed, and both run directly in the
                // handler, on whichever thread raises the close event.
                model.SaveGameState();
                viewLoader.DissmisCurrentPage();
            };
            var page = viewLoader.CreateProfileGamePage();
            viewLoader.BindModel(page, model);
            viewLoader.NavigateTo(page);
            // Refresh runs after the game page is bound and shown.
            model.RefreshModel();
        }

        /// <summary>
        /// Closes the overview and any game opened from it.
        /// </summary>
        public void CloseGamesPage()
        {
            Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() => viewLoader.PopToPage(mainPage, true));
        }
    }
}
