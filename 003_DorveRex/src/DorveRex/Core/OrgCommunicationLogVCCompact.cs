/*
 * Opens the organisation's journal screen and turns the events of its view models into page
 * navigation. InitializeScreen builds the journal model, wires its events and those of its filter
 * model, and navigates to the main page, whose object is kept for returning after a save. Info,
 * filter and tag pages open through OpenPage and close through ClosePage, which share the closing
 * flag. Tapping an entry loads quick texts once, switches to the service of the entry's profile
 * and opens an editor page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyvimex;
using DorveRex.Core.ViewModels;
using JaltaLin.Contracts;

namespace DorveRex.Core
{
    /// <summary>
    /// The organisation's journal: entries of all its profiles, with filters, and an editor page
    /// for the entry that is tapped.
    /// </summary>
    class OrgCommunicationLogVCCompact : ProfileToolbarCommandsVC<IDBUserService>
    {
        protected OrgCommunicationLogVM model;
        /// <summary>
        /// Set by GetCommLogView; EntryClicked pops back to this page after a save.
        /// </summary>
        protected object mainPage;
        /// <summary>
        /// Null until the first entry is tapped, then reused for every later entry.
        /// </summary>
        protected IEnumerable<string> quickTexts;

        /// <summary>
        /// Stops a double cancel from dismissing two pages; reset each time a page opens.
        /// </summary>
        private bool closing = false;

        public OrgCommunicationLogVCCompact(IViewLoader viewLoader, IDBUserService dbService) : base(viewLoader, dbService)
        {
        }

        public Task InitializeScreen()
        {
            model = new OrgCommunicationLogVM(dbService);
            model.PageTitle = AppResourcesDisplay.CommunicationLog;
            model.MoreToolbarCommand = new Command(p => UserToolbarMoreSelected(this, EventArgs.Empty));
            model.EntryClicked += async (s, entry) => await EntryClicked(entry);
            model.InfoScreen += ShowInfoScreen;
            model.InfoScreenBackPressed += (s, e) => ClosePage();
            model.ShowFiltersClicked += ShowFilters;
            model.FiltersVM.OnCancelled += ClosePage;
            // The refresh is posted to the main thread instead of running inside the handler.
            model.FiltersVM.OnFiltersChanged += () => Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(model.RefreshModel);
            model.FiltersVM.JournalTagFilterClicked += ShowTagFilter;
            model.FiltersVM.ProfileTagFilterClicked += ShowTagFilter;
            // Picking a tag stores it on the filter model and closes the tag page in one step.
            model.FiltersVM.JournalTagFilterChanged += tag =>
            {
                model.FiltersVM.SelectedJournalTagFilter = tag;
                ClosePage();
            };
            model.FiltersVM.ProfileTagFilterChanged += tag =>
            {
                model.FiltersVM.SelectedProfileTagFilter = tag;
                ClosePage();
            };
            model.Initialize();

            // The returned task completes with the navigation to the journal page.
            return viewLoader.NavigateTo(GetCommLogView(model));
        }

        protected virtual object GetCommLogView(OrgCommunicationLogVM model)
        {
            mainPage = viewLoader.CreateOrgCommunicationLogCompact();
            viewLoader.BindModel(mainPage, model);
            return mainPage;
        }

        /// <summary>
        /// Once closing is set, later calls do nothing until OpenPage clears it, so only one page
        /// is dismissed per opened page.
        /// </summary>
        void ClosePage()
        {
            if (closing)
                return;
            closing = true;
            viewLoader.DissmisCurrentPage();
        }

        void OpenPage(object view, object viewModel)
        {
            // A page requested while navigation is still running is dropped, so fast taps cannot
            // stack pages.
            if (viewLoader.Navigating)
                return;
            closing = false;
            viewLoader.BindModel(view, viewModel);
            viewLoader.NavigateTo(viewLoader.EnvelopeViewInPage(view, false));
        }

        void ShowInfoScreen(object sender, EventArgs e)
        {
            OpenPage(viewLoader.CreateCommLogInfoView(), model);
        }

        void ShowFilters(CommLogFiltersVM filtersVM)
        {
            OpenPage(viewLoader.CreateCommLogFiltersView(), filtersVM);
        }

        void ShowTagFilter(TagFilterVM tagFilterVM)
        {
            OpenPage(viewLoader.CreateTagsView(), tagFilterVM);
        }

        /// <summary>
        /// Opens the entry through the service of its own profile, with the rights the user has
        /// there; saving returns to the journal.
        /// </summary>
        async Task EntryClicked(CommunicationLogEntryVM entry)
        {
            // A tap during navigation is ignored, before any data is loaded.
            if (viewLoader.Navigating)
                return;

            if (quickTexts == null)
            {
                // ToList never yields null, so even an empty list stops the texts from being
                // fetched again.
                quickTexts = (await dbService.GetCommunicationLogTexts()).Select(x => x.Text).ToList();
            }
            var profileDbService = dbService.SelectProfile(entry.ProfileId);
            var config = await profileDbService.GetOrganizationConfig();
            var entryModel = new CommLogEditEntryVM(entry.ProfileId, profileDbService, model.FontSize, model.CurrentUser, quickTexts, config, null);
            // Rights are checked for the entry's own profile, separately for the external journal
            // and the journal.
            var extPermission = dbService.PermissionRepository.HasModifyPermission(entry.ProfileId, ProfileAccessModules.ExternalJournal);
            var permission = dbService.PermissionRepository.HasModifyPermission(entry.ProfileId, ProfileAccessModules.Journal);
            entryModel.Initialize(permission, extPermission, entry);
            // Posted to the main thread: back to the journal page, then the list is reloaded to
            // show the saved entry.
            entryModel.SaveCompleted += (s, e) => Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
            {
                viewLoader.PopToPage(mainPage, false);
                model.RefreshModel();
            });
            // Cancel dismisses the editor directly, without ClosePage and its closing flag.
            entryModel.CancelCommand = new Command(p => viewLoader.DissmisCurrentPage());

            var page = viewLoader.CreateCommLogEntryPage();
            viewLoader.BindModel(page, entryModel);
            await viewLoader.NavigateTo(page);
        }
    }
}
