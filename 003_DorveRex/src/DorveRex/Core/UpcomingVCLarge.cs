/*
 * Builds the large upcoming events page with its event filter view embedded, hides the separate
 * filter buttons, navigates to it and returns it.
 */
using System.Threading.Tasks;
using Cyvimex;
using System;

namespace DorveRex.Core
{
    internal class UpcomingVCLarge : UpcomingVCCompact
    {
        public UpcomingVCLarge(IViewLoader viewLoader, IDBUserService dbService)
        : base(viewLoader, dbService) {}

        public async Task<object> InitializeScreen()
        {
            SetupModel();

            model.ClearFilterButtonVisible = false;
            model.ShowFilterButtonVisible = false;
            var filtersView = viewLoader.CreateEventFiltersView();
            viewLoader.BindModel(filtersView, model.FiltersVM);

            var page = viewLoader.CreateUpcomingPageLarge(filtersView);
            viewLoader.BindModel(page, model);
            await viewLoader.NavigateTo(page);

            // Model initialization is awaited only after navigation, so the returned page is
            // already bound, shown and loaded.
            await model.Initialize();

            return page;
        }
    }
}
