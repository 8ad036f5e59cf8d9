/*
 * Builds the list of display profiles for the manage-profiles page. It reads the stored logins
 * that carry a display profile id and loads each profile through its own single-profile service.
 * RefreshModel starts the load, and the UI-thread runner assigns the finished list to Profiles,
 * which raises its change. The row commands and the add command only raise events, the row ones
 * carrying that row's profile service, so removing, making default or adding a profile is left to
 * whoever subscribes.
 */
using DorveRex.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Dependentor = DorveRex.Core.Dependentor;

namespace Cyvimex
{
    /// <summary>
    /// Lists the display profiles signed in on this device (one per stored login). The first login
    /// is the default one; each row can be removed or made the default through the events.
    /// </summary>
    public class ManageDisplayProfilesVM : INotifyPropertyChanged
    {
        /// <summary>
        /// One display profile row of the list.
        /// </summary>
        public class DisplayProfileItem : INotifyPropertyChanged
        {
            /// <summary>
            /// Backing field for Photo, the only row property that raises PropertyChanged; the
            /// other properties are set once when LoadProfiles builds the row.
            /// </summary>
            object _Photo;

            public string Name { get; set; }
            public string OrganizationName { get; set; }
            public bool IsDefault { get; set; }
            /// <summary>
            /// The opposite of IsDefault, so the page can hide or disable the make-default action
            /// on the row that is already default.
            /// </summary>
            public bool CanBeSetAsDefault => !IsDefault;
            public string EmbeddedPhoto => "DorveRex.XForms.Images.Profile.png";
            public object Photo
            {
                get => _Photo;
                set { _Photo = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Photo))); }
            }
            public ICommand RemoveProfileCommand { get; set; }
            public ICommand SetDefaultProfileCommand { get; set; }

            public event PropertyChangedEventHandler PropertyChanged;
        }

        private IDBMultiProfileService dbService;
        private Action<Action> uiThreadRunner;
        private IList<DisplayProfileItem> _Profiles;

        public event EventHandler AddProfileCalled;
        public event EventHandler<IDBSingleProfileService> RemoveProfileCalled;
        public event EventHandler<IDBSingleProfileService> SetDefaultProfileCalled;

        /// <summary>
        /// The view loader is only captured by the back command, so it is not kept as a field.
        /// </summary>
        public ManageDisplayProfilesVM(IDBMultiProfileService dbService, Action<Action> uiThreadRunner, IViewLoader viewLoader)
        {
            this.dbService = dbService;
            this.uiThreadRunner = uiThreadRunner;

            AddProfileCommand = new Command(p => AddProfileCalled?.Invoke(this, EventArgs.Empty));
            BackCommand = new Command(p => viewLoader.DissmisCurrentPage());
        }

        public IList<DisplayProfileItem> Profiles
        {
            get { return _Profiles; }
            set { _Profiles = value; NotifyPropertyChanged(nameof(Profiles)); }
        }

        public ICommand AddProfileCommand { get; }
        public ICommand BackCommand { get; }

        public void RefreshModel()
        {
            // The continuation may run off the UI thread, so the result is only assigned through
            // uiThreadRunner. A faulted or cancelled load leaves Profiles unchanged and is logged;
            // a cancelled task has no exception, so its message ends after "error: ".
            LoadProfiles().ContinueWith(t =>
            {
                if (t.Status == TaskStatus.RanToCompletion)
                    uiThreadRunner(() => Profiles = t.Result);
                else
                    Dependentor.Log("ManageDisplayProfilesVM: loading profiles failed, error: " + t.Exception?.GetBaseException().Message, true);
            });
        }

        /// <summary>
        /// Profiles are fetched one after another in login order, so the rows keep the order of the
        /// stored logins.
        /// </summary>
        async Task<IList<DisplayProfileItem>> LoadProfiles()
        {
            var items = new List<DisplayProfileItem>();
            // Logins without a display profile id are dropped before indexing, so the index i
            // below counts only the logins that have a profile.
            var logins = Configuration.Current.GetUserLogins().Where(l => l.DisplayProfileId.HasValue).ToList();
            for (int i = 0; i < logins.Count; i++)
            {
                var profileId = logins[i].DisplayProfileId.Value;
                // Each login gets its own service, and the row commands capture this iteration's
                // service, so each event carries the service of its own row.
                var profileService = dbService.SelectProfile(profileId);
                var model = await profileService.GetProfileAsync(profileId);
                // A profile the service cannot find gets no row.
                if (model == null)
                    continue;
                // IsDefault goes by position in the filtered list. With logins [A, B] where A has
                // no display profile, B is at index 0 and is the default. If the model at index 0
                // is null, that login is skipped and no row is marked default.
                var item = new DisplayProfileItem
                {
                    Name = model.ShortName,
                    OrganizationName = model.OrganizationName ?? logins[i].OrganizationName,
                    IsDefault = i == 0,
                    RemoveProfileCommand = new Command(p => RemoveProfileCalled?.Invoke(this, profileService)),
                    SetDefaultProfileCommand = new Command(p => SetDefaultProfileCalled?.Invoke(this, profileService))
                };
                // The image data is not read here; the delegate handed to the image utility reads
                // it from the profile service when it is invoked.
                if (model.HasImage)
                    item.Photo = Dependentor.ImageUtility.GlobalInstance.ImageSourceFromStream(() => profileService.GetProfileImageDataAsync().Result);
                items.Add(item);
            }
            return items;
        }

        void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
