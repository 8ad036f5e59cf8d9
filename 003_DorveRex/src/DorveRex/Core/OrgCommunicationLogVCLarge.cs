/*
 * Overrides the compact communication-log controller to hide both filter buttons on the model,
 * then create a large log view and bind the model to it.
 */
using Cyvimex;
using DorveRex.Core.ViewModels;

namespace DorveRex.Core
{
    class OrgCommunicationLogVCLarge : OrgCommunicationLogVCCompact
    {
        public OrgCommunicationLogVCLarge(IViewLoader viewLoader, IDBUserService dbService) : base(viewLoader, dbService)
        {
        }

        override protected object GetCommLogView(OrgCommunicationLogVM model)
        {
            model.ClearFilterButtonVisible = false;
            model.ShowFilterButtonVisible = false;

            // The new view is stored in mainPage as well as returned.
            mainPage = viewLoader.CreateOrgCommunicationLogLarge();
            viewLoader.BindModel(mainPage, model);

            return mainPage;
        }
    }
}
