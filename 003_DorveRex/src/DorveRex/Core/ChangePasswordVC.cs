/*
 * Shows the change-password page. InitializeScreen builds a ChangePasswordVM from the user
 * service, the main-thread dispatcher and password validation rules, binds it to a new page and
 * pushes that page. The model's PasswordChanged event pops the page again.
 */
using static DorveRex.Core.Dependentor;
using DorveRex.Core.LocalModel;
using JaltaLin.API.Business;
using Cyvimex;
using System;

namespace DorveRex.Core   
{
    public class ChangePasswordVC
    {
        IViewLoader viewLoader;
        IDBUserService dbService;
        ChangePasswordVM model;
        public ChangePasswordVC(IViewLoader viewLoader, IDBUserService dbService)
        {
            this.viewLoader = viewLoader;
            this.dbService = dbService;
        }
        public void InitializeScreen()
        {
            // The main-thread invoker is handed to the model as a delegate, not called here.
            model = new ChangePasswordVM(dbService, Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread, new PasswordValidationRules());
            model.PasswordChanged += model_PasswordChanged;

            var changePasswordScreen = viewLoader.CreateChangePasswordPage();

            viewLoader.BindModel(changePasswordScreen, model);
            viewLoader.NavigateTo(changePasswordScreen);
        }

        /// <summary>
        /// This is the only place that closes the page, so it stays open until the model raises
        /// PasswordChanged.
        /// </summary>
        private void model_PasswordChanged(object sender, EventArgs e)
        {
            this.viewLoader.DissmisCurrentPage();
        }
    }
}
