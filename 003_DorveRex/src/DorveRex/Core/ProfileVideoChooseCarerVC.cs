/*
 * Builds and shows the carer-choice page for a profile, then starts a video call to whichever
 * carer the model reports. InitializeScreen wires the model's events and creates, binds and
 * navigates to the page before refreshing the model. It stores the page in a field, and the call's
 * completion later uses that field to remove the page. The startedCall flag is reset whenever the
 * page appears and blocks a second call while one is being started.
 */
using Cyvimex;
using DorveRex.Core.LocalModel;
using System;
using System.Threading.Tasks;

namespace DorveRex.Core
{
    /// <summary>
    /// Controller Class for choosing carer in a video call
    /// </summary>
    public class ProfileVideoChooseCarerVC
    {
        IViewLoader viewLoader;
        INotifyPageStateChanged screen;
        IDBMultiProfileService dbService;


        /// <summary>
        /// Set on the first accepted carer selection so repeated taps start only one call. It is
        /// cleared by the page's Appearing handler, so a new selection works again once the page is
        /// shown.
        /// </summary>
        private bool startedCall = false;

        public ProfileVideoChooseCarerVC(IViewLoader viewLoader, IDBMultiProfileService dbService)
        {
            this.viewLoader = viewLoader;
            this.dbService = dbService;
        }

        public object InitializeScreen(Profile profile, ProfileScreenModulesBarVM modulesBarSettings)
        {
            var model = new ProfileVideoChooseCarerVM(Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread, profile, dbService);

            model.CarerSelected += Model_CarerSelected;
            model.ReturnToCalendarScreen += Model_CloseClicked;

            // set the modules config
            model.ModulesBarSettings = modulesBarSettings;
            // The back command goes through the same close handler as ReturnToCalendarScreen, so
            // it also ignores clicks made during navigation.
            model.ModulesBarSettings.BackToCalendarCommand = new Command((p) => { Model_CloseClicked(model, EventArgs.Empty); });

            screen = viewLoader.CreateProfileVideoChooseCarerPage();
            screen.Appearing += (x, y) => startedCall = false;

            viewLoader.BindModel(screen, model);
            viewLoader.NavigateTo(screen);
            model.RefreshModel();

            return screen;
        }

        private void Model_CloseClicked(object sender, EventArgs e)
        {
            // ignore closing  clicks while navigating
            if (viewLoader.Navigating)
                return;

            // go back
            this.viewLoader.DissmisCurrentPage();
        }

        private void Model_CarerSelected(object sender, ProfileCarerModel profileCarer)
        {
            // ignore selection clicks while navigating
            if (viewLoader.Navigating)
                return;

            if (startedCall) return;
            startedCall = true;

            var profileService = dbService.SelectProfile(profileCarer.ProfileId);
            var videoVC = new VideoVC(viewLoader, profileService);
            // Prefers the profile name for the call display. For example, a ProfileName that is
            // null, empty or only spaces falls back to the carer's Name.
            var travellerName = string.IsNullOrWhiteSpace(profileCarer.ProfileName) ? profileCarer.Name : profileCarer.ProfileName;

            // ContinueWith runs whether the call task succeeds or fails, and it then removes the
            // carer-choice page on the main thread.
            videoVC.InitializeScreen(false, profileService.UserId,
                        profileCarer.VideoAccount, travellerName, profileCarer.CarerId).ContinueWith(t =>
                        {
                            Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                            viewLoader.RemovePage(screen));
                        }).ConfigureAwait(false);
        }
    }
}
