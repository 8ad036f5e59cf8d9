/*
 * Large-layout control overview: it builds and binds its own view and opens large versions of the
 * upcoming, journal and to-do screens. Each Show override creates a new large controller and
 * starts its InitializeScreen without awaiting it; the journal and to-do overrides also show a
 * loading indicator around that start.
 */
using Cyvimex;

namespace DorveRex.Core
{
    internal class ControlOverviewVCLarge : ControlOverviewVCCompact
    {
        public ControlOverviewVCLarge(IViewLoader viewLoader, IDBUserService dbService) : base(viewLoader, dbService)
        {

        }

        public object InitializeScreen()
        {
            SetupModel();

            var view = viewLoader.CreateControlOverviewView();
            viewLoader.BindModel(view, model);

            // Initialization is started but not awaited, so the view is returned while the model
            // may still be loading.
            model.Initialize().ContinueWith((t) =>
            {
            });

            return view;
        }

        protected override void ShowUpcomingScreen()
        {
            var caseSelectionVC = new UpcomingVCLarge(viewLoader, dbService);
            caseSelectionVC.InitializeScreen().ContinueWith((t) =>
            {
            });
        }

        protected override void ShowJournalScreen()
        {
            // The continuation hides the indicator once InitializeScreen completes, whether it
            // succeeded or faulted, because ContinueWith runs on any outcome.
            Dependentor.UserDialogs.GlobalInstance.ShowLoading(null);

            var orgJournalVC = new OrgCommunicationLogVCLarge(viewLoader, dbService);
            orgJournalVC.InitializeScreen().ContinueWith((t) =>
            {
                Dependentor.UserDialogs.GlobalInstance.HideLoading();
            });
        }

        protected override void ShowToDoTaskScreen()
        {
            Dependentor.UserDialogs.GlobalInstance.ShowLoading(null);

            var ToDoTasksPage = new ToDoTasksVCLarge(viewLoader, dbService);
            ToDoTasksPage.InitializeScreen().ContinueWith((t) =>
            {
                Dependentor.UserDialogs.GlobalInstance.HideLoading();
            });
        }
    }
}
