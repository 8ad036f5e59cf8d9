/*
 * Opens an info card page for a given card ID, binds a new card model to it, and keeps that model
 * so orientation changes can reposition its image.
 */
using System;
using Cyvimex;

namespace DorveRex.Core
{
    public class InfoCardViewVC
    {
        protected IViewLoader viewLoader;
        protected IDBSingleProfileService dbService;
        protected Cyvimex.Core.InfoCardVM model;
        public InfoCardViewVC(Cyvimex.IViewLoader viewLoader, IDBSingleProfileService dbService)
        {
            this.dbService = dbService;
            this.viewLoader = viewLoader;
        }

        /// <summary>
        /// Returns the page so the caller can observe its state changes; the model refresh starts
        /// right after navigation begins.
        /// </summary>
        public INotifyPageStateChanged InitializeScreen(System.Guid infoCardId)
        {
            model = new Cyvimex.Core.InfoCardVM(infoCardId, dbService);
            model.ReturnToCalendarScreen = (s, e) => viewLoader.DissmisCurrentPage();
            var infocardScreen = viewLoader.CreateInfoCardPage();
            viewLoader.BindModel(infocardScreen, model);
            viewLoader.NavigateTo(infocardScreen);
            model.RefreshModel();
            return infocardScreen;
        }

        /// <summary>
        /// Does nothing before InitializeScreen has created a model.
        /// </summary>
        public void ScreenOrientationchanged()
        {
            if (model != null)
            {
                model.RefreshImagePosition();
            }
        }

    }
}
