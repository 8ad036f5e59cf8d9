/*
 * Builds the list of profiles that an item of one module can be shared with. GetProfilesCompleted
 * turns a finished profile load into SharedProfileVM entries. Each entry is made selectable by the
 * module permission check, and the owning profile and ExistingProfiles start selected; the method
 * then announces the derived properties. VisibleProfiles, IsEnabled, ToggleButtonVisible and
 * ToggleButtonText are recomputed from Profiles on every read, and ToggleAllSharesCommand switches
 * all selectable entries together.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DorveRex.Core.LocalModel;
using JaltaLin.Contracts;
using static DorveRex.Core.Dependentor;

namespace DorveRex.Core
{
    /// <summary>
    /// The profiles an event or message can be shared with. A profile the user may not change in
    /// the module stays as it is (not selectable); ExistingProfiles are the ones already linked.
    /// An entry with an empty id stands for linked profiles the user cannot see.
    /// </summary>
    public class ProfileSharedListVM : INotifyPropertyChanged
    {
        public class SharedProfileVM : INotifyPropertyChanged
        {
            public Guid ProfID { get; set; }
            public string ProfDisplayName { get; set; }
            public bool ProfSelectable { get; set; }
            /// <summary>
            /// Set to false only for the Guid.Empty placeholder built in GetProfilesCompleted.
            /// </summary>
            public bool ProfSelectionVisible { get; set; } = true;
            public object Photo { get; set; }
            public string EmbeddedPhoto { get; set; }

            bool _ProfSelected;
            public bool ProfSelected
            {
                get { return _ProfSelected; }
                set
                {
                    if (_ProfSelected != value)
                    {
                        _ProfSelected = value;
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ProfSelected)));
                    }
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;
        }

        private readonly Guid? profileId;
        private readonly ProfileAccessModules module;
        private readonly IDBUserService dbService;

        public ProfileSharedListVM(Guid? profileId, ProfileAccessModules module, IDBUserService dbService)
        {
            this.profileId = profileId;
            this.module = module;
            this.dbService = dbService;

            // Selects all selectable profiles, or clears them when all are selected already.
            ToggleAllSharesCommand = new Cyvimex.Command(p =>
            {
                // AllSelected is true for an empty selectable set, but in that case IsEnabled is
                // false and the command is disabled.
                var select = !AllSelected;
                // Entries that are not selectable keep their state, so preselected profiles the
                // user cannot change stay shared.
                foreach (var prof in VisibleProfiles.Where(v => v.ProfSelectable))
                    prof.ProfSelected = select;
                NotifyPropertyChanged(nameof(ToggleButtonText));
            }, p => IsEnabled);
        }

        public ICommand DoneCommand { get; set; }
        public ICommand ToggleAllSharesCommand { get; }

        public IList<SharedProfileVM> Profiles { get; private set; }

        /// <summary>
        /// Hides the Guid.Empty placeholder and gives an empty list before the first load; every
        /// read builds a new list.
        /// </summary>
        public IList<SharedProfileVM> VisibleProfiles => Profiles?.Where(p => p.ProfID != Guid.Empty).ToList() ?? new List<SharedProfileVM>();

        public List<Guid> ExistingProfiles { get; set; }

        bool _EventHasTasks;
        public bool EventHasTasks
        {
            get { return _EventHasTasks; }
            set
            {
                // Raises PropertyChanged even when the value has not changed.
                _EventHasTasks = value;
                NotifyPropertyChanged(nameof(EventHasTasks));
            }
        }

        public string EventHasTasksText => AppResources.EventHasTasksSharedInfo;

        public string SharingText => AppResources.SharingIfTheLoggedInUserCreating;

        public bool IsEnabled => VisibleProfiles.Any(p => p.ProfSelectable);

        /// <summary>
        /// The select-all button shows only when there are at least two selectable profiles.
        /// </summary>
        public bool ToggleButtonVisible => VisibleProfiles.Count(p => p.ProfSelectable) > 1;

        bool AllSelected => VisibleProfiles.Where(p => p.ProfSelectable).All(p => p.ProfSelected);

        public string ToggleButtonText => AllSelected ? AppResources.DeselectAll : AppResources.SelectAll;

        /// <summary>
        /// Builds the list from the loaded profiles. The owning profile and the already linked
        /// ones start selected. Returns false when the load failed.
        /// </summary>
        public bool GetProfilesCompleted(Task<IEnumerable<ProfileModel>> task)
        {
            // A failed, cancelled or null result leaves Profiles untouched and returns false.
            if (task.Status != TaskStatus.RanToCompletion || task.Result == null)
                return false;

            var existing = ExistingProfiles ?? new List<Guid>();
            // Entries are sorted by ShortName. A profile starts selected when it is the owning
            // profile or its id is in ExistingProfiles, whether or not it is selectable.
            var list = task.Result.Select(p => new SharedProfileVM
            {
                ProfID = p.Id,
                ProfDisplayName = p.ShortName,
                ProfSelectable = dbService.PermissionRepository.HasModifyPermission(p.Id, module),
                ProfSelected = p.Id == profileId || existing.Contains(p.Id),
                Photo = p.HasImage ? ImageUtility.GlobalInstance.ImageSourceFromStream(() => dbService.SelectProfile(p.Id).GetProfileImageDataAsync().Result) : null,
                EmbeddedPhoto = p.HasImage ? null : "DorveRex.XForms.Images.User.png"
            }).OrderBy(p => p.ProfDisplayName).ToList();

            // Linked ids that are missing from the loaded profiles collapse into one hidden,
            // selected placeholder; it is added after sorting, so it is always last.
            if (existing.Any(id => !list.Any(p => p.ProfID == id)))
                list.Add(new SharedProfileVM { ProfID = Guid.Empty, ProfSelected = true, ProfSelectionVisible = false });

            Profiles = list;
            NotifyPropertyChanged(nameof(Profiles));
            NotifyPropertyChanged(nameof(VisibleProfiles));
            NotifyPropertyChanged(nameof(IsEnabled));
            NotifyPropertyChanged(nameof(ToggleButtonVisible));
            NotifyPropertyChanged(nameof(ToggleButtonText));
            (ToggleAllSharesCommand as Cyvimex.Command)?.CanActionInvalid();
            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
