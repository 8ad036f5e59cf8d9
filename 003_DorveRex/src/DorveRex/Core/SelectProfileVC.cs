using System;
using System.Threading.Tasks;
using Cyvimex;

namespace DorveRex.Core
{
    /// <summary>
    /// Lets the signed-in user pick the profile that this device shows in display mode.
    /// </summary>
    public class SelectProfileVC
    {
        IViewLoader viewLoader;
        IDBUserService dbService;
        ProfilesVM model;
        bool addNextProfile;

        /// <summary>
        /// addNextProfile: the chosen profile joins the profiles already shown on this device.
        /// replaceRoot: the selection page becomes the first page (after signing in) instead of
        /// being pushed on top.
        /// </summary>
        public Task InitializeScreen(IViewLoader viewLoader, IDBUserService dbService, bool addNextProfile, bool replaceRoot)
        {
            this.viewLoader = viewLoader;
            this.dbService = dbService;
            this.addNextProfile = addNextProfile;

            model = new ProfilesVM(dbService, Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread, false);
            model.ProfileSelected += Model_ProfileSelected;

            var page = viewLoader.CreateProfileSelectionPage(model);
            viewLoader.BindModel(page, model);
            model.RefreshModel();
            return replaceRoot ? viewLoader.ReplaceRoot(page) : viewLoader.NavigateTo(page);
        }

        async void Model_ProfileSelected(object sender, ProfileEventArgs e)
        {
            if (viewLoader.Navigating || e.Profile == null)
                return;
            try
            {
                await ApplicationController.Instance.SetDesktopView(dbService, e.Profile.DefaultSingleProfile.Id, addNextProfile);
            }
            catch (Exception ex)
            {
                Dependentor.UserDialogs.GlobalInstance.HideLoading();
                viewLoader.ShowAlertDialog(AppResourcesDisplay.ErrorReadingData, ex.GetBaseException().Message, AppResourcesDisplay._OK);
            }
        }
    }
}
