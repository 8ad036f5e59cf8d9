using System;
using Cyvimex;
using DorveRex.Core.Utility;

namespace DorveRex.Core
{
    /// <summary>
    /// Shows the licence payment page of one profile. LicenceModified tells the caller, which
    /// closes the page, whether the licence was changed (true) or the page was left (false).
    /// </summary>
    public class PaymentVC
    {
        IViewLoader viewLoader;
        IDBSingleProfileService dbService;
        PaymentVM model;

        public event EventHandler<bool> LicenceModified;

        public PaymentVC(IViewLoader viewLoader, IDBSingleProfileService dbService)
        {
            this.viewLoader = viewLoader;
            this.dbService = dbService;
        }

        /// <summary>
        /// Without a model one is made for this controller's profile.
        /// </summary>
        public void InitializeScreen(PaymentVM paymentModel = null)
        {
            model = paymentModel ?? new PaymentVM(dbService);
            model.LicenceModified += (s, modified) =>
            {
                model.Uninit();
                LicenceModified?.Invoke(this, modified);
            };
            model.ShowInfoDialog += ShowInfoDialog;
            model.OpenWebPageLink += (s, url) => WebUrlNavigator.NavigateToLink(url, viewLoader, null, () => viewLoader.DissmisCurrentPage());
            model.LicencesRefreshFailed += (s, error) => viewLoader.ShowAlertDialog(AppResourcesDisplay.LicenceSetup, error ?? AppResources.ServerError, AppResourcesDisplay._OK);
            model.ShowPayerPage += (s, e) =>
            {
                if (viewLoader.Navigating)
                    return;
                new CarerVC(viewLoader, dbService).InitializeScreen(e.CarerId);
            };

            var page = viewLoader.CreateProfileSettingsLicencesPage();
            viewLoader.BindModel(page, model);
            viewLoader.NavigateTo(page);
            model.RefreshModel();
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
