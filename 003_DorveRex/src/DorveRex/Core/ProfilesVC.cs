using System;
using System.Linq;
using System.Threading.Tasks;
using Cyvimex;
using DorveRex.Core.ViewModels.ProfileLinks;
using JaltaLin.Contracts;

namespace DorveRex.Core
{
    /// <summary>
    /// The list of profiles the user cares for. The Compact and Large variants build the page and
    /// open the chosen profile; this part makes the model and answers its toolbar, info, create
    /// profile and profile link requests.
    /// </summary>
    public class ProfilesVC : ProfileToolbarCommandsVC<IDBUserService>
    {
        protected ProfilesVM model;

        /// <summary>
        /// Raised with the chosen profile, and with the notification that asked for it, if any.
        /// </summary>
        public event Action<Profile, NotificationContract> ProfileSelected;

        private bool closingInfoScreen = false;

        public ProfilesVC(IViewLoader viewLoader, IDBUserService dbService) : base(viewLoader, dbService)
        {
        }

        /// <summary>
        /// When profileToShow is given, that profile is opened once the list has loaded.
        /// </summary>
        public virtual Task InitializeScreen(Guid? profileToShow = null, NotificationContract notificationToShow = null)
        {
            model = new ProfilesVM(dbService, Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread);
            model.MoreToolbarCommand = new Command(p => UserToolbarMoreSelected(this, EventArgs.Empty));
            model.CancelCommand = new Command(p => CloseInfoScreen());
            model.InfoScreen += ShowInfoScreen;
            model.CreatePofileSelected += CreateProfileSelected;
            model.ShowMessageDialog += (s, e) => viewLoader.ShowAlertDialog(e.Title, e.Message, e.OkBtnText);
            model.OnShowProfileLinkOptions = ShowProfileLinkOptions;
            model.ProfileSelected += (s, e) =>
            {
                if (!viewLoader.Navigating)
                    ProfileSelected?.Invoke(e.Profile, null);
            };

            if (profileToShow.HasValue)
            {
                EventHandler loaded = null;
                loaded = (s, e) =>
                {
                    model.ProfilesLoaded -= loaded;
                    var profile = model.Profiles.FirstOrDefault(p => p.ID.Ids.Contains(profileToShow.Value));
                    if (profile != null)
                        ProfileSelected?.Invoke(profile, notificationToShow);
                };
                model.ProfilesLoaded += loaded;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// The list is loaded and kept fresh only while it is shown.
        /// </summary>
        public void PageAppearing(object sender, EventArgs e)
        {
            dbService.DataHasChanged -= OnDataHasChanged;
            dbService.DataHasChanged += OnDataHasChanged;
            model.RefreshModel();
            model.Start();
        }

        public void PageDisappearing(object sender, EventArgs e)
        {
            dbService.DataHasChanged -= OnDataHasChanged;
            model.Stop();
        }

        protected void OnDataHasChanged(object sender, EventArgs e)
        {
            model.RefreshModel();
        }

        void ShowInfoScreen(object sender, EventArgs e)
        {
            if (viewLoader.Navigating)
                return;

            closingInfoScreen = false;
            var screen = viewLoader.EnvelopeViewInPage(viewLoader.CreateProfileListInfoView(), false);
            viewLoader.BindModel(screen, model);
            viewLoader.NavigateTo(screen);
        }

        void CloseInfoScreen()
        {
            if (closingInfoScreen)
                return;

            closingInfoScreen = true;
            viewLoader.DissmisCurrentPage();
        }

        void CreateProfileSelected(object sender, EventArgs e)
        {
            if (viewLoader.Navigating)
                return;

            new CreateProfileVC(viewLoader, dbService).InitializeScreen();
        }

        /// <summary>
        /// Offers to link an organisation's profile with one of the user's own; null means no
        /// pending link matches, and nothing opens.
        /// </summary>
        void ShowProfileLinkOptions(ProfileToLinkNotificationContract contract)
        {
            if (contract == null || viewLoader.Navigating)
                return;

            var wizard = new ProfileLinksWizardVM(dbService, contract);
            wizard.OnCloseWizard = () =>
            {
                viewLoader.DissmisCurrentPage();
                model.RefreshModel();
            };
            wizard.OnShowUserinfo = message => viewLoader.ShowAlertDialog(string.Empty, message, AppResourcesDisplay._OK);

            var page = viewLoader.CreateProfilesLinkPage();
            viewLoader.BindModel(page, wizard);
            viewLoader.NavigateTo(page);
        }
    }
}
