using Cyvimex;
using JaltaLin.Contracts;

namespace DorveRex.Core
{
    /// <summary>
    /// On a display, a carer signs in to read the profile's journal. The journal replaces the
    /// login page and works with the signed-in carer's rights; leaving the login goes back to the
    /// given root page.
    /// </summary>
    public class ProfileCommLogLoginVC : ProfileAdHocLoginVC
    {
        protected object rootPage;

        public ProfileCommLogLoginVC(IViewLoader viewLoader, IDBSingleProfileService dbService, object rootPage)
            : base(viewLoader, dbService)
        {
            this.rootPage = rootPage;
        }

        protected override void LoginCompleted(IDBMultiProfileService adHocDbService)
        {
            base.LoginCompleted(adHocDbService);
            var login = loginPage;
            var commLog = new CommunicationLogVC(screen =>
                viewLoader.NavigateTo(viewLoader.EnvelopeViewInPage(screen, true)).ContinueWith(t =>
                    Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() => viewLoader.RemovePage(login))),
                viewLoader, adHocDbService.SelectProfile(profile).AsMultiProfile());
            commLog.InitializeScreen(profile, adHocDbService.PermissionRepository.HasModifyPermission(profile.Id, ProfileAccessModules.Journal), adHocDbService.UserId);
        }

        protected override void LoginCancelled()
        {
            base.LoginCancelled();
            viewLoader.PopToPage(rootPage, false);
        }
    }
}
