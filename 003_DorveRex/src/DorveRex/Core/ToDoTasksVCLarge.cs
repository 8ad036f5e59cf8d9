/*
 * Builds the large to-do tasks page with its filter view embedded, hides the separate filter
 * buttons, navigates to it and returns it.
 */
using System.Threading.Tasks;
using Cyvimex;
using System;

namespace DorveRex.Core
{
    internal class ToDoTasksVCLarge : ToDoTasksVCCompact
    {
        public ToDoTasksVCLarge(IViewLoader viewLoader, IDBUserService dbService)
        : base(viewLoader, dbService) {}

        public async Task<object> InitializeScreen()
        {
            SetupModel();

            model.ClearFilterButtonVisible = false;
            model.ShowFilterButtonVisible = false;
            var filtersView = viewLoader.CreateToDoTasksFiltersView();
            viewLoader.BindModel(filtersView, model.FiltersVM);

            var page = viewLoader.CreateToDoTasksPageLarge(filtersView);
            viewLoader.BindModel(page, model);
            await viewLoader.NavigateTo(page);

            // Model initialization is awaited only after navigation, so the returned page is
            // already bound, shown and loaded.
            await model.Initialize();

            return page;
        }
    }
}
