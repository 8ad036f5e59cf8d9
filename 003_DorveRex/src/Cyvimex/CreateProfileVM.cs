/*
 * Drives a multi-step profile creation screen. The user names the profile and may pick a photo. A
 * consent step follows, with an age choice and, in display-only mode, parental e-mail approval
 * polled every 10 seconds. A licence is then chosen, and the profile, its photo and its view
 * settings are stored through the user service, after which carers can be invited.
 * InitializeRequiredProperties and then Initialize must run before bindable properties are set,
 * because most setters cast and refresh commands those methods create. Server calls run as task
 * continuations whose UI effects are marshalled back through BeginInvokeOnMainThread, and
 * createdProfile, dbProfileService and rawPhotoData are shared state filled by earlier steps and
 * read by later ones.
 */
using JaltaLin.Contracts;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Input;
using DorveRex.Core;
using DorveRex.Core.LocalModel;

namespace Cyvimex
{
    public class CreateProfileVM : INotifyPropertyChanged
    {
        /// <summary>
        /// Null until CreateProfileModel has built createdProfile; the parent-consent, polling and
        /// save steps read it with .Value, so they depend on a model already existing.
        /// </summary>
        public Guid? ProfileId => createdProfile?.Id;

        public event EventHandler<string> WebpageLinkClicked;
        /// <summary>
        /// A public delegate field rather than an event. It is raised once the profile and its view
        /// are stored, either directly or after the payment prompt, and whether it is null also
        /// decides if the post-save work in srvc_AddProfileDevice runs at all.
        /// </summary>
        public EventHandler     SaveCompleted;
        public EventHandler CreateProfileCompleted;
        public EventHandler GoToLicences;
        public ICommand CreateCommand { get; set; }
        public ICommand AddCameraPhotoCommand { get; set; }
        public ICommand AddGalleryPhotoCommand { get; set; }
        public ICommand ClearPhotoCommand { get; set; }
        public ICommand ReadMoreCommand { get; set; }
        public ICommand ContinueToProfilesCommand { get; set; }
        public ICommand GoToLicencesCommand { get; set; }
        public ICommand BackToProfileCommand { get; set; }
        public ICommand AddCarerCommand { get; set; }
        public ICommand InviteCarersCommand { get; set; }
        public ICommand SkipCommand { get; set; }
        public ICommand GoToSelectDisplayViewCommand { get; set; }
        public ICommand AcceptProfileConsentCommand { get; set; }
        public ICommand TermsOfUseLinkCommand { get; set; }
        public ICommand PrivacyPolicyLinkCommand { get; set; }
        public ICommand DiscardUserConsentViewCommand { get; set; }
        public ICommand SendConsentToDisplyaParentCommand { get; set; }
        public ICommand GoBackToSendParentEmailCommand { get; set; }
        public ICommand ParentalConsentApprovedCommand { get; set; }

        public EventHandler<ShowInfoDialogEventArgs> ShowInfoDialog;
        public EventHandler                          BackToProfile;
        public EventHandler                          CarersInvited;
        public EventHandler                          SkipInvite;
        public EventHandler  SelectDisplayType;
        public EventHandler  OnProfileConsentApprovalCancelled;

        /// <summary>
        /// Replaced on every CreateProfileModel call and read afterwards by StoreProfile, the
        /// parent e-mail step, the parental poll and the carer-group properties.
        /// </summary>
        private ProfileModel                            createdProfile        = null;
        private IDBUserService                          dbService = null;
        /// <summary>
        /// Assigned by StoreProfile from the new profile's Id and used for the image upload, the
        /// view insert, dummy data and carer calls; null before the first StoreProfile.
        /// </summary>
        private IDBSingleProfileService                 dbProfileService = null;
        /// <summary>
        /// Picked image stream owned by this view model: disposed when replaced or cleared, rewound
        /// before upload, and its presence decides the HasImage flag of the created model.
        /// </summary>
        private Stream                                  rawPhotoData         = null;
        /// <summary>
        /// Captured when the object is constructed, so the platform instance must already be
        /// registered at that point; the save callbacks use it to get back to the UI thread.
        /// </summary>
        private Action<Action> uiThreadRunner                                = Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread;
        /// <summary>
        /// Created in InitializeRequiredProperties, set to null when consent is cancelled, and
        /// recreated after the next successful parent e-mail send.
        /// </summary>
        private ITimer                                  parentalConsentConfirmationTimer= null;

        private string _ShortName;
        private string _Status;

        private bool _SavePending;
        private Object _Photo;
        public string _EmbeddedPhoto;

        private bool _CameraBtnEnabled;
        private bool _GalleryBtnEnabled;
        private bool _ClearPhotoBtnVisibility;
        private bool _MoreTextVisible;

        private ProfileViewContract.Screen? _ScreenType;

        private bool _SendContentDetails;

        private bool _ProfileConsentViewVisible;
        private string _ConsentEmail;
        /// <summary>
        /// Starts as "+" so that CanCloseConsentView, which needs more than one character, treats
        /// an untouched code as missing, while "+44" passes.
        /// </summary>
        private string _ConsentPhoneCountryCode = "+";
        private string _ConsentPhoneNumber;
        /// <summary>
        /// Both age flags start false, meaning no choice yet; once either is set, their setters
        /// keep them opposite.
        /// </summary>
        private bool _AboveEighteenYears;
        private bool _BelowEighteenYears;

        private string _ParentEmail;
        private bool _ParentConsentVerificationViewVisible;
        private bool _ParentConsentConfirmed;

        /// <summary>
        /// Only stores its arguments. InitializeRequiredProperties and then Initialize have to be
        /// called, because the user lookup started by Initialize later writes into
        /// LicencesDataContext, which InitializeRequiredProperties creates.
        /// </summary>
        public CreateProfileVM( IDBUserService dbService, bool fromWizard = false)
        {
            this.StartedFromWizard = fromWizard;
            this.dbService         = dbService;
        }

        /// <summary>
        /// The naming, licence and consent commands are built first because the ShortName
        /// assignment below runs its setter (null to empty counts as a change). That setter clears
        /// Status and calls CanActionInvalid on CreateCommand, GoToSelectDisplayViewCommand and
        /// SendConsentToDisplyaParentCommand, which would throw if they were null. In display-only
        /// mode the licence list is loaded and awaited here, so callers should await this method
        /// before relying on Licences.
        /// </summary>
        public async Task InitializeRequiredProperties()
        {
            // Disabled while a save is pending; CreateAndUploadToServer also re-checks the flag
            // itself.
            this.CreateCommand = new Command(p => { CreateAndUploadToServer(); }, p => !SavePending);
            // Enabled only once ScreenType has a value. Display-only builds save straight away;
            // otherwise GoToLicences is raised and the app-store licences are refreshed in the
            // background.
            this.GoToLicencesCommand = new Command(p => {
                if (Configuration.Current.DisplayOnly )
                {
                    CreateAndUploadToServer();
                }
                else
                {
                    GoToLicences?.Invoke(this, EventArgs.Empty);
                    LicencesDataContext.RefreshAppStoreLicences()
                        .ContinueWith(t =>
                        {
                            Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                            {
                                Dependentor.UserDialogs.GlobalInstance.HideLoading();
                                // On success the last licence is preselected: three licences give
                                // index 2, and an empty or null list gives -1, which
                                // CreateProfileModel later maps to the default free licence. A
                                // failed refresh sends the user back to the profile step.
                                if (t.Status == TaskStatus.RanToCompletion)
                                    this.LicencesDataContext.SelectedLicenceIndex =
                                        LicencesDataContext.Licences != null && LicencesDataContext.Licences.Any()
                                        ? LicencesDataContext.Licences.Count(  ) - 1
                                        : -1;
                                else
                                {
                                    BackToProfile?.Invoke(this, EventArgs.Empty);
                                }
                            });
                        });                 
                }
            }, p => ScreenType.HasValue);
            // Needs a non-blank name and no save in progress; the ShortName and SavePending
            // setters refresh it.
            this.GoToSelectDisplayViewCommand = new Command(p => { OnGoToSelectDisplay(); },
                p => NameValidated && !SavePending);


            // Enabled by CanCloseConsentView; the age, contact-detail and verification setters
            // refresh it.
            this.AcceptProfileConsentCommand = new Command(p => { OnProfileConsentAccepted(); }, p => CanCloseConsentView());
            this.TermsOfUseLinkCommand = new Command(p => { WebpageLinkClicked?.Invoke(this, Constants.TermsOfUseLink); });
            this.PrivacyPolicyLinkCommand = new Command(p => { WebpageLinkClicked?.Invoke(this, Constants.PrivacyPolicyLink); });
            this.DiscardUserConsentViewCommand = new Command(p => { OnConacelProfileCreation(); });
            this.SendConsentToDisplyaParentCommand = new Command(p => { OnSendConsentToDisplyaParent(); }, p => CanSendConsentInfoToParent());
            // Leaving the verification view stops the poll. If a query is already in flight, its
            // reply may restart the timer once more, but that next round sees the view hidden and
            // does nothing.
            this.GoBackToSendParentEmailCommand = new Command(p =>
            {
                ParentConsentVerificationViewVisible = false;
                ProfileConsentViewVisible = true;
                parentalConsentConfirmationTimer?.StopTimer();
            }, p => ParentConsentVerificationViewVisible);

            // Enabled only after the parental poll has set ParentConsentConfirmed, which reads
            // false outside display-only mode.
            this.ParentalConsentApprovedCommand = new Command(p => { OnProfileConsentAccepted(); },
                p => ParentConsentConfirmed);


            this.ShortName = string.Empty;
            this.SavePending = false;
            // The purchase service must exist before LicencesVM is constructed, since it is passed
            // into it.
            this.InAppPurchaseService = new DorveRex.Core.InAppBilling();
            this.parentalConsentConfirmationTimer = new DorveRex.Core.Timer();
            // The licence view model gets its own link commands forwarding to WebpageLinkClicked,
            // and LicenceNotSelectedLimitedProfiles as the handler that shows the
            // one-profile-with-Lite dialog.
            this.LicencesDataContext = new LicencesVM(dbService, InAppPurchaseService, null)
            {
                LicenceReadMoreVisible = false,
                TopText = AppResources.Select30TrialLcence,
                LicenceNotSelectedLimitedProfiles = LicenceNotSelectedLimitedProfiles,
                TermsOfUseLinkCommand= new Command(p => { WebpageLinkClicked?.Invoke(this, Constants.TermsOfUseLink); }),
                PrivacyPolicyLinkCommand = new Command(p => { WebpageLinkClicked?.Invoke(this, Constants.PrivacyPolicyLink); }),
            };

            if (Configuration.Current.DisplayOnly)
            {
                await LicencesDataContext.InitLicenceList(true);
            }
        }

        /// <summary>
        /// Closes both consent views and discards the timer so no further poll is scheduled;
        /// SendProfileConsentToPaertCompleted recreates it if the parent e-mail is sent again.
        /// </summary>
        private void OnConacelProfileCreation()
        {
            ProfileConsentViewVisible = false; 
            ParentConsentVerificationViewVisible = false;
            if (parentalConsentConfirmationTimer != null)
            {
                parentalConsentConfirmationTimer.StopTimer();
                this.parentalConsentConfirmationTimer = null;
            }

            OnProfileConsentApprovalCancelled?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Without a connection it only shows an alert and leaves the views open. Outside
        /// display-only mode NeedsParentApproval is always false, so the first branch is taken and
        /// the flow moves on to choosing the display type. In display-only mode the model is built
        /// and stored at once, both for adults and after parental approval. Both consent views
        /// close afterwards in either branch.
        /// </summary>
        private void OnProfileConsentAccepted()
        {

            if (!Dependentor.NetworkControl.GlobalInstance.Connected())
            {
                Dependentor.UserDialogs.GlobalInstance.AlertAsync(AppResources.PleaseSwitchOnInternetConnection, null,
                        AppResourcesDisplay._OK, null)
                    .ContinueWith(t =>
                    {
                    });
                return;
            }

            if (!Configuration.Current.DisplayOnly &&
                (this.SendPolicyDetailsVisible ||
                !this.NeedsParentApproval))
            {
                SelectDisplayType?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                Dependentor.UserDialogs.GlobalInstance.ShowLoading();
                CreateProfileModel();
                StoreProfile();
            }
            this.ProfileConsentViewVisible = false; 
            this.ParentConsentVerificationViewVisible = false;
        }

        private bool CanSendConsentInfoToParent()
        {
            return this.NeedsParentApproval &&
                   !string.IsNullOrWhiteSpace(this.ShortName) &&
                   this.ParentEmail != null && this.ParentEmail.IndexOf('@') > -1 &&
                   this.ParentEmail.IndexOf('.') > -1;
        }

        /// <summary>
        /// Expects createdProfile to exist already, because it copies the current name into it and
        /// sends ProfileId.Value to the server. The reply is handled by
        /// SendProfileConsentToPaertCompleted.
        /// </summary>
        private void OnSendConsentToDisplyaParent()
        {
            if (!Dependentor.NetworkControl.GlobalInstance.Connected())
            {
                Dependentor.UserDialogs.GlobalInstance.AlertAsync(AppResources.PleaseSwitchOnInternetConnection, null,
                        AppResourcesDisplay._OK, null)
                    .ContinueWith(t =>
                    {
                    });
                return;
            }

            Dependentor.UserDialogs.GlobalInstance.ShowLoading(DorveRex.Core.AppResourcesDisplay.Sending);
            createdProfile.ShortName = this.ShortName;
            dbService.SendProfileConsentToParent(
                    this.ProfileId.Value,
                    ParentEmail,
                    createdProfile.ShortName)
                .ContinueWith(SendProfileConsentToPaertCompleted);
        }

        /// <summary>
        /// Runs on the UI thread. Only a successful send switches to the verification view and
        /// starts the first poll after 10 seconds; on failure the loading indicator is hidden and
        /// the consent view stays as it was.
        /// </summary>
        private void SendProfileConsentToPaertCompleted(Task task)
        {
            DorveRex.Core.Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
            {
                Dependentor.UserDialogs.GlobalInstance.HideLoading();
                if (task.Status == TaskStatus.RanToCompletion)
                {
                    ParentConsentVerificationViewVisible = true;
                    ProfileConsentViewVisible = false;
                    if (parentalConsentConfirmationTimer == null)
                        parentalConsentConfirmationTimer = new DorveRex.Core.Timer();
                    parentalConsentConfirmationTimer.StartTimer(TimeSpan.FromSeconds( 10 ), OnParentalConformationTimerElapsed);
                }
            });
        }

        /// <summary>
        /// Asks the server whether the parent accepted, but only while still unconfirmed and while
        /// the verification view is shown. A failed query or a false answer schedules another check
        /// 10 seconds later, so polling goes on until acceptance, cancellation or leaving the view.
        /// Acceptance sets ParentConsentConfirmed, which enables ParentalConsentApprovedCommand,
        /// and copies the current name into the model.
        /// </summary>
        private bool OnParentalConformationTimerElapsed()
        {
            if(!ParentConsentConfirmed && ParentConsentVerificationViewVisible)
            {
                dbService.IsProfileConsentAccepted( this.ProfileId.Value )
                    .ContinueWith( t =>
                    {
                        Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread( () =>
                        {
                            if( t.Status != TaskStatus.RanToCompletion || !t.Result )
                                parentalConsentConfirmationTimer?.StartTimer(
                                    TimeSpan.FromSeconds( 10 ),
                                    OnParentalConformationTimerElapsed );
                            else
                            {
                                this.ParentConsentConfirmed = true;
                                this.createdProfile.ShortName = this.ShortName;
                            }
                        } );
                    } );
            }
            return false;
        }

        /// <summary>
        /// Requires an age choice plus one of three things: no request for details, a phone entry
        /// whose code has more than one character and whose number has at least four, or an e-mail
        /// holding '@' and '.'. For example "+" with "12345" fails the phone test, while "+1" with
        /// "1234" passes. Null phone fields fail through the null-conditional comparisons.
        /// </summary>
        private bool CanCloseConsentView()
        {
            return ( AboveEighteenYears ||  BelowEighteenYears) &&
                   (!SendContentDetails ||
                    (ConsentPhoneCountryCode?.Length > 1 && ConsentPhoneNumber?.Length >= 4) ||
                   (ConsentEmail != null &&
                    ConsentEmail.IndexOf('@') > -1 &&
                    ConsentEmail.IndexOf('.') > -1));
        }

        /// <summary>
        /// Users who are not organization users go through the consent view first; organization
        /// users go straight to the display type choice.
        /// </summary>
        private void OnGoToSelectDisplay()
        {
            if (!dbService.OrganizationUser)
            {
                ProfileConsentViewVisible = true;
                NotifyPropertyChanged("ProfileConsentViewVisible");
            }
            else
            {
                SelectDisplayType?.Invoke(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Creates the photo, carer and navigation commands before CheckCameraAvailability and
        /// CheckGalleryAvailability run, because those setters refresh the photo commands. It
        /// starts with the built-in placeholder image and one empty carer row, then loads the
        /// current user, whose callback chain fills UserName and the other-profiles flag on the
        /// licence view model.
        /// </summary>
        public void Initialize()
        {
            this.AddCameraPhotoCommand = new Command(p =>
            {
                // The task is not awaited; the picked image arrives later through
                // SelectImageResult.
                TakePhoto().ContinueWith(t => { });
            }, p => CameraBtnEnabled);

            this.AddGalleryPhotoCommand = new Command(p =>
            {
                SelectImage().ContinueWith(t => { });
            }, p => GalleryBtnEnabled);

            // Goes back to the placeholder resource and releases the picked stream, so a later
            // CreateProfileModel sets HasImage to false.
            this.ClearPhotoCommand = new Command(p =>
            {
                EmbeddedPhoto = "DorveRex.XForms.Images.Profile.png";
                if (rawPhotoData != null)
                {
                    rawPhotoData.Dispose();
                    rawPhotoData = null;
                }
                ClearPhotoBtnVisibility = false;
            });

            this.ReadMoreCommand = new Command(p =>
            {
                MoreTextVisible = !MoreTextVisible;
            });

            this.ContinueToProfilesCommand = new Command(p =>
            {
                CreateProfileCompleted?.Invoke(this, EventArgs.Empty);
            });
            this.BackToProfileCommand = new Command(p =>
            {
               BackToProfile?.Invoke(this, EventArgs.Empty);
            });
            // Enabled by AddCarerButtonVisible. With a limit of 3 and one row, 3 > 2 holds and a
            // second row can be added; with two rows, 3 > 3 fails. Each new row reports edits
            // through CarerChanged.
            this.AddCarerCommand = new Command(p =>
            {
                CarersGroup.Add(new InviteCarerVM { EmailOrNameChanged = CarerChanged });
                NotifyPropertyChanged("AddCarerButtonVisible");
            }, p=> AddCarerButtonVisible);

            // InviteCarers is async void and returns at its first await, so CheckProfileCarers
            // starts while invitations may still be in progress.
            this.InviteCarersCommand = new Command(p =>
            {
                InviteCarers();
                CheckProfileCarers().ContinueWith(t => { });
            }, p => InviteEnabled);
            
            // Finishes the carer step in the same way as a completed invite. The ready-to-go photo
            // is prepared only when a user image was found after saving, CarersInvited is raised
            // and the carer count is checked. The image lambda blocks on GetCurrentUserImage when
            // the image source reads it.
            this.SkipCommand = new Command(p =>
            {
                if (PhotoCarerGroup != null)
                    PhotoReadyToGo = Dependentor.ImageUtility.GlobalInstance.ImageSourceFromStream(() =>
                        { return dbService.GetCurrentUserImage().Result; });
                CarersInvited?.Invoke(this, EventArgs.Empty);
                CheckProfileCarers().ContinueWith(t => { });
            });
            CheckCameraAvailability();
            CheckGalleryAvailability();

            this.EmbeddedPhoto = "DorveRex.XForms.Images.Profile.png";
            this.CarersGroup = new ObservableCollection<InviteCarerVM> { new InviteCarerVM { EmailOrNameChanged = CarerChanged } };
            dbService.GetCurrentUser().ContinueWith(srv_GetCurrentUserCompleted);
        }
        /// <summary>
        /// Does nothing until a profile model exists. The other-carers note is shown when the
        /// profile has more than one carer, such as two after an invite; any failure is swallowed
        /// and leaves OtherCarersVisible unchanged. OtherCarersVisible is a plain auto-property,
        /// hence the explicit notification.
        /// </summary>
        private async Task CheckProfileCarers()
        {
            if (this.createdProfile != null)
                try
                {
                    Task<IEnumerable<ProfileCarerModel>> res = this.dbProfileService.AsMultiProfile().GetCarersAsync();
                    await res;
                    Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                    {
                        OtherCarersVisible = res.Result.Count() > 1;
                        NotifyPropertyChanged("OtherCarersVisible");
                    });
                }        
                catch (Exception e)
                {
                }
        }
        /// <summary>
        /// Called on every Email or Name assignment of a carer row, so the invite button follows
        /// InviteEnabled as the user types.
        /// </summary>
        private void CarerChanged(object sender, EventArgs e)
        {
            NotifyPropertyChanged("InviteEnabled");
            ((Command)this.InviteCarersCommand).CanActionInvalid();
        }
        /// <summary>
        /// Invites rows in order, one awaited call at a time, skipping any row with a blank email
        /// or name. An exception ends the loop, so later rows are not invited, and it is swallowed.
        /// The finally block still hides the loading indicator, prepares the final photo when a
        /// user image exists and raises CarersInvited.
        /// </summary>
        private async void InviteCarers()
        {

            Dependentor.UserDialogs.GlobalInstance.ShowLoading(AppResources.Inviting);             
            try
            {
                // Send invirtation to added carers
                foreach (InviteCarerVM carer in this.CarersGroup)
                    if (!string.IsNullOrWhiteSpace(carer.Email) && !string.IsNullOrWhiteSpace(carer.Name))
                        await this.dbProfileService.InviteCarerAsync(carer.Email, carer.Name, true, true);
            }
            catch (Exception e)
            {
            }
            finally
            {
                Dependentor.UserDialogs.GlobalInstance.HideLoading();
                if (PhotoCarerGroup != null)
                {
                    PhotoReadyToGo = Dependentor.ImageUtility.GlobalInstance.ImageSourceFromStream(() =>
                        { return dbService.GetCurrentUserImage().Result; });
                    NotifyPropertyChanged("PhotoReadyToGo");
                }
                CarersInvited?.Invoke(this, EventArgs.Empty);
            }

        }
        /// <summary>
        /// Uses the licence at SelectedLicenceIndex. ElementAtOrDefault gives null for -1 or for an
        /// index past the end, such as index 3 in a three-item list, and in that case the default
        /// free licence is used. Each call assigns the result of ProfileModel.CreateDefault to
        /// createdProfile, with the image flag set by whether a photo stream is held.
        /// </summary>
        public void CreateProfileModel()
        {
            LicenceModelLocalized foundLic = LicencesDataContext.Licences.ElementAtOrDefault(LicencesDataContext.SelectedLicenceIndex);

            if (foundLic == null)
                foundLic = LicencesDataContext.DefaultFreeLicence;

            createdProfile = ProfileModel.CreateDefault(ShortName, rawPhotoData != null, foundLic);
        }
        /// <summary>
        /// The SavePending guard stops a second tap from starting a parallel save. The flag is
        /// cleared by srvc_AddProfileCallback on failure, or by srvc_AddProfileDevice at the end.
        /// </summary>
        private void CreateAndUploadToServer()
        {
            if (SavePending)
                return;
            SavePending = true;
            Status = AppResources.Creating;

            CreateProfileModel();
            // For the under-18 choice, parent consent is recorded with the current two-letter
            // language, such as "en". StoreProfile runs once that call ends, whether it succeeded
            // or not.
            if (this.BelowEighteenYears)
            {
                dbService.SetProfileParentConsentAccepeted(
                        ProfileId.Value,
                        Dependentor.Localize.GlobalInstance.GetCurrentCultureInfo().TwoLetterISOLanguageName,
                        dbService.UserId)
                    .ContinueWith(t => { StoreProfile(); });
            }
            else
            {
                StoreProfile();
            }
        }

        /// <summary>
        /// Starts the server-side creation with the user's name and two-letter language. Without
        /// waiting, it then selects the single-profile service for the new Id, which
        /// srvc_AddProfileCallback and the carer methods use afterwards. createdProfile must
        /// already be set by CreateProfileModel.
        /// </summary>
        public void StoreProfile()
        {
            this.dbService.CreateProfileForCurrentUser(createdProfile, UserName,
                    Dependentor.Localize.GlobalInstance.GetCurrentCultureInfo().TwoLetterISOLanguageName)
                .ContinueWith(srvc_AddProfileCallback);

            dbProfileService = this.dbService.SelectProfile(createdProfile.Id);
        }
        /// <summary>
        /// On failure the UI is reset so the user can retry: the loading indicator is hidden,
        /// SavePending is cleared and the error is shown in Status.
        /// </summary>
        private void srvc_AddProfileCallback(Task task)
        {
            if (task.Status != TaskStatus.RanToCompletion)                                                              // error gere
            {
                this.uiThreadRunner.Invoke(() =>
                {
                    Dependentor.UserDialogs.GlobalInstance.HideLoading();
                    SavePending = false;
                    // Setting Status to empty first makes the setter see a change, so a repeat of
                    // the same error message still raises PropertyChanged.
                    Status = string.Empty;
                    Status = task.Exception?.Message;
                    Exception baseException = task.Exception?.GetBaseException();
                    // A 403 whose error data says the user already has a Lite profile also gets
                    // the dedicated one-profile dialog, on top of the Status text.
                    if (baseException is WebExceptionWithStatus webExceptionWithStatus &&
                        webExceptionWithStatus.StatusCode == HttpStatusCode.Forbidden &&
                        webExceptionWithStatus.ErrorData == ResponseErrorUserData.CurrentUserHasAlreadyLiteProfile)
                        ShowInfoDialog?.Invoke(this,
                            new ShowInfoDialogEventArgs
                            {
                                Title = AppResources.CreateDisplayProfile,
                                Message = AppResources.YouCanHaveOneProfleWithLite,
                                OkBtnText = AppResourcesDisplay._OK
                            });

                });
            }
            else                                                                                                        // noerror: Add profile view data
            {
                // Contact details requested in the consent view are sent without waiting, so their
                // outcome does not hold up the save. The phone is sent as code followed by number:
                // "+44" and "7000" give "+447000".
                if (SendContentDetails)
                    dbService.SendProfileConsentInfo(
                            ProfileId.Value,
                            this.ConsentEmail,
                            this.ConsentPhoneCountryCode + this.ConsentPhoneNumber,
                            UserName)
                        .ConfigureAwait(false);

                // The view settings use the full culture name, trimmed and lower-cased, so "en-US"
                // becomes "en-us".
                var cultureInfo = Dependentor.Localize.GlobalInstance.GetCurrentCultureInfo().Name;
                ProfileViewModel pvm = ProfileViewModel.CreateDefault(createdProfile.Id, ScreenType, cultureInfo.Trim().ToLower());
                LicenceModelLocalized licMoel = LicencesDataContext.Licences.ElementAtOrDefault(LicencesDataContext.SelectedLicenceIndex);
                if (licMoel != null && licMoel.HasGuestbook)
                    pvm.GuestBookButtonVisible = true;

                // The stream is rewound so the upload starts from the first byte, whatever earlier
                // reads did to its position. The view is inserted once the upload ends, even if
                // the upload failed.
                if (createdProfile.HasImage && rawPhotoData != null)                                                     // set image if necessary
                {
                    rawPhotoData.Position = 0;
                    dbProfileService.SetProfileImageDataAsync(rawPhotoData).ContinueWith(imt =>
                    {
                        dbProfileService.InsertProfileViewAsync(pvm).ContinueWith(srvc_AddProfileDevice);
                    }); ;
                }
                else
                    dbProfileService.InsertProfileViewAsync(pvm).ContinueWith(srvc_AddProfileDevice);
            }
        }
        /// <summary>
        /// Final step of the save, run on the UI thread. SavePending is cleared whatever the
        /// outcome, and a failed view insert only shows its message in Status. On success, and only
        /// when a SaveCompleted handler is attached, it offers payment for priced licences, raises
        /// SaveCompleted, starts dummy data, refreshes the profile names and loads the user's photo
        /// for the carer step.
        /// </summary>
        private void srvc_AddProfileDevice(Task task)
        {
            uiThreadRunner.Invoke(() =>
            {
                Dependentor.UserDialogs.GlobalInstance.HideLoading();

                SavePending = false;
                if (task.Status != TaskStatus.RanToCompletion)                                                              // error goto state
                {
                    Status = task.Exception?.Message;
                }
                else
                {
                    if (SaveCompleted != null)
                    {
                        Status = string.Empty;

                        LicenceModelLocalized licence = LicencesDataContext.Licences.ElementAtOrDefault(LicencesDataContext.SelectedLicenceIndex);
                        // The payment prompt appears only for a licence priced above zero and only
                        // when the store products loaded. Declining, or a failed dialog, releases
                        // the purchase service and completes at once; accepting starts the
                        // purchase and leaves completion to SubscriptionPurchasedCompleted.
                        if (licence != null && licence.PriceInEuro > 0 && LicencesDataContext.GetAppStoreProductsSucceeded)
                        {
                            Dependentor.UserDialogs.GlobalInstance.ConfirmAsync(AppResources.PleaseSetupPayment,
                                AppResources.PaymentSetup,
                                AppResources.PayNow, AppResourcesDisplay.Later).ContinueWith(t =>
                            {
                                if (t.Status == TaskStatus.RanToCompletion && t.Result)
                                {
                                    Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                                    {
                                        Dependentor.UserDialogs.GlobalInstance.ShowLoading( AppResources.Processing );
                                        InAppPurchaseService.PurchaseProduct(dbService, this.ProfileId.Value, licence.ProductId, null)
                                            .ContinueWith(SubscriptionPurchasedCompleted);
                                    });
                                }
                                else
                                {
                                    InAppPurchaseService.Uninit();
                                    SaveCompleted(this, EventArgs.Empty);
                                }
                            });
                        }
                        else
                        {
                            InAppPurchaseService.Uninit();
                            SaveCompleted(this, EventArgs.Empty);
                        }

                        if (createdProfile != null)
                        {           
                            dbProfileService.CreateDummyProfileDataAsync().ContinueWith(t =>
                            {
                            });
                        }
                        dbService.GetProfilesAsync().ContinueWith(srv_GetProfilesCompletedEnd);

                        MoreTextVisible = false;

                        // PhotoCarerGroup stays null when the user has no image, which later tells
                        // InviteCarers and SkipCommand not to build PhotoReadyToGo.
                        dbService.GetCurrentUserImage().ContinueWith(t =>
                        {
                            if (t.Status == TaskStatus.RanToCompletion && t.Result != null)
                            {
                                PhotoCarerGroup = DorveRex.Core.Dependentor.ImageUtility.GlobalInstance.ImageSourceFromStream(() => { return t.Result; });
                                NotifyPropertyChanged("PhotoCarerGroup");
                            }
                        });
                    }
                    else
                        Dependentor.UserDialogs.GlobalInstance.HideLoading();
                }
            });
        }

        /// <summary>
        /// Editing the name clears any old error in Status and refreshes the commands that depend
        /// on a non-blank name.
        /// </summary>
        public string ShortName
        {
            set
            {
                if (_ShortName != value)
                {
                    _ShortName                             = value;
                    Status                                 = string.Empty;
                    NotifyPropertyChanged("NameValidated");
                    NotifyPropertyChanged("ShortName");
                    ((Command)this.GoToSelectDisplayViewCommand).CanActionInvalid();
                    ((Command) this.SendConsentToDisplyaParentCommand).CanActionInvalid();

                }
            }
            get { return _ShortName; }
        }
        /// <summary>
        /// CreateCommand is refreshed on every assignment, even when the value is unchanged.
        /// </summary>
        public string Status
        {
            set
            {
                if (_Status != value)
                {
                    _Status                                = value;
                    NotifyPropertyChanged( "Status" );
                }
                ((Command)this.CreateCommand).CanActionInvalid();

                     
            }
            get { return _Status; }
        }

        /// <summary>
        /// Refreshes the two commands that can start a save whenever the flag changes.
        /// </summary>
        public bool SavePending
        {
            set
            {
                if (_SavePending != value)
                {
                    _SavePending = value;
                    NotifyPropertyChanged( "SavePending" );
                    ((Command)this.CreateCommand).CanActionInvalid();
                    ((Command)this.GoToLicencesCommand).CanActionInvalid();
                }
            }
            get { return _SavePending; }
        }
        /// <summary>
        /// A non-null picked image clears EmbeddedPhoto so the placeholder is no longer shown;
        /// setting null leaves EmbeddedPhoto as it is.
        /// </summary>
        public Object Photo { set {
                if (_Photo != value)
                {
                    _Photo = value;
                    if(_Photo != null)
                        EmbeddedPhoto = null;
                    NotifyPropertyChanged("Photo");
                }
        } get { return _Photo; } }
        public string EmbeddedPhoto
        {
            set
            {
                if (_EmbeddedPhoto != value)
                {
                    _EmbeddedPhoto = value;
                    NotifyPropertyChanged("EmbeddedPhoto");
                }
            }
            get { return _EmbeddedPhoto; }
        }
        /// <summary>
        /// Plain auto-properties that raise no notification themselves.
        /// </summary>
        public object PhotoCarerGroup { set; get; }
        public object PhotoReadyToGo { set; get; }

        public bool CameraBtnEnabled
        {
            set
            {
                if (_CameraBtnEnabled != value)
                {
                    _CameraBtnEnabled = value;
                    NotifyPropertyChanged( "CameraBtnEnabled" );
                    ((Command)this.AddCameraPhotoCommand).CanActionInvalid();                    
                }
            }
            get { return _CameraBtnEnabled; }
        }
        public bool GalleryBtnEnabled
        {
            set
            {
                if (_GalleryBtnEnabled != value)
                {
                    _GalleryBtnEnabled = value;
                    NotifyPropertyChanged( "GalleryBtnEnabled" );
                    ((Command)this.AddGalleryPhotoCommand).CanActionInvalid();
                }
            }
            get { return _GalleryBtnEnabled; }
        }
        public bool ClearPhotoBtnVisibility
        {
            set
            {
                if (_ClearPhotoBtnVisibility != value)
                {
                    _ClearPhotoBtnVisibility = value;
                    NotifyPropertyChanged( "ClearPhotoBtnVisibility" );
                }
            }
            get { return _ClearPhotoBtnVisibility; }
        }

        public bool MoreTextVisible
        {
            set
            {
                if (_MoreTextVisible != value)
                {
                    _MoreTextVisible = value;
                    NotifyPropertyChanged( "MoreTextVisible" );
                }
            }
            get { return _MoreTextVisible; }
        }

        public string UserName { set; get; }
        public string Profiles { set; get; }
        
        /// <summary>
        /// Whitespace-only names count as empty; the ShortName setter raises the notification for
        /// this derived value.
        /// </summary>
        public bool      NameValidated{ get { return !String.IsNullOrWhiteSpace(ShortName);  } }
        public bool      StartedFromWizard { get;  private set;}
        public LicencesVM LicencesDataContext { get;  private set;}
        public ObservableCollection<InviteCarerVM> CarersGroup { get; private set; }
        public IInAppPurchase InAppPurchaseService { get; private set; }
        /// <summary>
        /// True when at least one row has both a non-blank email and a non-blank name; rows with
        /// only one of them filled do not count.
        /// </summary>
        public bool InviteEnabled
        {
            get { return CarersGroup.Any( c => !string.IsNullOrWhiteSpace(c.Email) && !string.IsNullOrWhiteSpace(c.Name)); }
        }
        /// <summary>
        /// createdProfile is null before the save starts, and String.Format then fills the name
        /// slot with an empty string.
        /// </summary>
        public string PageHeaderTitle => String.Format(AppResources.NowYouWillCreateCarerGroup, createdProfile?.ShortName);
        public string OtherCarersText => String.Format(AppResources.OtherCarersWereAlsoInvited, createdProfile != null ? createdProfile.ShortName : string.Empty);
        public bool   OtherCarersVisible { get; set; }

        public ProfileViewContract.Screen? ScreenType
        {
            get => _ScreenType;
            set
            {
                if (_ScreenType != value)
                {
                    _ScreenType = value;
                    ((Command)this.GoToLicencesCommand).CanActionInvalid();
                    NotifyPropertyChanged("ScreenType");
                }
            }
           
        }

        /// <summary>
        /// Unlike most setters here, it notifies and refreshes the accept command even when the
        /// value is the same.
        /// </summary>
        public bool SendContentDetails
        {
           get => _SendContentDetails;
            set
            {
                _SendContentDetails = value;
                ((Command)this.AcceptProfileConsentCommand).CanActionInvalid();
                NotifyPropertyChanged("SendContentDetails");
            }
        }
        public string UserConsnetSource { get; set; }
        public bool ProfileConsentViewVisible
        {
            get => _ProfileConsentViewVisible;
            set
            {
               _ProfileConsentViewVisible = value;
               NotifyPropertyChanged("ProfileConsentViewVisible");
            }
        }
        public string ProfileConsentViewTitle => AppResources.TermsOfUse + " " + AppResources.and + " " + AppResources.PrivacyPolicy;
        /// <summary>
        /// No age choice gives null. In display-only mode an adult gets UserConsetApproval and the
        /// under-18 choice gets null; otherwise an adult gets IUnderstandthatUserName filled with
        /// UserName, and the under-18 choice gets IHerebyCertifyThat.
        /// </summary>
        public string ProfileConsentViewContent => (AboveEighteenYears || BelowEighteenYears) ? ( Configuration.Current.DisplayOnly ? AboveEighteenYears ? AppResources.UserConsetApproval : null : AboveEighteenYears ?  string.Format( AppResources.IUnderstandthatUserName, UserName) : AppResources.IHerebyCertifyThat  ) : null;
        public string ConsentEmail
        {
            get => _ConsentEmail;
            set
            {
                if (_ConsentEmail != value)
                {
                    _ConsentEmail = value;
                    ((Command) this.AcceptProfileConsentCommand).CanActionInvalid();
                    NotifyPropertyChanged("ConsentEmail");
                }
            }
        }
        public string ConsentPhoneCountryCode
        {
            get => _ConsentPhoneCountryCode;
            set
            {
                if (_ConsentPhoneCountryCode != value)
                {
                    _ConsentPhoneCountryCode = value;
                    ((Command) this.AcceptProfileConsentCommand).CanActionInvalid();
                    NotifyPropertyChanged("ConsentPhoneCountryCode");
                }
            }
        }
        public string ConsentPhoneNumber
        {
            get => _ConsentPhoneNumber;
            set
            {
                if (_ConsentPhoneNumber != value)
                {
                    _ConsentPhoneNumber = value;
                    ((Command) this.AcceptProfileConsentCommand).CanActionInvalid();
                    NotifyPropertyChanged("ConsentPhoneNumber");
                }
            }
        }
        /// <summary>
        /// Setting either age flag forces the other to the opposite, so after the first choice
        /// exactly one of them is true. Every value derived from the age choice is re-announced,
        /// and the commands that depend on it are refreshed.
        /// </summary>
        public bool AboveEighteenYears
        {
            get => _AboveEighteenYears;
            set
            {
                _AboveEighteenYears = value;
                _BelowEighteenYears = !_AboveEighteenYears;
                ((Command) this.SendConsentToDisplyaParentCommand).CanActionInvalid();
                ((Command) this.AcceptProfileConsentCommand).CanActionInvalid();
                NotifyPropertyChanged("AboveEighteenYears");
                NotifyPropertyChanged("BelowEighteenYears");
                NotifyPropertyChanged("NeedsParentApproval");
                NotifyPropertyChanged("ProfileConsentViewContent");
                NotifyPropertyChanged("SendPolicyDetailsVisible");
            }
        }
        public bool BelowEighteenYears
        {
            get => _BelowEighteenYears;
            set
            {
                _BelowEighteenYears = value;
                _AboveEighteenYears = !_BelowEighteenYears;
                ((Command) this.SendConsentToDisplyaParentCommand).CanActionInvalid();
                ((Command) this.AcceptProfileConsentCommand).CanActionInvalid();
                NotifyPropertyChanged("BelowEighteenYears");
                NotifyPropertyChanged("AboveEighteenYears");
                NotifyPropertyChanged("NeedsParentApproval");
                NotifyPropertyChanged("ProfileConsentViewContent");
                NotifyPropertyChanged("SendPolicyDetailsVisible");
            }
        }

        /// <summary>
        /// Parental approval applies only in display-only mode; SendPolicyDetailsVisible is its
        /// counterpart for adults outside that mode.
        /// </summary>
        public bool NeedsParentApproval => Configuration.Current.DisplayOnly && BelowEighteenYears;
        public bool SendPolicyDetailsVisible
        {
            get
            {
                return !Configuration.Current.DisplayOnly && AboveEighteenYears;
            }
        }
        public string EmailSentToParentText => String.Format(AppResources.EmailHasBeenSentTo, ParentEmail);
        /// <summary>
        /// Also re-announces EmailSentToParentText, which embeds the address.
        /// </summary>
        public string ParentEmail {
            get => _ParentEmail;
            set
            {
                _ParentEmail = value;
                ((Command)this.SendConsentToDisplyaParentCommand).CanActionInvalid();
                NotifyPropertyChanged("ParentEmail");
                NotifyPropertyChanged("EmailSentToParentText");
            }
        }

        /// <summary>
        /// Reads false outside display-only mode whatever was stored, so the verification view and
        /// its go-back command stay off there.
        /// </summary>
        public bool ParentConsentVerificationViewVisible
        {
            get => Configuration.Current.DisplayOnly && _ParentConsentVerificationViewVisible;
            set
            {
                _ParentConsentVerificationViewVisible = value;
                ((Command)this.GoBackToSendParentEmailCommand).CanActionInvalid();
                ((Command)this.AcceptProfileConsentCommand).CanActionInvalid();
                NotifyPropertyChanged("ParentConsentVerificationViewVisible");
            }
        }
        
        /// <summary>
        /// Reads false outside display-only mode, so ParentalConsentApprovedCommand can be enabled
        /// only in display-only builds.
        /// </summary>
        public bool ParentConsentConfirmed
        {
            get => Configuration.Current.DisplayOnly && _ParentConsentConfirmed;
            set
            {
                _ParentConsentConfirmed = value;
                ((Command)this.ParentalConsentApprovedCommand).CanActionInvalid();
                NotifyPropertyChanged("ParentConsentConfirmed");
            }
        }

        /// <summary>
        /// False before a profile model exists. Otherwise it allows another row while the limit
        /// exceeds the row count plus one, unless carers are unlimited.
        /// </summary>
        public bool AddCarerButtonVisible => createdProfile != null && (createdProfile.CarersUnlimited || createdProfile.CarersLimit > CarersGroup.Count + 1);

        public string DisplayUserIsColonLabel => AppResources.DisplayUserIsColon;
        public string EighteenYearsOrOlderLabel => AppResources.EighteenYearsOrOlder;
        public string YoungerThanEighteenLabel => AppResources.YoungerThanEighteen;
        public string WhoWillBeUsingDisplayLabel => AppResourcesDisplay.WhoWillBeUsingDisplay;
        public string EnterNameLabel => AppResources.EnterName;
        public string ThisDisplayUserNeedsParentalLabel => AppResources.ThisDisplayUserNeedsParental;
        public string EmailOfParentGuardianLabel => AppResources.EmailOfParentGuardian;
        public string YesPleaseSendMeTheTermsOfUseLabel => AppResources.YesPleaseSendMeTheTermsOfUse;
        public string EmailColonLabel => AppResources.EmailColon;
        public string PhoneNumberColonLabel => AppResources.PhoneNumberColon;
        public string CountryCodeLabel => AppResources.CountryCode;
        public string PhoneNumberLabel => AppResources.PhoneNumber;
        public string CloseLabel => AppResourcesDisplay.Close;
        public string IAgreeLabel => AppResources.IAgree;
        public string SendLabel => AppResources.Send;
        public string RecipientDidNotReceiveEmailLabel => AppResources.RecipientDidNotReceiveEmail;
        public string IfRecipientNotReceivedEmailLabel => AppResources.IfRecipientNotReceivedEmail;
        public string GoBackLabel => AppResources.GoBack;
        public string ContinueLabel => AppResourcesDisplay.Continue;
        public string ShowPasswordLabel => AppResources.ShowPassword;
        public string TermsOfUseLabel => AppResources.TermsOfUse;
        public string PrivacyPolicyLabel => AppResources.PrivacyPolicy;


        /// <summary>
        /// One row of the invite list. Both setters raise EmailOrNameChanged on every assignment,
        /// even with the same value; the owner attaches the handler when it creates the row.
        /// </summary>
        public class InviteCarerVM
        {
            private string _Email;
            private string _Name;
            public EventHandler EmailOrNameChanged;

            public string Email
            {
                set
                {
                    _Email                                          = value;
                    EmailOrNameChanged?.Invoke(this, EventArgs.Empty);
                }
                get { return _Email; }
            }
            public string Name
            {
                set
                {
                    _Name                                           = value;                    
                    EmailOrNameChanged?.Invoke(this, EventArgs.Empty);
                }
                get { return _Name; }
            }
        }
        public class ProfileVM
        {
            public string Name {set; get;}
        }
        #region INotifyPropertyChanged Members

        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;        

        #endregion
        #region ImageTools
        /// <summary>
        /// The camera check is queued on the main thread, so CameraBtnEnabled is set only after
        /// Initialize returns, while the gallery check below runs synchronously.
        /// </summary>
        private void CheckCameraAvailability()
        {
            Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
            {
                this.CameraBtnEnabled = MediaUtility.IsCameraDeviceSupported(Configuration.Current.LockTheDisplay);
            });
        }
        /// <summary>
        /// The gallery button is enabled unless the gallery is missing, or present without granted
        /// permission.
        /// </summary>
        private void CheckGalleryAvailability()
        {
            MediaAvailability galleryAvailability = MediaUtility.CheckGalleryAccessibility(Configuration.Current.LockTheDisplay);
            this.GalleryBtnEnabled = galleryAvailability != MediaAvailability.NotAvailable && 
                                     galleryAvailability != MediaAvailability.AvailableNoPermisionGranted;
        }
        /// <summary>
        /// With permission granted, the result handler is removed before being added so it is
        /// attached only once, and the photo arrives through SelectImageResult; the file name
        /// follows the pattern name_CAM_IMG_dd_MM_yyyy_HH_mm.jpg. When permission is denied, camera
        /// access is rechecked on the main thread: the button is disabled only if no camera is
        /// available, and a permission dialog is offered when a camera exists but permission was
        /// refused. Any exception detaches the handler.
        /// </summary>
        public async Task TakePhoto()
        {
            IMediaPicker mediaPicker = Dependentor.MediaPicker.Create();
            try
            {
                if (await MediaUtility.RequestCameraPermission())
                {
                    mediaPicker.MediaSelected -= SelectImageResult;
                    mediaPicker.MediaSelected += SelectImageResult;
                    mediaPicker.TakePhotoAsync(string.Format("{0}_CAM_IMG_{1}.jpg", ShortName, DateTime.Now.ToString("dd_MM_yyyy_HH_mm") ), 256, true, true);
                }
                else
                {
                    Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                    {
                        MediaAvailability mediaAvailability = MediaUtility.CheckCameraAccessibility(Configuration.Current.LockTheDisplay);
                        this.CameraBtnEnabled = mediaAvailability != MediaAvailability.NotAvailable;
                        if (mediaAvailability == MediaAvailability.AvailableNoPermisionGranted)
                            ShowInfoDialog?.Invoke(this, MediaUtility.CreateActionDialogForCameraPermission(AppResources.CreateProfile));

                    });
                }
            }
            catch (System.Exception ex)
            {
                mediaPicker.MediaSelected -= SelectImageResult;
            }
        }

        /// <summary>
        /// Follows the same pattern as TakePhoto for the gallery, except that the denial branch
        /// updates GalleryBtnEnabled without switching to the main thread.
        /// </summary>
        public async Task SelectImage()
        {
            IMediaPicker mediaPicker = Dependentor.MediaPicker.Create();
            try
            {
                if (await MediaUtility.RequestGalleryPermission())
                {
                    mediaPicker.MediaSelected -= SelectImageResult;
                    mediaPicker.MediaSelected += SelectImageResult;
                    mediaPicker.SelectGalleryImageAsync(256, true);
                }
                else
                {
                    MediaAvailability state = MediaUtility.CheckGalleryAccessibility(Configuration.Current.LockTheDisplay);
                    this.GalleryBtnEnabled = state != MediaAvailability.NotAvailable;
                    if (state == MediaAvailability.AvailableNoPermisionGranted)
                        ShowInfoDialog?.Invoke( this, MediaUtility.CreateActionDialogForGalleryPermission(AppResources.CreateProfile));
                }
            }
            catch (System.Exception ex)
            {
                mediaPicker.MediaSelected -= SelectImageResult;   
            }
        }
        /// <summary>
        /// Takes ownership of the picked stream, disposing any earlier one first. The preview is
        /// built from FileStorage.CopyStream(rawPhotoData) whenever the image source asks, while
        /// rawPhotoData itself is kept for the upload. A result with no error and no stream changes
        /// nothing, and an error is shown as a toast.
        /// </summary>
        private void SelectImageResult(object sender, MediaPickerArgs args)
        {
            if (string.IsNullOrEmpty(args.Error))
            {
                if (args.MediaStream != null)
                {
                    if (rawPhotoData != null)
                    {
                        rawPhotoData.Dispose();
                        rawPhotoData = null;
                    }

                    rawPhotoData = args.MediaStream;
                    rawPhotoData.Position = 0;
                    Photo = DorveRex.Core.Dependentor.ImageUtility.GlobalInstance.ImageSourceFromStream(() => { return FileStorage.CopyStream(rawPhotoData); });
                    ClearPhotoBtnVisibility = true;
                }
            }
            else
            {
                Dependentor.UserDialogs.GlobalInstance.ErrorToast(args.Error, 3000);
            }
        }
        #endregion
        /// <summary>
        /// Fills UserName, which the consent text and StoreProfile use, then passes the same task
        /// to srv_GetLicencesCompleted, which only checks its status before loading the profiles.
        /// </summary>
        private void srv_GetCurrentUserCompleted( Task<CarerModel> task )
        {
            if (task.Status == TaskStatus.RanToCompletion && task.Result != null)
            {
                this.UserName = task.Result.Name;
                NotifyPropertyChanged("UserName");
                NotifyPropertyChanged("ProfileConsentViewContent");
                srv_GetLicencesCompleted(task);
            }                  
        }
        /// <summary>
        /// Collects the names of profiles that have a location. Aggregate puts each next name in
        /// front, so A, B, C become "C, B, A". With no such profiles, DefaultIfEmpty yields one
        /// null, so Profiles becomes null.
        /// </summary>
        private void srv_GetProfilesCompletedEnd(Task<IEnumerable<ProfileModel>> task)
        {
            if (task.Status == TaskStatus.RanToCompletion)
            {
                string[] profiles = (from p in task.Result where p.MissingLocation == false select p.ShortName).ToArray();
                Profiles = profiles.DefaultIfEmpty().Aggregate((current, next) => next + ", " + current);
                NotifyPropertyChanged("Profiles");

            }
        }
        /// <summary>
        /// Tells the licence view model whether the user already owns any profile without unlimited
        /// profiles.
        /// </summary>
        private void srv_GetProfilesCompleted(Task<IEnumerable<ProfileModel>> task)
        {
            if (task.Status == TaskStatus.RanToCompletion && task.Result != null)
            {
                this.LicencesDataContext.haveOtherSingleProfiles = task.Result.Any(p => !p.UnlimitedNumberOfProfiles);
            }
        }
        private void srv_GetLicencesCompleted(Task task)
        {
            if(task.Status == TaskStatus.RanToCompletion)
            { 
                this.dbService.GetProfilesAsync().ContinueWith(srv_GetProfilesCompleted);
            }
            
        }
        /// <summary>
        /// Handler given to LicencesVM; it shows the same dialog as the server's
        /// already-has-a-Lite-profile error.
        /// </summary>
        private void LicenceNotSelectedLimitedProfiles(object sender, LicenceModelLocalized licence)
        {
            ShowInfoDialog?.Invoke(this, new ShowInfoDialogEventArgs
            {
                Title = AppResources.CreateDisplayProfile,
                Message = AppResources.YouCanHaveOneProfleWithLite,
                OkBtnText = AppResourcesDisplay._OK,
            });
        }
        /// <summary>
        /// Success and failure both end with a matching toast and then SaveCompleted, so the flow
        /// moves on even if the purchase failed. Uninit is called right after the UI work is
        /// queued, not inside it.
        /// </summary>
        private void SubscriptionPurchasedCompleted(Task<String> task)
        {
            Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
            {
                Dependentor.UserDialogs.GlobalInstance.HideLoading();
                if (task.Status == TaskStatus.RanToCompletion)
                {
                    Dependentor.UserDialogs.GlobalInstance.SuccessToast(AppResources.SubscriptionPlanUpdated, 3000);
                }
                else
                {
                    Trace.WriteLine(task.Exception?.Message);
                    Dependentor.UserDialogs.GlobalInstance.ErrorToast(AppResources.FailedToUpdateSubscription, 3000);
                }

                SaveCompleted(this, EventArgs.Empty);
            }); 

            InAppPurchaseService.Uninit();
        }
    }
}
