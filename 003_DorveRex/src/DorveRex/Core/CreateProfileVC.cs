/*
 * Drives profile creation. InitializeScreen builds a CreateProfileVM, wires its events to the
 * licence, display type, carer invite and wizard pages, and pushes the create profile screen,
 * keeping compact screens in portrait while it is shown. On save, display-only mode switches to
 * desktop view; otherwise the carer group wizard page is inserted before the main screen and the
 * app pops to that screen. When creation completes, the page is dismissed and then either
 * ScreenClosing is raised or, when started from the wizard, a profiles screen opens.
 * SetupDefaultProfileModel is a separate display-only path that prepares a model for the consent
 * view, which SetConsetnViewBindingContext places into another object's binding context.
 */
using Cyvimex;
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace DorveRex.Core   
{
    public class CreateProfileVC
    {
        IViewLoader viewLoader;
        CreateProfileVM model;

        /// <summary>
        /// Kept so the save step can insert a page before it and pop back to it.
        /// </summary>
        INotifyPageStateChanged mainScreen;

        /// <summary>
        /// Public delegate fields rather than events, so outside code can also assign or invoke
        /// them directly.
        /// </summary>
        public EventHandler ScreenClosing;
        public EventHandler ProfileConsentApprovalCompleted;

        /// <summary>
        /// On completion, decides between raising ScreenClosing and opening a profiles screen.
        /// </summary>
        bool fromWizard;
        IDBUserService dbService;

        public CreateProfileVC(IViewLoader viewLoader, IDBUserService dbService)
        {
            this.viewLoader = viewLoader;
            this.dbService = dbService;
        }

        public void InitializeScreen(bool fromWizard = false)
        {
            this.fromWizard = fromWizard;
            model = new CreateProfileVM(dbService, fromWizard);
            // Required properties load in the background; the empty continuation ignores the
            // result, and Initialize and the subscriptions go ahead without waiting.
            model.InitializeRequiredProperties().ContinueWith((t) =>
            {
            });
            model.Initialize();
            model.SaveCompleted += model_SaveCompleted;
            model.CreateProfileCompleted += model_CreateProfileCompleted;
            model.ShowInfoDialog += ShowInfoDialog;
            model.GoToLicences += Model_GoToLicences;
            model.BackToProfile += Model_BackToProfilePage;
            // CarersInvited and SkipInvite both lead to the same completed wizard page.
            model.CarersInvited += Model_CaresrInvited;
            model.SkipInvite += Model_CaresrInvited;
            model.SelectDisplayType += Model_SelectDisplayType;
            model.WebpageLinkClicked += Model_WebpageLinkClicked;

            // On compact screens, portrait is forced now and again every time the screen
            // reappears; leaving the screen restores the default orientation.
            if (Configuration.Current.CurrentScreenSize == Configuration.ScreenSize.CompactScreen)
            {
                Dependentor.ScreenControl.GlobalInstance.SetPotraitOrientation();
            }
            mainScreen = viewLoader.CreateCreateProfileScreen();
            if (Configuration.Current.CurrentScreenSize == Configuration.ScreenSize.CompactScreen)
            {
                // setting back default orientation after closing screen
                mainScreen.Disappearing += (sender, e) =>
                {
                    Dependentor.ScreenControl.GlobalInstance.SetDefaultOrientation();
                };
                mainScreen.Appearing += (sender, e) =>
                {
                    Dependentor.ScreenControl.GlobalInstance.SetPotraitOrientation();
                };
            }
            viewLoader.BindModel(mainScreen, model);
            viewLoader.NavigateTo(mainScreen);
        }

        private void Model_WebpageLinkClicked(object sender, string e)
        {
            // Opens the link through the URL navigator, passing a callback that pops the current
            // page.
            Utility.WebUrlNavigator.NavigateToLink(e, viewLoader, null, () => viewLoader.DissmisCurrentPage());
        }

        /// <summary>
        /// Does anything only in display-only mode. It replaces model with a CreateProfileVM built
        /// with true, awaits its required properties, creates the profile model and shows the
        /// consent view. On save it clears ProfileWizardCompleted, closes the consent views, hides
        /// the loading indicator and switches to desktop view for the new profile, all on the main
        /// thread.
        /// </summary>
        public async Task SetupDefaultProfileModel()
        {
            if (Configuration.Current.DisplayOnly)
            {
                model = new CreateProfileVM(dbService, true);
                model.OnProfileConsentApprovalCancelled += ProfileConsentCompleted;
                model.WebpageLinkClicked += Model_WebpageLinkClicked;
                model.SaveCompleted += (s, e) =>
                {
                    Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                    {
                        Configuration.Current.ProfileWizardCompleted = false;
                        ProfileConsentCompleted(this, EventArgs.Empty);
                        Dependentor.UserDialogs.GlobalInstance.HideLoading();

                        // ProfileId must hold a value here, because Value on an empty nullable
                        // throws.
                        ApplicationController.Instance.SetDesktopView(dbService, model.ProfileId.Value, false);
                    });
                };
                await model.InitializeRequiredProperties();
                model.CreateProfileModel();
                model.ProfileConsentViewVisible = true;
            }
        }

        /// <summary>
        /// Handles both cancelled consent and a finished save: it hides both consent views and
        /// raises ProfileConsentApprovalCompleted.
        /// </summary>
        private void ProfileConsentCompleted(object sender, EventArgs e)
        {
            model.ParentConsentVerificationViewVisible = false;
            model.ProfileConsentViewVisible = false;
            ProfileConsentApprovalCompleted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Uses reflection, so any binding object with a public ProfileConsentViewContext property
        /// receives the current model; objects without that property are left unchanged.
        /// </summary>
        public void SetConsetnViewBindingContext(object bindingModel)
        {
            var typeInfo = bindingModel.GetType();
            var prop = typeInfo.GetRuntimeProperty("ProfileConsentViewContext");
            if (prop != null)
                prop.SetValue(bindingModel, model);
        }

        /// <summary>
        /// Records the current page, pushes the completed page, then removes the recorded page on
        /// the main thread once navigation finishes, so going back skips it.
        /// </summary>
        private void Model_CaresrInvited(object sender, EventArgs e)
        {
            var inviteCarersScreen = viewLoader.CreateProfileCompletedWizardPage();
            viewLoader.BindModel(inviteCarersScreen, model);

            var previousPage = viewLoader.GetCurrentPage();
            viewLoader.NavigateTo(inviteCarersScreen).ContinueWith(
                t => Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                {
                    viewLoader.RemovePage(previousPage);
                })
            );
        }

        private void Model_GoToLicences(object sender, EventArgs e)
        {
            if (viewLoader.Navigating)
                return;
            var licencesScreen = viewLoader.CreateNewProfileLicenceTypePage();
            viewLoader.BindModel(licencesScreen, model);

            viewLoader.NavigateTo(licencesScreen);
        }
        private void Model_BackToProfilePage(object sender, EventArgs e)
        {
            if (viewLoader.Navigating)
                return;
            viewLoader.DissmisCurrentPage();
        }

        protected virtual void model_SaveCompleted(object sender, EventArgs e)
        {
            Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
            {

                if (Configuration.Current.DisplayOnly)
                {
                    // In display-only mode, switches straight to desktop view for the saved
                    // profile.
                    ApplicationController.Instance.SetDesktopView(dbService, model.ProfileId.Value, false).ContinueWith((t) =>
                    {

                    });
                }
                else
                {
                    var inviteCarersScreen = viewLoader.CreateProfileCarerGroupWizardPage();
                    viewLoader.BindModel(inviteCarersScreen, model);
                    viewLoader.InsertBeforeScreen(inviteCarersScreen, mainScreen);
                    viewLoader.PopToPage(mainScreen, true);
                }
            });
        }

        /// <summary>
        /// Dismisses the current page first. Outside the wizard it raises ScreenClosing. Inside the
        /// wizard it opens profile selection in display-only mode, the compact profiles screen on
        /// compact sizes, or the large one otherwise.
        /// </summary>
        protected virtual void model_CreateProfileCompleted(object sender, EventArgs e)
        {
            viewLoader.DissmisCurrentPage();
            if (!fromWizard)
            {
                ScreenClosing?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                if (Configuration.Current.DisplayOnly)
                {
                    new SelectProfileVC().InitializeScreen(viewLoader, dbService, false, false).ContinueWith((t) =>
                    {
                    });
                }
                else if (Configuration.Current.CurrentScreenSize == Configuration.ScreenSize.CompactScreen)
                {
                    new ProfilesVCCompact(viewLoader, dbService).InitializeScreen().ContinueWith((t) =>
                    {
                    });
                }
                else
                {
                    new ProfilesVCLarge(viewLoader, dbService).InitializeScreen().ContinueWith((t) =>
                    {
                    });
                }
            }
        }

        private void Model_SelectDisplayType(object sender, EventArgs e)
        {
            if (viewLoader.Navigating)
                return;
            var screen = viewLoader.CreateSelectDisplayTypePage();
            viewLoader.BindModel(screen, model);

            viewLoader.NavigateTo(screen);
        }

        private void ShowInfoDialog(object sender, ShowInfoDialogEventArgs e)
        {
            // Dialogs are shown on the main thread. OkAction runs only when the confirm task
            // completed normally and returned true.
            Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
            {
                if (string.IsNullOrEmpty(e.CancelText))
                {
                    viewLoader.ShowAlertDialog(e.Title, e.Message, e.OkBtnText);
                }
                else
                {
                    viewLoader.ShowConfirmDialog(e.Title, e.Message, e.OkBtnText, e.CancelText).ContinueWith(t =>
                    {
                        if (t.Status == TaskStatus.RanToCompletion && t.Result)
                        {
                            e.OkAction();
                        }
                    });
                }
            });
        }
    }
}
