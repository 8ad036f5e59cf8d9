/*
 * Runs the large-screen modules page for one profile. InitializeScreen builds a ModulesVM,
 * subscribes handlers to its events, then creates, binds and navigates to the page. Once
 * navigation completes, a pending notification or quick-add action opens the matching module on
 * the main thread. Most handlers build a module controller whose block is loaded into the page
 * through SetModulesScreenContentsLarge, and keep its refresher in currentShownModule so page
 * appearance and DataHasChanged can refresh it alongside ModulesVM. The calendar controller is the
 * one controller kept between calls, so its timers can be cancelled before another module is shown
 * or the page disappears. ProfileCalendarVCLarge adapts the compact calendar controller to load
 * its block through a callback and hand out a refresh proxy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Cyvimex;
using Cyvimex.Core;
using DorveRex.Core.LocalModel;
using DorveRex.Core.Utility;
using JaltaLin.Contracts;

#region alias
using RESTModel = JaltaLin.Contracts;
using Xamarin.Essentials;
#endregion

namespace DorveRex.Core
{
    /// <summary>
    /// Owns one modules page and its ModulesVM. InitializeScreen must run before any handler,
    /// because the handlers read modulesVM and modulesPage.
    /// </summary>
    public class ModulesVCLarge : ProfileToolbarCommandsVC<IDBMultiProfileService>
    {
        /// <summary>
        /// The page created in InitializeScreen. Module blocks are loaded into it, and PopToPage
        /// returns to it.
        /// </summary>
        protected INotifyPageStateChanged modulesPage;
        /// <summary>
        /// Refresher of the module block now embedded in the page, or null. PageAppearing and
        /// OnDataHasChanged refresh it together with modulesVM.
        /// </summary>
        protected IModelRefresher currentShownModule;
        protected ModulesVM modulesVM;

        /// <summary>
        /// Kept from InitializeScreen so the continuation that runs after navigation can read it.
        /// </summary>
        private NotificationContract notificationToShow = null;
        /// <summary>
        /// The only module controller kept after its handler returns. CancelPendingTimers stops its
        /// timers, and ShowProfileCalendar replaces it.
        /// </summary>
        private ProfileCalendarVCLarge calendarController = null;

        public ModulesVCLarge(IViewLoader viewLoader, IDBMultiProfileService dbService)
            : base(viewLoader, dbService)
        {
        }

        /// <summary>
        /// Returns the page object right after starting navigation, without waiting for it to
        /// finish. The notification or quick-add follow-up runs later, in the navigation task's
        /// continuation.
        /// </summary>
        public object InitializeScreen(Profile profile, NotificationContract notificationToShow = null, QuickAddActionType quickAddAction = QuickAddActionType.Undefined)
        {
            this.notificationToShow = notificationToShow;
            modulesVM = new ModulesVM(dbService, profile);
            // goingBack is captured by both CancelCommand lambdas. The first execution sets it to
            // true, which turns CanExecute false and makes later executions do nothing, so the
            // page is dismissed at most once. The video contact listener is stopped only outside
            // desktop view.
            bool goingBack = false;
            modulesVM.CancelCommand = new Command((p) =>
            {
                if (!goingBack)
                {
                    goingBack = true;
                    if (!Configuration.Current.DesktopView)
                    {
                        VideoContactListener.Instance.StopListening();
                    }
                    viewLoader.DissmisCurrentPage();
                }
            }, (p) => { return !goingBack; });
            // The system message banner opens the same About action the base toolbar uses.
            modulesVM.SystemMessageBannerCommand = new Command((x) => AboutSelected(this, null) );
            modulesVM.ShowPhotoGalleryScreen += ShowGalleryScreen;
            modulesVM.ShowGuestbookScreen += ShowGuestbookScreen;
            modulesVM.ShowProfileCalendar += ShowProfileCalendar;
            modulesVM.ShowProfileMessages += OnShowProfileMessages;
            modulesVM.ShowProfileSettingsScreen += ShowProfileSettingsScreen;
            modulesVM.SwitchLockMode += SwitchLockMode;
            modulesVM.ShowCarersScreen += ShowCarersScreen;
            modulesVM.VideoCallScreen += VideoCallScreen;
            modulesVM.ShowExpiringTrialPeriodInfo += ShowExpiringTrialPeriodInfo;
            modulesVM.ShowLicencePaymentScreen += ShowLicencePaymentScreen;
            modulesVM.CloseLicenceExpiredView += CloseLicenceExpiredView;
            modulesVM.ShowInfoCards += ShowInfoCards;
            modulesVM.ToolbarMoreSelected += OnToolbarMoreSelected;
            modulesVM.GoToPaymentClicked += ShowPaymentScreen;
            // Wrapped in a lambda because ModulesVM_ShowCommLogClicked returns a
            // CommunicationLogVC, and a method group with a non-void return cannot bind to a
            // void-returning event delegate.
            modulesVM.ShowCommLogClicked += ((o, e) => ModulesVM_ShowCommLogClicked(o, e));
            modulesVM.ShowEventDetails += ShowEventDetails;
            modulesVM.ShowMessagesDetails += ShowMessagesDetails;
            modulesVM.ShowLifeStoryClicked += ShowLifeStoryScreen;
            modulesVM.ShowMessageDialog += Model_ShowMessageDialog;
            modulesVM.ProfilesConsentRejected += ProfileConsentRejected;
            modulesVM.WebpageLinkClicked += WebpageLinkClicked;
            modulesVM.AddCarerAction += ShowAddCarerAction;
            // The async lambda awaits the Task-returning handler, since the event delegate itself
            // cannot return a Task.
            modulesVM.AddCommLogAction += async (o, e) => await ShowAddCommLogAction(o,e);
            modulesVM.AddPhotoAction += ShowAddPhotoAction;
            modulesVM.ShowBasicInfoClicked += ShowBasicInfoView;
            modulesVM.ShowADLClicked += ShowADLView;
            modulesVM.ShowIndividualPlanClicked += ShowIndividualPlanView;
            modulesVM.ShowEventImagesClicked += ShowEventImagesView;
            modulesVM.ShowGenerateCodeScreen += ShowGenerateCodeScreen;
            modulesVM.OnShowProgress += ShowProgress;
            // The page is created only after every handler is attached, then bound to the model,
            // and its Appearing and Disappearing handlers are attached before navigation.
            modulesPage = viewLoader.CreateModulesPageLarge();
            viewLoader.BindModel(modulesPage, modulesVM);
            modulesPage.Appearing += PageAppearing;
            modulesPage.Disappearing += PageDisappearing;
            // The continuation may run off the UI thread, so each branch marshals to the main
            // thread. A non-null notification takes precedence, and quickAddAction is then
            // ignored.
            viewLoader.NavigateTo(modulesPage).ContinueWith(task =>
            {
                if (this.notificationToShow != null)
                {
                    Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() => {
                        // Assistance and MissingEvent open the calendar focused on the
                        // notification, Visit opens the guestbook, and Journal opens the
                        // communication log for the current profile. Any other type leaves the
                        // default page content.
                        switch (notificationToShow.Type)
                        {                           
                            case NotificationContract.NotificationType.Assistance:
                            case NotificationContract.NotificationType.MissingEvent:
                                ShowProfileCalendar(notificationToShow);
                                break;
                            case NotificationContract.NotificationType.Visit:                              
                                ShowGuestbookScreen();
                                break;
                            case NotificationContract.NotificationType.Journal:                              
                                this.ModulesVM_ShowCommLogClicked(this, new ProfileEventArgs() { Profile = modulesVM.Profile });
                                break;
                        }
                    });
                } else
                {
                    Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() => {
                        // The three photo quick-add types open the gallery with that action, and
                        // NavigateToUsers opens the carers list. Undefined and every other value
                        // change nothing.
                        if (quickAddAction == QuickAddActionType.AddCameraPhoto || quickAddAction == QuickAddActionType.AddGalleryPhoto || quickAddAction == QuickAddActionType.AddPhoto)
                        {
                            this.ShowGalleryScreen(quickAddAction);
                        } else if (quickAddAction == QuickAddActionType.NavigateToUsers)
                        {
                            this.ShowCarersScreen();
                        }
                    });
                }
            });
            return modulesPage;
        }

        /// <summary>
        /// Pushes a separate page instead of embedding a block. The VM gets a close callback, a
        /// function that fetches the setup code for the default single profile's Id only when the
        /// VM calls it, and the InstitutionProfile.
        /// </summary>
        private void ShowGenerateCodeScreen(object sender, EventArgs e)
        {
            if (viewLoader.Navigating)
                return;

            INotifyPageStateChanged generateCodePage = viewLoader.CreateGenerateCodePage();

            var m = new GenerateCodeVM(() => viewLoader.DissmisCurrentPage(),
                                       () => dbService.GetDisplaySetupCode(modulesVM.Profile.DefaultSingleProfile.Id),
                                       modulesVM.Profile.InstitutionProfile);


            viewLoader.BindModel(generateCodePage, m);
            viewLoader.NavigateTo(generateCodePage);

        }

        /// <summary>
        /// Hides the quick-add panel before delegating to the base toolbar menu, so the panel is
        /// not left open behind the menu.
        /// </summary>
        private void OnToolbarMoreSelected(object sender, EventArgs e)
        {
            modulesVM.QuickAddActionViewVisible = false;
            this.ToolbarMoreSelected(sender, e);
        }

        /// <summary>
        /// Quick-add entry point: it hides the panel and then opens the gallery in AddPhoto mode.
        /// </summary>
        private void ShowAddPhotoAction(object sender, EventArgs e)
        {
            modulesVM.QuickAddActionViewVisible = false;
            ShowGalleryScreen(QuickAddActionType.AddPhoto);
        }

        /// <summary>
        /// Quick-add entry point: it hides the panel and then opens the carers list in AddCarer
        /// mode.
        /// </summary>
        private void ShowAddCarerAction(object sender, EventArgs e)
        {
            modulesVM.QuickAddActionViewVisible = false;
            ShowCarersScreen(QuickAddActionType.AddCarer);
        }

        /// <summary>
        /// Hides the panel, then awaits the same flow as a direct request to add a log entry.
        /// </summary>
        private async Task ShowAddCommLogAction(object sender, SingleProfileEventArgs e)
        {
            modulesVM.QuickAddActionViewVisible = false;
            await ShowAddCommLogScreen(sender, e);
        }

        /// <summary>
        /// When DisplayOnly is set, the login controller handles the entry instead of the editor
        /// opening directly. Otherwise the editor page is built from the current user's carer
        /// record, quick texts, organisation config and the two journal modify permissions, and is
        /// pushed on the main thread because the method resumes after awaits.
        /// </summary>
        private async Task ShowAddCommLogScreen(object sender, SingleProfileEventArgs e)
        {
            modulesVM.QuickAddActionViewVisible = false;
            if (viewLoader.Navigating)
                return;
            if (Configuration.Current.DisplayOnly)
            {
                ProfileAddCommLogLoginVC profileLoginScreen = new ProfileAddCommLogLoginVC(viewLoader, dbService.SelectProfile(e.Profile), modulesPage);
                profileLoginScreen.InitializeScreen(e.Profile, false, false);
            }
            else
            {
                ProfileCarerModel carer = await dbService.SelectProfile(e.Profile.Id).GetCarerAsync(dbService.UserId);
                IEnumerable<string> quickTexts = new List<string>();
                // Quick texts stay an empty list unless the carer record marks an organisation
                // user, in which case they are the Text values of the stored communication log
                // texts.
                if (carer.OrganizationUser)
                {
                    IEnumerable<CommunicationLogTextModel> texts = await dbService.GetCommunicationLogTexts();
                    quickTexts = texts.Select(x => x.Text);
                }
                // This check uses dbService.OrganizationUser rather than the carer record.
                // Non-organisation users get a fresh config with HasDefaultTags set to true
                // instead of a fetched one.
                OrganizationConfigModel orgConfig = dbService.OrganizationUser ? (await dbService.SelectProfile(e.Profile).GetOrganizationConfig()) : new OrganizationConfigModel() { HasDefaultTags = true };
                CommLogEditEntryVM entryModel = new CommLogEditEntryVM(e.Profile.Id, dbService.SelectProfile(e.Profile), Configuration.Current.DesktopView ? 22f : 0f, carer, quickTexts, orgConfig, null);
                bool extPermission = dbService.PermissionRepository.HasModifyPermission(e.Profile.Id, ProfileAccessModules.ExternalJournal);
                bool permission = dbService.PermissionRepository.HasModifyPermission(e.Profile.Id, ProfileAccessModules.Journal);
                entryModel.Initialize(permission, extPermission, null);
                // Once saved, the navigation stack returns to modulesPage on the main thread.
                entryModel.SaveCompleted += (s, arg) =>
                {
                    Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() => viewLoader.PopToPage(modulesPage, false));
                };
                bool cancelling = false;
                entryModel.CancelCommand = new Command((p) =>
                {
                    if (!cancelling)
                        Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() => viewLoader.DissmisCurrentPage());
                }, (p) => { return !cancelling; });
                // The entry page is created and bound here, but navigation to it is queued on the
                // main thread.
                object page = viewLoader.CreateCommLogEntryPage();
                viewLoader.BindModel(page, entryModel);
                Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() => viewLoader.NavigateTo(page));
            }
        }

        /// <summary>
        /// Hands the link and title to WebUrlNavigator, with a callback that dismisses the current
        /// page.
        /// </summary>
        private void WebpageLinkClicked(string e, string title)
        {
            WebUrlNavigator.NavigateToLink(e, viewLoader, title, () => viewLoader.DissmisCurrentPage());
        }

        /// <summary>
        /// When profile consent is rejected, the modules page is dismissed unless navigation is in
        /// progress.
        /// </summary>
        private void ProfileConsentRejected(object sender, EventArgs e)
        {
            if (viewLoader.Navigating)
                return;

            viewLoader.DissmisCurrentPage();
        }

        /// <summary>
        /// No content loader is passed and currentShownModule is not set, so PageAppearing and data
        /// changes do not refresh this view. Its model is refreshed once, right after
        /// initialisation.
        /// </summary>
        private void ShowADLView(object sender, SingleProfileEventArgs e)
        {
            if (viewLoader.Navigating)
                return;

            CancelPendingTimers();
            ADLVCLarge controller = new ADLVCLarge(viewLoader, dbService.SelectProfile(e.Profile.Id));
            controller.InitializeScreen(e.Profile, true);
            controller.GetModel().RefreshModel();
        }

        private void ShowIndividualPlanView(object sender, SingleProfileEventArgs e)
        {
            if (viewLoader.Navigating)
                return;

            CancelPendingTimers();
            IndividualPlanVCLarge controller = new IndividualPlanVCLarge(viewLoader, dbService.SelectProfile(e.Profile.Id));
            controller.InitializeScreen(e.Profile, true);
            controller.GetModel().RefreshModel();
        }

        /// <summary>
        /// Embeds the progress block, then clears currentShownModule so the previous module's
        /// refresher is no longer called on appearance or data change. Unlike most handlers, it
        /// does not check Navigating.
        /// </summary>
        private void ShowProgress(object sender, SingleProfileEventArgs e)
        {
            CancelPendingTimers();
            ProgressVCLarge controller = new ProgressVCLarge(viewLoader, dbService.SelectProfile(e.Profile.Id));
            controller.InitializeScreen(page => viewLoader.SetModulesScreenContentsLarge(modulesPage, page), e.Profile);
            currentShownModule = null;
        }

        /// <summary>
        /// Embeds the event images block. The command given to the VM opens the action sheet built
        /// by ShowEventImagesActions, and the VM's info dialogs go through Model_ShowMessageDialog.
        /// </summary>
        private void ShowEventImagesView(object sender, ProfileEventArgs e)
        {
            if (viewLoader.Navigating)
                return;

            CancelPendingTimers();

            modulesVM.QuickAddActionViewVisible = false;
            var model = new EventImagesVM(dbService, e.Profile, new Command(p =>
            {
                ShowEventImagesActions(sender, e);
            }), new ImagePicker());
            model.OnShowInfoDialog += Model_ShowMessageDialog;
            var screen = viewLoader.CreateEventImagesBlock();
            viewLoader.BindModel(screen, model);
            viewLoader.SetModulesScreenContentsLarge(modulesPage, screen);

            // Initialisation is started and not awaited, and its continuation does nothing.
            model.Initialize().ContinueWith(t =>
            {
            });
        }

        /// <summary>
        /// Builds the menu labels in display order plus a map from label to handler. The label the
        /// user picks is looked up in that map, so a cancelled sheet, or a result not in the map,
        /// runs nothing. A device user gets only About and the option to stop using the display
        /// profile.
        /// </summary>
        private async void ShowEventImagesActions(object sender, ProfileEventArgs e)
        {
            List<string> items = new List<string>();
            Dictionary<string, EventHandler> actionMap = new Dictionary<string, EventHandler>();
            if (!dbService.UsingDeviceUser)
            {
                items.Add(AppResources.ProfilesHome);
                items.Add(AppResources.MyDetails);
                items.Add(AppResources.About);
                items.Add(AppResources.Logout);
                items.Add(AppResources.SwitchUser);
                actionMap.Add(AppResources.MyDetails, SettingsSelected);
                actionMap.Add(AppResources.ProfilesHome, ProfilesHomeSelected);
                actionMap.Add(AppResources.About, AboutSelected);
                actionMap.Add(AppResources.Logout, LogoutSelected);
                actionMap.Add(AppResources.SwitchUser, SwitchUserSelected);
            }
            else
            {
                items.Add(AppResources.About);
                items.Add(AppResources.StopUsingDisplayProfile);
                // Stopping the display profile logs out the device user through
                // ApplicationController, unless navigation is in progress.
                actionMap.Add(AppResources.StopUsingDisplayProfile, async (o, x) =>
                {
                    if (viewLoader.Navigating)
                        return;
                    await ApplicationController.Instance.LogoutDeviceUser(dbService, false, false);
                });
                actionMap.Add(AppResources.About, AboutSelected);
            }
            string result = await viewLoader.ShowActionSheetDialog(AppResources.SelectAnAction, AppResources.Cancel, null, items.ToArray());
            EventHandler action;
            // The chosen handler receives the sender and profile arguments of the original event
            // images command.
            if (!string.IsNullOrEmpty(result) && actionMap.TryGetValue(result, out action))
            {
                action(sender, e);
            }
        }

        /// <summary>
        /// Basic info loads into the modules page, and its model becomes currentShownModule, so it
        /// is refreshed again on appearance and on data change.
        /// </summary>
        private void ShowBasicInfoView(object sender, SingleProfileEventArgs e)
        {
            if (viewLoader.Navigating)
                return;
            CancelPendingTimers();
            BasicInfoVCLarge controller = new BasicInfoVCLarge(page => viewLoader.SetModulesScreenContentsLarge(modulesPage, page), viewLoader, dbService.SelectProfile(e.Profile.Id));
            controller.InitializeScreen(e.Profile, true);
            currentShownModule = controller.GetModel();
            currentShownModule.RefreshModel();
        }

        /// <summary>
        /// Runs on the main thread. With no cancel text it shows a plain alert. Otherwise it shows
        /// a confirm dialog, and OkAction runs in that dialog's continuation only when the user
        /// confirmed and OkAction is not null.
        /// </summary>
        private void Model_ShowMessageDialog(object sender, ShowInfoDialogEventArgs e)
        {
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
                        if (t.Result && e.OkAction != null)
                        {
                            e.OkAction.Invoke();
                        }
                    });
                }
            });
        }

        /// <summary>
        /// Works like ShowADLView: the model is refreshed once and is not tracked in
        /// currentShownModule.
        /// </summary>
        private void ShowLifeStoryScreen(object sender, SingleProfileEventArgs e)
        {
            if (viewLoader.Navigating)
                return;

            CancelPendingTimers();
            LifeStoryVCLarge controller = new LifeStoryVCLarge(viewLoader, dbService.SelectProfile(e.Profile.Id));
            controller.InitializeScreen(e.Profile, true);
            controller.GetModel().RefreshModel();
        }

        /// <summary>
        /// Opens the messages module in AddNote mode using modulesVM.Profile. It does nothing while
        /// navigating or when the VM has no profile.
        /// </summary>
        private void ShowMessagesDetails(object sender, SingleProfileEventArgs e)
        {
            if (viewLoader.Navigating || modulesVM.Profile == null)
                return;

            modulesVM.QuickAddActionViewVisible = false;
            ShowProfileMessagesScreen(QuickAddActionType.AddNote);
        }

        /// <summary>
        /// Cancels the calendar timers first, then opens a fresh calendar in AddEvent mode with no
        /// notification.
        /// </summary>
        private void ShowEventDetails(object sender, SingleProfileEventArgs<EventVM> e)
        {
            if (viewLoader.Navigating || modulesVM.Profile == null)
                return;

            CancelPendingTimers();
            modulesVM.QuickAddActionViewVisible = false;
            ShowProfileCalendar(null, QuickAddActionType.AddEvent);
        }

        /// <summary>
        /// A null quickAddAction opens the plain carers list. A value such as AddCarer is passed on
        /// so the list can start in that mode.
        /// </summary>
        private void ShowCarersScreen(QuickAddActionType? quickAddAction = null)
        {
            if (viewLoader.Navigating)
                return;
            CancelPendingTimers();
            modulesVM.QuickAddActionViewVisible = false;
            CarersListVCLarge carersList = new CarersListVCLarge(page => viewLoader.SetModulesScreenContentsLarge(modulesPage, page), viewLoader, dbService);
            carersList.InitializeScreen(modulesVM.Profile, quickAddAction);
            currentShownModule = carersList.GetModel();
            currentShownModule.RefreshModel();
        }

        /// <summary>
        /// Embeds the communication log for e.Profile, passes modulesPage to the controller, and
        /// returns the controller so callers that need it can use it.
        /// </summary>
        private CommunicationLogVC ModulesVM_ShowCommLogClicked(object sender, ProfileEventArgs e)
        {
            CancelPendingTimers();
            CommunicationLogVC comlog = new CommunicationLogVC(page => viewLoader.SetModulesScreenContentsLarge(modulesPage, page), viewLoader, dbService);
            comlog.InitializeScreen(e.Profile, true, dbService.UserId, modulesPage);
            currentShownModule = comlog.GetModel();
            currentShownModule.RefreshModel();
            return comlog;
        }

        /// <summary>
        /// Dismisses the licence expired page unless navigation is in progress.
        /// </summary>
        private void CloseLicenceExpiredView(object sender, EventArgs e)
        {
            if (viewLoader.Navigating)
                return;
            viewLoader.DissmisCurrentPage();
        }

        /// <summary>
        /// A PaymentVM opens the in-app payment controller for the default single profile, which
        /// dismisses the current page when the licence changes. Any other value is cast to string
        /// and opened as a URL in the system browser, so it must be a string or the cast throws.
        /// Only the PaymentVM branch checks Navigating.
        /// </summary>
        private void ShowLicencePaymentScreen(object sender, object e)
        {
            PaymentVM paymentModel = e as PaymentVM;
            if (paymentModel != null)
            {
                if (viewLoader.Navigating)
                    return;
                CancelPendingTimers();
                PaymentVC paymentController = new PaymentVC(viewLoader, dbService.SelectDefaultSingleProfile());
                paymentController.LicenceModified += (s, arg) =>
                {
                    viewLoader.DissmisCurrentPage();
                };
                paymentController.InitializeScreen(paymentModel);
            }
            else
                Browser.OpenAsync((string)e, BrowserLaunchMode.SystemPreferred).ContinueWith(t => { });
        }

        /// <summary>
        /// Off Windows, payment uses an in-app PaymentVM. On Windows,
        /// Configuration.Current.WebAppPath is opened in the browser through the string branch of
        /// ShowLicencePaymentScreen.
        /// </summary>
        protected void ShowPaymentScreen(object sender, SingleProfileEventArgs e)
        {
            if (!Dependentor.Platform.GlobalInstance.IsWindows)
            {
                ShowLicencePaymentScreen(sender, new PaymentVM(dbService.SelectDefaultSingleProfile()));
            }
            else
            {
                ShowLicencePaymentScreen(sender, Configuration.Current.WebAppPath);
            }
        }

        /// <summary>
        /// The event argument is the alert message itself, shown under the TrialPeriod title.
        /// </summary>
        private void ShowExpiringTrialPeriodInfo(object sender, string e)
        {
            viewLoader.ShowAlertDialog(AppResources.TrialPeriod, e, AppResourcesDisplay._OK);
        }

        /// <summary>
        /// A null action opens the plain gallery. Photo quick-add values are passed on to the
        /// gallery controller.
        /// </summary>
        private void ShowGalleryScreen(QuickAddActionType? quicAddAction)
        {
            if (viewLoader.Navigating)
                return;
            modulesVM.QuickAddActionViewVisible = false;
            GalleryPreviewVC preview = new GalleryPreviewVC(page => viewLoader.SetModulesScreenContentsLarge(modulesPage, page), viewLoader, dbService);
            preview.InitializeScreen(modulesVM.Profile, quicAddAction);
            currentShownModule = preview.GetModel();
            currentShownModule.RefreshModel();
        }

        /// <summary>
        /// Event-handler form: it cancels the calendar timers, then opens the plain gallery.
        /// </summary>
        protected void ShowGalleryScreen(object sender, EventArgs e)
        {
            CancelPendingTimers();
            ShowGalleryScreen(null);
        }

        /// <summary>
        /// Event-handler form that adds the Navigating check and cancels timers before opening the
        /// guestbook.
        /// </summary>
        protected void ShowGuestbookScreen(object sender, ProfileEventArgs e)
        {
            if (viewLoader.Navigating)
                return;
            CancelPendingTimers();
            ShowGuestbookScreen();
        }

        /// <summary>
        /// Has no Navigating check and does not cancel timers. The notification path after initial
        /// navigation calls it directly. The guestbook is not stored in currentShownModule.
        /// </summary>
        protected void ShowGuestbookScreen()
        {
            GuestbookVC guestbook = new GuestbookVC(dbService, page => viewLoader.SetModulesScreenContentsLarge(modulesPage, page), viewLoader);
            guestbook.InitializeScreen(modulesVM.Profile);
        }

        /// <summary>
        /// Event-handler form: it opens the calendar with neither a notification nor a quick-add
        /// action.
        /// </summary>
        private void ShowProfileCalendar(object sender, ProfileEventArgs e)
        {
            if (viewLoader.Navigating)
                return;
            ShowProfileCalendar();
        }

        /// <summary>
        /// Any previous calendar controller has its timers cancelled and is dropped before a new
        /// one is built, so at most one calendar controller's timers are live. The new controller's
        /// refresh proxy becomes currentShownModule.
        /// </summary>
        private void ShowProfileCalendar(NotificationContract notificationContract = null, QuickAddActionType? quickAddAction = null)
        {
            if (calendarController != null)
            {
                calendarController.CancelPendingTimers();
                calendarController = null;
            }
            calendarController = new ProfileCalendarVCLarge(viewLoader, dbService);
            
            calendarController.InitializeScreen(
                modulesVM.Profile,
                page => viewLoader.SetModulesScreenContentsLarge(modulesPage, page),
                notificationContract,
                quickAddAction
            );
            currentShownModule = calendarController.GetModel();
            currentShownModule.RefreshModel();
        }

        /// <summary>
        /// Event-handler form: it opens messages with no quick-add action, unless navigation is in
        /// progress.
        /// </summary>
        private void OnShowProfileMessages(object sender, ProfileEventArgs e)
        {
            if (viewLoader.Navigating)
                return;
            ShowProfileMessagesScreen();
        }

        /// <summary>
        /// Reads modulesVM.Profile and its Name, so a profile must already be set. The embedded
        /// messages model becomes currentShownModule.
        /// </summary>
        private void ShowProfileMessagesScreen(QuickAddActionType? quickAddAction = null)
        {
            CancelPendingTimers();
            ProfileMessagesVCLarge messages = new ProfileMessagesVCLarge(viewLoader, dbService);
            messages.InitializeScreen(page => viewLoader.SetModulesScreenContentsLarge(modulesPage, page), modulesVM.Profile, modulesVM.Profile.Name, quickAddAction);
            currentShownModule = messages.GetModel();
            currentShownModule.RefreshModel();
        }

        /// <summary>
        /// The settings controller works on the selected profile and reports deletion through
        /// OnProfileDeleted.
        /// </summary>
        protected void ShowProfileSettingsScreen(object sender, SingleProfileEventArgs e)
        {
            if (viewLoader.Navigating)
                return;
            CancelPendingTimers();
            ProfileSettingsVC profileSettingsVC = new ProfileSettingsVC(viewLoader, dbService.SelectProfile(e.Profile));
            profileSettingsVC.OnProfileDeleted += OnProfileDeleted;

            profileSettingsVC.InitializeScreen(false);
        }

        /// <summary>
        /// Appearing is detached before the pop, so PageAppearing's resubscription and refreshes do
        /// not run when modulesPage comes back into view for the deleted profile. Video contact
        /// listening is then stopped.
        /// </summary>
        public void OnProfileDeleted()
        {
            modulesPage.Appearing -= PageAppearing;
            viewLoader.PopToPage(modulesPage, true);
            VideoContactListener.Instance.StopListening();
        }

        /// <summary>
        /// The lock mode is switched asynchronously. The VM is refreshed on the main thread once
        /// that task ends, whether or not it succeeded.
        /// </summary>
        protected void SwitchLockMode(object sender, EventArgs e)
        {
            if (viewLoader.Navigating)
                return;
            ApplicationController.Instance.SwitchLockMode().ContinueWith(t =>
            {
                Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                {
                    modulesVM.RefreshModel();
                });
            });
        }

        /// <summary>
        /// Event-handler form: it opens the plain carers list.
        /// </summary>
        protected void ShowCarersScreen(object sender, EventArgs e)
        {
            ShowCarersScreen();
        }

        /// <summary>
        /// Builds the video controller on the main thread from the profile's ShortName and
        /// VideoAccount. The task returned by InitializeScreen is not awaited.
        /// </summary>
        protected void VideoCallScreen(object sender, SingleProfileEventArgs e)
        {
            if (viewLoader.Navigating)
                return;
            CancelPendingTimers();
            Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() => {
                var model = new VideoVC(viewLoader, dbService);
                string profileName = modulesVM.Profile.ShortName;
                model.InitializeScreen(false, dbService.UserId, modulesVM.Profile.VideoAccount, profileName, null).ContinueWith(tt => { 
                });
            });
        }

        /// <summary>
        /// Subscribes to DataHasChanged every time the page appears, paired with the unsubscribe in
        /// PageDisappearing so the handler is attached only while the page is visible. It then
        /// refreshes the embedded module and the modules VM.
        /// </summary>
        public void PageAppearing(object sender, EventArgs args)
        {
            (dbService as IDBUserService).DataHasChanged += OnDataHasChanged;

            if (currentShownModule != null)
            {
                currentShownModule.RefreshModel();
            }
            if (modulesVM != null)
            {
                modulesVM.RefreshModel();
            }
        }

        /// <summary>
        /// Detaches the data-change handler and stops the calendar timers while the page is hidden.
        /// </summary>
        public void PageDisappearing(object sender, EventArgs args)
        {
            (dbService as IDBUserService).DataHasChanged -= OnDataHasChanged;
            CancelPendingTimers();
        }

        /// <summary>
        /// Refreshes the embedded module first, then the modules VM, skipping whichever is null.
        /// </summary>
        private void OnDataHasChanged(object sender, EventArgs arg)
        {
            if (currentShownModule != null)
                currentShownModule.RefreshModel();
            if (modulesVM != null)
                modulesVM.RefreshModel();
        }

        /// <summary>
        /// Embeds the info card list for e.Profile and tracks its model for later refreshes.
        /// </summary>
        protected void ShowInfoCards(object sender, ProfileEventArgs e)
        {
            if (viewLoader.Navigating)
                return;
            CancelPendingTimers();
            InfoCardListVCLarge infoCardsList = new InfoCardListVCLarge(page => viewLoader.SetModulesScreenContentsLarge(modulesPage, page), viewLoader, dbService);
            infoCardsList.InitializeScreen(e.Profile);
            currentShownModule = infoCardsList.GetModel();
            currentShownModule.RefreshModel();
        }

        /// <summary>
        /// Only the retained calendar controller has timers to cancel here. Without one, this does
        /// nothing.
        /// </summary>
        private void CancelPendingTimers()
        {
            if (calendarController != null)
            {
                calendarController.CancelPendingTimers();
            }
        }
    }

    /// <summary>
    /// Calendar controller for the large layout. Instead of pushing its own page, it hands the
    /// created calendar block to a loader callback, which ModulesVCLarge uses to embed the block in
    /// the modules page.
    /// </summary>
    public class ProfileCalendarVCLarge : ProfileCalendarVCCompact
    {
        /// <summary>
        /// The block created in InitializeScreen and passed to loader.
        /// </summary>
        private object calendarScreen;
        private Action<object> loader;
        /// <summary>
        /// Adapts an Action to IModelRefresher. RefreshAction must be assigned before RefreshModel
        /// is called, which GetModel does.
        /// </summary>
        private class FakeModel : IModelRefresher
        {
            public Action RefreshAction;
            public void RefreshModel()
            {
                RefreshAction();
            }
        }

        /// <summary>
        /// One proxy per controller. GetModel reassigns its action instead of creating a new
        /// object.
        /// </summary>
        private FakeModel refreshingProxy = new FakeModel();

        public ProfileCalendarVCLarge(IViewLoader viewLoader, IDBMultiProfileService dbService) : base(viewLoader, dbService)
        {
        }

        /// <summary>
        /// A notification sets the listing date to the day of the notification's Time and defers
        /// handling until EventsLoaded fires. Without one, a non-null quickAddAction is handled
        /// right after the block is loaded, so a notification always wins over a quick-add action.
        /// </summary>
        public void InitializeScreen(Profile profile, Action<object> loader, NotificationContract notificationToShow = null, QuickAddActionType? quickAddAction = null)
        {
            notification = notificationToShow;
            this.loader = loader;
            profileCalendarModel = new ProfileCalendarVM(dbService, profile);
            if (notificationToShow != null)
                this.profileCalendarModel.ListingDate = notificationToShow.Time.Date;
            RegisterForScreenEvents(profileCalendarModel);
            profileCalendarModel.ToolbarMoreSelected += ToolbarMoreSelected;
            calendarScreen = viewLoader.CreateProfilePlannerCalendarBlockLarge();
            viewLoader.BindModel(calendarScreen, profileCalendarModel);
            // The block must be bound before it is loaded, so the screen shows the model's data.
            this.loader(calendarScreen);

            if (notificationToShow != null)
            {
                this.profileCalendarModel.EventsLoaded += OnEventsLoaded;
            }
            else
            {
                if (quickAddAction != null)
                    HandleQuickAddAction(quickAddAction.Value);
            }
        }

        /// <summary>
        /// The lambda reads profileCalendarModel when RefreshModel runs, not when GetModel is
        /// called, so it refreshes the model created by the latest InitializeScreen.
        /// </summary>
        public IModelRefresher GetModel()
        {
            refreshingProxy.RefreshAction = () => {
                profileCalendarModel.RefreshModel();
            };
            return refreshingProxy;
        }
    }
}
