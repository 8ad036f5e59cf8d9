/*
 * Loads the user's profiles, groups linked ones into expandable group rows, and exposes the
 * visible, filtered and sorted list to a bound view. RefreshModel fetches profiles (linked
 * worksite profiles for organization users, all profiles otherwise) and srvc_GetProfilesCompleted
 * applies the result through the caller's uiThreadRunner. BackedProfiles keeps the full list and
 * FilterProfiles derives Profiles from it, so every change to search text, grouping or expansion
 * goes back through FilterProfiles. After a load, a background task may enable pending profile
 * links and load recent unconfirmed calendar events. Once Start is called, a two-minute timer
 * refreshes online state and missed-event labels from data already loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorveRex.Core;
using DorveRex.Core.LocalModel;
using System.Windows.Input;
using static DorveRex.Core.Dependentor;
using Cyvimex.Core;
using System.Threading.Tasks;
using System.IO;
using Newtonsoft.Json;
using JaltaLin.Contracts;
using DorveRex.Core.Utility;

namespace Cyvimex
{
    public class ProfilesVM : DorveRex.Core.ProfileToolbarCommands<DorveRex.Core.Profile, DorveRex.Core.IDBUserService>,
        System.ComponentModel.INotifyPropertyChanged, DorveRex.Core.IModelRefresher
    {
        /// <summary>
        /// Called by an institution profile's link command with the pending link contract whose
        /// shared profile matches that row, or with null when none matches.
        /// </summary>
        public Action<ProfileToLinkNotificationContract> OnShowProfileLinkOptions;
        public event EventHandler<DorveRex.Core.ProfileEventArgs> ProfileSelected;
        public event EventHandler ProfilesLoaded;

        public event EventHandler LicencePopupClosed;

        /// <summary>
        /// Starts empty so the link command's lookup works before CheckProfilesToLink has finished;
        /// that method replaces the whole sequence.
        /// </summary>
        private IEnumerable<ProfileToLinkNotificationContract> ProfilesToLink { get; set; } = new List<ProfileToLinkNotificationContract>();

        /// <summary>
        /// Runs srvc_GetProfilesCompleted's work; the caller decides which thread that is.
        /// </summary>
        private Action<Action> uiThreadRunner;
        /// <summary>
        /// The base receives null as its second argument; passing loadEventsData as false skips the
        /// background link check and calendar loading after each load.
        /// </summary>
        public ProfilesVM(DorveRex.Core.IDBUserService dbService, Action<Action> uiThreadRunner, bool loadEventsData = true) : base(dbService, null)
        {
            this.uiThreadRunner = uiThreadRunner;

            this.timer = new DorveRex.Core.Timer();

            this.loadEventsData = loadEventsData;

            this.SortAscending = new Cyvimex.Command((p) =>
            {
                this.SortProfAscending();
            }, (p) => true);

            this.SortDescending = new Cyvimex.Command((p) =>
            {
                this.SortProfDescending();
            }, (p) => true);

            this.ProfileSelectedCommand = new Cyvimex.Command((p) =>
            {
                this.ProfileSelectedEvent((DorveRex.Core.Profile)p);
            }, (p) => true);

            // Can execute only while LicenceExpired is true; the LicenceExpired setter asks the
            // command to re-evaluate this.
            this.CloseViewCommand = new Cyvimex.Command((p) =>
            {
                this.LicencePopupClosed?.Invoke(this, EventArgs.Empty);
            }, (p) => this.LicenceExpired);

            this.networkControl = DorveRex.Core.Dependentor.NetworkControl.GlobalInstance;
            // Assigned rather than added with +=, and it only raises PropertyChanged so that bound
            // views read Online again.
            this.networkControl.ConnectedChangedSingle = () =>
            {
                this.NotifyPropertyChanged(nameof(Online));
            };

            // On failure or a null user the generic text is used; InfoText raises no
            // PropertyChanged, so a view sees the new value only if it reads it after it is set.
            dbService.GetCurrentUser().ContinueWith(t =>
            {
                if (t.Status == TaskStatus.RanToCompletion && t.Result != null)
                {
                    InfoText = string.Format(AppResources.ListShowsDisplayProfiles, t.Result.Name);
                }
                else
                {
                    InfoText = AppResources.ListShowsDisplayProfilesUser;
                }
            });
            PageTitle = AppResources.ProfileListInformation;
        }

        DorveRex.Core.INetworkControl networkControl;

        public string Online
        {
            get { return networkControl.Connected() ? AppResources.Online : AppResources.Offline; }
        }

        DorveRex.Core.Profile selectedProfile;

        DorveRex.Core.ITimer timer;
        bool loadEventsData;

        /// <summary>
        /// RefreshStatus returns true on every call.
        /// </summary>
        public void Start()
        {
            this.timer.StartTimer(TimeSpan.FromMinutes(2), this.RefreshStatus);
        }

        public void Stop()
        {
            this.timer.StopTimer();
        }

        /// <summary>
        /// Does not reload events, so labels change only as LeaveTime values pass on the events
        /// loaded earlier.
        /// </summary>
        bool RefreshStatus()
        {
            this.RefreshConnectionStatus();

            if (this._Profiles != null)
            {
                foreach (var prof in this._Profiles)
                {
                    this.RefreshEventsStatus(prof);
                }
            }
            return true;
        }

        /// <summary>
        /// Does nothing before the first load, while _Profiles is still null; a failed query puts
        /// the exception message into Status.
        /// </summary>
        void RefreshConnectionStatus()
        {
            if (this._Profiles != null)
            {
                this.dbService.GetOnlineProfiles().ContinueWith(t =>
                {
                    if (t.Status == TaskStatus.RanToCompletion)
                    {
                        UpdateOnlineStatus(t.Result);
                    }
                    else
                    {
                        this.Status = t.Exception?.Message;
                    }
                });
            }
        }

        /// <summary>
        /// Last contact is rebuilt as now minus the reported minutes, e.g. 5 minutes at 12:00 gives
        /// 11:55. Only SingleProfile rows in the visible Profiles list are matched, so group rows
        /// and subprofiles hidden in collapsed groups keep their old status.
        /// </summary>
        void UpdateOnlineStatus(IEnumerable<ProfileOnlineInfoModel> profilesOnline)
        {
            foreach (var po in profilesOnline.Where(p => p.MinutesSinceContacted.HasValue))
            {
                var prof = this.Profiles.FirstOrDefault(p => p is DorveRex.Core.SingleProfile && ((DorveRex.Core.SingleProfile)p).Id == po.Id);
                if (prof != null)
                {
                    prof.UpdateStatusColor(DateTime.Now.AddMinutes(-po.MinutesSinceContacted.Value));
                    prof.UpdateStatusText(DateTime.Now.AddMinutes(-po.MinutesSinceContacted.Value));
                }
            }
        }

        /// <summary>
        /// Both data sources continue into srvc_GetProfilesCompleted, which clears PageBusy and
        /// Status again.
        /// </summary>
        public void RefreshModel()
        {
            this.Status = AppResourcesDisplay.Loading;
            this.PageBusy = true;

            this.NotifyPropertyChanged(nameof(PageBusy));
            this.NotifyPropertyChanged(nameof(PageTitle));
            this.NotifyPropertyChanged(nameof(DisplayProfilesOverviewLabel));
            this.NotifyPropertyChanged(nameof(ClickToOpenProfileLabel));
            this.NotifyPropertyChanged(nameof(BannerText));
            this.NotifyPropertyChanged(nameof(ShowBanner));

            if (this.dbService.OrganizationUser)
            {
                this.dbService.GetLinkedProfilesWorksiteUser().ContinueWith(srvc_GetProfilesCompleted);
            }
            else
            {
                this.dbService.GetProfilesAsync().ContinueWith(srvc_GetProfilesCompleted);
            }
        }

        /// <summary>
        /// Wraps already fetched profiles in a completed task so that they take the same path as a
        /// service result; unlike the other overload it raises no banner notifications.
        /// </summary>
        public void RefreshModel(IEnumerable<ProfileModel> profiles)
        {
            this.Status = AppResourcesDisplay.Loading;
            this.PageBusy = true;

            this.NotifyPropertyChanged(nameof(PageBusy));
            this.NotifyPropertyChanged(nameof(PageTitle));
            this.NotifyPropertyChanged(nameof(DisplayProfilesOverviewLabel));
            this.NotifyPropertyChanged(nameof(ClickToOpenProfileLabel));

            srvc_GetProfilesCompleted(Task.FromResult<IEnumerable<ProfileModel>>(profiles));
        }

        /// <summary>
        /// On a failed or cancelled task only Status is set, and the previous BackedProfiles and
        /// Profiles stay in place.
        /// </summary>
        private void srvc_GetProfilesCompleted(Task<IEnumerable<ProfileModel>> task)
        {
            this.uiThreadRunner(() =>
            {
                this.PageBusy = false;
                this.NotifyPropertyChanged(nameof(PageBusy));
                if (task.Status != TaskStatus.RanToCompletion)
                {
                    this.Status = task.Exception?.Message;
                    return;
                }

                // Profiles with a missing location or marked deleted are dropped before grouping.
                var backedProfiles = task.Result
                                        .Where(p => !p.MissingLocation && !p.Deleted)
                                        .Select(p => new DorveRex.Core.SingleProfile(p))
                                        .OrderBy(p => p.SortingName).ToList();

                // Profiles is derived from BackedProfiles, so FilterProfiles must run before the
                // loop below reads Profiles.
                BackedProfiles = ProcessLinkedProfiles(backedProfiles);

                FilterProfiles();
                // Iterates only the visible list, so subprofiles hidden inside collapsed groups
                // get no licence text, photo or link command in this pass.
                foreach (var prof in Profiles)
                {
                    // Institution profiles get no licence text.
                    prof.LicenceExpiredText = prof.InstitutionProfile ? null : CreateLicenceValidityText(prof);
                    if (prof.HasImage && !prof.Linked)
                    {
                        // The image is fetched by the stream factory, which blocks on the async
                        // call's Result when it is invoked; linked profiles are skipped.
                        prof.Photo = DorveRex.Core.Dependentor.ImageUtility.GlobalInstance.ImageSourceFromStream(() => this.dbService.SelectProfile(prof.DefaultSingleProfile.Id).GetProfileImageDataAsync().Result);
                    }
                    // Can execute only after CheckProfilesToLink has set ProfileLinkEnabled; the
                    // contract is matched by its shared profile Id against the row's SingleId.
                    if (prof.InstitutionProfile) prof.ShowProfileLinkOptions = new Cyvimex.Command(p =>
                    {
                        this.OnShowProfileLinkOptions?.Invoke(ProfilesToLink.FirstOrDefault(pl => pl.SharedProfile?.Id == ((DorveRex.Core.Profile)p).ID.SingleId));
                    }, p => prof.ProfileLinkEnabled);
                }

                RefreshConnectionStatus();
                if (this.loadEventsData)
                {
                    // The link check is awaited before events load, and runs only for
                    // non-organization users outside display-only mode.
                    Task.Run(async () =>
                    {
                        if(!dbService.OrganizationUser && !Configuration.Current.DisplayOnly)
                        {
                            await CheckProfilesToLink();
                        }
                        await SetEventsStatus();
                    });
                }
                // Raised before the background link and event work has finished.
                ProfilesLoaded?.Invoke(this, EventArgs.Empty);
                // Shows the add button only when the visible list is empty and create permission
                // is granted; the getter also hides it for organization users.
                dbService.PermissionRepository.HasPermissionAsync(LocationPermissions.CreateProfile).ContinueWith(t =>
                {
                    if(t.Status == TaskStatus.RanToCompletion) this.AddProfileVisible = this.Profiles.Count == 0 && t.Result;
                }
                );
                // An empty Status makes SatusVisible false.
                this.Status = string.Empty;
            }
            );
        }

        /// <summary>
        /// Any exception is swallowed, leaving ProfilesToLink as it was; enabling happens on the
        /// main thread because it changes bound rows.
        /// </summary>
        async Task CheckProfilesToLink()
        {
            try
            {
                ProfilesToLink = await dbService.GetPendingProfilesToLink();
                Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() => {
                    foreach (var profiletoLink in ProfilesToLink)
                    {
                        // Only rows in the visible list can be enabled.
                        var prof = Profiles.FirstOrDefault(p => p.ID.SingleId == profiletoLink.SharedProfile.Id);
                        if (prof != null) prof.ProfileLinkEnabled = true;
                    }
                });
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Home users and the display-only app build one group for each default-link profile, and
        /// organization users build one for each institution profile with a link id. Each group
        /// holds every profile with the same link id, default first. E.g. home profiles A (default,
        /// link 7), B (institution, link 7) and C (no link) give one group [A, B] plus single rows
        /// A, B and C. For organization users only institution profiles are added as single rows.
        /// </summary>
        List<DorveRex.Core.Profile> ProcessLinkedProfiles(List<DorveRex.Core.SingleProfile> backedProfiles)
        {
            var forHomeUserOrDisplayApp = !dbService.OrganizationUser || Configuration.Current.DisplayOnly;
            var processableProfiles = forHomeUserOrDisplayApp ? backedProfiles.Where(p => p.ProfileLinkDefault) : backedProfiles.Where(p => p.InstitutionProfile && p.ProfileLinkId.HasValue);
            var groupProfiles = processableProfiles
                .Select(p =>
                {
                    var lprofs = backedProfiles.Where(sp => sp.ProfileLinkId == p.ProfileLinkId).OrderByDescending(sp => sp.ProfileLinkDefault).ToArray();
                    // The linked ID carries all member ids plus the anchor profile's id and link
                    // id.
                    return new DorveRex.Core.MultiProfile(p, lprofs, new LinkedProfileID(lprofs.Select(sp => sp.Id).ToList(), p.ProfileModel.Id, p.ProfileModel.ProfileLinkId.Value));
                }
                ).ToList();

            foreach (var multiprof in groupProfiles)
            {
                foreach (var subprof in multiprof.SubProfiles)
                {
                    subprof.Linked = true;
                    subprof.GroupProfile = multiprof;
                    // Every member's sorting name starts with the group's short name and then
                    // "(org)" or "(home)", so a group's members sort next to each other.
                    subprof.SortingName = multiprof.ShortName + "/" + (subprof.InstitutionProfile ? "(org)" : "(home)") + subprof.ShortName;
                }
                // Expanding or collapsing a group runs FilterProfiles again, so its subprofiles
                // appear or disappear.
                multiprof.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == nameof(DorveRex.Core.MultiProfile.Expanded))
                    {
                        FilterProfiles();
                    }
                };
            }

            foreach (var prof in backedProfiles)
            {
                if (!prof.InstitutionProfile)
                {
                    prof.ShowProfileLinkInfoCommand = new Cyvimex.Command(p => {
                        ShowPopupMessage(new DorveRex.Core.ShowInfoDialogEventArgs
                        {
                            Message = AppResources.ThisPrivateProfileIsShared,
                            OkBtnText = AppResourcesDisplay._OK
                        });
                    }, p => prof.ProfileSharedInfoVisible);
                    // Set after the command is created; the command's can-execute reads this flag
                    // each time it is evaluated.
                    prof.ProfileSharedInfoVisible = !prof.GroupMasterProfile && (prof.Linked || prof.ProfileLinkId.HasValue);
                }
            }

            // Group rows come first here, but FilterProfiles later sorts the whole list by
            // SortingName.
            var result = groupProfiles.Select(g => (DorveRex.Core.Profile)g).ToList();
            result.AddRange(backedProfiles.Where(p => forHomeUserOrDisplayApp || p.InstitutionProfile).Select(p => (DorveRex.Core.Profile)p));
            return result;
        }

        /// <summary>
        /// For a trial, the text is: ended once the trial end date has passed, nothing if payment
        /// is set up, otherwise "expires in" with the day count, or "expires today" at zero days.
        /// For a paid licence past its end date the text is a payment issue while payment is
        /// pending and expired otherwise; before the end date a grace period gives a payment issue
        /// and anything else gives null.
        /// </summary>
        private string CreateLicenceValidityText(DorveRex.Core.Profile profile)
        {
            var currentDate = DateTime.UtcNow;
            var subscriptionStatus = new MobileSubscriptions(profile.TrialEndDate, profile.LicenceEndDate, profile.LicenceStatus, currentDate);
            var daysLeft = subscriptionStatus.CalculateDaysBeforeExpiry();
            return (subscriptionStatus.IsTrialLicence) ?
                    (currentDate >= profile.TrialEndDate.Value) ? AppResources.TrialHasEnded : profile.IsPaymentSetup ? null :
                        daysLeft > 0 ? $"{AppResources.TrialExpiresIn} {FormatDaysLeft(profile, daysLeft, subscriptionStatus)}" : AppResources.TrialExpiresToday
                   : currentDate >= profile.LicenceEndDate ? subscriptionStatus.IsPaymentPendingState ? AppResources.PaymentIssue : AppResources.LicenceHasExpired : subscriptionStatus.IsInGracePeriod ? AppResources.PaymentIssue : null;
        }

        /// <summary>
        /// Also colours the status text red when 3 or fewer days are left and black otherwise, so 2
        /// days gives red and 4 gives black.
        /// </summary>
        private string FormatDaysLeft(DorveRex.Core.Profile profile, int daysLeft, MobileSubscriptions subscriptionStatus)
        {
            profile.LicenceStatusTextColor = daysLeft <= 3 ? Drawing.GlobalInstance.ColorRed : Drawing.GlobalInstance.ColorFromHex("#000000");
            return subscriptionStatus.CreateDaysToExpireMessage(daysLeft);
        }

        public ICommand SortAscending { get; set; }
        public ICommand SortDescending { get; set; }
        public ICommand ProfileSelectedCommand { get; set; }
        public ICommand CloseViewCommand { get; set; }
        public ICommand SystemMessageBannerCommand { get; internal set; }
        public string InfoText { get; set; }
        public string PageTitle { get; set; }
        public int ProfilesCount { get { return Profiles != null ? Profiles.Count() : 0; } }

        public bool SatusVisible
        {
            get
            {
                return !string.IsNullOrWhiteSpace(this.Status);
            }
        }

        private string _Status;
        public string Status
        {
            get { return this._Status; }
            set
            {
                if (this._Status != value)
                {
                    this._Status = value;
                    this.NotifyPropertyChanged(nameof(Status));
                    this.NotifyPropertyChanged(nameof(SatusVisible));
                }
            }
        }

        public bool IsProfileSelected { get; set; }

        public bool PageBusy { get; set; }

        public object ListSelectionColor { get; set; }

        public string ClickToOpenProfileLabel => AppResources.ClickToOpenProfile;
        
        /// <summary>
        /// Logged-in organization users see a fixed product label instead of the localized text.
        /// </summary>
        public string DisplayProfilesOverviewLabel => dbService.IsLoggedIn() && dbService.OrganizationUser ? "Cyvimex": AppResources.DisplayProfilesOverview;
        #region INotifyPropertyChanged implement

        private void NotifyPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        #endregion

        /// <summary>
        /// Holds only the visible rows; the setter notifies only when the reference changes, which
        /// is why filtering and sorting always build a new list.
        /// </summary>
        private IList<DorveRex.Core.Profile> _Profiles;
        public IList<DorveRex.Core.Profile> Profiles
        {
            get { return this._Profiles; }

            set
            {
                if (this._Profiles != value)
                {
                    this._Profiles = value;
                    NotifyPropertyChanged(nameof(Profiles));
                }
            }
        }

        private bool _AddProfileVisible;
        public bool AddProfileVisible
        {
            get { return this._AddProfileVisible && !this.dbService.OrganizationUser; }
            set
            {
                if (this._AddProfileVisible != value)
                {
                    this._AddProfileVisible = value;
                    this.NotifyPropertyChanged(nameof(AddProfileVisible));
                }
            }
        }
        /// <summary>
        /// The full unfiltered list of group rows and all their members; null until the first
        /// successful load.
        /// </summary>
        List<DorveRex.Core.Profile> BackedProfiles;
        string _SearchFilterText;
        /// <summary>
        /// Setting the text filters the list at once; no notification is raised for
        /// SearchFilterText itself.
        /// </summary>
        public string SearchFilterText
        {
            get
            {
                return this._SearchFilterText;
            }
            set
            {
                if (this._SearchFilterText != value)
                {
                    this._SearchFilterText = value;
                    this.FilterProfiles();
                }
            }
        }

        public bool ShowProfileBtnVis { get; set; }

        private bool _LicenceExpired;

        public bool LicenceExpired
        {
            get
            {
                return this._LicenceExpired;
            }
            set
            {
                if (this._LicenceExpired != value)
                {
                    _LicenceExpired = value;
                    ((Cyvimex.Command)CloseViewCommand).CanActionInvalid();
                    this.NotifyPropertyChanged(nameof(LicenceExpired));
                }
            }
        }
        private bool _IsTrialLicence;

        public bool IsTrialLicence
        {
            get
            {
                return this._IsTrialLicence;
            }
            set
            {
                if (this._IsTrialLicence != value)
                {
                    _IsTrialLicence = value;
                    this.NotifyPropertyChanged(nameof(IsTrialLicence));
                }
            }
        }
        /// <summary>
        /// Hidden when there is no system message, when the user belongs to an organization, or
        /// when the message is deleted; otherwise the per-user flag decides, and users with no
        /// entry see the banner.
        /// </summary>
        public bool ShowBanner
        {
            get
            {
                return Configuration.Current.SystemMessage != null && !dbService.OrganizationUser && !Configuration.Current.SystemMessage.Deleted ?
                                (Configuration.Current.SystemMessage.ShowBanner.ContainsKey(dbService.UserId) ? Configuration.Current.SystemMessage.ShowBanner[dbService.UserId] : true) :
                                false;
            }
        }
        public string BannerText => Configuration.Current.SystemMessage?.Title;

        /// <summary>
        /// Matching is a case-insensitive prefix test, so "an" matches "Anna" but not "Joanna"; the
        /// final sort is culture-aware and ignores case.
        /// </summary>
        private void FilterProfiles()
        {
            IEnumerable<DorveRex.Core.Profile> profilesToShow = this.BackedProfiles;
            if (profilesToShow == null)
            {
                return;
            }

            if (!string.IsNullOrWhiteSpace(this.SearchFilterText))
            {
                profilesToShow = profilesToShow.Where(t => t.Name.ToLower().StartsWith(this.SearchFilterText.ToLower()));
            }
            // Hide all profiles which are part of a group profile having Expanded== false - only group profiles are shown
            this.Profiles = profilesToShow.Where(p => p.GroupProfile == null || p.GroupProfile.Expanded).OrderBy(sp => sp.SortingName, StringComparer.Create(CultureSettings.CurrentCulture, true)).ToList();
        }

        /// <summary>
        /// Reorders only the visible list with a case-sensitive comparer; the next FilterProfiles
        /// call restores its own case-insensitive order.
        /// </summary>
        private void SortProfAscending()
        {
            this.Profiles = _Profiles.OrderBy(p => p.SortingName, StringComparer.Create(CultureSettings.CurrentCulture, false)).ToList();
        }

        private void SortProfDescending()
        {
            this.Profiles = _Profiles.OrderByDescending(p => p.SortingName, StringComparer.Create(CultureSettings.CurrentCulture, false)).ToList();
        }

        /// <summary>
        /// The highlight is applied only when the list has more than one row, and the previous
        /// row's highlight is cleared first. A null selection clears the name and Profile but
        /// leaves LicenceExpired and IsTrialLicence unchanged.
        /// </summary>
        private void ProfileSelectedEvent(DorveRex.Core.Profile profile)
        {
            this.ShowProfileBtnVis = profile != null;
            if (this.selectedProfile != null && this.selectedProfile != profile)
            {
                this.selectedProfile.SelectionColor = Drawing.GlobalInstance.ColorTransparent;
            }
            this.selectedProfile = profile;

            if (this.selectedProfile != null && this._Profiles.Count > 1)
            {
                this.selectedProfile.SelectionColor = this.ListSelectionColor;
            }

            if (this.selectedProfile == null)
            {
                this.IsProfileSelected = false;
                this.ProfileName = null;
                this.Profile = null;
            }
            else
            {
                this.IsProfileSelected = true;
                this.ProfileName = this.selectedProfile.Name;
                this.LicenceExpired = profile.LicenceExpired;
                this.IsTrialLicence = profile.IsTrialLicence;
            }

            this.NotifyPropertyChanged(nameof(IsProfileSelected));
            this.NotifyPropertyChanged(nameof(ShowProfileBtnVis));

            if (this.ProfileSelected != null && this.selectedProfile != null)
            {
                this.ProfileSelected(this, new DorveRex.Core.ProfileEventArgs()
                {
                    Profile = selectedProfile
                });
                // After handlers are notified the row is set back to transparent, so the highlight
                // does not stay on the row.
                this.selectedProfile.SelectionColor = Drawing.GlobalInstance.ColorTransparent;
            }
        }

        /// <summary>
        /// Visits visible profiles one at a time, and only those with calendar view permission. It
        /// takes occurrences from the last 24 hours that are neither confirmed nor cancelled and
        /// that require confirmation, so every kept event ends up NotDone. Errors are swallowed per
        /// profile.
        /// </summary>
        async Task SetEventsStatus()
        {
            foreach (var prof in _Profiles)
            {
                try
                {
                    var db = this.dbService.SelectProfile(prof.ID);
                    if(db.PermissionRepository.HasViewPermission(prof.ID, ProfileAccessModules.Calendar)) 
                    {
                        // While this is true the timer's RefreshEventsStatus skips the profile, so
                        // it never reads a list that is half replaced.
                        prof.DataReloading = true;
                        var events = await db.GetAllCalendarOccurrencesAsync(DateTime.Now.AddDays(-1), DateTime.Now, false);
                        prof.NotDoneEvents = events
                                                .Where(e => !e.Item.Confirmed.HasValue && !e.Item.Cancelled.HasValue && e.Item.ConfirmationRequired)
                                                .Select(e => new EventVM
                                                {
                                                    ForProfile = prof.Select(e.ForProfileId),
                                                    Done = e.Item.Confirmed.HasValue ? EventDoneStatus.Done : e.Item.Cancelled.HasValue ? EventDoneStatus.Cancelled : EventDoneStatus.NotDone,
                                                    ID = e.Item.EventScheduleId,
                                                    TimeText = e.Item.FullDay ? AppResources.WholeDay : e.Item.Time.ToString("HH:mm"),
                                                    Title = e.Item.Title,
                                                    LeaveTime = e.Item.LeaveTime,
                                                    ValidFrom = e.Item.Time,
                                                    ConfirmationRequested = e.Item.ConfirmationRequired,
                                                    Readonly = e.Item.Readonly
                                                }).ToList(); ;
                        prof.DataReloading = false;
                        RefreshEventsStatus(prof);
                    }
                }
                catch (Exception ex)
                {
                }
                // Reset again here so that a profile whose load threw is not skipped by the timer
                // for good.
                prof.DataReloading = false;
            }
        }

        /// <summary>
        /// Counts the loaded events whose LeaveTime has passed. One event gives a today or
        /// yesterday label taken from its ValidFrom date, several give the missed-events text, and
        /// none clears the label. E.g. events leaving at 08:00 and 09:30, checked at 10:00, give
        /// the missed-events text; a null event list leaves the label unchanged.
        /// </summary>
        void RefreshEventsStatus(DorveRex.Core.Profile prof)
        {
            if (!prof.DataReloading)
            {
                if (prof.NotDoneEvents != null)
                {
                    var openEvents = prof.NotDoneEvents.Count(ev => ev.LeaveTime < DateTime.Now);
                    if (openEvents == 1)
                    {
                        var first = prof.NotDoneEvents.First(ev => ev.LeaveTime < DateTime.Now);
                        prof.NotDoneEventLabel = first.ValidFrom.Date == DateTime.Today
                            ? String.Format(AppResources.TodayAtColonParams, first.TimeText, first.Title)
                            : String.Format(AppResources.YesterdayAtColonParams, first.TimeText, first.Title);
                    }
                    else if (openEvents > 1)
                    {
                        prof.NotDoneEventLabel = AppResources.MissedEventsIn24hours;
                    }
                    else
                    {
                        prof.NotDoneEventLabel = null;
                    }
                }
            }
        }
    }
}
