/*
 * Drives an editor for the group of profiles linked to one profile id. RefreshModel loads the
 * group through the database service, wraps each entry in a ProfileLinkVM marked selected, and
 * routes each entry's selection back into this view model. Toggling entries recalculates CanSave;
 * saving sends the selected ids to UpdateLinkedProfiles, or takes the delete path when only one
 * entry stays selected. Deleting first asks for confirmation through OnDeleteGroup and then calls
 * DeleteLinkedProfiles. Service calls finish in a background continuation and move back to the
 * main thread to hide the shared loading dialog, show a toast and, on success, raise
 * OnLinkGroupModified.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyvimex;
using JaltaLin.Contracts;
using System.ComponentModel;
using System.Windows.Input;
using Xamarin.Essentials;
using System.Net.Http;

namespace DorveRex.Core.ViewModels.ProfileLinks
{
    public class ProfileLinkGroupEditorVM : INotifyPropertyChanged, IModelRefresher
    {
        public EventHandler<EventArgs> OnClose;
        /// <summary>
        /// Invoked with true after a successful save or delete, so the owner can react.
        /// </summary>
        public Action<bool> OnLinkGroupModified;
        public Action<string> OnShowUserInfo;
        /// <summary>
        /// Receives the confirmation prompt and the action to run once the user agrees; nothing is
        /// deleted unless the handler invokes that action.
        /// </summary>
        public Action<string, Action> OnDeleteGroup;
        /// <summary>
        /// The profile whose group is edited; its own entry is kept disabled, so it cannot be
        /// deselected.
        /// </summary>
        readonly protected Guid profileId;
        readonly protected IDBUserService dbService;

        public ProfileLinkGroupEditorVM(IDBUserService dbService, Guid profileId)
        {
            this.profileId = profileId;
            this.dbService = dbService;
            // The commands capture the constructor's profileId, and CanSave and Loading gate them.
            // Their availability is re-evaluated through CanActionInvalid whenever Loading or the
            // selection changes.
            SaveCommand = new Command(p => UpdateGroup(profileId), p => CanSave);
            DeleteCommand = new Command(p => DeleteGroup(profileId), p => !Loading);
            CancelCommand = new Command(p => OnClose?.Invoke(this, EventArgs.Empty), p => true);
        }

        public IEnumerable<ProfileLinkVM> LinkedProfiles { get; set; }
        /// <summary>
        /// Saving needs at least one selected and at least one unselected entry, so something is
        /// actually removed. For example, 3 entries with 2 selected allows saving, but all 3
        /// selected does not. The == true turns a null list into false.
        /// </summary>
        public bool CanSave => !Loading && LinkedProfiles?.Any(pl => !pl.Selected) == true && LinkedProfiles?.Count(p => p.Selected) >= 1;

        bool _Loading;
        public bool Loading
        {
            get => _Loading;
            set
            {
                // Loading also decides CanSave and whether both commands can run, so all of them
                // are re-notified here.
                _Loading = value;
                NotifyPropertyChanged(nameof(Loading));
                NotifyPropertyChanged(nameof(CanSave));
                ((Command)DeleteCommand).CanActionInvalid();
                ((Command)SaveCommand).CanActionInvalid();
            }
        }

        public ICommand CancelCommand { get; set; }
        public ICommand SaveCommand { get; set; }
        public ICommand DeleteCommand { get; set; }

        protected void NotifyPropertyChanged(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Shows a message and returns false when there is no connection, so callers stop before
        /// calling the service.
        /// </summary>
        bool CheckIfConnected()
        {
            if (!Dependentor.NetworkControl.GlobalInstance.Connected())
            {
                OnShowUserInfo?.Invoke(AppResources.PleaseSwitchOnInternetConnection);
                return false;
            }
            return true;
        }

        void DeleteGroup(Guid profileId)
        {
            if (!CheckIfConnected())
                return;

            // The loading dialog, the deletion and the toasts run only inside the confirmation
            // callback.
            OnDeleteGroup?.Invoke(AppResources.AreYouSureWantDeleteLinkGroup, () =>
            {
                Dependentor.UserDialogs.GlobalInstance.ShowLoading(AppResourcesDisplay.Saving);

                dbService.DeleteLinkedProfiles(profileId).ContinueWith(task =>
                {
                    // The continuation runs off the UI thread, so work is marshalled back before
                    // touching dialogs or raising events.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        Dependentor.UserDialogs.GlobalInstance.HideLoading();
                        // A faulted or cancelled task falls through to the failure toast.
                        if (task.Status == TaskStatus.RanToCompletion)
                        {
                            Dependentor.UserDialogs.GlobalInstance.SystemToast(AppResources.Deleted, false, false);
                            OnLinkGroupModified?.Invoke(true);

                        }
                        else
                        {
                            Dependentor.UserDialogs.GlobalInstance.SystemToast(AppResources.Failed, true, false);
                        }
                    });
                });
            });
        }

        void UpdateGroup(Guid profileId)
        {
            // With one selected entry left, saving is handled as deleting the whole group, and
            // that path still asks for confirmation.
            if (LinkedProfiles.Count(p => p.Selected) == 1)
            {

                DeleteGroup(profileId);
                return;
            }

            if (!CheckIfConnected())
                return;

            Dependentor.UserDialogs.GlobalInstance.ShowLoading(AppResourcesDisplay.Saving);
            // Only the ids of selected entries are sent; for example, selecting A and C out of A,
            // B and C sends [A, C].
            dbService.UpdateLinkedProfiles(profileId, LinkedProfiles.Where(p => p.Selected).Select(p => p.Id).ToArray()).ContinueWith(task =>
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    Dependentor.UserDialogs.GlobalInstance.HideLoading();
                    if (task.Status == TaskStatus.RanToCompletion)
                    {
                        Dependentor.UserDialogs.GlobalInstance.SystemToast(AppResources.saved, false, false);
                        OnLinkGroupModified?.Invoke(true);
                    }
                    else
                    {
                        Dependentor.UserDialogs.GlobalInstance.SystemToast(AppResources.Failed, true, false);
                    }
                });
            });
        }

        void GetLinkGroup()
        {
            // Loading is set on the main thread because its setter raises binding notifications
            // and updates commands.
            MainThread.BeginInvokeOnMainThread(() => { Loading = true; });

            dbService.GetLinkedProfiles(profileId).ContinueWith(task =>
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    Loading = false;
                    if (task.Status == TaskStatus.RanToCompletion)
                    {


                        // Every entry starts selected. Only the edited profile's own entry is
                        // disabled, and the entries are ordered by OrganizationId.
                        LinkedProfiles = task.Result.Select(p => new ProfileLinkVM(p)
                        {
                            Enabled = p.Id != profileId,
                            Selected = true
                        }).OrderBy(p => p.OrganizationId).ToList();

                        foreach (var profileLink in LinkedProfiles)
                        {
                            // ModifyState runs before ProfileSelectedCommand is assigned, so the
                            // null-conditional in ModifyProfilesstate skips the command refresh on
                            // this first pass.
                            ModifyState(profileLink);
                            profileLink.OnProfileSelected = ProfileSelected;
                            // The command route passes this view model as the sender, so
                            // ProfileSelected flips Selected itself. The OnProfileSelected route
                            // passes the entry as the sender, and then Selected is left unchanged.
                            profileLink.ProfileSelectedCommand = new Command(p => ProfileSelected(this, (ProfileLinkVM)p), p => profileLink.Enabled && profileLink.Visible);
                            NotifyPropertyChanged(nameof(LinkedProfiles));
                        }

                    }
                    else
                    {

                        Dependentor.UserDialogs.GlobalInstance.SystemToast(AppResources.Failed, true, false);
                    }
                });
            });
        }

        void ProfileSelected(object sender, ProfileLinkVM profile)
        {
            // Ignored while loading, and also for the edited profile itself or a disabled entry.
            if (Loading)
                return;

            if (profile != null && profile.Id != profileId && profile.Enabled)
            {
                if (!(sender is ProfileLinkVM))
                {
                    profile.Selected = !profile.Selected;
                }
                // Passing null re-applies the state to every entry.
                ModifyState(null);
                NotifyPropertyChanged(nameof(CanSave));
                ((Command)SaveCommand).CanActionInvalid();
            }
        }
        void ModifyState(ProfileLinkVM profileLink)
        {
            if (profileLink == null)
            {
                foreach (ProfileLinkVM profile in LinkedProfiles)
                {
                    ModifyProfilesstate(profile);
                }
                return;
            }

            ModifyProfilesstate(profileLink);
        }

        public void RefreshModel()
        {
            GetLinkGroup();
        }

        void ModifyProfilesstate(ProfileLinkVM profile)
        {
            profile.Enabled = profile.Id != profileId;
            // Entries are shown only when the group has more than two members; for example, a
            // group of 2 hides them and a group of 3 shows them.
            profile.Visible = LinkedProfiles.Count() > 2;
            profile.NotifyPropertyChanged(nameof(profile.Enabled));
            profile.NotifyPropertyChanged(nameof(profile.Visible));
            ((Command)profile.ProfileSelectedCommand)?.CanActionInvalid();
        }
    }
}
