/*
 * Presents a profile's info-card list and opens a card in InfoCardViewVC when one is selected.
 * InitializeScreen builds an InfoCardsVM and wires its selection, info-screen and warning events.
 * It also installs a cancel command that asks for confirmation when there are unsaved changes.
 * LoadScreen then binds the list and its page envelope to the model and pushes the page. Opening a
 * card narrows the service to that card's profile and keeps the new controller in a field.
 */
using System;
using static DorveRex.Core.Dependentor;
using Cyvimex;
using Cyvimex.Core;
using DorveRex.Core.LocalModel;

namespace DorveRex.Core
{
    public class InfoCardListVCCompact : ProfileToolbarCommandsVC<IDBMultiProfileService>
    {
        /// <summary>
        /// Optional callback, invoked just before a card with a playable media link is opened.
        /// </summary>
        public Action ShowingMediaPlayableInfoCard;

        protected Profile profile;
        protected bool allowVideo;
        protected InfoCardsVM model;
        protected InfoCardViewVC controller;

        public InfoCardListVCCompact(IViewLoader viewLoader, IDBMultiProfileService dbService) : base(viewLoader, dbService)
        {
        }

        public object InitializeScreen(Profile profile)
        {
            this.profile = profile;
            model = new InfoCardsVM(dbService, profile, Platform.GlobalInstance.BeginInvokeOnMainThread);
            model.InfoCardSelected += model_CardSelected;
            model.InfoScreen += Model_ShowInfoScreen;
            model.InfoScreenBackPressed += Model_CloseInfoScreen;

            bool cancelling = false;
            model.CancelCommand = new Command(async p =>
            {
                if (!cancelling)
                {
                    // The flag is raised and the command's can-execute state refreshed before any
                    // await, so a second tap is refused while the confirm dialog is open; after
                    // the dialog the flag is cleared so Cancel works again.
                    cancelling = true;
                    (model.CancelCommand as Command)?.CanActionInvalid();

                    if (model.Modified)
                    {
                        await viewLoader.DissmisCurrentPageWithConfirm();
                        cancelling = false;
                        (model.CancelCommand as Command)?.CanActionInvalid();
                    }
                    else
                        viewLoader.DissmisCurrentPage();
                }
            }, p => !cancelling);
            model.OnWarningClicked += OnWarningClicked;

            return LoadScreen();
        }

        void OnWarningClicked(object sender, string e)
        {
            UserDialogs.GlobalInstance.AlertAsync(e, AppResources.InfoCards, AppResourcesDisplay._OK).ContinueWith(t =>
            {

            });
        }

        protected virtual object LoadScreen()
        {
            var infoCardList = viewLoader.CreateInfoCardListView(false);
            viewLoader.BindModel(infoCardList, model);

            var envelopeView = viewLoader.EnvelopeViewInPage(infoCardList, true);
            viewLoader.BindModel(envelopeView, model);

            // The toolbar handler is added inside LoadScreen, so each call adds one more
            // subscription.
            model.ToolbarMorePressed += ToolbarMoreSelected;
            viewLoader.NavigateTo(envelopeView);

            return envelopeView;
        }

        void model_CardSelected(object sender, InfoCardModel e)
        {
            if (viewLoader.Navigating)
            {
                return;
            }

            ShowInfoCard(e);
        }

        /// <summary>
        /// Returns the page-state notifier from the card controller; the controller is kept in the
        /// field so it stays referenced after this method returns.
        /// </summary>
        protected virtual INotifyPageStateChanged ShowInfoCard(InfoCardModel model)
        {
            if (InfoCardModel.HasValidMediaLink(model) && ShowingMediaPlayableInfoCard != null)
            {
                ShowingMediaPlayableInfoCard();
            }

            var cardDbService = this.dbService.SelectProfile(model.ProfileId);

            controller = new InfoCardViewVC(viewLoader, cardDbService);
            return controller.InitializeScreen(model.Id);
        }

        private void Model_ShowInfoScreen(object sender, EventArgs e)
        {
            // The info view shares the list model, whose InfoScreenBackPressed closes it through
            // Model_CloseInfoScreen.
            var envelopeView = viewLoader.EnvelopeViewInPage(viewLoader.CreateUsersInfoView(), false);
            viewLoader.BindModel(envelopeView, model);

            viewLoader.NavigateTo(envelopeView);
        }

        protected void Model_CloseInfoScreen(object sender, EventArgs e)
        {
            viewLoader.DissmisCurrentPage();
        }
    }
}
