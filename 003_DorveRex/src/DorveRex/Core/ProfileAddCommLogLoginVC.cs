/*
 * After an ad hoc login succeeds, this checks that the signed-in user is a carer of the profile,
 * gathers quick texts and organisation settings, and opens a journal entry page working through
 * the profile service selected for the signed-in account. The login page is removed once the entry
 * page is shown. Saving pops back to rootPage on the main thread, and cancelling asks for
 * confirmation only when the entry was changed.
 */
using System.Collections.Generic;
using System.Linq;
using Cyvimex;
using DorveRex.Core.LocalModel;
using JaltaLin.Contracts;

namespace DorveRex.Core
{
    /// <summary>
    /// On a display, a carer signs in to add a journal entry for the profile. The entry page
    /// replaces the login page; saving or leaving goes back to the given root page.
    /// </summary>
    public class ProfileAddCommLogLoginVC : ProfileAdHocLoginVC
    {
        protected object rootPage;

        public ProfileAddCommLogLoginVC(IViewLoader viewLoader, IDBSingleProfileService dbService, object rootPage)
            : base(viewLoader, dbService)
        {
            this.rootPage = rootPage;
        }

        /// <summary>
        /// A user who is not a carer of the profile is told so and sent back.
        /// </summary>
        protected override async void LoginCompleted(IDBMultiProfileService adHocDbService)
        {
            // Listeners hear of the login before the carer check, so they are told even when the
            // user is then refused.
            base.LoginCompleted(adHocDbService);
            var profileService = adHocDbService.SelectProfile(profile);
            ProfileCarerModel carer = await profileService.GetCarerAsync(adHocDbService.UserId);
            if (carer == null)
            {
                viewLoader.ShowAlertDialog(AppResources.Login, AppResources.NoPermission, AppResourcesDisplay._OK);
                viewLoader.PopToPage(rootPage, false);
                return;
            }
            // Carers outside an organisation get an empty list of quick texts.
            IEnumerable<string> quickTexts = new List<string>();
            if (carer.OrganizationUser)
                quickTexts = (await adHocDbService.GetCommunicationLogTexts()).Select(x => x.Text);
            // The config follows the signed-in account's OrganizationUser flag, while the quick
            // texts follow the carer record's flag; outside an organisation a default config with
            // default tags is used.
            OrganizationConfigModel orgConfig = adHocDbService.OrganizationUser ? await profileService.GetOrganizationConfig() : new OrganizationConfigModel() { HasDefaultTags = true };

            var entryModel = new CommLogEditEntryVM(profile.Id, profileService, Configuration.Current.DesktopView ? 22f : 0f, carer, quickTexts, orgConfig);
            entryModel.Initialize(adHocDbService.PermissionRepository.HasModifyPermission(profile.Id, ProfileAccessModules.Journal),
                adHocDbService.PermissionRepository.HasModifyPermission(profile.Id, ProfileAccessModules.ExternalJournal));
            entryModel.SaveCompleted += (s, e) => Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() => viewLoader.PopToPage(rootPage, false));
            entryModel.CancelCommand = new Command(async p =>
            {
                // A cancel during a running page transition is ignored.
                if (viewLoader.Navigating)
                    return;
                if (entryModel.Modified)
                    await viewLoader.DissmisCurrentPageWithConfirm();
                else
                    viewLoader.DissmisCurrentPage();
            });

            var page = viewLoader.CreateCommLogEntryPage();
            viewLoader.BindModel(page, entryModel);
            // Navigation is awaited before the login page is removed, so the login page stays on
            // screen until the entry page has replaced it.
            await viewLoader.NavigateTo(page);
            viewLoader.RemovePage(loginPage);
        }

        protected override void LoginCancelled()
        {
            base.LoginCancelled();
            viewLoader.PopToPage(rootPage, false);
        }
    }
}
