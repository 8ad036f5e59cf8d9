/*
 * Builds the app's Xamarin.Forms pages and views on request and drives a single NavigationPage
 * stack that the navigation members work on. CreateStartScreen has to run first, because it
 * creates that navigation page around a login page, styles its bar and hands it to the
 * LoadApplication delegate, and many members use the page without a null check. Stack-changing
 * methods raise the shared Navigating flag while a change is in flight and clear it when the
 * change finishes, and PopToPage refuses to start while the flag is set. Dialogs open on the
 * current top page, the dismiss methods refuse to pop a ProfileScreenPage in display-only mode,
 * and PopToPage refuses any pop that would remove one.
 */
using Cyvimex;
using DorveRex.Core;
using DorveRex.Core.Interfaces;
using DorveRex.Core.Utility;
using JaltaLin.Contracts;
using MR.Gestures;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DorveRex
{
    /// <summary>
    /// Xamarin forms implementation of platform navigator - async.
    /// The class defines which view and view model to open,
    /// holds views and model references and sets view data context.
    /// </summary>
    public class ViewLoader : IViewLoader
    {
        /// <summary>
        /// Create loader
        /// </summary>
        /// <param name="loadApp">Delegate called to load application</param>
        /// <param name="exitApp">Delegate called to end application</param>
        public ViewLoader(Action<Page> loadApp, Action exitApp)
        {
            // The two delegates are stored as given. LoadApplication is invoked once in
            // CreateStartScreen, after the navigation page exists, and ExitApp is invoked by
            // ExitApplication.
            LoadApplication = loadApp;
            ExitApp = exitApp;
            // logger is an instance field with no initializer, so it is null here for every new
            // instance and a sub-logger is always created. The three null arguments are passed
            // through to CreateSubLogger unchanged.
            if (logger == null)
            {
                logger = Logger.Current.CreateSubLogger(null, null, null);
            }
        }

        /// <summary>
        /// The one navigation stack that every push, pop, insert and remove in this class works on.
        /// It stays null until CreateStartScreen assigns it, so callers must run CreateStartScreen
        /// before any member that uses it without a null check.
        /// </summary>
        private NavigationPage navi { get; set; }
        /// <summary>
        /// Sub-logger handed to each DisplayLoginPage this class creates and used for display-only
        /// diagnostics; every log call on it goes through ?.
        /// </summary>
        private ILogger logger;

        /// <summary>
        /// Load application. Delegate provided by other thread.
        /// </summary>
        public Action<Page> LoadApplication { get; set; }
        /// <summary>
        /// End application. Delegate provided by other thread.
        /// </summary>
        public Action ExitApp { get; set; }
        /// <summary>
        /// Back button is disabled/enabled
        /// </summary>
        public bool BackButtonEnabled { get; protected set; }
        /// <summary>
        /// Exit the application
        /// </summary>
        public void ExitApplication()
        {
            // Runs whatever delegate ExitApp currently holds. The property is public, so a
            // different delegate can be set after construction.
            ExitApp();
        }

        /// <summary>
        /// Navigate to specified screen (async).
        /// </summary>
        /// <param name="screen">View representing new screen</param>
        public Task NavigateTo(object screen)
        {
            // The type name is logged before the cast, so a screen that is not a Page is still
            // logged and then fails at the cast with InvalidCastException.
            Dependentor.Log("ViewLoader: Navigate to: " + screen.GetType().Name, true);

            Navigating = true;
            // The continuation clears Navigating whether the push succeeded, faulted or was
            // cancelled. The returned task is that continuation, so awaiting it waits for the push
            // to end but does not rethrow a push exception.
            return navi.PushAsync((Page)screen).ContinueWith(t => Navigating = false);
        }

        /// <summary>
        /// Replace root screen (async).
        /// </summary>
        /// <param name="screen">View representing new screen</param>
        public Task ReplaceRoot(object screen)
        {
            Dependentor.Log("ViewLoader: Replace root: " + screen.GetType().Name, true);

            Navigating = true;
            // Index 0 is the current root. The new screen goes in beneath it and becomes the root,
            // and PopToRootAsync then removes every modal and every page above it, old root
            // included. Example: [Login, Profiles, Settings] becomes [New, Login, Profiles,
            // Settings], three pops follow, and [New] is left.
            var pg = navi.Navigation.NavigationStack[0];
            navi.Navigation.InsertPageBefore((Page)screen, pg);
            // As in NavigateTo, the returned continuation clears Navigating once PopToRootAsync
            // ends, even if it faulted.
            return PopToRootAsync().ContinueWith(t => Navigating = false);
        }

        /// <summary>
        /// Modal pages live on ModalStack, separate from the navigation stack, so they are popped
        /// first, one at a time and without animation. Pages are then popped until the top equals
        /// NavigationStack[0]. Each pass reads index 0 again, which is why ReplaceRoot can insert a
        /// new root first and have the loop stop there.
        /// </summary>
        public async Task PopToRootAsync()
        {
            while (navi.Navigation.ModalStack.Count > 0)
            {
                await navi.Navigation.PopModalAsync(animated: false);
            }

            while (navi.CurrentPage != navi.Navigation.NavigationStack[0])
                await navi.PopAsync(animated: false);
        }

        /// <summary>
        /// Set by most stack-changing methods while a change is in progress and cleared when it
        /// completes. PopToPage returns at once while it is true. InsertBeforeCurrentScreen,
        /// InsertBeforeScreen and RemovePage leave it alone.
        /// </summary>
        public bool Navigating { get; private set; }

        public void SetLogoutAction(object screen, Action logoutAction)
        {
            // Screens that do not implement ILogoutableScreen are left untouched, so for them the
            // action is dropped without notice.
            if (screen is ILogoutableScreen lScreen)
            {
                lScreen.LogoutAction = logoutAction;
            }
        }

        /// <summary>
        /// Set view model in view context. 
        /// </summary>
        /// <param name="screen">View</param>
        /// <param name="viewModel">View model</param>
        public void BindModel(object screen, object viewModel)
        {
            // Only visual elements receive a binding context. Any other object, including null, is
            // ignored.
            if (screen is VisualElement v)
                v.BindingContext = viewModel;
        }

        /// <summary>
        /// Reads a public ToolbarItems property by reflection, so any view type that exposes one as
        /// IList&lt;ToolbarItem&gt; can supply items without a shared base type. The page's items
        /// are cleared first, so the page ends up with exactly the view's items, or none if the
        /// list is empty. With no such property, or a value of another type, the page keeps its
        /// existing items. Each copied item gets the view's binding context so it binds to the same
        /// model, which requires the view to be a VisualElement whenever it has items.
        /// </summary>
        private void CopyToolbarItems(ContentPage page, object view)
        {
            var toolbarProp = view.GetType().GetRuntimeProperty("ToolbarItems");
            if (toolbarProp != null)
            {
                var pbv = toolbarProp.GetValue(view) as System.Collections.Generic.IList<ToolbarItem>;
                if (pbv != null)
                {
                    page.ToolbarItems.Clear();
                    foreach (var item in pbv)
                    {
                        page.ToolbarItems.Add(item);
                        item.BindingContext = ((VisualElement)view).BindingContext;
                    }
                }
            }
        }

        /// <summary>
        /// Wraps a view in a new EmptyPage and copies the view's binding context to the page, so
        /// page-level bindings see the same model, then moves the view's toolbar items onto the
        /// page. The argument must be a View or the cast throws.
        /// </summary>
        public object EnvelopeViewInPage(object view, bool handleOnAppearing = false)
        {
            var page = new DorveRex.XForms.EmptyPage()
            {
                HandleOnAppearing = handleOnAppearing,
                Content = (View)view,
                BindingContext = ((View)view).BindingContext
            };
            CopyToolbarItems(page, view);
            return page;
        }

        public object CreateSimpleWebViewPage()
        {
            return new XForms.WebViewPage();
        }

        /// <summary>
        /// Builds the root of the navigation: a DisplayLoginPage when isDisplay is true, otherwise
        /// a LoginPage, both with the back action enabled. Only the display page receives the
        /// sub-logger. navi is replaced with a new NavigationPage, so any earlier stack is dropped.
        /// </summary>
        public INotifyPageStateChanged CreateStartScreen(bool isDisplay, bool firstUse)
        {
            INotifyPageStateChanged loginPage = null;
            if (isDisplay)
            {
                loginPage = new XForms.DisplayLoginPage(disableBackAction: false, logger);
            }
            else
            {
                loginPage = new XForms.LoginPage(disableBackAction: false);
            }

            // The navigation page has to exist before LoadApplication runs, because that delegate
            // receives it, and before any navigation member is called.
            navi = new NavigationPage((Page)loginPage);
            CustomizeNavigationBar(navi);
            LoadApplication(navi);
            return loginPage;
        }

        /// <summary>
        /// Unlike CreateStartScreen, this only builds the page. navi and the loaded application
        /// stay as they are.
        /// </summary>
        public INotifyPageStateChanged CreateAddProfileStartScreen()
        {
            var loginPage = new XForms.DisplayLoginPage(disableBackAction: false, logger);
            return loginPage;
        }

        public object CreateRegisterInstructionsPage()
        {
            return new XForms.DisplayRegistrationInfoPage();
        }

        public INotifyPageStateChanged CreateLoginPage(bool disableBackAction = false)
        {
            return new XForms.DisplayLoginPage(disableBackAction, logger);
        }

        public INotifyPageStateChanged CreateOtherLoginOptionsPage(bool disableBackAction = false)
        {
            return new XForms.DisplayOtherLoginOptionsPage(disableBackAction);
        }

        /// <summary>
        /// Pushes a LoginPage with its back action disabled over the current stack, then removes
        /// any PIN-setup page and any external login page lying beneath it. The removals are issued
        /// right after the push starts, and each removes at most one page of its type.
        /// </summary>
        public void ShowAppLockLoginScreen(object viewModel)
        {
            XForms.LoginPage mainPage = new XForms.LoginPage(true);
            BindModel(mainPage, viewModel);
            NavigateTo(mainPage);
            RemoveSetupPINLoginPage();
            RemoveExternalLoginPage();
        }

        /// <summary>
        /// Acts only when the stack holds more than one page and a LoginPage is on top, so a login
        /// page that is the only page on the stack is never dismissed here. With popToLoginScreen
        /// true everything above the root is popped without animation. Otherwise only the top page
        /// is popped, through DissmisCurrentPage.
        /// </summary>
        public void HideAppLockLoginScreen(bool popToLoginScreen = false)
        {
            Dependentor.Log("ViewLoader: HideAppLockLoginScreen", true);

            if (navi != null && navi.Navigation.NavigationStack.Count > 1 && navi.CurrentPage is XForms.LoginPage)
            {
                if (popToLoginScreen)
                {
                    Navigating = true;
                    // The continuation clears Navigating, but the task is discarded, so the method
                    // returns before the pop finishes.
                    navi.PopToRootAsync(animated: false).ContinueWith(t => Navigating = false);
                }
                else
                {
                    DissmisCurrentPage();
                }
            }
        }

        /// <summary>
        /// Only the top of the stack is checked, so a LoginPage further down does not count. When
        /// the stack holds only the LoginPage that CreateStartScreen builds in non-display mode,
        /// this also returns true.
        /// </summary>
        public bool IsAppLockLoginScrenVisible()
        {
            return navi != null && GetCurrentPage() is XForms.LoginPage;
        }

        public INotifyPageStateChanged CreateExternalLoginPage()
        {
            return new XForms.LoginExternalPage();
        }

        public INotifyPageStateChanged CreateProfileByCodePage()
        {
            return new XForms.ProfileByCodePage();
        }

        private void CustomizeNavigationBar(NavigationPage page)
        {
            // Applied only to the navigation page built in CreateStartScreen. Both colours are
            // read from FormsParams at that moment.
            page.BarTextColor = XForms.FormsParams.AppDefaultNavBarFontColor;
            page.BarBackgroundColor = XForms.FormsParams.AppAccentColor;
        }

        public INotifyPageStateChanged CreateProfileDisplayVideoScreen()
        {
            return new XForms.ProfileVideoPage();
        }

        public INotifyPageStateChanged CreateVideoScreen()
        {
            return new XForms.VideoPage();
        }

        public bool IsVideoPageVisible()
        {
            // Only XForms.VideoPage on top counts. A ProfileVideoPage on top gives false, although
            // RemoveVideoPage treats both types as video pages.
            return navi != null && GetCurrentPage() is XForms.VideoPage;
        }

        public INotifyPageStateChanged CreateProfileVideoChooseCarerPage()
        {
            return new XForms.ProfileVideoChooseCarerPage();
        }

        public INotifyPageStateChanged CreateSettingsScreen()
        {
            return new XForms.SettingsPage();
        }

        public object CreateChangePasswordPage()
        {
            var page = new ChangePasswordPage();
            return page;
        }

        public INotifyPageStateChanged CreateSetupPINDevicePage()
        {
            var setupPINPage = new SetPINPage();
            return setupPINPage;
        }

        public object CreateSignUpScreen(bool disableBackAction = false)
        {
            var page = new SignUpPage(disableBackAction);
            return page;
        }

        public object CreateSignUpConfirmationScreen()
        {
            var page = new SignUpConfirmationPage();
            return page;
        }

        public object CreateInviteScreen()
        {
            var page = new UserInvitePage();
            return page;
        }

        public object CreateCarerListBlock()
        {
            return new XForms.CarerList();
        }

        public object CreateCarerScreen()
        {
            return new EditCarerPage();
        }

        public object CreateGuestScreen()
        {
            return new XForms.GuestDetailsPage();
        }

        public INotifyPageStateChanged CreateCreateProfileScreen()
        {
            return new XForms.CreateProfilePage();
        }

        public INotifyPageStateChanged CreateProfilesScreenCompact()
        {
            return new XForms.ProfilesListPageCompact();
        }

        public INotifyPageStateChanged CreateProfilesScreenLarge(object rightColumn)
        {
            // A null right column leaves RightView at the page's own default. A non-null one must
            // be a View or the cast throws.
            XForms.ProfilesListPageLarge page = new XForms.ProfilesListPageLarge();
            if (rightColumn != null)
                page.RightView = (View)rightColumn;
            return page;
        }

        public object CreateShareMediaChooseProfilePage()
        {
            var page = new XForms.ShareMediaChooseProfilePage();
            return page;
        }

        public INotifyPageStateChanged CreateShareImagesPage()
        {
            return new XForms.ShareImagesPage();
        }

        public INotifyPageStateChanged CreateGalleryPage()
        {
            return new XForms.ProfileGalleryPage();
        }

        public object CreateMessageListBlock()
        {
            return new XForms.MessageList();
        }

        public object CreateEventTasksScreen()
        {
            return new EventTasksPage();
        }

        public object CreateEventTaskJournalScreen()
        {
            return new XForms.EventTaskJournalPage();
        }

        public object CreateEventDetailBlock()
        {
            return new XForms.EventDetails();
        }

        public object CreateEventDetailScreenCompact(object block)
        {
            // The block passed in becomes the whole content of the page and must be a View. The
            // share-with, recurrence and message detail compact screens wrap their blocks the same
            // way.
            XForms.EventDetailsPageCompact page = new XForms.EventDetailsPageCompact();
            page.Content = (View)block;
            return page;
        }

        public object CreateShareWithBlock()
        {
            return new XForms.ProfileSharedList();
        }

        public object CreateShareWithScreenCompact(object block)
        {
            XForms.ShareWithPageCompact page = new XForms.ShareWithPageCompact();
            page.Content = (View)block;
            return page;
        }

        public object CreateEventImagesPage()
        {
            return new XForms.EventImagesPage();
        }

        public object CreateEventImagesBlock()
        {
            return new XForms.EventImages();
        }

        public object CreateEventImageListScreenCompact()
        {
            return new XForms.EventImageListPageCompact();
        }

        public object CreateRecurrenceOptBlock()
        {
            return new XForms.Recurrene();
        }

        public object CreateRecurrenceOptScreenCompact(object block)
        {
            XForms.EventRecurrencePageCompact page = new XForms.EventRecurrencePageCompact();
            page.Content = (View)block;
            return page;
        }

        public object CreateMessageDetailBlock()
        {
            return new XForms.MessageDetails();
        }

        public object CreateMessageDetailScreenCompact(object block)
        {
            XForms.MessageDetailsPageCompact page = new XForms.MessageDetailsPageCompact();
            page.Content = (View)block;
            return page;
        }

        /// <summary>
        /// Picks the content view from the screen type and wraps it in a ProfileScreenPage, the
        /// page type that the dismiss methods and PopToPage refuse to remove. Today, and any value
        /// without its own case, fall to the event list view. For example, Weekly gives a
        /// ProfileScreenPage holding a WeeklyViewScrollable.
        /// </summary>
        public INotifyPageStateChanged CreateProfileScreen(ProfileViewContract.Screen screenType)
        {
            View view;
            switch (screenType)
            {
                case ProfileViewContract.Screen.DateClock:
                    view = new XForms.ClockDateProfileView();
                    break;
                case ProfileViewContract.Screen.Weekly:
                    view = new XForms.WeeklyViewScrollable();
                    break;
                case ProfileViewContract.Screen.Monthly:
                    view = new XForms.MonthlyView();
                    break;
                case ProfileViewContract.Screen.Today:
                default:
                    view = new XForms.EventListTodayView();
                    break;
            }
            var page = new XForms.ProfileScreenPage 
            {
                Content = view
            };
            return page;
        }

        public object CreateProfilePlannerCalendarBlockLarge()
        {
            return new XForms.ProfilePlannerCalendarPageLarge();
        }

        public object CreateProfilePlannerMessagesBlockLarge()
        {
            return new XForms.ProfilePlannerMessagesPageLarge();
        }

        public INotifyPageStateChanged CreateProfileCalendarPageCompact()
        {
            return new XForms.ProfilePlannerPageCompact();
        }

        public INotifyPageStateChanged CreateProfileMessagesPageCompact()
        {
            return new XForms.MessagesListPageCompact();
        }

        public virtual INotifyPageStateChanged CreateProfileTomorrowScreen()
        {
            return new XForms.TomorrowViewPage();
        }

        public INotifyPageStateChanged CreateProfileSimpleWeekView()
        {
            return new XForms.WeeklyViewScrollableSimple();
        }

        /// <summary>
        /// ProfileSettingsTemplatePage is built with true here and in the games and streams
        /// screens. Only the hosted content, binding and title differ between them.
        /// </summary>
        public INotifyPageStateChanged CreateProfileSettingsScreen()
        {
            return new XForms.ProfileSettingsTemplatePage(true)
            {
                Content = new XForms.ProfileSettings()
            };
        }

        public INotifyPageStateChanged CreateDisplayProfileSettingsScreen()
        {
            return new XForms.ProfileScreenSettingsPage();
        }

        /// <summary>
        /// Swaps the content area of a ProfileScreenSettingsPage to the games settings layout.
        /// ContentView is cleared, then set to the Content of a newly built ProfileSettingsGames.
        /// That inner content, not the wrapper view, gets the settings model as its binding
        /// context. Any other screen type is ignored.
        /// </summary>
        public void SetDisplayProfilSettGamesView(object screen, object settingsModel)
        {
            if (screen is DorveRex.XForms.ProfileScreenSettingsPage p)
            {
                p.ContentView = null;
                p.ContentView = new XForms.ProfileSettingsGames().Content;
                p.ContentView.BindingContext = settingsModel;
            }
        }

        /// <summary>
        /// Unlike SetDisplayProfilSettGamesView, the whole ProfileSettingsGames view is hosted and
        /// the binding is set on the template page, so the view inherits it through the usual
        /// Xamarin.Forms binding context inheritance.
        /// </summary>
        public object CreateProfileSettingsGamesScreen(object binding)
        {
            return new XForms.ProfileSettingsTemplatePage(true)
            {
                Content = new XForms.ProfileSettingsGames(),
                BindingContext = binding,
                Title = AppResourcesDisplay.Games
            };
        }

        /// <summary>
        /// Same swap as the games variant, using the content of a newly built
        /// ProfileSettingsStreams.
        /// </summary>
        public void SetDisplayProfilSettStreamsView(object screen, object settingsModel)
        {
            if (screen is DorveRex.XForms.ProfileScreenSettingsPage p)
            {
                p.ContentView = null;
                p.ContentView = new XForms.ProfileSettingsStreams().Content;
                p.ContentView.BindingContext = settingsModel;
            }
        }

        public INotifyPageStateChanged CreateProfileSettingsLicencesPage()
        {
            return new XForms.ProfileSettingsLicencePage();
        }

        public object CreateProfileSettingsStreamsScreen(object binding)
        {
            return new XForms.ProfileSettingsTemplatePage(true)
            {
                Content = new XForms.ProfileSettingsStreams(),
                BindingContext = binding,
                Title = AppResourcesDisplay.TelevisionAndRadio
            };
        }

        public object CreateModulesScreen()
        {
            return new XForms.Modules();
        }

        public INotifyPageStateChanged CreateModulesScreenCompact()
        {
            return new XForms.ModulesPageCompact();
        }

        public INotifyPageStateChanged CreateModulesPageLarge()
        {
            return new XForms.ProfileModulesPageLarge();
        }

        /// <summary>
        /// For a ProfileModulesPageLarge, the right column becomes its right view and the page
        /// title is taken from the column's model. The toolbar copy runs for any page, so
        /// modulesPage must still be a ContentPage, and rightColumn must be a VisualElement
        /// whenever it has toolbar items.
        /// </summary>
        public void SetModulesScreenContentsLarge(object modulesPage, object rightColumn)
        {
            if (modulesPage is XForms.ProfileModulesPageLarge pm)
            {
                pm.RightView = (View)rightColumn;
                SetPageTitleFromCurrentModule(pm, ((View)rightColumn).BindingContext);
            }
            CopyToolbarItems((ContentPage)modulesPage, rightColumn);
        }

        /// <summary>
        /// Looks up a public PageTitle property on the model by reflection, so any model type can
        /// supply a title. The title stays unchanged when the page or model is null, when the model
        /// has no such property, or when its value is null. A non-null value must be a string or
        /// the cast throws. Example: a model whose PageTitle is "X" sets the page title to "X".
        /// </summary>
        private void SetPageTitleFromCurrentModule(ContentPage modulesPage, object model)
        {
            if (modulesPage != null && model != null)
            {
                var titleProp = model.GetType().GetRuntimeProperty("PageTitle");
                if (titleProp != null)
                {
                    object key = titleProp.GetValue(model);
                    if (key != null)
                        modulesPage.Title = (string)key;
                }
            }
        }

        public object CreateProfileGalleryPreview()
        {
            return new XForms.GalleryPreview();
        }

        public object CreateEditGalleryPhotoPage()
        {
            return new XForms.EditGalleryPhotoPage();
        }

        public object CreateProfileEditGalleryPhotoPage()
        {
            return new XForms.ProfileEditGalleryPhotoPage();
        }

        /// <summary>
        /// Pops back to the root page. That is the login page from CreateStartScreen unless
        /// ReplaceRoot has replaced it since. Unlike PopToRootAsync, this does not pop modal pages.
        /// </summary>
        public void NavigateToLoginScreen()
        {
            Dependentor.Log("ViewLoader: NavigateToLoginScreen", true);

            if (Configuration.Current.DisplayOnly)
            {
                // In display-only mode the call is also written to the sub-logger.
                logger?.LogInfo("ViewLoader: NavigateToLoginScreen");
            }

            // Navigating is raised at once but cleared only after the animated pop, which is
            // started on the main thread, has finished.
            Navigating = true;
            Device.BeginInvokeOnMainThread(() =>
            {
                navi.PopToRootAsync(animated: true).ContinueWith(t =>
                    Navigating = false);
            }
            );
        }

        public object CreateGuestbook()
        {
            return new XForms.Guestbook();
        }

        public INotifyPageStateChanged CreateProfileGuestbook()
        {
            return new XForms.ProfileGuestbookPage();
        }

        public object CreateGuestbookSignInStepOneScreen()
        {
            return new XForms.GuestbookSignInStepOne();
        }

        public object CreateGuestbookSignInStepTwoScreen()
        {
            return new XForms.GuestbookSignInStepTwo();
        }

        public object CreateGuestbookSignInStepThreeScreen()
        {
            return new XForms.GuestbookSignInStepThree();
        }

        public object CreateSignUpWizardStartUpPage()
        {
            return new XForms.WizardSignUpStartUpPage();
        }

        public INotifyPageStateChanged CreateSignUpWizardEmailVerPage()
        {
            return new XForms.WizardSignUpEmailVerPage();
        }

        public object CreateSignUpWizardCompletedPage()
        {
            return new XForms.WizardSignUpCompletePage();
        }

        public object CreateSignUpWizardLicenceSelection()
        {
            return new XForms.WizardSignUpLicenceSelection();
        }

        public object CreateProfileCompletedWizardPage()
        {
            return new XForms.WizardProfileCreatedPage();
        }

        public object CreateProfileCarerGroupWizardPage()
        {
            return new XForms.WizardProfileCarerGroupPage();
        }

        public object CreateSelectDisplayTypePage()
        {
            return new XForms.WizardProfileViewChoicePage();
        }

        public object CreateProfileWizardStepOneView()
        {
            return new XForms.ProfileSetupStepOneEnterName();
        }

        public object CreateProfileWizardStepTwoView()
        {
            return new XForms.ProfileSetupStepTwoSetPhoto();
        }

        public object CreateProfileWizardStepCompletedView()
        {
            return new XForms.ProfileSetupStepCompleted();
        }

        public object CreateProfileCalendarInfoView()
        {
            return new XForms.ProfileCalendarInfoView();
        }

        public object CreateEventDetailsInfoView()
        {
            return new XForms.EventDetailsInfoView();
        }

        public object CreateMessageDetailsInfoView()
        {
            return new XForms.MessageDetailsInfoView();
        }

        public object CreateProfileMessagesInfoView()
        {
            return new XForms.ProfileMessagesInfoView();
        }

        public object CreateProfileListInfoView()
        {
            return new XForms.ProfileListInfoView();
        }

        public object CreateGuestbookInfoView()
        {
            return new XForms.GuestbookInfoView();
        }

        public object CreateUserSettingsInfoView()
        {
            return new XForms.UserSettingsInfoView();
        }

        public object CreateUsersInfoView()
        {
            return new XForms.UsersInfoView();
        }

        public object CreateGalleryInfoView()
        {
            return new XForms.GalleryInfoView();
        }

        public object CreateEventNotesPage()
        {
            return new XForms.EventNotesPage();
        }

        public object CreateEventAssistancePage()
        {
            return new XForms.EventAssistancePage();
        }

        public object CreateEventFollowUpPage()
        {
            return new XForms.EventFollowUpPage();
        }

        public object CreateTagsChoicePage()
        {
            return new XForms.TagSelectListPage();
        }

        public object CreateTagsView()
        {
            return new XForms.TagsView();
        }

        public object CreateColoursView()
        {
            return new XForms.ColoursView();
        }

        public object CreateEventSoundPage()
        {
            return new XForms.EventSoundPage();
        }

        public object CreateEventReminderPage()
        {
            return new XForms.ReminderPage();
        }

        public object CreateEditSeriesPage()
        {
            return new XForms.EventSeriesStatusPage();
        }

        public object CreateForgottenPasswordPage()
        {
            return new XForms.ForgottenPasswordPage();
        }

        public object CreateResetPasswordConfirmationPage()
        {
            return new XForms.ResetPasswordConfirmationPage();
        }

        public object CreateNewProfileLicenceTypePage()
        {
            return new XForms.CreateProfileLicencePage();
        }

        public INotifyPageStateChanged CreateProfileAVStreamPage()
        {
            return new XForms.ProfileAVStreamPage();
        }

        public INotifyPageStateChanged CreateProfileGamesOverviewPage()
        {
            return new XForms.ProfileGamesOverviewPage();
        }

        public INotifyPageStateChanged CreateWeatherPage()
        {
            return new XForms.PatientViews.Weather();
        }

        public INotifyPageStateChanged CreateProfileGamePage()
        {
            return new XForms.ProfileGamePage();
        }

        public INotifyPageStateChanged CreateProfileAVStreamsOverviewPage()
        {
            return new XForms.ProfileAVStreamOverviewPage();
        }

        public object CreateProfileSelectionPage(object viewModel)
        {
            return new XForms.AppModeProfileSelectionPage();
        }

        public object CreateManageDisplayProfilesPage(object viewModel)
        {
            return new XForms.ManageDisplayProfilesPage();
        }

        /// <summary>
        /// With compact width the list asks for a fixed width of 600. Otherwise it keeps its
        /// default width request and is sized by its layout.
        /// </summary>
        public object CreateInfoCardListView(bool compactWidth)
        {
            var list = new XForms.InfoCardList();
            if (compactWidth)
                list.WidthRequest = 600;
            return list;
        }

        public object CreateInfoCardView()
        {
            return new XForms.InfoCardView();
        }

        public INotifyPageStateChanged CreateProfileInfoCardPage()
        {
            return new XForms.ProfileInfoCardPage();
        }

        public object CreateCyvimexAboutPage()
        {
            return new XForms.AboutCyvimexPage();
        }

        public INotifyPageStateChanged CreateProfileCommLogPage()
        {
            return new XForms.ProfileCommunicationLogPage();
        }

        public object CreateCommunicationLog()
        {
            return new XForms.CommunicationLog();
        }

        public object CreateOrgCommunicationLogCompact()
        {
            return new XForms.CommunicationLogOrgCompact();
        }

        public object CreateOrgCommunicationLogLarge()
        {
            return new XForms.CommunicationLogOrgLarge();
        }

        public object CreateCommLogEntryPage()
        {
            return new XForms.CommLogEntryPage();
        }

        public object CreateCommLogInfoView()
        {
            return new XForms.CommunicationLogInfoView();
        }

        public INotifyPageStateChanged CreateProfileLifeStoryPage()
        {
            return new XForms.ProfileLifeStoryPage();
        }

        public INotifyPageStateChanged CreateLifeStoryPageLarge()
        {
            return new XForms.LifeStoryPageLarge();
        }

        public INotifyPageStateChanged CreateLifeStoryPageCompact()
        {
            return new XForms.LifeStoryPageCompact();
        }

        public object CreateLifeStorySectionsPageCompact()
        {
            return new XForms.LifeStoryADlSectionsListView() { ShowFrame = false };
        }

        public object CreateBasicInfoViewLarge()
        {
            return new XForms.BasicInfoViewLarge();
        }

        public object CreateBasicInfoPageCompact()
        {
            return new XForms.BasicInfoPageCompact();
        }

        public object CreateADLPageCompact()
        {
            return new XForms.ADLPageCompact();
        }

        public object CreateIndividualPlanPageCompact()
        {
            return new XForms.IndividualPlanPageCompact();
        }

        public object CreateADLPageLarge()
        {
            return new XForms.ADLPagLarge();
        }

        public object CreateIndividualPlanPageLarge()
        {
            return new XForms.IndividualPlanPageLarge();
        }

        public INotifyPageStateChanged CreateProgressPageCompact()
        {
            return new XForms.ProgressPageCompact();
        }

        public INotifyPageStateChanged CreateProgressQuestionnairePage()
        {
            return new XForms.ProfileProgressQuestionnairePage();
        }

        public object CreateProgressView()
        {
            return new XForms.ProfileInfoProgressView();
        }

        public object CreateQuestionnaireListView()
        {
            return new XForms.ProfileInfoQuestionnaireListView();
        }

        public object CreateProfileAdHocLoginView()
        {
            return new XForms.ProfileScreenAdHocLoginView();
        }

        public object CreateItemListSearchPage()
        {
            return new XForms.ItemListSearchPage();
        }

        public INotifyPageStateChanged CreateAdhocLoginPage()
        {
            return new XForms.AdHocLoginPage();
        }

        /// <summary>
        /// Puts the new page directly under the current top page, without a transition and without
        /// touching Navigating, so it is the page shown once the top is popped. Example: [A, B]
        /// becomes [A, New, B]. An argument that is not a Page fails at the cast.
        /// </summary>
        public void InsertBeforeCurrentScreen(object newScreen)
        {
            Dependentor.Log("ViewLoader: Inserting screen: " + newScreen.GetType().Name + " before current screen", true);

            navi.Navigation.InsertPageBefore((Page)newScreen, navi.CurrentPage);
        }

        /// <summary>
        /// Unlike InsertBeforeCurrentScreen, arguments that are not pages are logged and then
        /// ignored instead of failing at a cast.
        /// </summary>
        public void InsertBeforeScreen(object newScreen, object beforeScreen)
        {
            Dependentor.Log("ViewLoader: Inserting screen: " + newScreen.GetType().Name + " before " + beforeScreen.GetType().Name, true);

            if (newScreen is Page && beforeScreen is Page)
            {
                navi.Navigation.InsertPageBefore((Page)newScreen, (Page)beforeScreen);
            }
        }

        /// <summary>
        /// Pops the top page with animation and returns at once; Navigating stays true until the
        /// pop completes. In display-only mode a ProfileScreenPage on top is not popped: an
        /// exception object is recorded with the error reporter, never thrown, and the flag is
        /// cleared. When navi is null nothing happens and Navigating keeps its value.
        /// </summary>
        public void DissmisCurrentPage()
        {
            Dependentor.Log("ViewLoader: Dismiss current page", true);

            if (navi != null)
            {
                Navigating = true;
                if (navi.CurrentPage is XForms.ProfileScreenPage && Configuration.Current.DisplayOnly)
                {
                    Dependentor.ErrorReport.GlobalInstance.StoreException(new PageNavigatingException(), "ProfileScreenPage (root view) cannot be dismissed!");
                    Navigating = false;
                    return;
                }
                // The pop is queued through Dependentor.Platform's BeginInvokeOnMainThread, so
                // this method never waits for it. The lambda clears the flag after the awaited
                // pop.
                Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(async () =>
                {
                    await navi.PopAsync();
                    Navigating = false;
                });
            }
        }

        /// <summary>
        /// Uses the same display-only guard as DissmisCurrentPage, but starts the pop on the
        /// calling thread instead of queuing it. Both the refused case and the null-navi case
        /// return an already completed task.
        /// </summary>
        public Task DissmisCurrentPageAsync()
        {
            Dependentor.Log("ViewLoader: Dismiss current page", true);

            if (navi != null)
            {
                Navigating = true;
                if (navi.CurrentPage is XForms.ProfileScreenPage && Configuration.Current.DisplayOnly)
                {
                    Dependentor.ErrorReport.GlobalInstance.StoreException(new PageNavigatingException(), "ProfileScreenPage (root view) cannot be dismissed!");
                    Navigating = false;
                    return Task.CompletedTask;
                }
                // Like DissmisCurrentPage, this path clears Navigating when the pop finishes.
                // The caller gets the pop task to await.
                return navi.PopAsync().ContinueWith(t => { Navigating = false; return t; }).Unwrap();
            }
            else
            {
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// Shows the data-modified confirmation and pops only if the leave button is chosen. The
        /// result is the user's answer, not proof that a pop happened. With navi null,
        /// ShowConfirmDialog gives false, so nothing is dismissed.
        /// </summary>
        public async Task<bool> DissmisCurrentPageWithConfirm()
        {
            Dependentor.Log("ViewLoader: Show dismiss page confirmation", true);

            bool result = await ShowConfirmDialog(AppResources.DataModified,
                AppResources.AreYouSureLeavePage + " " + AppResources.UnsavedChangesLost,
                AppResources.LeaveThePage, AppResources.Stay);
            if (result)
            {
                Dependentor.Log("ViewLoader: Dismiss page confirmed", true);

                DissmisCurrentPage();
            }
            return result;
        }

        public async Task<DismissModifiedDataActionType> DissmisCurrentPageWithConfirmSheet()
        {
            // Stay is the starting value and is also what a null navi reports.
            DismissModifiedDataActionType action = DismissModifiedDataActionType.Stay;
            if (navi != null)
            {
                string result = await navi.CurrentPage.DisplayActionSheet(
                    AppResources.AreYouSureLeavePage + " " + AppResources.UnsavedChangesLost + ".",
                    AppResources.Stay, null,
                    AppResources.Save, AppResources.LeaveThePage);
                // The choice is matched on the button text, so the button labels must stay
                // distinct. Cancelling or dismissing the sheet returns Stay, and choosing Save
                // does not pop the page.
                if (result == AppResources.LeaveThePage)
                {
                    action = DismissModifiedDataActionType.Leave;
                    DissmisCurrentPage();
                }
                else if (result == AppResources.Save)
                    action = DismissModifiedDataActionType.Save;
            }
            return action;
        }

        /// <summary>
        /// Returns the top of the navigation stack, ignoring modal pages. navi must already exist.
        /// </summary>
        public object GetCurrentPage()
        {
            return navi.CurrentPage;
        }

        public bool IsCurrentPage(object page)
        {
            // Compares references with the top page. Objects that are not pages, including a View
            // hosted in the current page, give false.
            return page is Page && navi.CurrentPage == page;
        }

        /// <summary>
        /// Declared async void, so the caller cannot await the dialog or the pop. After
        /// confirmation, PopToPage is queued on the main thread. Declining, or a null navi, leaves
        /// the stack as it is.
        /// </summary>
        public async void PopToPageWithConfirmation(object page, bool includePage)
        {
            bool result = await ShowConfirmDialog(AppResources.DataModified,
                AppResources.AreYouSureLeavePage + " " + AppResources.UnsavedChangesLost,
                AppResources.LeaveThePage, AppResources.Stay);
            if (result)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    PopToPage(page, includePage);
                }
                );
            }
        }

        /// <summary>
        /// Pops back to the page holding page, and removes that page too when includePage is true.
        /// Pages below the top are taken out silently with RemovePage, and only the current top
        /// page is popped with a transition, so one animation plays however many pages go. Any
        /// exception is logged and not rethrown.
        /// </summary>
        public void PopToPage(object page, bool includePage)
        {
            try
            {
                // A call made while another navigation is in progress is dropped, not queued.
                if (Navigating)
                    return;
                Navigating = true;
                Dependentor.Log("ViewLoader: pop to page: " + page.GetType().Name, true);

                if (Configuration.Current.DisplayOnly)
                {
                    logger?.LogInfo($"ViewLoader: PopToPage: {page.GetType().Name}, includePage: {includePage}");
                    // In display-only mode, a request to pop a ProfileScreenPage itself is ignored
                    // before the stack is read.
                    if (page is XForms.ProfileScreenPage && includePage)
                    {
                        //skip
                        Navigating = false;
                        return;
                    }
                }

                // Parent is only the immediate parent. A view nested deeper resolves to a layout
                // that is not on the stack, and nothing is popped. An object that is neither a
                // Page nor a View fails at the cast and ends in the catch.
                object movePage = page is Page ? page : ((View)page).Parent;

                if (movePage != null && navi != null && navi.Navigation.NavigationStack.Contains(movePage))
                {
                    List<object> toPopList = new List<object>();
                    object current = null;
                    int i = 1;
                    // Walks down from the top, prepending each page, until it reaches movePage or
                    // stops one page short of the root. Example: with [Root, A, B, C] and movePage
                    // A, i=1 takes C, i=2 takes B and i=3 takes A, giving [A, B, C]. If movePage
                    // is Root, the loop stops at i=4 with the same list, so the root is never
                    // listed and includePage cannot remove it.
                    while (current != movePage && i < navi.Navigation.NavigationStack.Count)
                    {
                        current = navi.Navigation.NavigationStack.ElementAt(navi.Navigation.NavigationStack.Count() - i);
                        toPopList.Insert(0, current);
                        i += 1;
                    }

                    // With includePage false the target is dropped from the list, so it stays on
                    // the stack and becomes the new top.
                    if (!includePage)
                    {
                        toPopList.Remove(movePage);
                    }

                    // A ProfileScreenPage anywhere in the list cancels the whole operation before
                    // any page is touched, in every mode, not just display-only.
                    if (toPopList.Any(p => p is XForms.ProfileScreenPage))
                    {
                        logger?.LogError("ViewLoader: PopToPage: " + page.GetType().Name + ", pages to to pop contains ProfileScreenPage");
                        Navigating = false;
                        return;
                    }

                    //for all but last page remove from navigation, perform last with transition
                    foreach (object pg in toPopList)
                    {
                        // The list runs from the bottom up, so the lower pages are removed first
                        // and the top page, the only one equal to CurrentPage, comes last and is
                        // popped with animation on the main thread.
                        if (navi.CurrentPage == pg)
                        {
                            Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(async () =>
                            {
                                await navi.Navigation.PopAsync();
                            });
                        }
                        else
                        {
                            navi.Navigation.RemovePage((Page)pg);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is written to the Dependentor log and to the sub-logger and then
                // swallowed. page?. keeps the message building working when page itself was null.
                string exMesage = ex.Message;
                Dependentor.Log("ViewLoader: pop to page: " + page?.GetType().Name + ", exception: " + exMesage, true);
                logger?.LogError("ViewLoader: pop to page: " + page?.GetType().Name + ", exception: " + exMesage);
            }
            finally
            {
                // Runs on every exit, so Navigating is false whenever this method returns,
                // including the early return taken because the flag was already true.
                Navigating = false;
            }
        }

        /// <summary>
        /// Removes a page from anywhere in the stack without a transition. Objects that are not
        /// pages, or are not on the stack, are ignored. An AdHocLoginPage has its QR code scanner
        /// uninitialized before it leaves the stack. navi must exist.
        /// </summary>
        public void RemovePage(object page)
        {
            Dependentor.Log("ViewLoader: RemovePage: " + page.GetType().Name, true);

            if (Configuration.Current.DisplayOnly)
            {
                logger?.LogInfo("ViewLoader: RemovePage: " + page.GetType().Name);
            }

            if (page is Page && navi.Navigation.NavigationStack.Contains(page as Page))
            {
                if (page is XForms.AdHocLoginPage adHocLoginPage)
                {
                    adHocLoginPage.UninitializeQRCodeScanner();
                }
                navi.Navigation.RemovePage(page as Page);
            }
        }

        /// <summary>
        /// Keeps the page at index 0 and the top page and removes index 1 until two pages remain.
        /// Example: [Root, A, B, C] loses A, then B, leaving [Root, C]. A stack of one or two pages
        /// is left alone. The flag is cleared even though this method never sets it.
        /// </summary>
        public void RemoveAllButCurrent()
        {
            Dependentor.Log("ViewLoader: remove all but current", true);

            while (navi.Navigation.NavigationStack.Count > 2)
            {
                Page firstPage = navi.Navigation.NavigationStack.ElementAt(1);
                navi.Navigation.RemovePage(firstPage);
            }
            Navigating = false;
        }

        /// <summary>
        /// FirstOrDefault scans from index 0 upward, so the lowest profiles list page of either
        /// layout is chosen. The stack is popped back to it and the page stays. If neither type is
        /// on the stack, nothing happens.
        /// </summary>
        public void PopToProfilesList()
        {
            Dependentor.Log("ViewLoader: PopToProfilesList", true);

            Page page = navi.Navigation.NavigationStack
                .FirstOrDefault(el => el is XForms.ProfilesListPageCompact
                    || el is XForms.ProfilesListPageLarge);
            if (page != null)
            {
                PopToPage(page, false);
            }
        }

        /// <summary>
        /// The alert task is discarded, so the method returns while the alert may still be shown.
        /// With no navi, nothing is shown.
        /// </summary>
        public void ShowAlertDialog(string title, string message, string okText)
        {
            if (navi != null)
            {
                navi.CurrentPage.DisplayAlert(title, message, okText);
            }
        }

        public Task ShowAwaitableAlertDialog(string title, string message, string okText)
        {
            // When navi is null, the ?. yields null instead of a Task.
            return navi?.CurrentPage.DisplayAlert(title, message, okText);
        }

        /// <summary>
        /// Returns true only when the OK button is chosen. Cancel and a null navi both give false.
        /// </summary>
        public async Task<bool> ShowConfirmDialog(string title, string message, string okText, string cancelText)
        {
            bool result = false;
            if (navi != null)
                result = await navi.CurrentPage.DisplayAlert(title, message, okText, cancelText);
            return result;
        }

        public async Task<string> ShowActionSheetDialog(string title, string cancel, string destruction, string[] buttons)
        {
            // The result is the text of the chosen button, or the cancel or destruction text, so
            // callers compare it with the strings they passed in. A null navi gives null.
            if (navi != null)
                return await navi.CurrentPage.DisplayActionSheet(title, cancel, destruction, buttons);
            return null;
        }

        /// <summary>
        /// Gives StoreException a distinct exception type for refused dismissals. In this class it
        /// is created only for that call and never thrown.
        /// </summary>
        private class PageNavigatingException : Exception
        {
            public PageNavigatingException()
            {
            }
        }

        public INotifyPageStateChanged CreateIOSPurchaseTestPage()
        {
            return new XForms.IOSAppPurchaseTest();
        }
        public INotifyPageStateChanged CreateInfoCardPage()
        {
            return new XForms.InfoCardPage();
        }

        public object CreateInOutPresencesPage()
        {
            return new XForms.InOutPresencesPage();
        }

        public object CreateInOutPageLarge()
        {
            return new XForms.InOutPageLarge();
        }

        public object CreateInOutDetailsPage()
        {
            return new XForms.InOutDetailsPage();
        }

        public object CreatePresenceNewEntryPage()
        {
            return new XForms.PresenceNewEntryPage();
        }

        public object CreateEmptyPage()
        {
            return new XForms.EmptyPage();
        }

        public INotifyPageStateChanged CreateControlOverviewPageCompact()
        {
            return new DorveRex.XForms.ControlOverviewPageCompact();
        }

        public object CreateControlOverviewView()
        {
            return new DorveRex.XForms.ControlOverviewView();
        }

        public object CreateUpcommingView()
        {
            return new XForms.UpcomingView();
        }

        public object CreateEventFiltersView()
        {
            return new XForms.EventFiltersView();
        }

        public object CreateCommLogFiltersView()
        {
            return new XForms.CommLogFiltersView();
        }

        public object CreateAssistingUserView()
        {
            return new XForms.EventAssistingUsers();
        }

        public object CreateProfilesFilterView()
        {
            return new XForms.EventProfiles();
        }

        /// <summary>
        /// A right column that is not a View, including null, leaves RightView null instead of
        /// throwing. CreateProfilesScreenLarge casts instead.
        /// </summary>
        public object CreateUpcomingPageLarge(object rightColumnView)
        {
            var view = new XForms.UpcomingPageLarge();
            view.RightView = rightColumnView is View v ? v : null;
            return view;
        }

        /// <summary>
        /// Handles the right column the same way as CreateUpcomingPageLarge: a non-View leaves
        /// RightView null.
        /// </summary>
        public object CreateToDoTasksPageLarge(object rightColumnView)
        {
            var view = new XForms.ToDoTasksPageLarge();
            view.RightView = rightColumnView is View v ? v : null;
            return view;
        }
        public object CreateToDoTasksView()
        {
            return new XForms.ToDoTasksView();
        }

        public object CreateLocationsView()
        {
            return new XForms.EventLocationsView();
        }

        public object CreateEventStatusView()
        {
            return new XForms.EventStatusView();
        }

        public INotifyPageStateChanged CreateGenerateCodePage()
        {
            return new XForms.GenerateCodePage();
        }

        /// <summary>
        /// SignUpDisplayProfilePage always receives false here, while CreateSignUpScreen passes the
        /// caller's disableBackAction through.
        /// </summary>
        public object CreateSignUpDisplayProfilePage()
        {
            return new SignUpDisplayProfilePage(false);
        }

        public INotifyPageStateChanged CreateProfileVideoCallAuthPage(VideoAuthenticationLevels? authLevel)
        {
            // With no level given, the standard authorization page is used. Only Level4, the
            // external login, picks the external page.
            if (authLevel == null)
                return new XForms.ProfileVideoCallAuthPage();
            switch (authLevel.Value)
            {
                case VideoAuthenticationLevels.Level4:
                    return new XForms.ProfileVideoCallAuthExternalPage();
                default:
                    return new XForms.ProfileVideoCallAuthPage();
            }
        }

        public object CreateProfileAuthImageUploadPage()
        {
            return new XForms.ProfileVideoAuthImageUploadPage();
        }

        public object CreateProfileAuthImageConfirmPage()
        {
            return new XForms.ProfileVideoAuthImageConfirmPage();
        }

        /// <summary>
        /// Scans from the bottom and removes only the first page that is either video page type.
        /// The break ends the loop, so at most one page is removed per call.
        /// </summary>
        public void RemoveVideoPage()
        {
            foreach (Page pg in navi.Navigation.NavigationStack)
            {
                if (pg is XForms.ProfileVideoPage || pg is XForms.VideoPage)
                {
                    RemovePage(pg);
                    break;
                }
            }
        }

        /// <summary>
        /// Removes at most one SetPINPage, the lowest on the stack, through RemovePage.
        /// ShowAppLockLoginScreen calls this right after pushing its login page.
        /// </summary>
        public void RemoveSetupPINLoginPage()
        {
            foreach (Page pg in navi.Navigation.NavigationStack)
            {
                if (pg is SetPINPage)
                {
                    RemovePage(pg);
                    break;
                }
            }
        }
        /// <summary>
        /// Removes at most one LoginExternalPage, the lowest on the stack. ShowAppLockLoginScreen
        /// calls this as its last step.
        /// </summary>
        public void RemoveExternalLoginPage()
        {
            foreach (Page pg in navi.Navigation.NavigationStack)
            {
                if (pg is XForms.LoginExternalPage)
                {
                    RemovePage(pg);
                    break;
                }
            }
        }

        public object CreateToDoTasksFiltersView()
        {
            return new XForms.ToDoTasksFilterView();
        }

        public object CreateUserAccountDeletePreviewPage()
        {
            return new XForms.AccountDeletionPreviewPage();
        }
        
        public object CreateProfilesLinkPage()
        {
            return new XForms.ProfileLinksWizardPage();
        }

        public INotifyPageStateChanged CreateProfileLinkGroupEditorPage()
        {
            return new XForms.ProfileLinkGroupEditorPage();
        }

        public object CreateEventBulkStatusChangePage()
        {
            return new XForms.EventBulkStatusChangePage();
        }
    }
}
