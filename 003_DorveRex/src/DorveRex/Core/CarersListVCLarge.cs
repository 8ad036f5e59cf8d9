/*
 * Large-layout carers list: LoadScreen builds the carer list block, binds the inherited model to
 * it, hooks the model's toolbar-more event and hands the block to the constructor's callback,
 * completing at once; GetModel exposes that same model.
 */
using System;
using System.Threading.Tasks;
using DorveRex.Core;

namespace DorveRex.Core
{
    public class CarersListVCLarge:CarersListVCCompact
    {
        private Action<object> loadScreen;
        public CarersListVCLarge(Action<object> loadScreen, Cyvimex.IViewLoader viewLoader, IDBMultiProfileService dbService) : base(viewLoader, dbService)
        {
            this.loadScreen = loadScreen;
        }
        protected override Task LoadScreen()
        {
            var screen = viewLoader.CreateCarerListBlock();
            viewLoader.BindModel(screen, model);
            model.ToolbarMoreSelected += ToolbarMoreSelected;
            loadScreen(screen);
            return Task.CompletedTask;
        }
        public Cyvimex.CarersVM GetModel()
        {
            return model;
        }
    }
}
