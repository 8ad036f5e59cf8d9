/*
 * Shows the large basic-info view: LoadScreen creates it, binds the inherited view model to it and
 * passes it to the callback supplied at construction.
 */
using System;
using DorveRex.Core;
using Cyvimex;

namespace DorveRex.Core
{
    public class BasicInfoVCLarge : BasicInfoVC
    {
        Action<object> loader;
        public BasicInfoVCLarge (Action<object> loadScreen, IViewLoader viewLoader, IDBSingleProfileService dbService) : base(viewLoader, dbService)
        {
            this.loader = loadScreen;
        }

        protected override void LoadScreen()
        {
            object screen = viewLoader.CreateBasicInfoViewLarge();
            viewLoader.BindModel(screen, viewModel);
            loader(screen);
        }
    }
}
