/*
 * Builds the large-layout profiles list screen: after the base setup it marks first use as done,
 * embeds a control overview for organization users, binds the shared model and navigates to the
 * list. Choosing a profile hands control to a large modules controller built for that profile.
 */
using System.Threading.Tasks;
using Cyvimex;
using Xamarin.Essentials;
using JaltaLin.Contracts;

namespace DorveRex.Core
{
    public class ProfilesVCLarge : ProfilesVC
    {
        INotifyPageStateChanged profilesListScreen;

        public ProfilesVCLarge(IViewLoader viewLoader, IDBUserService dbService) : base(viewLoader, dbService)
        { }

        public async override Task InitializeScreen(System.Guid? profileToShow = null, NotificationContract notificationToShow = null)
        {
            await base.InitializeScreen(profileToShow, notificationToShow);
            Configuration.Current.FirstUse = false;

            ProfileSelected += SelectProfile;

            object contetnView = null;
            ControlOverviewVCLarge vc = null;

            // Only organization users get the overview; for everyone else contetnView and vc stay
            // null and the list screen is created with no embedded content.
            if (dbService.OrganizationUser)
            {
                vc = new ControlOverviewVCLarge(viewLoader, dbService);
                contetnView = vc.InitializeScreen();
            }

            profilesListScreen = viewLoader.CreateProfilesScreenLarge(contetnView);
            // The overview model, when present, is refreshed before the normal appearing handling,
            // so its data is current each time the list shows again.
            profilesListScreen.Appearing += (x, y) =>
            {
                vc?.model?.RefreshModel();
                PageAppearing(x, y);
            };
            profilesListScreen.Disappearing += PageDisappearing;

            viewLoader.BindModel(profilesListScreen, model);
            await viewLoader.NavigateTo(profilesListScreen);
        }

        void SelectProfile(Profile profile, NotificationContract notificationToShow = null)
        {
            // The data-change handler is detached before leaving, so this controller no longer
            // reacts to data changes while the modules screen is in use.
            dbService.DataHasChanged -= OnDataHasChanged;
            var modulesVC = new ModulesVCLarge(viewLoader, dbService.SelectProfile(profile.ID));
            modulesVC.InitializeScreen(profile, notificationToShow, QuickAddActionType.Undefined);
        }
    }
}
