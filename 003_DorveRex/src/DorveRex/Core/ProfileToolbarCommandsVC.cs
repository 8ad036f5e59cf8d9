using System;
using System.Collections.Generic;
using Cyvimex;

namespace DorveRex.Core
{
    /// <summary>
    /// Base of the screen controllers: holds the view loader and the data service, and answers the
    /// toolbar's "more" menu (profiles home, my details, about, logout, switch user).
    /// </summary>
    public class ProfileToolbarCommandsVC<T> where T : IDBUserService
    {
        protected IViewLoader viewLoader;
        protected T dbService;

        public ProfileToolbarCommandsVC(IViewLoader viewLoader, T dbService)
        {
            this.viewLoader = viewLoader;
            this.dbService = dbService;
        }

        /// <summary>
        /// The menu of a profile's screens, which also offers the way back to the profiles list.
        /// </summary>
        protected void ToolbarMoreSelected(object sender, EventArgs e)
        {
            ShowMoreMenu(sender, e, true);
        }

        /// <summary>
        /// The menu of the user's own screens (overview, attendance, upcoming, to-do tasks).
        /// </summary>
        protected void UserToolbarMoreSelected(object sender, EventArgs e)
        {
            ShowMoreMenu(sender, e, false);
        }

        /// <summary>
        /// A device user gets only About and stopping the display profile; a signed-in user gets
        /// navigation, settings, logout and switch user. Cancel matches no entry and does nothing.
        /// </summary>
        async void ShowMoreMenu(object sender, EventArgs e, bool withProfilesHome)
        {
            if (viewLoader.Navigating)
                return;

            var items = new List<string>();
            var actions = new Dictionary<string, EventHandler>();
            if (!dbService.UsingDeviceUser)
            {
                if (withProfilesHome)
                {
                    items.Add(AppResources.ProfilesHome);
                    actions.Add(AppResources.ProfilesHome, ProfilesHomeSelected);
                }
                items.Add(AppResources.MyDetails);
                items.Add(AppResources.About);
                items.Add(AppResources.Logout);
                items.Add(AppResources.SwitchUser);
                actions.Add(AppResources.MyDetails, SettingsSelected);
                actions.Add(AppResources.About, AboutSelected);
                actions.Add(AppResources.Logout, LogoutSelected);
                actions.Add(AppResources.SwitchUser, SwitchUserSelected);
            }
            else
            {
                items.Add(AppResources.About);
                actions.Add(AppResources.About, AboutSelected);
                if (dbService is IDBMultiProfileService multiDbService)
                {
                    items.Add(AppResources.StopUsingDisplayProfile);
                    actions.Add(AppResources.StopUsingDisplayProfile, async (o, x) =>
                    {
                        if (viewLoader.Navigating)
                            return;
                        await ApplicationController.Instance.LogoutDeviceUser(multiDbService, false, false);
                    });
                }
            }

            var choice = await viewLoader.ShowActionSheetDialog(AppResources.SelectAnAction, AppResources.Cancel, null, items.ToArray());
            if (!string.IsNullOrEmpty(choice) && actions.TryGetValue(choice, out EventHandler action))
            {
                action(sender, e);
            }
        }

        /// <summary>
        /// Leaves the profile's screens for the profiles list; the video contact listener stops
        /// with them, except in desktop view.
        /// </summary>
        protected void ProfilesHomeSelected(object sender, EventArgs e)
        {
            if (viewLoader.Navigating)
                return;

            if (!Configuration.Current.DesktopView)
            {
                VideoContactListener.Instance.StopListening();
            }
            viewLoader.PopToProfilesList();
        }

        protected void SettingsSelected(object sender, EventArgs e)
        {
            if (viewLoader.Navigating)
                return;

            var vc = new SettingsVC(viewLoader, dbService);
            vc.InitializeScreen();
        }

        protected void AboutSelected(object sender, EventArgs e)
        {
            if (viewLoader.Navigating)
                return;

            var vc = new AboutCyvimexVC(viewLoader);
            vc.InitializeScreen(dbService.UserId);
        }

        /// <summary>
        /// Asks first; on OK the user is logged out, the local database removed and the login
        /// screen shown.
        /// </summary>
        protected virtual void LogoutSelected(object sender, EventArgs e)
        {
            Dependentor.UserDialogs.GlobalInstance.ConfirmAsync(AppResources.DoYouWantToLogOut, AppResources.Logout, AppResourcesDisplay._OK, AppResources.Cancel).ContinueWith(task =>
            {
                if (task.Result)
                {
                    Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                    {
                        ApplicationController.Instance.Logout(dbService, true, true, false);
                    });
                }
            });
        }

        /// <summary>
        /// Like logout, but keeps the local database and asks for no confirmation.
        /// </summary>
        protected virtual void SwitchUserSelected(object sender, EventArgs e)
        {
            Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
            {
                ApplicationController.Instance.Logout(dbService, true, false, false);
            });
        }
    }
}
