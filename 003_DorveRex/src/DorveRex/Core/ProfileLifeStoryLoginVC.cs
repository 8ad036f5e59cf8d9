using Cyvimex;

namespace DorveRex.Core
{
    /// <summary>
    /// The display's life story module: a carer signs in first, then the life story, read with the
    /// carer's rights, replaces the login page beside the display's modules bar.
    /// </summary>
    public class ProfileLifeStoryLoginVC : ProfileAdHocLoginVC
    {
        ProfileScreenModulesBarVM modulesBarSettings;
        object lifeStoryPage;

        public ProfileLifeStoryLoginVC(IViewLoader viewLoader, IDBSingleProfileService dbService)
            : base(viewLoader, dbService)
        {
        }

        /// <summary>
        /// Returns the login page; the modules bar's calendar button closes the module.
        /// </summary>
        public object InitializeScreen(SingleProfile profile, ProfileScreenModulesBarVM modulesBarSettings)
        {
            this.modulesBarSettings = modulesBarSettings;
            modulesBarSettings.BackToCalendarCommand = new Command(p =>
            {
                if (!viewLoader.Navigating)
                    CloseLifeStoryModule();
            });
            return InitializeScreen(profile, true, false);
        }

        protected override void LoginCompleted(IDBMultiProfileService adHocDbService)
        {
            base.LoginCompleted(adHocDbService);
            var model = new LifeStoryVM(profile, adHocDbService.SelectProfile(profile), true)
            {
                ModulesBarSettings = modulesBarSettings
            };
            model.ReturnToCalendarScreen += (s, e) => CloseLifeStoryModule();

            var login = loginPage;
            lifeStoryPage = viewLoader.CreateProfileLifeStoryPage();
            viewLoader.BindModel(lifeStoryPage, model);
            viewLoader.NavigateTo(lifeStoryPage).ContinueWith(t =>
                Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() => viewLoader.RemovePage(login)));
            model.RefreshModel();
        }

        protected override void LoginCancelled()
        {
            base.LoginCancelled();
            CloseLifeStoryModule();
        }

        /// <summary>
        /// Closes the module's page (login or life story) and whatever was opened above it.
        /// </summary>
        public void CloseLifeStoryModule()
        {
            Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
            {
                viewLoader.PopToPage(lifeStoryPage ?? loginPage, true);
            });
        }
    }
}
