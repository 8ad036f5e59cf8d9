using Cyvimex;
using DorveRex.Core.LocalModel;

namespace DorveRex.Core
{
    /// <summary>
    /// Shows the page that invites a user (or re-invites a guest) to a profile by email, and closes
    /// it once the invitation is sent.
    /// </summary>
    public class UserInviteVC
    {
        IViewLoader viewLoader;
        IDBSingleProfileService dbService;

        public UserInviteVC(IViewLoader viewLoader, IDBSingleProfileService dbService)
        {
            this.viewLoader = viewLoader;
            this.dbService = dbService;
        }

        /// <summary>
        /// A null carer invites a new user with the given access; returns the page shown.
        /// </summary>
        public object InitializeScreen(string profileName, ProfileCarerModel carer, bool writeAccess)
        {
            var model = new UserInviteNewVM(dbService, Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread, profileName, carer, writeAccess);
            var page = viewLoader.CreateInviteScreen();

            model.SaveCompleted += (s, e) => viewLoader.PopToPage(page, true);
            model.ShowInfoDialog += (s, e) => viewLoader.ShowAlertDialog(e.Title, e.Message, e.OkBtnText);
            model.CancelCommand = new Command(async p =>
            {
                if (viewLoader.Navigating)
                    return;
                if (model.Modified)
                    await viewLoader.DissmisCurrentPageWithConfirm();
                else
                    viewLoader.DissmisCurrentPage();
            });

            viewLoader.BindModel(page, model);
            viewLoader.NavigateTo(page);
            return page;
        }
    }
}
