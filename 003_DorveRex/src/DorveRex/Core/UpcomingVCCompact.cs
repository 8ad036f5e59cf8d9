/*
 * Drives the upcoming-events screen and the filter pages stacked above it. InitializeScreen builds
 * the UpcomingVM, wires its commands and events to the handlers here, then pushes the page and
 * loads its data. Event, task, status and info-card events each open another controller, while
 * filter events push a filters page or a sub-filter page bound to the shared FiltersVM. Three
 * flags, shared by the cancel commands and the show methods, decide which page a back action pops
 * and stop one page from being dismissed twice.
 */
using System;
using System.Threading.Tasks;
using DorveRex.Core.HelperModels;
using Cyvimex;
using Cyvimex.Core;

namespace DorveRex.Core
{
    class UpcomingVCCompact : ProfileToolbarCommandsVC<IDBUserService>
    {
        protected UpcomingVM model;

        /// <summary>
        /// True while a sub-filter page (tags, users, profiles, location) is open above the filters
        /// page; the filters cancel command then delegates to CancelFilterCommand instead of
        /// closing the filters page.
        /// </summary>
        private bool filterSelected = false;
        /// <summary>
        /// Set once the filters page starts closing and cleared when a filter page is shown again;
        /// meanwhile it disables the filters cancel command.
        /// </summary>
        private bool closingInnerView = false;
        /// <summary>
        /// The same guard for a sub-filter page being dismissed by CancelFilterCommand.
        /// </summary>
        private bool closingFilter = false;

        public UpcomingVCCompact(IViewLoader viewLoader, IDBUserService dbService) : base(viewLoader, dbService)
        {
            this.viewLoader = viewLoader;
        }

        protected void SetupModel()
        {
            model = new UpcomingVM(dbService);

            // Captured by the cancel lambda: once set, the command's can-execute returns false, so
            // this command dismisses the page at most once.
            bool goingBack = false;
            model.CancelCommand = new Command(
                p =>
                {
                    // An open event popup takes the back action: the popup closes and the page
                    // stays.
                    if (model.EventPopupVisible)
                    {
                        model.CloseEventPopup();
                    }
                    else if(!goingBack)
                    {
                        goingBack = true;
                        viewLoader.DissmisCurrentPage();
                    }
                }, p => !goingBack);

            model.FiltersVM.CancelCommand = new Command(
                p =>
                {
                    // Example: with the tags page open, cancel pops only the tags page via
                    // CancelFilterCommand; a second cancel, with filterSelected now false, pops
                    // the filters page.
                    if (filterSelected)
                    {
                        model.FiltersVM.CancelFilterCommand?.Execute(p);
                    }
                    else if(!closingInnerView)
                    {
                        closingInnerView = true;
                        closingFilter = false;
                        model.FiltersVM.CancelCommand?.CanActionInvalid();
                        viewLoader.DissmisCurrentPage();
                    }
                }, p => !closingInnerView);

            model.FiltersVM.CancelFilterCommand = new Command(
               p =>
               {
                   if(!closingFilter)
                   {
                       // Clearing filterSelected here makes the next filters cancel close the
                       // filters page itself.
                       closingFilter = true;
                       filterSelected = false;
                       model.FiltersVM.CancelFilterCommand?.CanActionInvalid();
                       viewLoader.DissmisCurrentPage();
                   }
               }, p => !closingFilter);

            model.ToolbarMoreSelected += UserToolbarMoreSelected;
            model.onShowFilters += ShowFilters;
            model.OnFilterApplied += CloseDetailedFilterPage;
            model.FiltersVM.OnShowTagFilterOptions += ShowTagFilter;
            model.FiltersVM.OnShowUsersFilterOptions += ShowUsersFilter;
            model.FiltersVM.OnShowProfileNameFilterOptions += ShowProfilesFilter;
            model.FiltersVM.OnShowLocationFilterOptions += ShowLocationFilter;
            // The screen's clear command is the same instance as the filters one, so both run the
            // same action.
            model.ClearFiltersCommand = model.FiltersVM.ClearFiltersCommand;
            model.onChangeEventStatus += ShowEventStatusPage;
            model.OnEventTaskSelected += ShowEventTasks;
            model.ShowConnectToInternetAlert += ShowConnectToInternetAlert;
            model.ShowThereAreIncompleteTasksAlert += ShowThereAreIncompleteTasksAlert;
            model.ShowEventDetails += ShowEventDetailedScreen;
            model.ShowInfoCard += ShowInfoCardScreen;
        }

        private void ShowInfoCardScreen(object sender, WithProfileId<Guid> card)
        {
            // A tap made while a navigation is in progress is ignored, so two taps cannot push two
            // pages.
            if (viewLoader.Navigating) return;

            // The card carries its owning profile id; the service narrowed to that profile backs
            // the info card controller.
            var profileService = dbService.SelectProfile(card.ForProfileId);
            var controller = new InfoCardViewVC(viewLoader, profileService);
            controller.InitializeScreen(card.Item);
        }

        private void ShowEventDetailedScreen(object sender, SingleProfileEventArgs<EventVM> e)
        {
            if (viewLoader.Navigating) return;

            var controller = new EventDetailsVCCompact(viewLoader, dbService);
            controller.InitializeScreen(e.Parameter);
        }

        protected void ShowConnectToInternetAlert(object sender, EventArgs e)
        {
            viewLoader.ShowAlertDialog(AppResources.Events, AppResources.YouAreOffline + ". " + AppResources.ConnectToInternet, AppResourcesDisplay._OK);
        }

        protected void ShowThereAreIncompleteTasksAlert(object sender, EventArgs e)
        {
            viewLoader.ShowAlertDialog(AppResources.Events, AppResources.YouCannotMarkThisEventAsDoneThereAreIncompleteTasks, AppResourcesDisplay._OK);
        }

        private void ShowEventTasks(object sender, EventVMList e)
        {
            var controller = new EventTasksVC(viewLoader, dbService);
            // Passes null as the profile id when the list has no profile.
            controller.InitializeScreen(e, e.ForProfile?.ID.SingleId);
        }

        private void ShowEventStatusPage(object sender, OrganizationEventVMList e)
        {
            var controller = new EventStatusVC(viewLoader);
            controller.OnEventStatusChanged += (s, success) =>
            {
                // Only a successful status change refreshes MissedEvents on the bound view.
                if(success)
                    model.NotifyPropertyChanged(nameof(model.MissedEvents));
            };
            controller.InitializeScreen(model.DbService, e);
        }

        private void ShowLocationFilter(System.Collections.Generic.IEnumerable<LocationVM> e)
        {
            // Resetting all three flags re-enables both cancel commands, and filterSelected routes
            // the next filters cancel to this sub-page.
            closingInnerView = false;
            closingFilter = false;
            filterSelected = true;
            model.FiltersVM.CancelCommand?.CanActionInvalid();
            var view = viewLoader.CreateLocationsView();
            viewLoader.BindModel(view, model.FiltersVM);
            viewLoader.NavigateTo(viewLoader.EnvelopeViewInPage(view, false));
        }

        private void ShowUsersFilter(System.Collections.Generic.IEnumerable<CarerInfoVM> e)
        {
            closingInnerView = false;
            closingFilter = false;
            filterSelected = true;
            model.FiltersVM.CancelCommand?.CanActionInvalid();
            var view = viewLoader.CreateAssistingUserView();
            viewLoader.BindModel(view, model.FiltersVM);
            viewLoader.NavigateTo(viewLoader.EnvelopeViewInPage(view, false));
        }

        private void ShowProfilesFilter(System.Collections.Generic.IEnumerable<ProfileInfoVM> e)
        {
            closingInnerView = false;
            closingFilter = false;
            filterSelected = true;
            model.FiltersVM.CancelCommand?.CanActionInvalid();
            var view = viewLoader.CreateProfilesFilterView();
            viewLoader.BindModel(view, model.FiltersVM);
            viewLoader.NavigateTo(viewLoader.EnvelopeViewInPage(view, false));
        }

        private void CloseDetailedFilterPage(object sender, EventArgs e)
        {
            // Applying a filter pops the sub-filter page directly and re-arms CancelFilterCommand
            // for the next one.
            closingFilter = false;
            model.FiltersVM.CancelCommand?.CanActionInvalid();
            viewLoader.DissmisCurrentPage();
        }

        private void ShowTagFilter(object sender, System.Collections.Generic.IEnumerable<TagVM> e)
        {
            closingFilter = false;
            filterSelected = true;
            closingInnerView = false;

            model.FiltersVM.CancelCommand?.CanActionInvalid();
            var view = viewLoader.CreateTagsView();
            viewLoader.BindModel(view, model.FiltersVM);
            viewLoader.NavigateTo(viewLoader.EnvelopeViewInPage(view, false));
        }

        public async Task<object> InitializeScreen()
        {
            // SetupModel must run first, because the model and its commands are created there and
            // bound below.
            SetupModel();
            var view = viewLoader.CreateUpcommingView();
            viewLoader.BindModel(view, model);

            object screen = viewLoader.EnvelopeViewInPage(view, false);

            // Both the inner view and its page wrapper get the model as their binding source.
            viewLoader.BindModel(screen, model);
            await viewLoader.NavigateTo(screen);
            // Data loads only after the page is pushed, so the page is visible before Initialize
            // completes.
            await model.Initialize();
            return screen;
        }

        private void ShowFilters(object sender, EventFiltersVM e)
        {
            // Nothing opens for a null filters model; otherwise the filters page opens with
            // closingInnerView cleared so its cancel command works again.
            if(e != null)
            {
                closingInnerView = false;
                filterSelected = false;
                e.CancelCommand?.CanActionInvalid();
                var view = viewLoader.CreateEventFiltersView();
                viewLoader.BindModel(view, e);
                viewLoader.NavigateTo(viewLoader.EnvelopeViewInPage(view, false));
            }
        }
    }
}
