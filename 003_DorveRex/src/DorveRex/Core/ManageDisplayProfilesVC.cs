/*
 * Opens the display profile management page. Add, remove and set-default requests from its view
 * model are routed to the application controller, and remove and set-default each need a
 * confirmation first. The page is built on the main thread, with the main-thread invoker and the
 * view loader passed into the view model.
 */
using System;
using System.Threading.Tasks;
using Cyvimex;

namespace DorveRex.Core
{
    /// <summary>
    /// Managing of display profiles
    /// </summary>
    public class ManageDisplayProfilesVC
    {
        protected IViewLoader viewLoader;
        /// <summary>
        /// Holds the multi-profile service passed to InitializeScreen, stored through its
        /// IDBUserService type.
        /// </summary>
        protected IDBUserService dbService;

        /// <summary>
        /// Initialization
        /// </summary>
        public async Task InitializeScreen(IViewLoader viewLoader, IDBMultiProfileService dbService)
        {
            this.viewLoader = viewLoader;
            this.dbService = dbService;
            Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
            {
                var vm = new Cyvimex.ManageDisplayProfilesVM(dbService, Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread, viewLoader);
                vm.AddProfileCalled += (s, e) =>
                {
                    ApplicationController.Instance.AddDisplayProfile(dbService);
                };

                vm.RemoveProfileCalled += async (s, singleProfileService) => {
                    await RemoveProfile(singleProfileService);
                };

                vm.SetDefaultProfileCalled += async (s, singleProfileService) =>
                {
                    await SetDefaultProfile(singleProfileService);
                };
                // The model is refreshed before binding and navigation, so the page opens with
                // current data.
                var screen = viewLoader.CreateManageDisplayProfilesPage(vm);
                vm.RefreshModel();
                viewLoader.BindModel(screen, vm);
                viewLoader.NavigateTo(screen);
            });
        }

        /// <summary>
        /// Nothing is removed unless the user confirms.
        /// </summary>
        private async Task RemoveProfile(IDBSingleProfileService singleProfileService)
        {
            var ok = await viewLoader.ShowConfirmDialog(
                AppResources.DisplayProfile,
                AppResourcesDisplay.DoYouWantToRemoveDisplayProifile,
                AppResources.Ok, 
                AppResources.Cancel);
            if (ok)
            {
                await ApplicationController.Instance.RemoveDisplayProfile(singleProfileService, false);
            }
        }

        private async Task SetDefaultProfile(IDBSingleProfileService singleProfileService)
        {
            var ok = await viewLoader.ShowConfirmDialog(
                AppResources.DisplayProfile,
                AppResourcesDisplay.ThisProfileSettingsWillBeUsedAsDefault,
                AppResources.Ok,
                AppResources.Cancel);
            // On failure, the loading indicator is hidden and the error logged instead of
            // rethrown, so the page stays open.
            if (ok)
            { 
                try
                {
                    await ApplicationController.Instance.SetDefaultDisplayProfile(singleProfileService);
                }
                catch (Exception ex)
                {
                    Dependentor.UserDialogs.GlobalInstance.HideLoading();
                   Dependentor.Log("ManageDisplayProfilesVC: SetDefaultProfile failed, error: " + ex.Message, true);
                }
            }
        }
    }
}
