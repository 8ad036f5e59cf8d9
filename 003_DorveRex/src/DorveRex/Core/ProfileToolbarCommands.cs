using DorveRex.Core.DBWrappper;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Cyvimex;
using JaltaLin.Contracts;
using Cyvimex.Core;
using static DorveRex.Core.Dependentor;

namespace DorveRex.Core
{
    public class ProfileToolbarCommands<P, DB> : ToolbarCommands where P : Profile where DB : IDBUserService
    {
        protected DB dbService;

        /// <summary>
        /// The profile may be null, and then ProfileName is null too, which keeps the settings
        /// command inactive.
        /// </summary>
        public ProfileToolbarCommands(DB dbService, P profile)
        {
            this.dbService = dbService;

            Profile     = profile;
            ProfileName = profile?.Name;

            // Profile is set before Init, so its lookup is already queued before the commands
            // exist. The invalidation step uses "as … ?." so that any command that is still null
            // is skipped.
            Init();
        }
        
        /// <summary>
        /// Retrieves the <see cref="AdHocDBUserService"/> (if any)
        /// </summary>
        virtual public DB AdHocDBService { get; protected set; }


        private P _Profile = default;
        public P Profile
        {
            get => _Profile;
            set
            {
                // Setting null always restarts the lookup, even if the profile was already null,
                // so every flag is reset to false. A non-null value restarts it only when the
                // value differs from the current profile.
                if (value == null || _Profile != value)
                {
                    _Profile = value;
                    // The permission lookup runs in the background, so the Has…Permission flags
                    // and the commands' can-execute state keep their old values until the lookup
                    // posts its results back to the main thread.
                    _ = Task.Run(() => UpdateModifyPermissions((P)_Profile));
                }
            }
        }

        public string ProfileName { get; set; }
        public bool HasModifyCalendarPermission { get; private set; }
        protected bool HasModifyProfilesPermission { get; private set; }
        public bool HasModifyNotesPermission { get; private set; }
        public bool HasModifyGalleryPermission { get; private set; }
        public bool HasModifyCarersPermission { get; private set; }
        public bool HasCreateProfilePermission { get; private set; }
        public bool HasModifyCommLogPermission { get; private set; }

        public bool IsDisplayUser => dbService.UsingDeviceUser;
        /// <summary>
        /// Quick-add of carers is offered only for a selected profile that is not a group master.
        /// </summary>
        public bool QuickAddCarerVisible => Profile != null && !Profile.GroupMasterProfile;


        /// <summary>
        /// Occurs when the user wants to open details about an event
        /// </summary>
        public event EventHandler<SingleProfileEventArgs<EventVM>> ShowEventDetails;
        /// <summary>
        /// Occurs when the user wants to view a specific message
        /// </summary>
        public event EventHandler<SingleProfileEventArgs<MessageVM>> ShowMessagesDetails;
        /// <summary>
        /// Occurs when the user wants to open the settings of a profile
        /// </summary>
        public event EventHandler<SingleProfileEventArgs> ShowProfileSettingsScreen;
        /// <summary>
        /// Occurs when the user wants to add a new gallery photo
        /// </summary>
        public event EventHandler AddPhotoAction;
        /// <summary>
        /// Occurs when the user wants to add a new carer
        /// </summary>
        public event EventHandler AddCarerAction;
        /// <summary>
        /// Occurs when the user wants to add a new log
        /// </summary>
        public event EventHandler<SingleProfileEventArgs> AddCommLogAction;
        /// <summary>
        /// Occurs when the user wants to open the list of carers
        /// </summary>
        public event EventHandler ShowCarersScreen;
        /// <summary>
        /// Occurs when an external component wants to show a message
        /// </summary>
        public event EventHandler<ShowInfoDialogEventArgs> ShowMessageDialog;
        /// <summary>
        /// Occurs when the user wants to create a new profile
        /// </summary>
        public event EventHandler CreatePofileSelected;

        public event Action PermissionsUpdated;

        /// <summary>
        /// Holds the <see cref="ICommand"/> to add a new event
        /// </summary>
        public ICommand AddEventCommand { get; set; }
        /// <summary>
        /// Holds the <see cref="ICommand"/> to add a new call (a special voip-event)
        /// </summary>
        public ICommand AddCallEventCommand { get; set; }
        /// <summary>
        /// Holds the <see cref="ICommand"/> to add a new message
        /// </summary>
        public ICommand AddMsgCommand { get; set; }
        /// <summary>
        /// Holds the <see cref="ICommand"/> to add a new gallery photo
        /// </summary>
        public ICommand AddPhotoCommand { get; set; }
        /// <summary>
        /// Holds the <see cref="ICommand"/> to add a new carer
        /// </summary>
        public ICommand AddCarerCommand { get; set; }
        /// <summary>
        /// Holds the <see cref="ICommand"/> to add a new communication log
        /// </summary>
        public ICommand AddCommLogCommand { get; set; }
        /// <summary>
        /// Holds the <see cref="ICommand"/> to open a message
        /// </summary>
        public ICommand EditMessageCmnd { get; set; }
        /// <summary>
        /// Holds the <see cref="ICommand"/> to display the new profile screen
        /// </summary>
        public ICommand CreateProfileCommand { get; set; }
        /// <summary>
        /// Holds the <see cref="ICommand"/> to open the settings of the selected profile
        /// </summary>
        public ICommand ProfileSettingsCommand { get; set; }
        /// <summary>
        /// Holds the <see cref="ICommand"/> to open the profile screen of the selected profile
        /// </summary>
        public ICommand ProfileScreenCommand { get; set; }
        /// <summary>
        /// Holds the <see cref="ICommand"/> to open the modules-setting screen of the selected profile
        /// </summary>
        public ICommand ModulesScreenCommand { get; set; }
        /// <summary>
        /// Holds the <see cref="ICommand"/> to open the list of carers of the selected profile
        /// </summary>
        public ICommand CarersScreenCommand { get; set; }


        protected void Init()
        {
            // This stays disabled for group master profiles and without Profiles modify rights. It
            // also does nothing until a handler is attached and both Profile and ProfileName are
            // set.
            ProfileSettingsCommand = new Cyvimex.Command(
                (p) =>
                {
                    if (ShowProfileSettingsScreen != null && ProfileName != null
                     && Profile != null)
                    {
                        // RunOnSelectedProfile resolves which single profile to act on. The
                        // handler always receives that profile's DefaultSingleProfile, not Profile
                        // itself.
                        Dependentor.InteractiveProfileSelector.GlobalInstance.RunOnSelectedProfile(Profile, singleProfile =>
                        {
                            ShowProfileSettingsScreen(this, new SingleProfileEventArgs<string>
                            {
                                Profile   = singleProfile.DefaultSingleProfile,
                                Parameter = ProfileName
                            });
                        });
                    }
                },
                (p) => Profile != null && HasModifyProfilesPermission && !Profile.GroupMasterProfile);

            // This depends only on a profile being selected, not on any permission.
            CarersScreenCommand = new Cyvimex.Command(
                (p) => ShowCarersScreen?.Invoke(this, EventArgs.Empty),
                (p) => Profile != null);

            // This is the only command that does not require a selected profile.
            CreateProfileCommand = new Cyvimex.Command((p) => CreateProfile(), (p) => HasCreateProfilePermission);
            // Guid.Empty as the ID marks the event as new for the details screen.
            AddEventCommand      = new Cyvimex.Command((p) => 
            {
                if (ShowEventDetails != null && Profile != null)
                {
                    Dependentor.InteractiveProfileSelector.GlobalInstance.RunOnSelectedProfile(Profile, singleProfile =>
                    {
                        ShowEventDetails(this,
                           new SingleProfileEventArgs<EventVM>
                           {
                                Profile = singleProfile.DefaultSingleProfile,
                                Parameter = new EventVM() { ID = Guid.Empty },
                           });
                    });
                }
            }, 
            (p) => Profile != null && HasModifyCalendarPermission);

            // This uses the same screen and calendar permission as AddEventCommand. It differs
            // only in pre-setting EventType to Call.
            AddCallEventCommand = new Cyvimex.Command((p) =>
            {
                if (ShowEventDetails != null && Profile != null)
                {
                    Dependentor.InteractiveProfileSelector.GlobalInstance.RunOnSelectedProfile(Profile, singleProfile =>
                    {
                        ShowEventDetails(this,
                           new SingleProfileEventArgs<EventVM>
                           {
                               Profile = singleProfile.DefaultSingleProfile,
                               Parameter = new EventVM() { ID = Guid.Empty, EventType = EventTypes.Call }
                           });
                    });
                }
            }, (p) => Profile != null && HasModifyCalendarPermission);

            // Whether this is enabled comes from CanAddMessage, which derived classes can
            // override. The base version needs only Notes modify rights.
            AddMsgCommand = new Cyvimex.Command((p) =>
            {
                Dependentor.InteractiveProfileSelector.GlobalInstance.RunOnSelectedProfile(Profile, singleProfile => {
                    // Guid.Empty marks a new message. Its target is the resolved single profile.
                    EditMessage(new MessageVM() { ID = Guid.Empty, ForProfile = singleProfile.DefaultSingleProfile });
                });
            }, (p) => CanAddMessage());

            // The parameter must be a MessageVM. Any other type throws on the cast.
            EditMessageCmnd = new Cyvimex.Command((p) =>
            {
                var id = ((MessageVM)p).ID;
                EditMessage((MessageVM)p);
            });

            AddPhotoCommand = new Cyvimex.Command((p) =>
            {
                AddPhotoAction?.Invoke(this, EventArgs.Empty);
            }, (p) => Profile != null && HasModifyGalleryPermission);

            // This command passes the resolved profile in its event args, while the parameterless
            // AddCarerAction event receives EventArgs-typed data.
            AddCarerCommand = new Cyvimex.Command((p) =>
            {
                Dependentor.InteractiveProfileSelector.GlobalInstance.RunOnSelectedProfile(Profile, singleProfile => {
                    AddCarerAction?.Invoke(this, new SingleProfileEventArgs() { Profile = singleProfile.DefaultSingleProfile });
                });
            }, (p) => Profile != null && HasModifyCarersPermission);

            AddCommLogCommand = new Cyvimex.Command((p) =>
            {
                Dependentor.InteractiveProfileSelector.GlobalInstance.RunOnSelectedProfile(Profile, singleProfile => {
                    AddCommLogAction?.Invoke(this, new SingleProfileEventArgs() { Profile = singleProfile.DefaultSingleProfile});
                });
            },
            (p) => CanAddCommLog());
        }

        protected virtual bool CanAddMessage()
        {
            return HasModifyNotesPermission;
        }

        /// <summary>
        /// Every flag starts at false and stays false if the profile is null or the server reports
        /// a logout. The finally block still publishes these values, so the toolbar is disabled
        /// rather than left showing the previous profile's rights.
        /// </summary>
        protected async Task UpdateModifyPermissions(Profile profile)
        {
            var hasModifyCalendarPermission = false;
            var hasModifyProfilesPermission = false;
            var hasModifyNotesPermission    = false;
            var hasModifyGalleryPermission  = false;
            var hasModifyCarersPermission   = false;
            var hasModifyCommLogPermission  = false;
            var hasCreateProfilePermission  = false;
            try
            {
                if (profile != null)
                {
                    // A group master profile is checked under its own ID. Any other profile is
                    // checked under its default single profile's ID.
                    ProfileID profileId = profile.GroupMasterProfile ? profile.ID : profile.DefaultSingleProfile.ID;
                    hasModifyCalendarPermission = await dbService.PermissionRepository.HasModifyPermissionAsync(profileId, ProfileAccessModules.Calendar);
                    hasModifyProfilesPermission = await dbService.PermissionRepository.HasModifyPermissionAsync(profileId, ProfileAccessModules.Profiles);
                    hasModifyNotesPermission    = await dbService.PermissionRepository.HasModifyPermissionAsync(profileId, ProfileAccessModules.Notes);
                    hasModifyGalleryPermission  = await dbService.PermissionRepository.HasModifyPermissionAsync(profileId, ProfileAccessModules.Photos);
                    hasModifyCarersPermission   = await dbService.PermissionRepository.HasModifyPermissionAsync(profileId, ProfileAccessModules.FamilyCarers);
                    // Institution profiles with a communication log also need Journal modify
                    // rights. For other profiles, having a communication log is enough. This reads
                    // the profile parameter, not the Profile property.
                    hasModifyCommLogPermission  = profile.InstitutionProfile && profile.HasCommunicationLog
                        ? await dbService.PermissionRepository.HasModifyPermissionAsync(profileId, ProfileAccessModules.Journal)
                        : profile.HasCommunicationLog;
                }
                // Create-profile rights depend on the location, not the profile, so this check
                // also runs when the profile is null.
                hasCreateProfilePermission  = await dbService.PermissionRepository.HasPermissionAsync(LocationPermissions.CreateProfile);
            }
            catch (ServerLoggedOutException)
            {
            }
            finally
            {
                // The new values are applied together on the main thread, and only then are the
                // commands told to re-query can-execute. A UI reading a flag never sees a mix of
                // old and new rights.
                Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                {
                    if (!ReferenceEquals(profile, _Profile))
                        return;
                    this.HasModifyCalendarPermission = hasModifyCalendarPermission;
                    this.HasModifyProfilesPermission = hasModifyProfilesPermission;
                    this.HasModifyNotesPermission    = hasModifyNotesPermission;
                    this.HasModifyGalleryPermission  = hasModifyGalleryPermission;
                    this.HasModifyCarersPermission   = hasModifyCarersPermission;
                    this.HasCreateProfilePermission  = hasCreateProfilePermission;
                    this.HasModifyCommLogPermission  = hasModifyCommLogPermission;

                    (ProfileScreenCommand as Cyvimex.Command)?.CanActionInvalid();
                    (ProfileScreenCommand as Cyvimex.Command)?.CanActionInvalid();
                    (CarersScreenCommand as Cyvimex.Command)?.CanActionInvalid();
                    (ModulesScreenCommand as Cyvimex.Command)?.CanActionInvalid();
                    (ProfileSettingsCommand as Cyvimex.Command)?.CanActionInvalid();
                    (CreateProfileCommand as Cyvimex.Command)?.CanActionInvalid();
                    (AddMsgCommand as Cyvimex.Command)?.CanActionInvalid();
                    (AddEventCommand as Cyvimex.Command)?.CanActionInvalid();
                    (AddCallEventCommand as Cyvimex.Command)?.CanActionInvalid();
                    (AddPhotoCommand as Cyvimex.Command)?.CanActionInvalid();
                    (AddCarerCommand as Cyvimex.Command)?.CanActionInvalid();
                    (AddCommLogCommand as Cyvimex.Command)?.CanActionInvalid();

                    // This is raised only after every flag is set and every command has been
                    // invalidated, so handlers can read consistent state.
                    PermissionsUpdated?.Invoke();
                });
            }
        }

        /// <summary>
        /// A null profile always returns false. Outside institutions, only HasCommunicationLog
        /// matters, matching how the lookup fills HasModifyCommLogPermission.
        /// </summary>
        protected bool CanAddCommLog()
        {
            if (Profile == null)
                return false;
            else if (!Profile.InstitutionProfile)
                return Profile.HasCommunicationLog;
            else
                return Profile.HasCommunicationLog && HasModifyCommLogPermission;
        }

        protected virtual void CreateProfile()
        {
            CreatePofileSelected?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The event's own ForProfile is used, not the currently selected Profile.
        /// </summary>
        protected void EditEvent(EventVM eventModel)
        {
            ShowEventDetails?.Invoke(
                this,
                new SingleProfileEventArgs<EventVM>
                {
                    Profile   = eventModel.ForProfile,
                    Parameter = eventModel
                });
        }

        protected void EditMessage(MessageVM msg)
        {
            // Nothing is shown when no profile is selected, even though the message carries its
            // own ForProfile.
            if (ShowMessagesDetails != null && Profile != null)
            {
                ShowMessagesDetails(this,
                    new SingleProfileEventArgs<MessageVM>
                    {
                        Profile = msg.ForProfile,
                        Parameter = msg,
                    });
            }
        }

        protected void ShowPopupMessage(ShowInfoDialogEventArgs args)
        {
            ShowMessageDialog?.Invoke(this, args);
        }
    }
}
