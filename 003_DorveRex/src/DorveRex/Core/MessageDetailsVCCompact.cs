/*
 * Opens the compact message details page for one profile and handles its view model's requests.
 * InitializeScreen checks the modify permission on the notes module and builds a MessageDetailsVM
 * on a service narrowed to the profile. It then wires the events and creates, binds and pushes the
 * page without awaiting navigation. Sharing, recurrence and info sub-pages are pushed on request,
 * and save, delete and section-finished events pop the current page. Payment opens in the app
 * except on Windows, where the web app opens in a browser.
 */
using System;
using Cyvimex;
using JaltaLin.Contracts;
using Xamarin.Essentials;

namespace DorveRex.Core
{
    public class MessageDetailsVCCompact
    {
        private IViewLoader viewLoader;
        private MessageDetailsVM messageVM;
        private IDBSingleProfileService dbService;

        public MessageDetailsVCCompact(IViewLoader viewLoader, IDBSingleProfileService dbService)
        {
            this.dbService = dbService;
            this.viewLoader = viewLoader;
        }

        public object InitializeScreen(SingleProfile profile, MessageVM msg, DateTime initialDate)
        {
            // The permission is read once here and passed to the view model, so a later permission
            // change does not reach a page that is already open.
            var modifyAllow = dbService.PermissionRepository.HasModifyPermission(profile.Id, ProfileAccessModules.Notes);

            messageVM = new MessageDetailsVM(profile, Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread, initialDate, msg.ID, modifyAllow, dbService.SelectProfile(profile));
            messageVM.ShowShareWithScreen += ShowShareWithScreen;

            bool cancelling = false;
            messageVM.CancelCommand = new Command(async p =>
            {
                if (!cancelling)
                {
                    if (viewLoader.Navigating)
                        return;

                    // Confirmation is asked only for an edited existing message; a new message
                    // with changes is dismissed without a prompt.
                    if (messageVM.Modified && !messageVM.CreatingNewMessage)
                    {
                        await viewLoader.DissmisCurrentPageWithConfirm();
                        cancelling = false;
                    }
                    else
                        viewLoader.DissmisCurrentPage();
                }
            }, p => !cancelling);
            messageVM.SaveCompleted += DismissCurrentPage;
            messageVM.MessageDeleted += DismissCurrentPage;
            // ShowInfoDialog and InfoSharringPopup share one handler that uses only Title, Message
            // and OkBtnText, so any cancel text or action in the arguments has no effect here.
            messageVM.ShowInfoDialog += ShowInfoDialog;
            messageVM.ShowMsgRecurrenceOptScreen += ShowMessageRecurrenceOptScreen;
            messageVM.InfoScreen += ShowInfoScreen;
            messageVM.InfoSharringPopup += ShowInfoDialog;
            messageVM.InfoScreenBackPressed += CloseInfoScreen;
            messageVM.SectionCompleted += DismissCurrentPage;
            messageVM.GoToPaymentClicked += ShowPaymentScreen;

            var msgDetailsBlock = viewLoader.CreateMessageDetailBlock();

            var msgDetailsPage = viewLoader.CreateMessageDetailScreenCompact(msgDetailsBlock);
            viewLoader.BindModel(msgDetailsPage, messageVM);

            // Not awaited; the page is returned as soon as navigation starts.
            viewLoader.NavigateTo(msgDetailsPage);

            return msgDetailsPage;
        }

        private void ShowShareWithScreen(object sender, MessageDetailsVM.ShowShareWithScreenEventArgs e)
        {
            if (viewLoader.Navigating)
                return;

            var shareWithBlock = viewLoader.CreateShareWithBlock();

            var shareWithScreen = viewLoader.CreateShareWithScreenCompact(shareWithBlock);
            viewLoader.BindModel(shareWithScreen, e.SharedProfModel);

            viewLoader.NavigateTo(shareWithScreen);
        }

        /// <summary>
        /// Ignored during navigation, so overlapping close requests do not pop two pages.
        /// </summary>
        private void DismissCurrentPage(object sender, EventArgs e)
        {
            if (viewLoader.Navigating)
                return;

            viewLoader.DissmisCurrentPage();
        }

        private void ShowInfoDialog(object sender, ShowInfoDialogEventArgs e)
        {
            viewLoader.ShowAlertDialog(e.Title, e.Message, e.OkBtnText);
        }

        private void ShowMessageRecurrenceOptScreen(object sender, MessageDetailsVM.ShowMessageRecurrenceOptScreenEventArgs e)
        {
            if (viewLoader.Navigating)
                return;

            var recurrenceBlock = viewLoader.CreateRecurrenceOptBlock();

            var recurrenceOptScreen = viewLoader.CreateRecurrenceOptScreenCompact(recurrenceBlock);
            var model = e.MsgRecccurenceModel;
            viewLoader.BindModel(recurrenceOptScreen, model);
            viewLoader.NavigateTo(recurrenceOptScreen);
        }

        /// <summary>
        /// The info view is bound to messageVM itself, whose InfoScreenBackPressed closes it
        /// through CloseInfoScreen.
        /// </summary>
        private void ShowInfoScreen(object sender, EventArgs e)
        {
            var page = viewLoader.CreateMessageDetailsInfoView();

            var envelopeView = viewLoader.EnvelopeViewInPage(page, false);
            viewLoader.BindModel(envelopeView, messageVM);

            viewLoader.NavigateTo(envelopeView);
        }

        /// <summary>
        /// Shows the payment screen, or opens the web app in a browser on Windows
        /// </summary>
        private void ShowPaymentScreen(object sender, EventArgs e)
        {
            // The licence handler pops the payment page whatever bool it receives; on Windows the
            // browser task's outcome is not observed.
            if (!Dependentor.Platform.GlobalInstance.IsWindows)
            {
                if (viewLoader.Navigating)
                    return;
                PaymentVC controller = new PaymentVC(viewLoader, dbService);
                controller.LicenceModified += (object s, bool arg) =>
                {
                    viewLoader.DissmisCurrentPage();
                };
                controller.InitializeScreen(new PaymentVM(dbService));
            }
            else // special for Windows, open Web browser
            {
                Browser.OpenAsync(new Uri(Configuration.Current.WebAppPath)).ContinueWith(t =>
                {
                });
            }
        }

        /// <summary>
        /// Unlike DismissCurrentPage, this pops the page without checking Navigating.
        /// </summary>
        private void CloseInfoScreen(object sender, EventArgs e)
        {
            viewLoader.DissmisCurrentPage();
        }
    }
}
