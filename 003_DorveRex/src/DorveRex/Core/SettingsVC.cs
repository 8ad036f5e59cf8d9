using Cyvimex;

namespace DorveRex.Core
{
    /// <summary>
    /// The signed-in user's own settings ("My details"): wires the settings model's navigation to
    /// the info view, change password, account deletion, the carer page and the "known as" prompt.
    /// </summary>
    public class SettingsVC
    {
        IViewLoader viewLoader;
        IDBUserService dbService;
        SettingsVM model;
        object page;

        public SettingsVC(IViewLoader viewLoader, IDBUserService dbService)
        {
            this.viewLoader = viewLoader;
            this.dbService = dbService;
        }

        public void InitializeScreen()
        {
            model = new SettingsVM(dbService);
            page = viewLoader.CreateSettingsScreen();

            model.SaveCompleted += (s, e) => Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() => viewLoader.PopToPage(page, true));
            model.ShowInfoDialog += ShowInfoDialog;
            model.EditUser += EditUser;
            model.ShowEditCarerPage += (s, e) =>
            {
                if (!viewLoader.Navigating)
                    new CarerVC(viewLoader, dbService.SelectProfile(e.ProfileId)).InitializeScreen(e.CarerId);
            };
            model.AccountDeleted += (s, e) => Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                ApplicationController.Instance.Logout(dbService, true, true, false));

            // Unsaved changes on the settings page are confirmed before leaving; any other page of
            // this screen (info, account deletion) just closes.
            model.CancelAndCloseCommand = new Command(async p =>
            {
                if (viewLoader.Navigating)
                    return;
                if (model.Modified && viewLoader.IsCurrentPage(page))
                    await viewLoader.DissmisCurrentPageWithConfirm();
                else
                    viewLoader.DissmisCurrentPage();
            });
            model.CancelCommand = new Command(p => viewLoader.DissmisCurrentPage());
            model.InfoCommand = new Command(p => Show(viewLoader.EnvelopeViewInPage(viewLoader.CreateUserSettingsInfoView(), false)));
            model.DeleteAccountCommand = new Command(p => Show(viewLoader.CreateUserAccountDeletePreviewPage()));
            model.ChangePasswordCommand = new Command(p =>
            {
                if (!viewLoader.Navigating)
                    new ChangePasswordVC(viewLoader, dbService).InitializeScreen();
            });

            viewLoader.BindModel(page, model);
            viewLoader.NavigateTo(page);
            model.RefreshModel();
        }

        void Show(object screen)
        {
            if (viewLoader.Navigating)
                return;
            viewLoader.BindModel(screen, model);
            viewLoader.NavigateTo(screen);
        }

        /// <summary>
        /// Asks for the name the user is known as to a profile and hands it to the model.
        /// </summary>
        async void EditUser(object sender, EditUserEventArgs e)
        {
            var result = await Dependentor.UserDialogs.GlobalInstance.PromptNameAsync(e.ProfileName, AppResources.I_AM_KNOWN_AS, AppResources.Ok, AppResources.Cancel, AppResources.I_AM_KNOWN_AS, e.UserName);
            if (result.Ok && !string.IsNullOrWhiteSpace(result.Text))
                e.UpdateAction?.Invoke(result.Text.Trim());
        }

        /// <summary>
        /// With cancel text the user confirms first, and OkAction runs only on OK.
        /// </summary>
        void ShowInfoDialog(object sender, ShowInfoDialogEventArgs e)
        {
            Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
            {
                if (string.IsNullOrWhiteSpace(e.CancelText))
                {
                    viewLoader.ShowAlertDialog(e.Title, e.Message, e.OkBtnText);
                }
                else
                {
                    viewLoader.ShowConfirmDialog(e.Title, e.Message, e.OkBtnText, e.CancelText).ContinueWith(t =>
                    {
                        if (t.Result)
                            e.OkAction?.Invoke();
                    });
                }
            });
        }
    }
}
