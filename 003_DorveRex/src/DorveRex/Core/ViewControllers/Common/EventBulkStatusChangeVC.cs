using System;
using System.Collections.Generic;
using Cyvimex;
using DorveRex.Core.ViewModels.CalendarEvents;
using DorveRex.Core.ViewModels.HelperModels;
using JaltaLin.API.Business;

namespace DorveRex.Core.ViewControllers.Common
{
    /// <summary>
    /// Shows the page that cancels several events of one profile at once and closes it when the
    /// model is done, whether saved or left.
    /// </summary>
    public class EventBulkStatusChangeVC
    {
        IViewLoader viewLoader;

        public EventBulkStatusChangeVC(IViewLoader viewLoader)
        {
            this.viewLoader = viewLoader;
        }

        public void InitializeScreen(IDBSingleProfileService dbService, Guid profileId, string profileName, IEnumerable<ProfileEventInfoBaseListVM> events)
        {
            var model = new EventBulkStatusChangeVM(dbService, profileId, profileName, events, new EventInfoHelper());
            var page = viewLoader.CreateEventBulkStatusChangePage();
            model.OnClose = saved => Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() => viewLoader.PopToPage(page, true));
            viewLoader.BindModel(page, model);
            viewLoader.NavigateTo(page);
        }
    }
}
