/*
 * Builds the gallery model with a fresh screen saver model and wires its return event to
 * CloseGallery. It then creates, binds and shows the page before the model refreshes. The page is
 * kept in mainPage, which is set only by InitializeScreen, and CloseGallery pops back to it on the
 * main thread.
 */
using System;
using Cyvimex;
using Cyvimex.Core;

namespace DorveRex.Core
{
    /// <summary>
    /// The display profile's photo slideshow, from the profile's gallery or from the
    /// organisation's. The slideshow timer stops when the page goes away.
    /// </summary>
    public class ProfileGalleryModuleVC
    {
        readonly IViewLoader viewLoader;
        readonly IDBMultiProfileService dbService;
        /// <summary>
        /// Passed to the model, where it chooses which gallery is shown.
        /// </summary>
        readonly bool organizationGallery;
        ProfileGalleryModuleVM model;
        object mainPage;

        public ProfileGalleryModuleVC(IViewLoader viewLoader, IDBMultiProfileService dbService, bool organizationGallery)
        {
            this.viewLoader = viewLoader;
            this.dbService = dbService;
            this.organizationGallery = organizationGallery;
        }

        public object InitializeScreen(Profile profile, ProfileScreenModulesBarVM modulesBarSettings)
        {
            model = new ProfileGalleryModuleVM(profile, dbService, organizationGallery)
            {
                ModulesBarSettings = modulesBarSettings,
                ScreenSaver = new ScreenSaverVM()
            };
            model.ReturnToCalendarScreen += (s, e) => CloseGallery();

            var page = viewLoader.CreateGalleryPage();
            page.Disappearing += (s, e) => model.StopTimer();
            // Kept so that CloseGallery can pop back to this page.
            mainPage = page;
            viewLoader.BindModel(page, model);
            viewLoader.NavigateTo(page);
            // Refresh runs after the page is bound and shown.
            model.RefreshModel();
            return page;
        }

        public void CloseGallery()
        {
            Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() => viewLoader.PopToPage(mainPage, true));
        }
    }
}
