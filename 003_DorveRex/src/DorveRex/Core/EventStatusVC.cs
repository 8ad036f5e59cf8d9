/*
 * Shows the status view for an organisation event. InitializeScreen builds a
 * ProfilesEventStatusVM, binds it to a view wrapped in a page and awaits navigation to that page.
 * When the model reports a status change, the page is popped unless another navigation is in
 * progress, and the result is always passed on through OnEventStatusChanged.
 */
using static DorveRex.Core.Dependentor;
using JaltaLin.Contracts;
using Cyvimex;
using Cyvimex.Core;
using System;
using System.Threading.Tasks;

namespace DorveRex.Core   
{
    public class EventStatusVC
    {
        /// <summary>
        /// Public delegate field; it receives the model as sender and the success flag.
        /// </summary>
        public EventHandler<bool> OnEventStatusChanged;
        protected IViewLoader viewLoader;
        public EventStatusVC(IViewLoader viewLoader)
        {
            this.viewLoader = viewLoader;
        }
        public async Task InitializeScreen(IDBUserService dbSrv, OrganizationEventVMList eventVM)
        {
            var model = new ProfilesEventStatusVM(dbSrv, eventVM);

            var eventStatusView = viewLoader.CreateEventStatusView();
            viewLoader.BindModel(eventStatusView, model);

            var eventStatusPage = viewLoader.EnvelopeViewInPage(eventStatusView, false);

            // Subscribing before awaiting navigation means a change reported during the transition
            // is still handled.
            model.OnStatusChangeDone += StatusChangeDone;
            await viewLoader.NavigateTo(eventStatusPage);
        }

        private void StatusChangeDone(object sender, bool success)
        {
            if (!viewLoader.Navigating)
            {
                viewLoader.DissmisCurrentPage();
            }
            // Raised even when the page was not popped because a navigation was in progress.
            OnEventStatusChanged?.Invoke(sender, success);
        }
    }
}
