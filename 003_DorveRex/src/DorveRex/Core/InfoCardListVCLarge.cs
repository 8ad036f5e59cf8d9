/*
 * Large-layout info-card list: LoadScreen builds the list view, hooks the toolbar-more event,
 * binds the model, and both passes the view to the constructor's callback and returns it.
 * ShowInfoCard wraps the base behaviour to manage screen orientation for cards that lack a valid
 * media link.
 */
using System;
using Cyvimex;
using DorveRex.Core.LocalModel;

namespace DorveRex.Core
{
    public class InfoCardListVCLarge : InfoCardListVCCompact
    {
        private Action<object> loadScreen;
        public InfoCardListVCLarge(Action<object> loadScreen, IViewLoader viewLoader, IDBMultiProfileService dbService) : base(viewLoader, dbService)
        {
            this.loadScreen = loadScreen;
        }


        protected override object LoadScreen()
        {
            object screen = viewLoader.CreateInfoCardListView(false);
            model.ToolbarMorePressed += ToolbarMoreSelected;
            viewLoader.BindModel(screen, model);
            loadScreen(screen);
            return screen;
        }
        protected override INotifyPageStateChanged ShowInfoCard(InfoCardModel model)
        {
            var customController = base.ShowInfoCard(model);
            // Here model is the parameter, not the list field. For a card without a valid media
            // link, the card page uses the default orientation while shown, and landscape is set
            // again when it leaves.
            if (customController != null && !InfoCardModel.HasValidMediaLink(model))
            {
                customController.Appearing += (s, e) => { Dependentor.ScreenControl.GlobalInstance.SetDefaultOrientation(); };
                customController.Disappearing += (s, e) => { Dependentor.ScreenControl.GlobalInstance.SetLandscapeOrientation(); };

                var orientable = customController as IPageOrientationChanged;
                if (orientable != null)
                {
                    orientable.OnOrientationChanged += (s, e) => { controller.ScreenOrientationchanged(); };
                }
            }
            return customController;
        }

        public IModelRefresher GetModel()
        {
            return model;
        }
    }
}
