/*
 * Shows the compact control overview page for a user service and routes its tiles to other compact
 * screens. InitializeScreen builds the ControlOverviewVM in SetupModel, binds it to a new page and
 * navigates, and only then awaits model.Initialize, so the page is on screen before its data
 * loads. Each tile handler shows a loading indicator and starts the target controller's
 * InitializeScreen. It then hides the indicator in a continuation that runs whether that task
 * succeeds or fails. The journal, upcoming and to-do screens need a network connection; when
 * offline an alert is shown instead.
 */
using System;
using System.Threading.Tasks;
using Cyvimex;
using Cyvimex.Core;
using static DorveRex.Core.Dependentor;

namespace DorveRex.Core
{
    class ControlOverviewVCCompact : ProfileToolbarCommandsVC<IDBUserService>
    {
        /// <summary>
        /// Public, and replaced on each SetupModel call; every handler reads it, so SetupModel must
        /// run first.
        /// </summary>
        public ControlOverviewVM model;

        public ControlOverviewVCCompact(IViewLoader viewLoader, IDBUserService dbService)
            : base(viewLoader, dbService)
        {
            this.viewLoader = viewLoader;
        }

        protected void SetupModel()
        {
            model = new ControlOverviewVM(dbService);

            // A local flag captured by the lambdas below; once set, Cancel stays disabled for this
            // model, since nothing here resets it.
            bool goingBack = false;
            model.CancelCommand = new Command(p =>
            {
                if (!goingBack)
                {
                    goingBack = true;
                    viewLoader.DissmisCurrentPage();
                }
            }, p => !goingBack);

            // Logout, switch user and toolbar-more requests go to the base class handlers.
            model.LogoutSelected += base.LogoutSelected;
            model.SwitchUserSelected += base.SwitchUserSelected;
            model.ToolbarMoreSelected += UserToolbarMoreSelected;
            model.OnShowAttendance += ShowAttendanceAction;
            model.OnShowResidents += ShowResidentsAction;
            model.OnShowUpcoming += ShowUpcomingAction;
            model.OnShowJournal += ShowJournalAction;
            model.OnShowToDoTasks += ShowToDoTasksAction;
            // Tapping the system message banner opens the about screen through the base
            // AboutSelected, with no event arguments.
            model.SystemMessageBannerCommand = new Command(x => AboutSelected(this, null));
        }

        public async Task<object> InitializeScreen()
        {
            SetupModel();

            // Set before binding so the residents section is visible as soon as the page binds.
            model.ResidentsVisible = true;
            var screen = viewLoader.CreateControlOverviewPageCompact();
            // Hooked before navigation so every appearance, including the first, refreshes the
            // model.
            screen.Appearing += Screen_Appearing;

            viewLoader.BindModel(screen, model);

            await viewLoader.NavigateTo(screen);
            // Runs after navigation completes; an exception from either await reaches the caller.
            await model.Initialize();

            return screen;
        }

        void Screen_Appearing(object sender, EventArgs e)
        {
            model.RefreshModel();
        }

        private void ShowResidentsAction()
        {
            UserDialogs.GlobalInstance.ShowLoading();
            ProfilesVCCompact controller = new ProfilesVCCompact(viewLoader, dbService);
            controller.InitializeScreen().ContinueWith(t =>
            {
                UserDialogs.GlobalInstance.HideLoading();
            });
        }

        private void ShowAttendanceAction()
        {
            // Screen size picks the large or compact attendance controller; both get the same view
            // loader and service.
            if (Configuration.Current.CurrentScreenSize == Configuration.ScreenSize.LargeScreen)
            {
                UserDialogs.GlobalInstance.ShowLoading();
                AttendanceVCLarge controller = new AttendanceVCLarge(viewLoader, dbService);
                controller.InitializeScreen().ContinueWith(t => UserDialogs.GlobalInstance.HideLoading());
            }
            else
            {
                UserDialogs.GlobalInstance.ShowLoading();

                AttendanceVCCompact controller = new AttendanceVCCompact(viewLoader, dbService);
                controller.InitializeScreen().ContinueWith(t =>
                {
                    UserDialogs.GlobalInstance.HideLoading();
                });
            }
        }

        private void ShowJournalAction()
        {
            // Connectivity is checked at tap time; only when connected is the protected virtual
            // screen method called, which subclasses can override.
            if (!NetworkControl.GlobalInstance.Connected())
                viewLoader.ShowAlertDialog(AppResourcesDisplay.CommunicationLog,
                                           AppResources.YouAreOffline + ". " + AppResources.ConnectToInternet,
                                           AppResourcesDisplay._OK);
            else
                ShowJournalScreen();
        }

        private void ShowUpcomingAction()
        {
            if (!NetworkControl.GlobalInstance.Connected())
                viewLoader.ShowAlertDialog(AppResources.Upcoming,
                                           AppResources.YouAreOffline + ". " + AppResources.ConnectToInternet,
                                           AppResourcesDisplay._OK);
            else
                ShowUpcomingScreen();
        }

        private void ShowToDoTasksAction()
        {
            if (!NetworkControl.GlobalInstance.Connected())
                viewLoader.ShowAlertDialog(AppResources.Upcoming,
                                           AppResources.YouAreOffline + ". " + AppResources.ConnectToInternet,
                                           AppResourcesDisplay._OK);
            else
                ShowToDoTaskScreen();
        }

        /// <summary>
        /// Virtual so a subclass can open a different upcoming screen; the loading indicator is
        /// hidden when initialization ends in any state.
        /// </summary>
        protected virtual void ShowUpcomingScreen()
        {
            UserDialogs.GlobalInstance.ShowLoading();
            UpcomingVCCompact controller = new UpcomingVCCompact(viewLoader, dbService);
            controller.InitializeScreen().ContinueWith(t =>
            {
                UserDialogs.GlobalInstance.HideLoading();
            });
        }
        protected virtual void ShowJournalScreen()
        {
            UserDialogs.GlobalInstance.ShowLoading();
            OrgCommunicationLogVCCompact controller = new OrgCommunicationLogVCCompact(viewLoader, dbService);
            controller.InitializeScreen().ContinueWith(t =>
            {
                UserDialogs.GlobalInstance.HideLoading();
            });
        }

        protected virtual void ShowToDoTaskScreen()
        {
            UserDialogs.GlobalInstance.ShowLoading();
            ToDoTasksVCCompact controller = new ToDoTasksVCCompact(viewLoader, dbService);
            controller.InitializeScreen().ContinueWith(t =>
            {
                UserDialogs.GlobalInstance.HideLoading();
            });
        }
    }
}
