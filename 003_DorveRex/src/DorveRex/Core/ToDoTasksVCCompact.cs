using Cyvimex;
using DorveRex.Core.ViewModels.ToDoTasks;
using System;
using System.Threading.Tasks;

namespace DorveRex.Core
{
    internal class ToDoTasksVCCompact : ProfileToolbarCommandsVC<IDBUserService>
    {
        protected ToDoTasksVM model;

        /// <summary>
        /// Set while a detailed filter page (location, users or profiles) sits above the filters
        /// page; it makes the filters' back command close that page first.
        /// </summary>
        private bool filterSelected = false;
        /// <summary>
        /// Set once the filters page starts closing, so repeated back taps do nothing until the
        /// filters are shown again.
        /// </summary>
        private bool closingInnerView = false;
        /// <summary>
        /// Set once a detailed filter page starts closing; it guards CancelFilterCommand in the
        /// same way.
        /// </summary>
        private bool closingFilter = false;

        public ToDoTasksVCCompact(IViewLoader viewLoader, IDBUserService dbService)
            : base(viewLoader, dbService)
        {
            this.viewLoader = viewLoader;
        }

        protected void SetupModel()
        {
			model = new ToDoTasksVM(dbService);

			// goingBack is a local captured by the command, so nothing outside this closure resets
			// it; after the first dismiss, this command stays disabled.
			bool goingBack = false;
			model.CancelCommand = new Command((p) =>
			{
				if (goingBack == false)
				{
					goingBack = true;
					viewLoader.DissmisCurrentPage();
				}
			}
			, (p) => goingBack == false);

			// Example: with the filters page and then the locations page open, filterSelected is
			// true, so the first back closes locations and clears filterSelected. The second back
			// sees both flags false, sets closingInnerView and closes the filters page.
			model.FiltersVM.CancelCommand = new Command((p) =>
            {
                if (filterSelected)
                    model.FiltersVM.CancelFilterCommand?.Execute(p);
                else if (closingInnerView == true)
                    return;
                else
                {
                    closingInnerView = true;
                    closingFilter = false;
                    // Called after closingInnerView changes, since the command's can-execute check
                    // reads that flag.
                    model.FiltersVM.CancelCommand?.CanActionInvalid();
                    viewLoader.DissmisCurrentPage();
                }
            }
            , (p) => closingInnerView == false);

            // Closes a detailed filter page once; clearing filterSelected makes the next back on
            // the filters page close the filters page itself.
            model.FiltersVM.CancelFilterCommand = new Command((p) =>
            {
                if (closingFilter == true)
                    return;
                else
                {
                    closingFilter = true;
                    filterSelected = false;
                    model.FiltersVM.CancelFilterCommand?.CanActionInvalid();
                    viewLoader.DissmisCurrentPage();
                }
            }
            , (p) => closingFilter == false);
			model.ToolbarMoreSelected += UserToolbarMoreSelected;
			model.onShowFilters += ShowFilters;
            // Applying a filter also closes the detailed page through CloseDetailedFilterPage.
            model.OnFilterApplied += CloseDetailedFilterPage;
            model.FiltersVM.OnShowUsersFilterOptions += ShowUsersFilter;
            model.FiltersVM.OnShowProfileNameFilterOptions += ShowProfilesFilter;
            model.FiltersVM.OnShowLocationFilterOptions += ShowLocationFilter;

            // The main page and the filters page share one clear command.
            model.ClearFiltersCommand = model.FiltersVM.ClearFiltersCommand;
            model.ShowConnectToInternetAlert += ShowConnectToInternetAlert;
        }

        private void ShowEventDetailedScreen(object sender, SingleProfileEventArgs<Cyvimex.Core.EventVM> e)
        {
            if (viewLoader.Navigating)
                return;
			// Here the editor gets the controller's user service as it is, with no profile
			// selection.
			EventDetailsVCCompact screen = new EventDetailsVCCompact(viewLoader, dbService);
            screen.InitializeScreen(e.Parameter);
        }

        protected void ShowConnectToInternetAlert(object sender, EventArgs e)
        {
            viewLoader.ShowAlertDialog(AppResources.Events, AppResources.YouAreOffline + ". " + AppResources.ConnectToInternet, AppResourcesDisplay._OK);
        }

        protected void ShowThereAreIncompleteTasksAlert(object sender, EventArgs e)
        {
            viewLoader.ShowAlertDialog(AppResources.Events, AppResources.YouCannotMarkThisEventAsDoneThereAreIncompleteTasks, AppResourcesDisplay._OK);
        }
        private void ShowLocationFilter(System.Collections.Generic.IEnumerable<DorveRex.Core.HelperModels.LocationVM> e)
        {
            // Opening a detailed filter page clears both closing flags and sets filterSelected, so
            // the next back from it goes through CancelFilterCommand.
            closingInnerView = false;
            closingFilter = false;
            filterSelected = true;
            model.FiltersVM.CancelCommand?.CanActionInvalid();

            var ProfilesFilterView = viewLoader.CreateLocationsView();
            // The page binds the shared FiltersVM; the list passed in is not read.
            viewLoader.BindModel(ProfilesFilterView, model.FiltersVM);

            viewLoader.NavigateTo(viewLoader.EnvelopeViewInPage(ProfilesFilterView, false))
               .ContinueWith((t) =>
               {
               });
        }
        private void ShowUsersFilter(System.Collections.Generic.IEnumerable<DorveRex.Core.HelperModels.CarerInfoVM> e)
        {
            // Same flag setup as ShowLocationFilter.
            closingInnerView = false;
            closingFilter = false;
            filterSelected = true;

            model.FiltersVM.CancelCommand?.CanActionInvalid();

            var ProfilesFilterView = viewLoader.CreateAssistingUserView();
            viewLoader.BindModel(ProfilesFilterView, model.FiltersVM);

            viewLoader.NavigateTo(viewLoader.EnvelopeViewInPage(ProfilesFilterView, false))
               .ContinueWith((t) =>
               {
               });
        }
        private void ShowProfilesFilter(System.Collections.Generic.IEnumerable<DorveRex.Core.HelperModels.ProfileInfoVM> e)
        {
            // Same flag setup as ShowLocationFilter.
            closingInnerView = false;
            closingFilter = false;
            filterSelected = true;
            model.FiltersVM.CancelCommand?.CanActionInvalid();
            var ProfilesFilterView = viewLoader.CreateProfilesFilterView();
            viewLoader.BindModel(ProfilesFilterView, model.FiltersVM);

            viewLoader.NavigateTo(viewLoader.EnvelopeViewInPage(ProfilesFilterView, false))
               .ContinueWith((t) =>
               {
               });
        }

		private void CloseDetailedFilterPage(object sender, EventArgs e)
		{
			// Clearing closingFilter lets a later detailed filter page be closed again; then the
			// top page is dismissed.
			closingFilter = false;
			model.FiltersVM.CancelCommand?.CanActionInvalid();
			viewLoader.DissmisCurrentPage(); 
		}

		public async Task<object> InitializeScreen()
        {
            // SetupModel must run first, because the bindings below need the model and its
            // commands.
            SetupModel();
            
			var mainToDoView = viewLoader.CreateToDoTasksView();
            viewLoader.BindModel(mainToDoView, model);
            var screen = viewLoader.EnvelopeViewInPage(mainToDoView, false);
            // The same model is bound to the inner view and to the page that wraps it.
            viewLoader.BindModel(screen, model);

            await viewLoader.NavigateTo(screen);

            // Data loads only after the page has been pushed, and the pushed page is returned to
            // the caller.
            await model.Initialize();

            return screen;
        }

        private void ShowFilters(object sender, ToDoTasksFilterVM e)
        {
            // A null filters model opens nothing. Otherwise the filters page's closing state is
            // reset, so its back command works again even after an earlier close.
            if (e != null)
            {
                closingInnerView = false;
                filterSelected = false;
                e.CancelCommand?.CanActionInvalid();
				var toDoTasksFilterView = viewLoader.CreateToDoTasksFiltersView();
				viewLoader.BindModel(toDoTasksFilterView, e);

                viewLoader.NavigateTo(viewLoader.EnvelopeViewInPage(toDoTasksFilterView, false));
            }
        }
    }
}
