/*
 * Drives the carer detail screen. Each public entry point builds a CarerVM, either for an existing
 * profile carer, for a carer id or for a new guest. The shared private setup then wires the
 * model's events to dialogs and navigation, binds the model to a carer or guest screen and pushes
 * that screen. The model field and profileName are replaced on each entry, so the handlers act on
 * the latest screen. Only the ProfileCarerModel overload sets profileName, and the invite flow
 * uses it in its title and passes it on to UserInviteVC.
 */
using static DorveRex.Core.Dependentor;
using DorveRex.Core.HelperModels;
using DorveRex.Core.LocalModel;
using Cyvimex;
using System;
using System.Collections.Generic;

namespace DorveRex.Core   
{
    public class CarerVC
    {
        IViewLoader viewLoader;
        CarerVM model;
        /// <summary>
        /// Set only by the profile carer overload; the other entry points keep whatever value was
        /// there before, which is null if it was never set.
        /// </summary>
        string profileName;
        IDBSingleProfileService dbService;
        public CarerVC(IViewLoader viewLoader, IDBSingleProfileService dbService)
        {
            this.viewLoader = viewLoader;
            this.dbService = dbService;
        }

        public void InitializeScreen(ProfileCarerModel profileCarer, string profileName)
        {
            this.profileName = profileName;
            model = new CarerVM(dbService, profileCarer.CarerId);
            // The profile carer's Guest flag picks the guest screen over the carer screen.
            InitializeScreen(model, profileCarer.Guest);
        }
        public void InitializeScreen(Guid carerId)
        {
            model = new CarerVM(dbService, carerId);
            // Uses the default guest = false, so a carer screen is shown.
            InitializeScreen(model);
        }
        public void InitializeGuestScreen()
        {
            // Passes true to the CarerVM constructor and also shows the guest screen.
            model = new CarerVM(dbService, true);
            InitializeScreen(model, true);
        }

        void InitializeScreen(CarerVM model, bool guest = false)
        {
            model.SaveCompleted += model_SaveCompleted;
            bool canelling = false;
            // Cancel does nothing while a navigation is in progress. With unsaved changes
            // (Modified) it awaits the confirm-before-dismiss path, otherwise it pops the page at
            // once.
            model.CancelCommand = new Command(async p =>
            {
                if (!canelling)
                {
                    if (this.viewLoader.Navigating)
                        return;
                    if (model.Modified)
                    { 
                        await viewLoader.DissmisCurrentPageWithConfirm();
                        canelling = false;
                    }
                    else
                    {
                        this.viewLoader.DissmisCurrentPage();
                    }
                }
            }, p => !canelling);

            model.ShowInfoDialog += ShowInfoDialog;

            model.InviteGuestClicked += model_InviteGuestClicked;
            model.UserDeleted += Model_UserDeleted;
            model.ProfileRemoved += Model_ProfileRemoved;
            

            // The guest flag only chooses which screen is created; binding and navigation are the
            // same for both.
            var carerScreen = guest ? viewLoader.CreateGuestScreen() : viewLoader.CreateCarerScreen();
            viewLoader.BindModel(carerScreen, model);
            viewLoader.NavigateTo(carerScreen);
        }

        /// <summary>
        /// A blank or whitespace CancelText gives a plain alert. Otherwise a confirm dialog is
        /// shown, and OkAction runs only when the user confirms and an action was supplied.
        /// </summary>
        private void ShowInfoDialog(object sender, ShowInfoDialogEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(e.CancelText))
            {
                viewLoader.ShowAlertDialog(e.Title, e.Message, e.OkBtnText);
            }
            else
            {
                viewLoader.ShowConfirmDialog(e.Title, e.Message, e.OkBtnText, e.CancelText).ContinueWith(t =>
                {
                    if (t.Result && e.OkAction != null)
                    {
                        e.OkAction();
                    }
                });
            }
        }

        void model_SaveCompleted(object sender, EventArgs e)
        {
            this.viewLoader.DissmisCurrentPage();
        }
        private void Model_UserDeleted(object sender, EventArgs e)
        {
            this.viewLoader.DissmisCurrentPage();
        }

        /// <summary>
        /// Stops the VideoContactListener singleton, then pops two pages: this screen and the one
        /// beneath it.
        /// </summary>
        private void Model_ProfileRemoved(object sender, EventArgs e)
        {
            VideoContactListener.Instance.StopListening();
            viewLoader.DissmisCurrentPage();
            viewLoader.DissmisCurrentPage();
        }

        /// <summary>
        /// As an async void handler, any exception thrown after the await cannot be caught by the
        /// code that raised the event.
        /// </summary>
        async void model_InviteGuestClicked(object sender, ProfileCarerModel e)
        {
            if (viewLoader.Navigating)
                return;
            // The chosen text decides the meaning of the result: for organisation users only
            // read-only is listed, so the full-access branch below is never taken there.
            var options = new List<string>();
            
            // Organisation users are offered only the read-only option.
            if (!dbService.OrganizationUser)
            {
                options.Add(AppResources.UserWithFullAccess);
            }
            options.Add(AppResources.UserWithReadOnlyAccess);

            // The sheet's title includes profileName. Choosing Cancel, or anything that matches
            // neither option, leaves both branches below untaken, so nothing happens.
            var res = viewLoader.ShowActionSheetDialog(string.Format(
                    AppResources.IWantToAddUser,
                    profileName),
                    AppResources.Cancel, null, options.ToArray());

            await res;
            if (res.Result == AppResources.UserWithFullAccess)
            {
                // Both branches dismiss the carer screen and open UserInviteVC; full access passes
                // true, read-only passes false.
                var controller = new UserInviteVC(this.viewLoader, dbService);
                
                this.viewLoader.DissmisCurrentPage();
                controller.InitializeScreen(this.profileName, e, true);
            }
            else if (res.Result == AppResources.UserWithReadOnlyAccess)
            {
                this.viewLoader.DissmisCurrentPage();
                var controller = new UserInviteVC(this.viewLoader, dbService);
                controller.InitializeScreen(this.profileName, e, false);
            }
        }
    }
}
