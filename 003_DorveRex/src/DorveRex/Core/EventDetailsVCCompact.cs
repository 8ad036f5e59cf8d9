/*
 * Opens the compact event details page and answers its view model's requests for sub-pages. There
 * are two entry points: an organization event built on an IDBUserService, and a profile event
 * built on a service narrowed to one profile. Both wire the shared events through
 * RegisterForBaseEvents and then bind and navigate in BindAndNavigate; only the profile path also
 * wires RegisterForEvents. The sub-page handlers bind new pages to profileEventVM or one of its
 * parts, so edits made there land on the event being shown. Most handlers return early while a
 * navigation is in progress, and finished sub-pages are closed through DismissCurrentPage.
 */
using System;
using System.Threading.Tasks;
using static DorveRex.Core.Dependentor;
using Cyvimex;
using Cyvimex.Core;
using JaltaLin.Contracts;
using Xamarin.Essentials;


namespace DorveRex.Core
{
    public class EventDetailsVCCompact
    {
        private IViewLoader viewLoader;
        /// <summary>
        /// Set only by the profile overload of InitializeScreen; the sub-page handlers that read it
        /// rely on that overload having run.
        /// </summary>
        private ProfileEventDetailsVM profileEventVM;
        /// <summary>
        /// Each constructor sets only one of the two services, so the other stays null.
        /// </summary>
        private IDBSingleProfileService dbService;
        private IDBUserService dbUserService;

        /// <summary>
        /// Null unless the profile overload ran; it is passed to the info view model.
        /// </summary>
        private Guid? profileId;
        public EventDetailsVCCompact(IViewLoader viewLoader, IDBSingleProfileService dbService)
        {
            this.dbService = dbService;
            this.viewLoader = viewLoader;
        }

        public EventDetailsVCCompact(IViewLoader viewLoader, IDBUserService dbService)
        {
            dbUserService = dbService;
            this.viewLoader = viewLoader;
        }

        /// <summary>
        /// The organization overload passes dbUserService to its view model, so it relies on the
        /// user-service constructor; the event's ValidFrom date with the time dropped becomes the
        /// initial date.
        /// </summary>
        public object InitializeScreen(EventVM eventVM)
        {
            OrganizationEventDetailsVM orgEventVM = new OrganizationEventDetailsVM(Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread, eventVM,
                                                                                   eventVM.ValidFrom.Date, dbUserService, viewLoader);
            RegisterForBaseEvents(orgEventVM);
            return BindAndNavigate(orgEventVM);
        }

        public object InitializeScreen(SingleProfile profile, EventVM ev, DateTime initialDate,
                                       IDBUserService dbSrv = null)
        {
            profileId = profile.Id;
            // When dbSrv is supplied, it provides the per-profile service instead of the
            // constructor's service, so this overload also works after the user-service
            // constructor.
            profileEventVM = dbSrv == null ? new ProfileEventDetailsVM(profile, Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread, ev, initialDate, this.dbService.SelectProfile(profile), viewLoader) : new ProfileEventDetailsVM(profile, Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread, ev, initialDate, dbSrv.SelectProfile(profile), viewLoader);

            RegisterForBaseEvents(profileEventVM);
            RegisterForEvents(profileEventVM);
            return BindAndNavigate(profileEventVM);
        }

        /// <summary>
        /// Generic over the service type so both view model kinds share the cancel command and the
        /// dialog and info-screen handlers.
        /// </summary>
        private void RegisterForBaseEvents<T>(EventDetailsVMBase<T> eventVM)
            where T : IDBUserService
        {
            bool canelling = false;
            // Cancel is ignored during navigation; with unsaved changes it asks for confirmation
            // before dismissing, otherwise it dismisses at once.
            eventVM.CancelCommand = new Command(async p =>
            {
                if (!canelling)
                {
                    if (viewLoader.Navigating)
                        return;

                    if (eventVM.Modified)
                    {
                        await viewLoader.DissmisCurrentPageWithConfirm();
                        canelling = false;
                    }
                    else
                        viewLoader.DissmisCurrentPage();
                }
            }, p => !canelling);

            eventVM.SaveCompleted += DismissCurrentPage;
            eventVM.InfoScreen += ShowInfoScreen;
            // InfoPopup and ShowInfoDialog both go to ShowInfoDialog, so the two events produce
            // the same kind of dialog.
            eventVM.InfoPopup += ShowInfoDialog;
            eventVM.OnInfoCardWarningClicked += OnInfoCardWarningClicked;
            eventVM.ShowInfoDialog += ShowInfoDialog;
        }

        private void RegisterForEvents(ProfileEventDetailsVM eventVM)
        {
            eventVM.GoToPaymentClicked += ShowPaymentScreen;
            eventVM.ShowShareWithScreen += ShowShareWithScreen;
            eventVM.ShowEventImageListScreen += ShowEventImageListScreen;
            eventVM.EventDeleted += DismissCurrentPage;
            eventVM.ShowEventRecurrenceOptScreen += ShowEventRecurrenceOptScreen;
            eventVM.ShowNotesScreen += ShowEventNotesScreen;
            eventVM.ShowAssistanceScreen += ShowEventAssistanceScreen;
            eventVM.ShowFollowUpScreen += ShowEventFollowUpScreen;
            eventVM.AssistanceCarerSelected += DismissCurrentPage;
            eventVM.ShowTagsScreen += ShowTagsScreen;
            eventVM.ShowEventSoundScreen += ShowEventSoundScreen;
            eventVM.EventSoundSelected += DismissCurrentPage;
            eventVM.EventReminderSelected += ShowEventReminderPage;
            eventVM.ShowEditSeriesScreen += ShowEditSeriesScreen;
            eventVM.SectionCompleted += DismissCurrentPage;
            eventVM.InfoCardTapped += ShowInfoCardList;
            // Assigned with = rather than +=, so it replaces any handler already set on
            // InfoCardSelected.
            eventVM.InfoCardSelected = DismissCurrentPage;
        }

        /// <summary>
        /// Page creation and binding happen synchronously; navigation is started but not awaited,
        /// so the page is returned before it is shown.
        /// </summary>
        private object BindAndNavigate<T>(T eventVM)
        {
            var eventDetailsBlock = viewLoader.CreateEventDetailBlock();

            var eventDetailsPage = viewLoader.CreateEventDetailScreenCompact(eventDetailsBlock);
            viewLoader.BindModel(eventDetailsPage, eventVM);
            viewLoader.NavigateTo(eventDetailsPage).ContinueWith(t =>
            {
                if (t.Status != TaskStatus.RanToCompletion)
                {
                    var except = t.Exception;
                    var erMsg = except.Message;
                }
            });

            return eventDetailsPage;
        }

        /// <summary>
        /// Shows the warning text in an alert titled with the info-cards resource; the alert's
        /// result is not awaited.
        /// </summary>
        private void OnInfoCardWarningClicked(object sender, string e)
        {
            UserDialogs.GlobalInstance.AlertAsync(e, AppResources.InfoCards, AppResourcesDisplay._OK).ContinueWith(t =>
            {

            });
        }

        private void ShowShareWithScreen(object sender, EventDetailsVMBase<IDBSingleProfileService>.ShowShareWithScreenEventArgs e)
        {
            if (viewLoader.Navigating)
                return;

            var shareWithBlock = viewLoader.CreateShareWithBlock();

            var shareWithScreen = viewLoader.CreateShareWithScreenCompact(shareWithBlock);
            // The share page is bound to the model carried in the event arguments, not to the
            // event view model.
            viewLoader.BindModel(shareWithScreen, e.SharedProfModel);
            viewLoader.NavigateTo(shareWithScreen);
        }

        private void ShowEventImageListScreen(object sender, EventDetailsVMBase<IDBSingleProfileService>.ShowEventImageListScreenEventArgs e)
        {
            if (viewLoader.Navigating)
                return;

            var imageListScreen = viewLoader.CreateEventImageListScreenCompact();
            var model = e.EventImagesModel;
            // Subscribes only when the image model has no handler yet, so reopening the list does
            // not add a second dismiss.
            if (model.EventImageSelected == null)
                model.EventImageSelected += DismissCurrentPage;
            viewLoader.BindModel(imageListScreen, model);
            viewLoader.NavigateTo(imageListScreen);
        }

        public void ShowEventReminderPage(object sender, EventArgs e)
        {
            if (viewLoader.Navigating)
                return;

            var remiderPage = viewLoader.CreateEventReminderPage();
            // Binds to the reminder sub-model of profileEventVM rather than the whole view model.
            viewLoader.BindModel(remiderPage, this.profileEventVM.ReminderVM);
            viewLoader.NavigateTo(remiderPage);
        }

        private void ShowEventRecurrenceOptScreen(object sender, EventDetailsVMBase<IDBSingleProfileService>.ShowEventRecurrenceOptScreenEventArgs e)
        {
            if (viewLoader.Navigating)
                return;

            var recurrenceBlock = viewLoader.CreateRecurrenceOptBlock();

            var recurrenceOptScreen = viewLoader.CreateRecurrenceOptScreenCompact(recurrenceBlock);
            var model = e.EventRecccurenceModel;
            viewLoader.BindModel(recurrenceOptScreen, model);
            viewLoader.NavigateTo(recurrenceOptScreen);
        }

        /// <summary>
        /// Shared close handler for save, delete, selection and section-finished events; it is
        /// ignored mid-navigation so that one page at a time is removed.
        /// </summary>
        private void DismissCurrentPage(object sender, EventArgs e)
        {
            if (viewLoader.Navigating)
                return;

            viewLoader.DissmisCurrentPage();
        }

        private void ShowInfoCardList(object sender, EventArgs e)
        {
            if (viewLoader.Navigating)
                return;

            // This list view is bound to the event view model, not to an InfoCardsVM; selecting a
            // card raises InfoCardSelected, which dismisses the page.
            var infoCardListBlock = viewLoader.CreateInfoCardListView(true);

            var envelopeView = viewLoader.EnvelopeViewInPage(infoCardListBlock, true);
            viewLoader.BindModel(envelopeView, profileEventVM);

            viewLoader.NavigateTo(envelopeView);
        }

        private void ShowInfoDialog(object sender, ShowInfoDialogEventArgs e)
        {
            // A blank cancel text gives a one-button alert; otherwise a confirm dialog runs
            // OkAction only when the user confirms and an action was supplied.
            if (string.IsNullOrWhiteSpace(e.CancelText))
            {
                viewLoader.ShowAlertDialog(e.Title, e.Message, e.OkBtnText);
            }
            else
            {
                viewLoader.ShowConfirmDialog(e.Title, e.Message, e.OkBtnText, e.CancelText).ContinueWith(t =>
                {
                    if (t.Result && e.OkAction != null)
                    {
                        e.OkAction();
                    }
                });
            }
        }

        private void ShowEventNotesScreen(object sender, EventArgs e)
        {
            if (viewLoader.Navigating)
                return;

            var notesPage = viewLoader.CreateEventNotesPage();
            viewLoader.BindModel(notesPage, profileEventVM);
            viewLoader.NavigateTo(notesPage);
        }

        private void ShowEventAssistanceScreen(object sender, EventArgs e)
        {
            if (viewLoader.Navigating)
                return;

            var assistancePage = viewLoader.CreateEventAssistancePage();
            viewLoader.BindModel(assistancePage, profileEventVM);
            viewLoader.NavigateTo(assistancePage);
        }

        private void ShowEventFollowUpScreen(object sender, EventArgs e)
        {
            if (viewLoader.Navigating)
                return;

            var followUpPage = viewLoader.CreateEventFollowUpPage();
            // The follow-up page binds to the FollowUpVM sub-model, while the notes, assistance,
            // tags, sound and edit-series pages bind to the whole profileEventVM.
            viewLoader.BindModel(followUpPage, profileEventVM.FollowUpVM);
            viewLoader.NavigateTo(followUpPage);
        }

        private void ShowTagsScreen(object sender, EventArgs e)
        {
            if (viewLoader.Navigating)
                return;

            var tagsPage = viewLoader.CreateTagsChoicePage();
            viewLoader.BindModel(tagsPage, profileEventVM);
            viewLoader.NavigateTo(tagsPage);
        }

        private void ShowEventSoundScreen(object sender, EventArgs e)
        {
            if (viewLoader.Navigating)
                return;

            var eventSoundPage = viewLoader.CreateEventSoundPage();
            viewLoader.BindModel(eventSoundPage, profileEventVM);
            viewLoader.NavigateTo(eventSoundPage);
        }

        private void ShowEditSeriesScreen(object sender, EventArgs e)
        {
            if (viewLoader.Navigating)
                return;

            var editSeriesPage = viewLoader.CreateEditSeriesPage();
            viewLoader.BindModel(editSeriesPage, profileEventVM);
            viewLoader.NavigateTo(editSeriesPage);
        }

        /// <summary>
        /// Shows the payment screen, or opens the web app in a browser on Windows
        /// </summary>
        private void ShowPaymentScreen(object sender, EventArgs e)
        {
            // PaymentVC is given the single-profile service, so this path relies on the
            // single-profile constructor; the licence handler dismisses the payment page whatever
            // bool it receives.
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
                // The browser task's outcome is not observed.
                Browser.OpenAsync(new Uri(Configuration.Current.WebAppPath)).ContinueWith(t =>
                {
                });
            }
        }

        private void ShowInfoScreen(object sender, EventArgs e)
        {
            var page = viewLoader.EnvelopeViewInPage(viewLoader.CreateEventDetailsInfoView(), false);

            // Prefers the single-profile service and falls back to the user service; profileId
            // stays null for organization events.
            var eventInfoVM = new EventUserInfoVM(this.dbService ?? dbUserService, profileId);

            eventInfoVM.InfoScreenBackPressed += Model_InfoScreenBackPressed;

            viewLoader.BindModel(page, eventInfoVM);

            viewLoader.NavigateTo(page);
        }

        /// <summary>
        /// Back from the info view pops only that page.
        /// </summary>
        private void Model_InfoScreenBackPressed(object sender, EventArgs e)
        {
            viewLoader.DissmisCurrentPage();
        }
    }
}
