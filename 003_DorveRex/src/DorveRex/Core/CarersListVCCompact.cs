/*
 * Drives the list of users connected to a profile: InitializeScreen builds a CarersVM, wires its
 * events and cancel commands, then pushes a list page through the view loader. Selecting a carer
 * or adding a new one hands off to CarerVC or UserInviteVC, each given a database service narrowed
 * to one profile. Three flags, goingBack, goingBackFromInfoScreen and infoScreenVisible, are
 * shared by the commands and handlers so that one back press dismisses only one page. They are
 * cleared when loading ends, when data changes, or when the info screen opens. InitializeScreen
 * must run before any handler, since each one reads model or profile.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using static DorveRex.Core.Dependentor;
using Cyvimex;
using Cyvimex.Core;
using DorveRex.Core.LocalModel;

namespace DorveRex.Core
{
    public class CarersListVCCompact : ProfileToolbarCommandsVC<IDBMultiProfileService>
    {
        /// <summary>
        /// Set by InitializeScreen; its Name is passed on to the invite and carer screens.
        /// </summary>
        protected Profile profile;
        protected bool allowVideo;
        protected CarersVM model;

        public CarersListVCCompact(IViewLoader viewLoader, IDBMultiProfileService dbService) : base(viewLoader, dbService)
        {
        }

        /// <summary>
        /// quickAddAction goes straight to CarersVM; null means no quick-add action.
        /// </summary>
        public void InitializeScreen(Profile profile, QuickAddActionType? quickAddAction = null)
        {
            this.profile = profile;
            model = new CarersVM(Platform.GlobalInstance.BeginInvokeOnMainThread, dbService, profile, quickAddAction);
            model.AddNewClicked += model_AddNewClicked;
            model.CarerSelected += model_CarerSelected;
            model.InfoScreen += Model_ShowInfoScreen;
            // Back closes the info screen if it is showing, otherwise dismisses the list page
            // once; the can-execute predicate disables the command while goingBack is true.
            model.CancelCommand = new Command(p =>
            {
                if (infoScreenVisible)
                {
                    model.CancelInfoScreenCommand.Execute(p);
                }
                else if (!goingBack)
                {
                    goingBack = true;
                    viewLoader.DissmisCurrentPage();
                    // The title is reset after dismissal so the shared model shows the list title
                    // again.
                    model.PageTitle = AppResources.UsersConnectedTo;
                }
            }, p => !goingBack);
            // Closes only the info page and clears infoScreenVisible, so the next Cancel takes the
            // list-dismissal path again.
            model.CancelInfoScreenCommand = new Command(p =>
            {
                if (!goingBackFromInfoScreen)
                {
                    goingBackFromInfoScreen = true;
                    infoScreenVisible = false;
                    viewLoader.DissmisCurrentPage();
                    model.PageTitle = AppResources.UsersConnectedTo;
                }
            }, p => !goingBackFromInfoScreen);

            // Any data change refreshes the list and re-enables Back. A new subscription is added
            // on each InitializeScreen call and is not removed here.
            dbService.DataHasChanged += (sender, e) =>
            {
                model.RefreshModel();
                goingBack = false;
            };

            // The continuation runs whether navigation succeeded or failed, so Back is re-enabled
            // in both cases.
            LoadScreen().ContinueWith(t =>
            {
                goingBack = false;
            });
        }

        bool goingBack = false, goingBackFromInfoScreen = false, infoScreenVisible = false;

        /// <summary>
        /// The list block and its page envelope are both bound to the same model; the returned task
        /// completes when navigation finishes, and subclasses can override how the screen is
        /// presented.
        /// </summary>
        protected virtual Task LoadScreen()
        {
            var carersBlock = viewLoader.CreateCarerListBlock();
            viewLoader.BindModel(carersBlock, model);

            var page = viewLoader.EnvelopeViewInPage(carersBlock, true);
            viewLoader.BindModel(page, model);

            return viewLoader.NavigateTo(page);
        }

        /// <summary>
        /// Returns early while a navigation is in progress, so a double tap cannot open two flows.
        /// </summary>
        async void model_AddNewClicked(object sender, string e)
        {
            if (viewLoader.Navigating)
                return;

            // The user picks a single profile first; a null result means the choice was cancelled
            // and nothing more is shown.
            var singleProfile = await Dependentor.InteractiveProfileSelector.GlobalInstance.SelectProfile(profile);
            if (singleProfile == null)
                return;

            var profileDBService = dbService.SelectProfile(singleProfile);
            // Offered options depend on rights: full access needs CanAddCarers and a
            // non-organization user, read-only needs CanAddCarers, and guest is always offered.
            // For example, an organization user with CanAddCarers sees read-only and guest.
            var options = new List<string>();
            if (model.CanAddCarers && !dbService.OrganizationUser)
                options.Add(AppResources.UserWithFullAccess);
            if (model.CanAddCarers)
                options.Add(AppResources.UserWithReadOnlyAccess);
            options.Add(AppResources.Guest);

            var res = viewLoader.ShowActionSheetDialog(string.Format(AppResources.IWantToAddUser, e), AppResources.Cancel, null, options.ToArray());
            // The result is compared with the resource strings themselves; Cancel or any other
            // text matches no branch and does nothing.
            await res;
            if (res.Result == AppResources.UserWithFullAccess)
            {
                UserInviteVC controller = new UserInviteVC(viewLoader, profileDBService);
                // The third argument selects full access (true) or read-only (false); the name
                // comes from the outer profile but the service from the selected single profile.
                controller.InitializeScreen(profile.Name, null, true);
            }
            else if (res.Result == AppResources.UserWithReadOnlyAccess)
            {
                UserInviteVC controller = new UserInviteVC(viewLoader, profileDBService);
                controller.InitializeScreen(profile.Name, null, false);
            }
            else if (res.Result == AppResources.Guest)
            {
                CarerVC controller = new CarerVC(viewLoader, profileDBService);
                controller.InitializeGuestScreen();
            }
        }

        void model_CarerSelected(object sender, ProfileCarerModel e)
        {
            if (viewLoader.Navigating)
            {
                return;
            }

            // Narrows the service to the carer's own profile id before the details screen opens.
            var carerDbService = this.dbService.SelectProfile(e.ProfileId);

            CarerVC controller = new CarerVC(viewLoader, carerDbService);
            controller.InitializeScreen(e, profile.Name);
        }

        private void Model_ShowInfoScreen(object sender, EventArgs e)
        {
            // Both back guards are reset so Back works on the info page and again after it;
            // infoScreenVisible routes the next CancelCommand to the info-screen close.
            goingBack = false;
            goingBackFromInfoScreen = false;
            infoScreenVisible = true;

            var page = viewLoader.CreateUsersInfoView();

            var envelopeView = viewLoader.EnvelopeViewInPage(page, false);
            viewLoader.BindModel(envelopeView, model);

            viewLoader.NavigateTo(envelopeView);
        }
    }
}
