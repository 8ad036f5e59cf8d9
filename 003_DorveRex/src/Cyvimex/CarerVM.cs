/*
 * View model for one carer or guest on a display profile, used both to add a new one and to edit
 * an existing one. The edit constructor chains into the add/guest constructor. That constructor
 * creates a blank model, builds the commands and loads the profile. The edit constructor then
 * loads the carer and swaps it in on the main thread. Nearly every property reads or writes the
 * single profileCarer model and re-queries the commands that depend on it. Add and Save both end
 * in srvc_SaveCompleted. Delete confirms with the user, deletes, and raises ProfileRemoved or
 * UserDeleted. After each async load, UpdateAllUI re-raises every bound property.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using DorveRex.Core;
using static DorveRex.Core.Dependentor;
using DorveRex.Core.LocalModel;
using Xamarin.Essentials;

namespace Cyvimex
{
 /// <summary>
 /// Save, CanSave, Status and PageBusy are overrides. SaveCommand, dbService, OnSave,
 /// ShowInfoDialog, Modified and NotifyPropertyChanged are used here but not declared in this
 /// class.
 /// </summary>
 public class CarerVM : DorveRex.Core.EditViewModel<IDBSingleProfileService>
 {
     #region Command declaration

     /// <summary>
     /// Bound by the view for the primary action. The edit constructor replaces it with
     /// SaveCommand, so the same binding saves an existing carer instead of inserting one.
     /// </summary>
     public ICommand AddCommand { get; set; }
     public ICommand InviteGuestCommand { get; set; }
     public ICommand TestSmsCommand { get; set; }
     public ICommand DeleteCommand { get; set; }
     public ICommand ResendInviteCommand { get; set; }
     #endregion  

     #region Constructor

     /// <summary>
     /// To edit existing carer
     /// </summary>
     public CarerVM(IDBSingleProfileService dbService, Guid carerId)
         : this(dbService, false)
     {
        
         // Written directly on the placeholder model made by the chained constructor, not through
         // the Email property, so _Email stays unset until the load completes.
         profileCarer.Email = "-";

         PageBusy = true;
         EmbeddedPhoto = @"DorveRex.XForms.Images.User.png";
         // The chained constructor has already assigned AddCommand, and PageBusy was set above.
         // Reassigning here only redirects the binding to the base save path.
         AddCommand = SaveCommand;
         // The continuation runs off the UI thread and does nothing unless the load ran to
         // completion. On a fault or a cancel, the placeholder model stays in place.
         dbService.GetCarerAsync(carerId).ContinueWith(t =>
         {
             if (t.Status == TaskStatus.RanToCompletion)
             {
                 // The model is replaced and bound properties change, so the work is marshalled to
                 // the main thread.
                 MainThread.BeginInvokeOnMainThread(() =>
                 {
                     //Make sure UI is updated when data is completley loaded
                     profileCarer = t.Result;

                     WriteAccess = profileCarer.WriteAccess;
                     // Email is kept in its own field, mirrored from the model here; later edits
                     // to Email are written back to profileCarer.
                     Email = profileCarer.Email;
                  
                     // The image is fetched only when the model says one exists; otherwise the
                     // embedded default set above stays shown.
                     if (t.Result.HasImage)
                     {
                         GetCarerImage();
                     }

                     // A blank country code becomes "+" so the entry has a prefix. SaveConfirmed
                     // turns a lone "+" back into null before updating. TestSmsEnabled needs
                     // length above 1, so "+" alone keeps test SMS off.
                     if (string.IsNullOrWhiteSpace(t.Result.PhoneNumberCountryCode))
                         profileCarer.PhoneNumberCountryCode = "+";

                     // Snapshot of the loaded access level. Save compares it with the current
                     // WriteAccess to detect a carer removing their own full access.
                     hadWriteAccess = profileCarer.WriteAccess;

                  

                     // PageBusy is cleared before UpdateAllUI so CanEdit, which is false while
                     // busy, is already true when the commands are re-queried.
                     PageBusy = false;
                     UpdateAllUI();
                 });
             }
         });
         Modified = false;
     }

     /// <summary>
     /// Set by Add or SaveConfirmed, shown as a toast by srvc_SaveCompleted on success, then
     /// cleared. On failure it is left as is.
     /// </summary>
     string addUserSuccessMessage;
     /// <summary>
     /// Only set from the loaded carer; for a new carer it stays false, so Save never runs the
     /// last-carer check.
     /// </summary>
     bool hadWriteAccess;

     /// <summary>
     /// Constructor used both when adding new carer and guest, as well as when editing of carer is ongoing
     /// </summary>
      public CarerVM(IDBSingleProfileService dbService, bool guest)
         : base(dbService)
     {
         // The field has no initializer, so on both paths a fresh model is created here with the
         // service's profile id and the guest flag.
         if (profileCarer == null)
             profileCarer = new ProfileCarerModel() { ProfileId = dbService.ProfileId, Guest = guest };

         // Must be assigned before PageBusy is first set below, because the PageBusy setter calls
         // CanActionInvalid on AddCommand without a null check.
         AddCommand = new Command(p => Add(), p => CanSave());

         // Only raises InviteGuestClicked with the model; the subscriber performs the invitation.
         // It is enabled only for a saved carer whose model allows guest invites.
         InviteGuestCommand = new Command(p =>
         {
             InviteGuestClicked?.Invoke(this, profileCarer);
         }, p => ExistingUser && profileCarer.CanGuestBeInvited);

         TestSmsCommand = new Command(p => TestPhoneNumber(), p => TestSmsEnabled);

         ResendInviteCommand = new Command(p => ResendInvite(), p => CanResendInvite);

         // DeleteUser returns false when the user declines, when the self-removing carer is the
         // last one, and the task faults if the delete call throws. All of these show the Failed
         // toast; only a confirmed, completed delete shows UserRemoved.
         DeleteCommand = new Command(p =>
             DeleteUser().ContinueWith(t =>
             {
                 if (t.Status == TaskStatus.RanToCompletion && t.Result)
                 {
                     UserDialogs.GlobalInstance.SystemToast(DorveRex.Core.AppResources.UserRemoved, true, true);
                 }
                 else
                     UserDialogs.GlobalInstance.SystemToast(DorveRex.Core.AppResources.Failed, true, true);
             }), p => CanDelete());

        //Get profile info (for whether video features is enabled)
         PageBusy = true;
         // Loaded on both paths to get video, SMS quota and home/institution info. profile is set
         // only on success. If it stays null, HasVideoFeature, HomeProfile and
         // SMSNotificationsEnabled are false and CurrentProfileName is empty. PageBusy is cleared
         // either way.
         dbService.GetProfileAsync(dbService.ProfileId).ContinueWith(t =>
         {
             MainThread.BeginInvokeOnMainThread(() =>
             {
                 if (t.Status == TaskStatus.RanToCompletion)
                     profile = t.Result;
                 PageBusy = false;
                 UpdateAllUI();
            });
         });

         Modified = false;
     }

     /// <summary>
     /// Used by both AddCommand and SaveCommand. ProfileName and PageBusy setters re-query those
     /// commands because this reads both (PageBusy through CanEdit).
     /// </summary>
     protected override bool CanSave()
     {
         return !string.IsNullOrWhiteSpace(ProfileName) && CanEdit;
     }

     #endregion

     #region Properties

     //Profile carer access rights might be different for different users. Examples:
     //Only carers with write access shall be allowed to edit profile carer settings (CanEdit should be false for those without)
     //Only organization administrators shall be able to add or edit (CanEdit should be false for non-administrators))
     //Externally invited carers can only edit certain fields (name for example not)
     public bool CanEdit
     {
         get
         {
             // Always false while busy. Otherwise any one editable area (name, private settings or
             // access level) makes the page editable.
             return !PageBusy && ((CanEditName || profileCarer.PrivateSettingsEditable || profileCarer.AccessLevelEditable));
         }
     }

     //Name setting is limited for externally invited carers (only invitation system should be able to change)
     public bool CanEditName
     {
         get
         {
             // A carer not yet saved can always set a name; after saving, the model's NameEditable
             // flag decides.
             return !ExistingUser || profileCarer.NameEditable;
         }
     }

     //An externally shared profilecarer with read access should not be able to see access level or be able to change it. 
     //Another carer may have full access and should be able to change but not a carer with read access only
     public bool AccessLevelVisible
     {
         get
         {
             return profileCarer.AccessLevelVisible;
         }
     }

     //Only the profilecarer itself is allowed to change this setting (and it should only be enabled if it has already been done on profile level)
     //But even if read access that carer should not be able to change access level for another carer
     public bool AccessLevelEditable
     {
         get
         {
             return profileCarer.AccessLevelEditable;
         }
     }

     //Externally invited carers should only be able to edit this but not to be showed what is was (privacy)
     public bool PrivateSettingsEditable
     {
         get
         {
             return profileCarer.PrivateSettingsEditable;
         }
     }

     public bool IsNotOrganizationCarer
     {
         get
         {
             return !profileCarer.OrganizationUser;
         }
     }

     public bool TestSmsEnabled
     {
         get
         {
             // Reads PhoneCountryCode.Length directly, so the country code must be non-null.
             // Example: "+" gives length 1, so it is false; "+12" with a non-blank number gives
             // true, if private settings are editable.
             return CanEditPhoneNumber && PhoneCountryCode.Length > 1 && !string.IsNullOrWhiteSpace(PhoneNumber);
         }
     }

     public bool CanEditPhoneNumber => profileCarer.PrivateSettingsEditable;

     public bool CanEditNotifications => profileCarer.PrivateSettingsEditable;

     /// <summary>
     /// Depends on Name, which is why the Name setter also notifies CanResendInvite.
     /// </summary>
     public bool CanResendInvite => !string.IsNullOrWhiteSpace(Name) && profileCarer.CanBeReinvited;

     public string AllowVideoCallsText => profileCarer.OrganizationUser ? AppResources.AllowVideoCalls_OrgUser : AppResources.AllowVideoCalls_ExternalUser;

     public bool HasVideoFeature
     {
         get
         {
             return profile != null && profile.VideoEnabled();
         }
     }

     public bool HomeProfile => profile != null && !profile.InstitutionProfile;

     public bool EmailNotificationsEnabled => !string.IsNullOrWhiteSpace(Email) && CanEditNotifications;

     /// <summary>
     /// SMS options need a phone number, editable notifications, and a loaded profile with either a
     /// positive monthly SMS base limit or unlimited SMS.
     /// </summary>
     public bool SMSNotificationsEnabled => !string.IsNullOrWhiteSpace(PhoneNumber) && CanEditNotifications
         && profile != null && (profile.SMSMonthlyBaseLimit > 0 || profile.SMSUnlimited);

     public bool NotAllowVideo => !profileCarer.AllowVideo;

     public string CurrentProfileName => profile == null ? String.Empty : profile.ShortName;

     /// <summary>
     /// Guid.Empty marks a carer not yet stored; Add assigns a new Guid just before inserting.
     /// NewUser below is the exact negation.
     /// </summary>
     public bool ExistingUser => profileCarer.CarerId != Guid.Empty;

     public bool NewUser => profileCarer.CarerId == Guid.Empty;

     public bool UserNameValidated => !string.IsNullOrWhiteSpace(ProfileName);

     /// <summary>
     /// Guests get a title by saved state: details when existing, add when new. Non-guests always
     /// get the user details title.
     /// </summary>
     public string PageTitle => profileCarer.Guest ? (ExistingUser ? AppResources.GuestDetails : AppResources.AddGuest) : AppResources.UserDetails;

     /// <summary>
     /// For an unsaved carer it shows the guestbook text. For a saved one it shows the access text
     /// only when CanInviteGuest is true, otherwise it is empty. Both texts embed the profile short
     /// name.
     /// </summary>
     public string HelperText => !ExistingUser ? String.Format(AppResources.shouldBeAbleSignGuestbook, CurrentProfileName)
         : CanInviteGuest ? String.Format(AppResources.ChangeGuestAccess, CurrentProfileName) : string.Empty;

     /// <summary>
     /// On a display-only configuration, guests can be invited only for home (non-institution)
     /// profiles. In every case the carer must be saved and allowed to be invited.
     /// </summary>
     public bool CanInviteGuest => (!Configuration.Current.DisplayOnly || HomeProfile) 
              && profileCarer.CanGuestBeInvited && ExistingUser;

     #endregion








     #region Commands

     /// <summary>
     /// The id is created on the client before the insert. The display Name is copied from
     /// ProfileName, so after adding, both hold the same text.
     /// </summary>
     private void Add()
     {
         PageBusy = true;

         UserDialogs.GlobalInstance.ShowLoading(AppResources.Adding);
         profileCarer.CarerId = Guid.NewGuid();

         profileCarer.Name = profileCarer.ProfileName;
         addUserSuccessMessage = profileCarer.Name + " " + AppResources.saved;

         dbService.InsertCarerAsync(profileCarer).ContinueWith(srvc_SaveCompleted);
     }

     /// <summary>
     /// Only a carer editing their own entry who had write access and is turning it off triggers
     /// the last-carer check; every other save goes straight to SaveConfirmed.
     /// </summary>
     protected override void Save()
     {
         if (hadWriteAccess && !WriteAccess && profileCarer.CarerId == dbService.UserId)
         {
             dbService.IsLastCarer().ContinueWith(task =>
             {
                 // A failed or cancelled check counts as "last", so the save is blocked unless the
                 // service confirms other full-access carers exist.
                 var last = task.Status != TaskStatus.RanToCompletion || task.Result;
                 if (last)
                 {
                     UserDialogs.GlobalInstance.AlertAsync(AppResources.YouAreTheLastCarerWithFullAccessToTheDisplayProfileYouCannotRemoveYourAccessRights, null, null);
                 }
                 else
                     MainThread.BeginInvokeOnMainThread(SaveConfirmed);
             });
         }
         else
             SaveConfirmed();
     }

     /// <summary>
     /// Only a half-filled phone entry blocks the save. Example: code "+1" with number "12" fails
     /// the length-4 rule, so the user is asked for a valid number. Code "+" with an empty number
     /// fails both checks and saves without a phone.
     /// </summary>
     private void SaveConfirmed()
     {
         string infoMessage = null;
         if (IsPhoneCountryCodeValid() && !IsPhoneNumberValid())
             infoMessage = AppResources.InsertValidPhoneNumber;
         else if (IsPhoneNumberValid() && !IsPhoneCountryCodeValid())
             infoMessage = AppResources.InsertValidPhoneCountryCode;

         if (infoMessage != null)
         {
             ShowInfoDialog?.Invoke(this, new ShowInfoDialogEventArgs()
             {
                 Title = AppResources.UserSettings,
                 OkBtnText = AppResourcesDisplay._OK,
                 Message = infoMessage
             }); 
         }
         else
         {
             PageBusy = true;
             UserDialogs.GlobalInstance.ShowLoading();
             //Save empty string as null (until empty string is allowed by Cyvimex web api)
             if (PhoneCountryCode.Length == 1  && PhoneCountryCode.Contains( "+"))
                 profileCarer.PhoneNumberCountryCode = null;

             // Carers are named by Name and guests by ProfileName in the success toast.
             addUserSuccessMessage = AppResources.UserDataChanged + " " + (!profileCarer.Guest ? profileCarer.Name : profileCarer.ProfileName);

             dbService.UpdateCarerAsync(profileCarer).ContinueWith(srvc_SaveCompleted);
         }
     }

     /// <summary>
     /// Needs at least four characters and at least one digit anywhere. Example: "12ab" passes,
     /// "123" fails on length.
     /// </summary>
     bool IsPhoneNumberValid()
     {
         return !String.IsNullOrEmpty(PhoneNumber) && PhoneNumber.Length >= 4 && Regex.IsMatch(PhoneNumber, @"\d");
     }

     /// <summary>
     /// Needs more than one character and a digit anywhere, so "+" fails and "+4" passes.
     /// </summary>
     bool IsPhoneCountryCodeValid()
     {
         return !String.IsNullOrEmpty(PhoneCountryCode) &&  PhoneCountryCode.Length > 1 && Regex.IsMatch(PhoneCountryCode, @"\d");
     }

     /// <summary>
     /// Shared completion for InsertCarerAsync and UpdateCarerAsync. It always hides the loader and
     /// clears PageBusy on the main thread. On failure, Status shows the exception message and
     /// OnSave is not called.
     /// </summary>
     private void srvc_SaveCompleted(Task task)
     {
         MainThread.BeginInvokeOnMainThread(() =>
         {
             UserDialogs.GlobalInstance.HideLoading();
             PageBusy = false;
             // A cancelled task has no exception, so Status becomes null in that case.
             if (task.Status != TaskStatus.RanToCompletion)
                 Status = task.Exception?.Message;
             else
             {
                 Status = string.Empty;
                 if (!string.IsNullOrWhiteSpace(addUserSuccessMessage))
                     UserDialogs.GlobalInstance.SuccessToast(addUserSuccessMessage);
                 addUserSuccessMessage = string.Empty;
                 OnSave();
             }
         });
     }

     #endregion

     #region Properties

     public string Name
     {
         get
         {
             return profileCarer.Name;
         }
         set
         {
             // Setting the same value is ignored. A change clears Status and re-queries
             // SaveCommand, though Add's enablement reads ProfileName, not Name.
             if (profileCarer.Name != value)
             {
                 profileCarer.Name = value;

                 Status = string.Empty;
                 NotifyPropertyChanged("Name");
                 NotifyPropertyChanged("CanResendInvite");
                 (SaveCommand as Command)?.CanActionInvalid();
             }
         }
     }

     public bool WriteAccess
     {
         get
         {
             return profileCarer.WriteAccess;
         }
         set
         {
             // No command is re-queried here; Save reads this value when it decides on the
             // last-carer check.
             if (profileCarer.WriteAccess != value)
             {
                 profileCarer.WriteAccess = value;
                 Status = string.Empty;
                 NotifyPropertyChanged(nameof(WriteAccess));
             }
         }
     }

     public string ProfileName
     {
         get
         {
             return profileCarer.ProfileName;
         }
         set
         {
             // CanSave reads ProfileName, so both Add and Save are re-queried. UserNameValidated
             // is notified because it is derived from this value.
             if (profileCarer.ProfileName != value)
             {
                 profileCarer.ProfileName = value;

                 Status = string.Empty;
                 NotifyPropertyChanged("ProfileName");
                 NotifyPropertyChanged("UserNameValidated");
                 (AddCommand as Command)?.CanActionInvalid();
                 (SaveCommand as Command)?.CanActionInvalid();
             }
         }
     }

     string _Email;
     /// <summary>
     /// Kept in _Email and also written to the model, so the model sent by save or invite carries
     /// the edited address.
     /// </summary>
     public string Email
     {
         get
         {
             return _Email;
         }
         set
         {
             if (_Email != value)
             {
                 _Email = value;
                 profileCarer.Email = value;

                 Status = string.Empty;
                 NotifyPropertyChanged("Email");
                 NotifyPropertyChanged("EmailNotificationsEnabled");
                 (SaveCommand as Command)?.CanActionInvalid();
             }
         }
     }

     public string PhoneNumber
     {
         get
         {
             return profileCarer.PhoneNumber;
         }
         set
         {
             // A change re-queries TestSmsCommand and notifies the two derived flags that read the
             // number.
             if (profileCarer.PhoneNumber != value)
             {
                 profileCarer.PhoneNumber = value;

                 Status = string.Empty;
                 (TestSmsCommand as Command)?.CanActionInvalid();
                 NotifyPropertyChanged("PhoneNumber");
                 NotifyPropertyChanged("TestSmsEnabled");
                 NotifyPropertyChanged("SMSNotificationsEnabled");
             }
         }
     }

     public string PhoneCountryCode
     {
         get
         {
             return profileCarer.PhoneNumberCountryCode;
         }
         set
         {
             // Unlike PhoneNumber, this also re-queries SaveCommand. SMSNotificationsEnabled is
             // not notified because it does not read the code.
             if (profileCarer.PhoneNumberCountryCode != value)
             {
                 profileCarer.PhoneNumberCountryCode = value;

                 Status = string.Empty;
                 (TestSmsCommand as Command)?.CanActionInvalid();
                 NotifyPropertyChanged("PhoneCountryCode");
                 NotifyPropertyChanged("TestSmsEnabled");
                 (SaveCommand as Command)?.CanActionInvalid();
             }
         }
     }

     public bool AllowVideo
     {
         set
         {
             // NotAllowVideo is the negation, so both are notified together.
             if (profileCarer.AllowVideo != value)
             {
                 profileCarer.AllowVideo = value;

                 NotifyPropertyChanged("AllowVideo");
                 NotifyPropertyChanged("NotAllowVideo");
             }
         }
         get
         {
             return profileCarer.AllowVideo;
         }
     }

     /// <summary>
     /// This and the other notification flags below pass straight through to the model without
     /// change notification. UpdateAllUI raises them after the carer loads.
     /// </summary>
     public bool AssistanceNeededNotifyEmail
     {
         set
         {
             profileCarer.AssistanceNeededNotifyEmail = value;
         }
         get
         {
             return profileCarer.AssistanceNeededNotifyEmail;
         }
     }

     public bool AssistanceNeededNotifySMS
     {
         set
         {
             profileCarer.AssistanceNeededNotifySMS = value;
         }
         get
         {
             return profileCarer.AssistanceNeededNotifySMS;
         }
     }

     public bool DisconnectedNotifyEmail
     {
         set
         {
             profileCarer.DisconnectedNotifyEmail = value;
         }
         get
         {
             return profileCarer.DisconnectedNotifyEmail;
         }
     }

     public bool DisconnectedNotifySMS
     {
         set
         {
             profileCarer.DisconnectedNotifySMS = value;
         }
         get
         {
             return profileCarer.DisconnectedNotifySMS;
         }
     }

     public bool EventMissedNotifyEmail
     {
         set
         {
             profileCarer.EventMissedNotifyEmail = value;
         }
         get
         {
             return profileCarer.EventMissedNotifyEmail;
         }
     }

     public bool EventMissedNotifySMS
     {
         set
         {
             profileCarer.EventMissedNotifySMS = value;
         }
         get
         {
             return profileCarer.EventMissedNotifySMS;
         }
     }

     public bool VisitNotifyEmail
     {
         set
         {
             profileCarer.VisitNotifyEmail = value;
         }
         get
         {
             return profileCarer.VisitNotifyEmail;
         }
     }

     public bool VisitNotifySMS
     {
         set
         {
             profileCarer.VisitNotifySMS = value;
         }
         get
         {
             return profileCarer.VisitNotifySMS;
         }
     }

     public bool JournalNotifyEmail
     {
         set
         {
             profileCarer.JournalNotifyEmail = value;
         }
         get
         {
             return profileCarer.JournalNotifyEmail;
         }
     }

     public bool JournalNotifySMS
     {
         set
         {
             profileCarer.JournalNotifySMS = value;
         }
         get
         {
             return profileCarer.JournalNotifySMS;
         }
     }

     public bool VisitNotifyPush
     {
         set
         {
             profileCarer.VisitNotifyPush = value;
         }
         get
         {
             return profileCarer.VisitNotifyPush;
         }
     }

     public bool JournalNotifyPush
     {
         set
         {
             profileCarer.JournalNotifyPush = value;
         }
         get
         {
             return profileCarer.JournalNotifyPush;
         }
     }

     public bool DisconnectedNotifyPush
     {
         set
         {
             profileCarer.DisconnectedNotifyPush = value;
         }
         get
         {
             return profileCarer.DisconnectedNotifyPush;
         }
     }

     public bool EventMissedNotifyPush
     {
         set
         {
             profileCarer.EventMissedNotifyPush = value;
         }
         get
         {
             return profileCarer.EventMissedNotifyPush;
         }
     }

     public bool AssistanceNeededNotifyPush
     {
         set
         {
             profileCarer.AssistanceNeededNotifyPush = value;
         }
         get
         {
             return profileCarer.AssistanceNeededNotifyPush;
         }
     }

     /// <summary>
     /// Every set re-queries AddCommand, even when the value is unchanged.
     /// </summary>
     public override string Status
     {
         get
         {
             return base.Status;
         }
         set
         {
             base.Status = value;
             (AddCommand as Command)?.CanActionInvalid();
         }
     }

     /// <summary>
     /// Only a real change re-queries AddCommand, because its CanSave reads CanEdit, which is false
     /// while busy. There is no null check, so AddCommand must already exist.
     /// </summary>
     public override bool PageBusy
     {
         get
         {
             return base.PageBusy;
         }
         set
         {
             if (base.PageBusy != value)
             {
                 base.PageBusy = value;
                 (AddCommand as Command).CanActionInvalid();
             }
         }
     }

     /// <summary>
     /// Called after each async load, once the whole model or profile has changed. It re-raises
     /// every bound property and re-queries all commands except TestSmsCommand.
     /// </summary>
     private void UpdateAllUI()
     {
         NotifyPropertyChanged("ProfileName", false);
         NotifyPropertyChanged("UserNameValidated", false);
         NotifyPropertyChanged("Name", false);
         NotifyPropertyChanged("WriteAccess", false);
         NotifyPropertyChanged("Email", false);
         NotifyPropertyChanged("PhoneNumber", false);
         NotifyPropertyChanged("AllowVideo", false);
         NotifyPropertyChanged("NotAllowVideo", false);
         NotifyPropertyChanged("CurrentProfileName", false);
         NotifyPropertyChanged("AssistanceNeededNotifyEmail", false);
         NotifyPropertyChanged("AssistanceNeededNotifySMS", false);
         NotifyPropertyChanged("DisconnectedNotifyEmail", false);
         NotifyPropertyChanged("DisconnectedNotifySMS", false);
         NotifyPropertyChanged("EventMissedNotifyEmail", false);
         NotifyPropertyChanged("EventMissedNotifySMS", false);
         NotifyPropertyChanged("VisitNotifyEmail", false);
         NotifyPropertyChanged("VisitNotifySMS", false);
         NotifyPropertyChanged("JournalNotifyEmail", false);
         NotifyPropertyChanged("JournalNotifySMS", false);
         NotifyPropertyChanged("VisitNotifyPush", false);
         NotifyPropertyChanged("JournalNotifyPush", false);
         NotifyPropertyChanged("DisconnectedNotifyPush", false);
         NotifyPropertyChanged("EventMissedNotifyPush", false);
         NotifyPropertyChanged("AssistanceNeededNotifyPush", false);
         NotifyPropertyChanged("ExistingUser", false);
         NotifyPropertyChanged("NewUser", false);
         NotifyPropertyChanged("PhoneCountryCode", false);
         NotifyPropertyChanged("CanResendInvite", false);
         NotifyPropertyChanged("IsNotOrganizationCarer", false);
         NotifyPropertyChanged("CanEdit", false);
         NotifyPropertyChanged("CanEditName", false);
         NotifyPropertyChanged("CanEditPhoneNumber", false);
         NotifyPropertyChanged("CanEditNotifications", false);
         NotifyPropertyChanged("EmailNotificationsEnabled", false);
         NotifyPropertyChanged("HomeProfile", false);
         NotifyPropertyChanged("SMSNotificationsEnabled", false);
         NotifyPropertyChanged("AllowVideoCallsText", false);
         NotifyPropertyChanged("HelperText", false);
         NotifyPropertyChanged("CanInviteGuest", false);
         NotifyPropertyChanged("CurrentProfileName", false);
         NotifyPropertyChanged("HasVideoFeature", false);
         NotifyPropertyChanged("AccessLevelVisible", false);
         NotifyPropertyChanged("AccessLevelEditable", false);
         NotifyPropertyChanged("PrivateSettingsEditable", false);
         NotifyPropertyChanged("PageTitle", false);
         (AddCommand as Command)?.CanActionInvalid();
         (InviteGuestCommand as Command)?.CanActionInvalid();
         (SaveCommand as Command)?.CanActionInvalid();
         (ResendInviteCommand as Command)?.CanActionInvalid(); 
         (DeleteCommand as Command)?.CanActionInvalid();
     }

     object _Photo;
     /// <summary>
     /// A non-null photo clears EmbeddedPhoto so the view shows the loaded image. Setting null
     /// later does not restore the embedded path.
     /// </summary>
     public object Photo
     {
         get
         {
             return _Photo;
         }
         set
         {
             if (_Photo != value)
             {
                 _Photo = value;
                 if (_Photo != null)
                 {
                     EmbeddedPhoto = null;//rather default assigned in XAML 
                 }
            
                 NotifyPropertyChanged("Photo");
             }
         }
     }

         public string _EmbeddedPhoto;
         /// <summary>
         /// Holds an embedded resource path; the edit constructor sets the default user image until
         /// GetCarerImage supplies a photo.
         /// </summary>
         public string EmbeddedPhoto
     {
         get
         {
             return _EmbeddedPhoto;
         }
         set
         {
             if (_EmbeddedPhoto != value)
             {
                 _EmbeddedPhoto = value;
                 NotifyPropertyChanged("EmbeddedPhoto");
             }
         }
     }
     #endregion

     #region Events

     /// <summary>
     /// Carries the model so the handler can invite using the carer's data.
     /// </summary>
     public event EventHandler<ProfileCarerModel> InviteGuestClicked;
  
     /// <summary>
     /// Raised after deleting a carer other than the signed-in user.
     /// </summary>
     public event EventHandler UserDeleted;

     /// <summary>
     /// Raised instead of UserDeleted when the signed-in user removed themselves from the profile.
     /// </summary>
     public event EventHandler ProfileRemoved;

     #endregion

     #region Utility

     /// <summary>
     /// The stream factory waits synchronously on the download with .Result. When it runs is up to
     /// ImageUtility.
     /// </summary>
     private void GetCarerImage()
     {
         Photo = ImageUtility.GlobalInstance.ImageSourceFromStream(() =>
         {
             Stream str = (dbService.GetCarerImageDataAsync(profileCarer.CarerId).Result);
             return str;
         });
     }

     private void TestPhoneNumber()
     {
         // Connectivity is checked first; offline, only a warning toast is shown and no request is
         // made.
         if (NetworkControl.GlobalInstance.Connected())
         {
             // The code and number are concatenated without a separator, e.g. "+1" and "5550100"
             // become "+15550100". The toast shows them with a space between.
             dbService.SendTestSMS(PhoneCountryCode + PhoneNumber).ContinueWith(task =>
             {
                 if (task.Status != TaskStatus.RanToCompletion)
                     UserDialogs.GlobalInstance.ErrorToast(AppResources.FailedSendSMS);
                 else
                     UserDialogs.GlobalInstance.SuccessToast(AppResources.SMSSentTo + " " + PhoneCountryCode + " " + PhoneNumber);
             });
         }
         else
             UserDialogs.GlobalInstance.WarnToast(AppResources.ConnectToInternet);
     }

     void ResendInvite()
     {
         // Sends the invite from the model's current email, name, access and video flag, not from
         // unsaved entries only.
         if (NetworkControl.GlobalInstance.Connected())
         {
             PageBusy = true;
             UserDialogs.GlobalInstance.ShowLoading();
             dbService.InviteCarerAsync(profileCarer.Email, profileCarer.Name,
                 profileCarer.WriteAccess, profileCarer.AllowVideo).ContinueWith(task =>
                 {
                     MainThread.BeginInvokeOnMainThread(() =>
                     {
                         UserDialogs.GlobalInstance.HideLoading();
                         PageBusy = false;
                         if (task.Status != TaskStatus.RanToCompletion)
                         {
                             Status = task.Exception?.Message;

                             // GetBaseException unwraps the AggregateException. Two specific
                             // server errors (forbidden for an existing lite profile, bad request
                             // for organization carers) get an explanatory dialog. Any other
                             // failure shows only Status.
                             var baseException = task.Exception?.GetBaseException();
                             if (baseException is WebExceptionWithStatus exception 
                             && exception.StatusCode == System.Net.HttpStatusCode.Forbidden
                             && exception.ErrorData == JaltaLin.Contracts.ResponseErrorUserData.InvitedUserHasAlreadyLiteProfile)
                             {
                                 ShowInfoDialog?.Invoke(this, new ShowInfoDialogEventArgs() { Title = AppResources.AddaUser, Message = AppResources.InviteUserNotAllowedLite, OkBtnText = AppResourcesDisplay._OK });
                             }
                             else if (baseException is WebExceptionWithStatus exceptionForOrgCarerRequest 
                               && exceptionForOrgCarerRequest.StatusCode == System.Net.HttpStatusCode.BadRequest
                               && exceptionForOrgCarerRequest.ErrorData == JaltaLin.Contracts.ResponseErrorUserData.OrganizationCarersCannotBeAddedOrRemovedManually)
                             {
                                 ShowInfoDialog?.Invoke(this, new ShowInfoDialogEventArgs() { Title = AppResources.AddaUser, Message = AppResources.PleaseContactAdministratorForAllowingCarerAccess, OkBtnText = AppResourcesDisplay._OK });
                             }
                         }
                         else
                         {
                             Status = string.Empty;
                             UserDialogs.GlobalInstance.SuccessToast(AppResources.InvitationSentTo + " " + Name);
                             // A successful resend runs the same OnSave path as a save.
                             OnSave();
                         }
                     });
                 });
         }
         else
             UserDialogs.GlobalInstance.WarnToast(AppResources.ConnectToInternet);
     }

     #endregion

     #region Variables

     /// <summary>
     /// The single model every property reads and writes. The edit constructor replaces it
     /// wholesale after loading, which is why UpdateAllUI must follow.
     /// </summary>
     ProfileCarerModel profileCarer;
     /// <summary>
     /// Null until GetProfileAsync succeeds; every property that reads it checks for null first.
     /// </summary>
     ProfileModel profile;
     #endregion

     #region Delete user

     /// <summary>
     /// Only a saved carer whose model permits deletion can be deleted.
     /// </summary>
     bool CanDelete()
     {
         return (ExistingUser) && profileCarer.DeletionPermitted;
     }

     /// <summary>
     /// Returns true only when the user confirmed and the delete call finished. A signed-in user
     /// who is the last full-access carer gets an alert and false. Otherwise the user must confirm;
     /// the text names carer or guest, and "this is you" is added for self-removal.
     /// </summary>
     async Task<bool> DeleteUser()
     {
         bool res = false;
         if (profileCarer.CarerId == dbService.UserId)
         {
             var last = await dbService.IsLastCarer();
             if (last)
                 await UserDialogs.GlobalInstance.AlertAsync(AppResources.YouAreTheLastUserWithFullAccessToDisplayProfileYouCanDeleteTheProfile, null, null);
             else
                 res = await UserDialogs.GlobalInstance.ConfirmAsync(AppResources.ThisIsYou + Environment.NewLine + String.Format(AppResources.AreYouSureYouWantToRemoveTheUserFromTheProfile, AppResources.Carer));
         }
         else
         {
             string message = String.Format(AppResources.AreYouSureYouWantToRemoveTheUserFromTheProfile, 
                 !profileCarer.Guest ? AppResources.Carer : AppResources._Guest);

             res = await UserDialogs.GlobalInstance.ConfirmAsync(message);
         }
        
         if (res)
         {
             PageBusy = true;
             // An exception here propagates out, so the command's continuation sees a faulted
             // task.
             await dbService.DeleteCarerAsync(profileCarer.CarerId);
             // The context after the await is not guaranteed to be the UI thread, so the PageBusy
             // reset and the event are marshalled.
             MainThread.BeginInvokeOnMainThread(() =>
             {
                 PageBusy = false;
                 if (profileCarer.CarerId == dbService.UserId)
                 {
                     if (ProfileRemoved != null)
                         ProfileRemoved(this, EventArgs.Empty);
                 }
                 else if (UserDeleted != null)
                     UserDeleted(this, EventArgs.Empty);
             });
         }
         return res;
     }
     #endregion
    }
}
