/*
 * Runs the communication log screen and the pages opened from it. InitializeScreen builds a
 * CommunicationLogVM for a profile, subscribes to its entry, toolbar, info and filter events, then
 * hands the bound main page to the loadScreen callback. Tapping an entry, or asking for a new one,
 * builds a CommLogEditEntryVM from quick texts, organisation config and journal permissions and
 * pushes an entry page; saving pops back to currentScreen or mainPage. Quick texts are fetched at
 * most once for organisation users and cached. The token source of an open delete confirmation is
 * kept so DismissPopups can cancel that dialog.
 */
using DorveRex.Core.LocalModel;
using DorveRex.Core.HelperModels;
using DorveRex.Core.Utility;
using Cyvimex;
using static DorveRex.Core.Dependentor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Net;
using System.Threading.Tasks;
using JaltaLin.Contracts;
using DorveRex.Core.Interfaces;

namespace DorveRex.Core   
{
    public class CommunicationLogVC : ProfileToolbarCommandsVC<IDBMultiProfileService>
    {
        protected bool writeAccess;
        protected CommunicationLogVM model;
        /// <summary>
        /// Page created by LoadScreen; closing the log, and saving when no currentScreen was given,
        /// pop back to it.
        /// </summary>
        protected object mainPage;

        /// <summary>
        /// 22 in desktop view, otherwise 0; this value is passed as the font size to every entry
        /// model.
        /// </summary>
        protected readonly float fontSize = Configuration.Current.DesktopView ? 22 : 0;
        protected readonly ILogger logger;

        /// <summary>
        /// Receives the created main page. If it is null, the page is created and bound but this
        /// class does not show it.
        /// </summary>
        protected Action<object> loadScreen;
        /// <summary>
        /// Set only while a delete confirmation is open; DismissPopups cancels it and clears it.
        /// </summary>
        protected CancellationTokenSource deleteEntryTokenSource;

        /// <summary>
        /// Optional page given by the caller; when set, saving an entry pops back to it instead of
        /// mainPage.
        /// </summary>
        private object currentScreen;
        /// <summary>
        /// Makes repeated OnCancelled events pop the filter page only once; it is reset each time
        /// the filters are shown.
        /// </summary>
        private bool closingFilter = false;
        /// <summary>
        /// Null until the first load, and an empty list after a failed load, so a failed load is
        /// not retried.
        /// </summary>
        protected IEnumerable<string> quickTexts;

        public CommunicationLogVC(Action<object> loadScreen, IViewLoader viewLoader, IDBMultiProfileService dbService) : base(viewLoader, dbService)
        {
            this.loadScreen = loadScreen;
            logger = Logger.Current.CreateSubLogger();
        }

        public void InitializeScreen(Profile profile, bool writeAccess, Guid userId, object currentPage = null)
        {
            this.writeAccess = writeAccess;

            currentScreen = currentPage;
            model = new CommunicationLogVM(profile, dbService);
            // The model is initialised before any handler is attached, so events raised
            // synchronously inside Initialize reach none of these handlers.
            model.Initialize(userId);
            model.NewEntryClicked += NewEntryClicked;
            // The lambda awaits EntryClicked, which catches its own exceptions.
            model.EntryClicked += async (x, y) => await EntryClicked(x, y);
            model.ToolbarMoreSelected += ToolbarMoreSelected;
            model.InfoScreen += ShowInfoScreen;
            model.InfoScreenBackPressed += CloseInfoScreen;
            model.ShowFiltersClicked += CommLogVM_ShowFiltersClicked;
            model.FiltersVM.OnCancelled += FiltersVM_OnCancelled;

            LoadScreen();
            model.FiltersVM.JournalTagFilterClicked += JournalTagFilterClicked;
            model.FiltersVM.ProfileTagFilterClicked += ProfileTagFilterClicked;
            model.FiltersVM.JournalTagFilterChanged += OnJournalTagFiltersChanged;
            model.FiltersVM.OnFiltersChanged += FiltersVM_OnFiltersChanged;
        }

        private void CommLogVM_ShowFiltersClicked(CommLogFiltersVM filtersVM)
        {
            if (filtersVM != null)
            {
                model.FiltersVM.CancelCommand?.CanActionInvalid();
                closingFilter = false;
                // GetFiltersView is virtual so a subclass can supply another view; the result is
                // wrapped in a page before it is pushed.
                var screen = GetFiltersView(filtersVM);
                viewLoader.NavigateTo(viewLoader.EnvelopeViewInPage(screen, false));
            }
        }

        protected virtual object GetFiltersView(CommLogFiltersVM filtersVM)
        {
            var screen = viewLoader.CreateCommLogFiltersView();
            viewLoader.BindModel(screen, filtersVM);
            return screen;
        }

        private void FiltersVM_OnCancelled()
        {
            if (!closingFilter)
            {
                closingFilter = true;
                viewLoader.DissmisCurrentPage();
            }
        }
        private void FiltersVM_OnFiltersChanged()
        {
            // The refresh and the command update are posted to the main thread, so they run there
            // whichever thread raised the change.
            Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
            {
                model.RefreshModel();
                model.FiltersVM.CancelCommand?.CanActionInvalid();
            });
        }
        private void OnJournalTagFiltersChanged(TagVM selectedTag)
        {
            model.FiltersVM.CancelCommand?.CanActionInvalid();
            // Stores the chosen journal tag on the filters model, then pops the tag list page.
            model.FiltersVM.SelectedJournalTagFilter = selectedTag;
            viewLoader.DissmisCurrentPage();
        }

        /// <summary>
        /// Journal and profile tag filters open the same kind of tags view; only the bound
        /// TagFilterVM differs. Both ignore taps made during navigation.
        /// </summary>
        private void JournalTagFilterClicked(TagFilterVM tagFilterVM)
        {
            if (viewLoader.Navigating)
                return;
            var tagsView = viewLoader.CreateTagsView();

            viewLoader.BindModel(tagsView, tagFilterVM);
            tagFilterVM.CancelCommand?.CanActionInvalid();

            viewLoader.NavigateTo(viewLoader.EnvelopeViewInPage(tagsView, false));
        }

        private void ProfileTagFilterClicked(TagFilterVM profileTagFilterVM)
        {
            if (viewLoader.Navigating)
                return;
            var tagsView = viewLoader.CreateTagsView();

            viewLoader.BindModel(tagsView, profileTagFilterVM);
            profileTagFilterVM.CancelCommand?.CanActionInvalid();

            viewLoader.NavigateTo(viewLoader.EnvelopeViewInPage(tagsView, false));
        }
        private async Task EntryClicked(object sender, CommunicationLogEntryVM entry)
        {
            try
            {
                // Quick texts are fetched only for organisation users, and only while nothing is
                // cached yet.
                if (quickTexts == null && model.CurrentUser.OrganizationUser)
                {
                    await LoadCommLogQuickTextsAsync();
                }
                var data = await dbService.GetCommunicationLog(entry.ProfileId, entry.Id);
                // Organisation users get the profile's organisation config; everyone else gets a
                // local config with HasDefaultTags set to true.
                var config = dbService.OrganizationUser
                    ? await dbService.SelectProfile(entry.ProfileId).GetOrganizationConfig()
                    : new OrganizationConfigModel { HasDefaultTags = true };
                 var entryModel = new CommLogEditEntryVM(entry.ProfileId, dbService.SelectProfile(entry.ProfileId), fontSize, model.CurrentUser, quickTexts, config, null);
                // Both modify permissions are checked against the entry's own profile.
                var extPermission = dbService.PermissionRepository.HasModifyPermission(entry.ProfileId, ProfileAccessModules.ExternalJournal);
                var permission = dbService.PermissionRepository.HasModifyPermission(entry.ProfileId, ProfileAccessModules.Journal);
                // Falls back to the list entry when the fetched log data is null.
                entryModel.Initialize(permission, extPermission, data ?? entry);
                entryModel.SaveCompleted += EntryModel_SaveCompleted;
                bool cancelling = false;
                entryModel.CancelCommand = new Command(p =>
                {
                    if (!cancelling)
                    {
                        viewLoader.DissmisCurrentPage();
                    }
                }, p => !cancelling);

                entryModel.DeleteEntryClicked += DeleteEntryClicked;
                entryModel.EntryDeleted += EntryDeleted;

                LoadDetailScreen(entryModel);
            }
            catch (Exception ex)
            {
                // Every error is logged. Only a WebExceptionWithStatus with 404 pops the current
                // page and shows an error toast; any other failure leaves the screen as it is.
                logger.LogError(ex?.Message);
                var webE = ex as WebExceptionWithStatus;
                if (webE != null)
                {
                    if(webE.StatusCode == HttpStatusCode.NotFound)
                    {
                        viewLoader.DissmisCurrentPage();
                        UserDialogs.GlobalInstance.ErrorToast(AppResources.Error404Message, 3000);
                    }
                }
            }
        }

        protected async Task LoadCommLogQuickTextsAsync()
        {
            try
            {
                var texts = await dbService.GetCommunicationLogTexts();
                // Select is deferred, so the projection to Text runs whenever quickTexts is
                // enumerated.
                quickTexts = texts.Select(x => x.Text);
            }
            catch (Exception)
            {
                // On any failure the cache becomes an empty list, which also stops later calls
                // from loading again.
                quickTexts = new List<string>();
            }
        }

        private void EntryDeleted(object sender, EventArgs e)
        {
            // Cancels any open delete confirmation first, then pops the entry page on the main
            // thread.
            DismissPopups();
            Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
            {
                viewLoader.DissmisCurrentPage();
            });
        }

        private void DeleteEntryClicked(object sender, ShowInfoDialogEventArgs e)
        {
            // A new token source replaces the old one, so DismissPopups cancels this dialog.
            deleteEntryTokenSource = new CancellationTokenSource();
            UserDialogs.GlobalInstance.ConfirmAsync(e.Message, e.Title, e.OkBtnText, e.CancelText, deleteEntryTokenSource.Token)
                    .ContinueWith(t =>
                    {
                        // A cancelled or faulted dialog skips OkAction. DismissPopups runs in
                        // every case, which clears the token source.
                        if (t.Status == TaskStatus.RanToCompletion && t.Result)
                        {
                            if (e.OkAction != null)
                            {
                                e.OkAction();
                            }
                        }
                        DismissPopups();
                    });
        }

        /// <summary>
        /// New entries are built for model.Profile.DefaultSingleProfile, while permissions are
        /// checked against model.Profile.ID. Initialize receives null because there is no existing
        /// entry data.
        /// </summary>
        public async void NewEntryClicked(object sender, EventArgs e)
        {
            try
            {
            if (quickTexts == null && model.CurrentUser.OrganizationUser)
            {
                await LoadCommLogQuickTextsAsync();
            }
            var config = dbService.OrganizationUser
                    ? await dbService.SelectProfile(model.Profile.DefaultSingleProfile).GetOrganizationConfig()
                    : new OrganizationConfigModel { HasDefaultTags = true };
            var entryModel = new CommLogEditEntryVM(model.Profile.DefaultSingleProfile.Id, dbService.SelectProfile(model.Profile.DefaultSingleProfile), fontSize, model.CurrentUser, quickTexts, config, null);
            var extPermission = dbService.PermissionRepository.HasModifyPermission(model.Profile.ID, ProfileAccessModules.ExternalJournal);
            var permission = dbService.PermissionRepository.HasModifyPermission(model.Profile.ID, ProfileAccessModules.Journal);
            entryModel.Initialize(permission, extPermission, null);
            entryModel.SaveCompleted += EntryModel_SaveCompleted;
            bool cancelling = false;
            entryModel.CancelCommand = new Command(p =>
            {
                if (!cancelling)
                {
                    viewLoader.DissmisCurrentPage();
                }
            }, p => !cancelling);


            LoadDetailScreen(entryModel);
            }
            catch (Exception ex)
            {
                logger.LogError(ex?.Message);
            }
        }

        protected void EntryModel_SaveCompleted(object sender, EventArgs e)
        {
            // Pops back to the caller's page when one was given, otherwise to the log's main page,
            // on the main thread.
            Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() => viewLoader.PopToPage(currentScreen ?? mainPage, false));
        }

        protected virtual void LoadDetailScreen(CommLogEditEntryVM entryModel)
        {
            // Ignored during navigation, so a double tap cannot push two entry pages.
            if (viewLoader.Navigating)
                return;
            var commLogScreen = viewLoader.CreateCommLogEntryPage();
            viewLoader.BindModel(commLogScreen, entryModel);
            viewLoader.NavigateTo(commLogScreen);
        }

        protected virtual void LoadScreen()
        {
            mainPage = viewLoader.CreateCommunicationLog();
            viewLoader.BindModel(mainPage, model);
            loadScreen?.Invoke(mainPage);
        }
        /// <summary>
        /// Exposes the log model to the assembly as an IModelRefresher.
        /// </summary>
        internal IModelRefresher GetModel()
        {
            return model;
        }

        public virtual void CloseCommunicationsLog()
        {
            // Cancels any delete dialog first, then pops back to the log's main page on the main
            // thread.
            DismissPopups();
            Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
            {
                viewLoader.PopToPage(mainPage, true);
            });
        }
        protected void ShowInfoScreen(object sender, EventArgs e)
        {
            var infoView = viewLoader.EnvelopeViewInPage(viewLoader.CreateCommLogInfoView(), false);
            viewLoader.BindModel(infoView, model);
            viewLoader.NavigateTo(infoView);
        }

        protected void CloseInfoScreen(object sender, EventArgs e)
        {
            viewLoader.DissmisCurrentPage();
        }

        private void ShowInfoDialog(object sender, ShowInfoDialogEventArgs e)
        {
            Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
            {
                viewLoader.ShowAlertDialog(e.Title, e.Message, e.OkBtnText);
            });
        }

        /// <summary>
        /// If Cancel throws, the exception is swallowed and the field is not cleared.
        /// </summary>
        protected void DismissPopups()
        {
            if (deleteEntryTokenSource != null)
            {
                try
                {
                    deleteEntryTokenSource.Cancel();
                    deleteEntryTokenSource = null;
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
