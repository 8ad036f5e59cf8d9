/*
 * Declares the contract for building screens, views and blocks and for moving between them, with
 * every page passed around as a plain object or as INotifyPageStateChanged. A caller creates a
 * page with one of the Create methods, attaches a view model with BindModel, and then shows it
 * with NavigateTo or ReplaceRoot. WebUrlNavigator follows this exact order for the simple web view
 * page. Other members edit the page stack directly by inserting, removing or popping pages, or
 * show alert, confirm and action-sheet dialogs whose outcome arrives as a task.
 */
using DorveRex.Core;
using DorveRex.Core.LocalModel;
using JaltaLin.Contracts;
using System;
using System.Threading.Tasks;


namespace Cyvimex
{
    /// <summary>
    /// Pages are returned as object, so callers never name the UI toolkit's types. They hand the
    /// same object back to BindModel, NavigateTo, RemovePage, IsCurrentPage and the pop and insert
    /// methods.
    /// </summary>
    public interface IViewLoader
    {
        bool Navigating { get; }
        /// <summary>
        /// NavigateTo and ReplaceRoot return tasks. WebUrlNavigator does not await NavigateTo; it
        /// attaches an empty continuation and returns at once.
        /// </summary>
        Task NavigateTo(object screen);
        Task ReplaceRoot(object screen);
        /// <summary>
        /// Both insert methods are synchronous and take a page that is not yet shown.
        /// InsertBeforeScreen also needs an existing page as the anchor.
        /// </summary>
        void InsertBeforeCurrentScreen(object newScreen);
        void InsertBeforeScreen(object newScreen, object beforeScreen);

        object CreateEventStatusView();

        void RemoveAllButCurrent();
        void DissmisCurrentPage();
        Task DissmisCurrentPageAsync();
        /// <summary>
        /// The confirm variant only yields a bool, while the sheet variant yields Stay, Leave or
        /// Save from DismissModifiedDataActionType, so the caller can save before the page goes.
        /// </summary>
        Task<bool> DissmisCurrentPageWithConfirm();
        Task<DismissModifiedDataActionType> DissmisCurrentPageWithConfirmSheet();

        /// <summary>
        /// The Large page is built around a right-column view that the caller creates first and
        /// passes in. CreateProfilesScreenLarge, SetModulesScreenContentsLarge and
        /// CreateToDoTasksPageLarge take their right column the same way.
        /// </summary>
        object CreateUpcomingPageLarge(object rightColumnView);
        object CreateEventBulkStatusChangePage();

        /// <summary>
        /// includePage defaults to true here, but PopToPageWithConfirmation has no default, so its
        /// callers must always choose.
        /// </summary>
        void PopToPage(object page, bool includePage = true);
        void PopToPageWithConfirmation(object page, bool includePage);

        bool IsCurrentPage(object page);

        object CreateProfileAuthImageUploadPage();
        object CreateProfileAuthImageConfirmPage();

        void RemovePage(object page);
        object GetCurrentPage();

        /// <summary>
        /// authLevel is nullable, so a caller may build the page without naming any
        /// VideoAuthenticationLevels value.
        /// </summary>
        INotifyPageStateChanged CreateProfileVideoCallAuthPage(VideoAuthenticationLevels? authLevel);

        void ExitApplication();

        /// <summary>
        /// The logout Action is attached to a screen that was created earlier, not passed in at
        /// creation.
        /// </summary>
        void SetLogoutAction(object screen, Action logoutAction);

        /// <summary>
        /// Used after a Create call. WebUrlNavigator passes a SimpleWebviewVM carrying the title,
        /// the URL and the close action.
        /// </summary>
        void BindModel(object screen, object viewModel);

        object CreateCyvimexAboutPage();

        object CreateEventFiltersView();
        object CreateCommLogFiltersView();
        object CreateLocationsView();
        INotifyPageStateChanged CreateInfoCardPage();
        INotifyPageStateChanged CreateProfileInfoCardPage();

        // creates a Start Screen page
        INotifyPageStateChanged CreateStartScreen(bool isDisplay, bool firstUse);
        INotifyPageStateChanged CreateAddProfileStartScreen();

        /// <summary>
        /// disableBackAction defaults to false, so a plain call leaves back navigation as it is.
        /// CreateOtherLoginOptionsPage and CreateSignUpScreen take the same flag.
        /// </summary>
        INotifyPageStateChanged CreateLoginPage(bool disableBackAction = false);
        INotifyPageStateChanged CreateOtherLoginOptionsPage(bool disableBackAction = false);
        object CreateProfilesLinkPage();
        INotifyPageStateChanged CreateExternalLoginPage();

        INotifyPageStateChanged CreateProfileByCodePage();
        INotifyPageStateChanged CreateVideoScreen();
        object CreateUserAccountDeletePreviewPage();
        INotifyPageStateChanged CreateProfileDisplayVideoScreen();
        INotifyPageStateChanged CreateProfileVideoChooseCarerPage();

        // creates a screen that automatically creates an envelope view and sets its content to its own.
        // Use this to work with the interfaces of iOS, these cna only add a single view not a sheet
        object EnvelopeViewInPage(object view, bool handleOnAppearing = false);

        INotifyPageStateChanged CreateSettingsScreen();
        object CreateChangePasswordPage();
        INotifyPageStateChanged CreateSetupPINDevicePage();
        object CreateSignUpScreen(bool disableBackAction = false);
        object CreateSignUpConfirmationScreen();

        object CreateInviteScreen();

        object CreateCarerListBlock();
        object CreateCarerScreen();

        /// <summary>
        /// The lock screen receives its view model here, not through BindModel.
        /// IsAppLockLoginScrenVisible lets callers check its state before showing or hiding it
        /// again.
        /// </summary>
        void ShowAppLockLoginScreen(object viewModel);

        bool IsAppLockLoginScrenVisible();

        /// <summary>
        /// popToLoginScreen defaults to false, so hiding alone does not pop anything unless the
        /// caller asks for it.
        /// </summary>
        void HideAppLockLoginScreen(bool popToLoginScreen = false);

        object CreateGuestScreen();

        INotifyPageStateChanged CreateProfilesScreenCompact();
        object CreateMessageListBlock();
        INotifyPageStateChanged CreateProgressPageCompact();

        // iPad
        INotifyPageStateChanged CreateProgressQuestionnairePage();
        object CreateProgressView();
        object CreateQuestionnaireListView();

        /// <summary>
        /// Takes a right-column view built by the caller, like the other Large variants.
        /// </summary>
        INotifyPageStateChanged CreateProfilesScreenLarge(object rightColumn);

        INotifyPageStateChanged CreateCreateProfileScreen();

        object CreateShareMediaChooseProfilePage();
        object CreateRegisterInstructionsPage();
        INotifyPageStateChanged CreateShareImagesPage();
        void RemoveVideoPage();
        bool IsVideoPageVisible();
        INotifyPageStateChanged CreateGalleryPage();

        object CreateEventTasksScreen();

        object CreateEventTaskJournalScreen();

        object CreateEventDetailBlock();

        /// <summary>
        /// The compact screen takes a block object from the caller rather than creating one.
        /// ShareWith, RecurrenceOpt and MessageDetail screens take a block the same way.
        /// </summary>
        object CreateEventDetailScreenCompact(object block);

        object CreateShareWithBlock();

        object CreateShareWithScreenCompact(object block);

        object CreateEventImagesBlock();

        object CreateEventImagesPage();

        object CreateEventImageListScreenCompact();

        object CreateRecurrenceOptBlock();

        object CreateRecurrenceOptScreenCompact(object block);

        object CreateEventReminderPage();

        object CreateMessageDetailBlock();

        object CreateMessageDetailScreenCompact(object block);


        /// <summary>
        /// Which profile screen is built depends on the ProfileViewContract.Screen value passed in.
        /// </summary>
        INotifyPageStateChanged CreateProfileScreen(ProfileViewContract.Screen screenType);

        object CreateProfilePlannerMessagesBlockLarge();

        object CreateProfilePlannerCalendarBlockLarge();

        INotifyPageStateChanged CreateProfileCalendarPageCompact();

        INotifyPageStateChanged CreateProfileMessagesPageCompact();

        INotifyPageStateChanged CreateProfileTomorrowScreen();

        INotifyPageStateChanged CreateProfileSimpleWeekView();

        INotifyPageStateChanged CreateProfileSettingsScreen();

        INotifyPageStateChanged CreateDisplayProfileSettingsScreen();

        INotifyPageStateChanged CreateGenerateCodePage();
        /// <summary>
        /// Both setters put content into a screen that already exists, using a settings model the
        /// caller supplies.
        /// </summary>
        void SetDisplayProfilSettGamesView(object screen, object settingsModel);
        void SetDisplayProfilSettStreamsView(object screen, object settingsModel);

        INotifyPageStateChanged CreateProfileSettingsLicencesPage();
        /// <summary>
        /// These screens receive their binding object at creation instead of through BindModel.
        /// </summary>
        object CreateProfileSettingsGamesScreen(object binding);
        object CreateProfileSettingsStreamsScreen(object binding);

        object CreateModulesScreen();

        INotifyPageStateChanged CreateModulesScreenCompact();

        INotifyPageStateChanged CreateModulesPageLarge();

        /// <summary>
        /// Fills a page built earlier, such as the one from CreateModulesPageLarge, with a
        /// right-column view.
        /// </summary>
        void SetModulesScreenContentsLarge(object modulesPage, object rightColumn);

        object CreateProfileGalleryPreview();

        object CreateEditGalleryPhotoPage();

        object CreateProfileEditGalleryPhotoPage();

        object CreateGuestbook();
        INotifyPageStateChanged CreateProfileGuestbook();
        object CreateGuestbookSignInStepOneScreen();
        object CreateGuestbookSignInStepTwoScreen();
        object CreateGuestbookSignInStepThreeScreen();
        object CreateSignUpWizardStartUpPage();
        INotifyPageStateChanged CreateSignUpWizardEmailVerPage();
        object CreateSignUpWizardCompletedPage();
        object CreateProfileCompletedWizardPage();

        object CreateToDoTasksView();

        object CreateProfileCarerGroupWizardPage();

        object CreateProfileCalendarInfoView();

        object CreateEventDetailsInfoView();

        object CreateMessageDetailsInfoView();

        object CreateProfileMessagesInfoView();

        object CreateProfileListInfoView();

        object CreateGuestbookInfoView();

        object CreateUserSettingsInfoView();

        object CreateUsersInfoView();

        object CreateGalleryInfoView();

        object CreateEventNotesPage();

        object CreateEventAssistancePage();

        object CreateEventFollowUpPage();

        object CreateTagsView();

        object CreateColoursView();

        object CreateToDoTasksFiltersView();

        object CreateEventSoundPage();

        object CreateEditSeriesPage();

        object CreateItemListSearchPage();

        object CreateForgottenPasswordPage();

        object CreateResetPasswordConfirmationPage();

        object CreateNewProfileLicenceTypePage();

        INotifyPageStateChanged CreateProfileAVStreamsOverviewPage();

        INotifyPageStateChanged CreateProfileAVStreamPage();

        INotifyPageStateChanged CreateProfileGamesOverviewPage();

        INotifyPageStateChanged CreateProfileGamePage();

        INotifyPageStateChanged CreateWeatherPage();

        /// <summary>
        /// The view model goes in at creation here, unlike most pages, which get it later through
        /// BindModel.
        /// </summary>
        object CreateProfileSelectionPage(object viewModel);

        object CreateManageDisplayProfilesPage(object viewModel);

        /// <summary>
        /// compactWidth lets the caller pick the layout of the list when it is created.
        /// </summary>
        object CreateInfoCardListView(bool compactWidth);

        object CreateInfoCardView();

        object CreateSelectDisplayTypePage();

        INotifyPageStateChanged CreateProfileCommLogPage();

        object CreateCommunicationLog();

        object CreateOrgCommunicationLogCompact();

        object CreateOrgCommunicationLogLarge();

        object CreateCommLogEntryPage();

        object CreateCommLogInfoView();

        INotifyPageStateChanged CreateProfileLifeStoryPage();

        INotifyPageStateChanged CreateLifeStoryPageLarge();

        INotifyPageStateChanged CreateLifeStoryPageCompact();

        object CreateLifeStorySectionsPageCompact();

        object CreateBasicInfoViewLarge();

        object CreateBasicInfoPageCompact();

        object CreateADLPageCompact();
        object CreateIndividualPlanPageCompact();

        object CreateADLPageLarge();
        object CreateIndividualPlanPageLarge();
        void NavigateToLoginScreen();

        object CreateAssistingUserView();

        object CreateProfilesFilterView();
        /// <summary>
        /// ShowAlertDialog returns void, so the caller cannot wait for it to close.
        /// ShowAwaitableAlertDialog is the awaitable form of the same dialog.
        /// </summary>
        void ShowAlertDialog(string title, string message, string okText);
        object CreateTagsChoicePage();

        Task ShowAwaitableAlertDialog(string title, string message, string okText);
        /// <summary>
        /// ShowConfirmDialog resolves to a bool. ShowActionSheetDialog takes the option labels in
        /// buttons and resolves to a string.
        /// </summary>
        Task<bool> ShowConfirmDialog(string title, string message, string okText, string cancelText);
        Task<string> ShowActionSheetDialog(string title, string cancel, string destruction, string[] buttons);

        INotifyPageStateChanged CreateIOSPurchaseTestPage();

        object CreateProfileWizardStepTwoView();

        object CreateProfileWizardStepOneView();

        object CreateProfileWizardStepCompletedView();

        object CreateProfileAdHocLoginView();
        INotifyPageStateChanged CreateAdhocLoginPage();

        object CreateInOutPresencesPage();

        object CreateInOutPageLarge();

        object CreateInOutDetailsPage();
        object CreatePresenceNewEntryPage();

        object CreateEmptyPage();

        INotifyPageStateChanged CreateControlOverviewPageCompact();
        object CreateControlOverviewView();

        object CreateUpcommingView();
        object CreateSignUpWizardLicenceSelection();
        object CreateSignUpDisplayProfilePage();

        void RemoveExternalLoginPage();
        /// <summary>
        /// Like the other Large pages, it is built around a right-column view that the caller
        /// supplies.
        /// </summary>
        object CreateToDoTasksPageLarge(object rightColumnView);

        // creates a web view page that a SimpleWebviewVM is bound to and that lets the user open external links
        object CreateSimpleWebViewPage();

        void PopToProfilesList();

        INotifyPageStateChanged CreateProfileLinkGroupEditorPage();
    }
}
