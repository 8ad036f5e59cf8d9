using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyvimex;
using DorveRex.Core.LocalModel;
using JaltaLin.Contracts;

namespace DorveRex.Core
{
    /// <summary>
    /// Quick journal note from the display profile's screen: a new entry for the profile, written
    /// as the given carer (or the signed-in user). From the note the user can go on to the full
    /// journal, which needs a login (GoToCommLogLoginScreen).
    /// </summary>
    public class ProfileCommunicationLogVC
    {
        readonly IViewLoader viewLoader;
        readonly IDBSingleProfileService dbService;
        readonly Action closeAction;
        object mainPage;
        SingleProfile profile;

        public event EventHandler<Profile> GoToCommLogLoginScreen;

        public ProfileCommunicationLogVC(IViewLoader viewLoader, IDBSingleProfileService dbService, Action closeAction)
        {
            this.viewLoader = viewLoader;
            this.dbService = dbService;
            this.closeAction = closeAction;
        }

        /// <summary>
        /// The page shows at once; the entry's model is bound once the organisation settings and
        /// quick texts are read.
        /// </summary>
        public object InitializeScreen(SingleProfile profile, Guid? carerId)
        {
            this.profile = profile;
            mainPage = viewLoader.CreateCommLogEntryPage();
            viewLoader.NavigateTo(mainPage);
            LoadModel(carerId ?? dbService.UserId).ContinueWith(t =>
            {
                if (t.Status != TaskStatus.RanToCompletion)
                    Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                        viewLoader.ShowAlertDialog(AppResourcesDisplay.ErrorReadingData, t.Exception?.GetBaseException().Message, AppResourcesDisplay._OK));
            });
            return mainPage;
        }

        async Task LoadModel(Guid carerId)
        {
            var organizationUser = dbService.OrganizationUser;
            var config = organizationUser ? await dbService.GetOrganizationConfig() : new OrganizationConfigModel { HasDefaultTags = true };
            var quickTexts = organizationUser ? (await dbService.GetCommunicationLogTexts()).Select(x => x.Text).ToList() : null;
            var currentUser = new ProfileCarerModel { CarerId = carerId, OrganizationUser = organizationUser };

            var model = new CommLogEditEntryVM(profile.Id, dbService, Configuration.Current.DesktopView ? 22 : 0, currentUser, quickTexts, config);
            model.Initialize(dbService.PermissionRepository.HasModifyPermission(profile.ID, ProfileAccessModules.Journal),
                dbService.PermissionRepository.HasModifyPermission(profile.ID, ProfileAccessModules.ExternalJournal));
            model.SaveCompleted += (s, e) => Close();
            model.CancelCommand = new Command(p => Close());
            model.BackToCommLogLogin += (s, e) => GoToCommLogLoginScreen?.Invoke(this, profile);
            Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() => viewLoader.BindModel(mainPage, model));
        }

        void Close()
        {
            Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
            {
                if (viewLoader.IsCurrentPage(mainPage))
                    closeAction?.Invoke();
                else
                    viewLoader.RemovePage(mainPage);
            });
        }

        /// <summary>
        /// Closes the note and any page opened from it.
        /// </summary>
        public void CloseCommunicationsLog()
        {
            Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() => viewLoader.PopToPage(mainPage, true));
        }
    }
}
