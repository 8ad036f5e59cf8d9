/*
 * Sets up the compact profiles screen on top of the base initialization and navigates to it;
 * choosing a profile stops this controller's data-change handling and opens a compact modules
 * controller for that profile.
 */
using System;
using System.Threading.Tasks;
using Cyvimex;
using JaltaLin.Contracts;

namespace DorveRex.Core
{
    public class ProfilesVCCompact : ProfilesVC
	{
        public ProfilesVCCompact(IViewLoader viewLoader, IDBUserService dbService) : base(viewLoader, dbService)
        {
        }

        public override async Task InitializeScreen(Guid? profileToShow = null, NotificationContract notificationToShow = null)
        {
            await base.InitializeScreen(profileToShow, notificationToShow);

            model.SystemMessageBannerCommand = new Command(x => AboutSelected(this, null));
            Configuration.Current.FirstUse = false;
            ProfileSelected += SelectProfile;

            var screen = viewLoader.CreateProfilesScreenCompact();
            // Lifecycle handlers are attached before binding and navigation so the first
            // appearance already reaches PageAppearing.
            screen.Appearing += PageAppearing;
            screen.Disappearing += PageDisappearing;
            viewLoader.BindModel(screen, model);

            await viewLoader.NavigateTo(screen);
        }

        private void SelectProfile(Profile profile, NotificationContract notificationToShow = null)
        {
            // Detaches before handing off so this controller stops reacting to data changes once
            // the modules screen takes over.
            dbService.DataHasChanged -= OnDataHasChanged;

            var modulesVC = new ModulesVCCompact(viewLoader, dbService.SelectProfile(profile.ID));
            modulesVC.InitializeScreen(profile, notificationToShow, QuickAddActionType.Undefined);
        }
    }
}
