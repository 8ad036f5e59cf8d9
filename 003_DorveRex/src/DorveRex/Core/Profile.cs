using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Cyvimex.Core;
using DorveRex.Core.LocalModel;
using DorveRex.Core.Utility;
using JaltaLin.Contracts;

namespace DorveRex.Core
{
    /// <summary>
    /// A profile as the views show it: one person (SingleProfile) or a group of linked profiles
    /// (MultiProfile). Values come from the ProfileModel; list state (selection, status, missed
    /// events) is kept here.
    /// </summary>
    public abstract class Profile : INotifyPropertyChanged
    {
        protected bool videoEnabled;

        protected Profile(ProfileModel model)
        {
            ApplyProfileModel(model);
            SortingName = model.ShortName;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Copies the model's values; the model itself is kept for the rest.
        /// </summary>
        protected void ApplyProfileModel(ProfileModel model)
        {
            ProfileModel = model;
            Name = model.ShortName;
            ShortName = model.ShortName;
            ProfileLinkDefault = model.ProfileLinkDefault;
            AllowVideo = model.AllowVideo;
            videoEnabled = model.VideoEnabled();
            TrialEndDate = model.TrialEndDate;
            LicenceEndDate = model.LicenceEndDate;
            IsPaymentSetup = model.IsPaymentSetup;
            IsTrialLicence = new MobileSubscriptions(model.TrialEndDate, model.LicenceEndDate, model.LicenceStatus, DateTime.UtcNow).IsTrialLicence;
            HasCommunicationLog = model.HasCommunicationLog;
            HasLifeStory = model.HasLifeStory;
            InfoCards = model.InfoCards;
            HasGuestbook = model.HasGuestbook;
            LicenceExpired = IsLicenceExpired();
            UpdateStatusColor(model.LastContacted);
            UpdateStatusText(model.LastContacted);
        }

        public ProfileModel ProfileModel { get; private set; }

        public ProfileID ID { get; protected set; }

        /// <summary>
        /// The profile id; for a group, that of its main profile.
        /// </summary>
        public Guid Id => ProfileModel.Id;

        public string Name { get; protected set; }

        public string ShortName { get; protected set; }

        /// <summary>
        /// Name used for ordering the list; members of a group get the group name in front.
        /// </summary>
        public string SortingName { get; set; }

        public bool ProfileLinkDefault { get; protected set; }

        public Guid? ProfileLinkId => ProfileModel.ProfileLinkId;

        public bool InstitutionProfile => ProfileModel.InstitutionProfile;

        public string OrganizationName => ProfileModel.OrganizationName;

        public bool HasImage => ProfileModel.HasImage;

        public string VideoAccount => ProfileModel.VideoAccount;

        public bool AllowVideo { get; protected set; }

        public bool VideoEnabled()
        {
            return videoEnabled;
        }

        #region licence
        public bool IsTrialLicence { get; protected set; }
        public bool IsPaymentSetup { get; protected set; }
        public DateTime? TrialEndDate { get; protected set; }
        public DateTime? LicenceEndDate { get; protected set; }
        public SubscriptionState? LicenceStatus => ProfileModel.LicenceStatus;
        public bool LicenceExpired { get; protected set; }

        /// <summary>
        /// Institution profiles never expire; others once the trial or licence end date has passed
        /// or the licence is marked expired.
        /// </summary>
        public bool IsLicenceExpired()
        {
            return !InstitutionProfile && new MobileSubscriptions(TrialEndDate, LicenceEndDate, LicenceStatus, DateTime.UtcNow).IsExpired;
        }

        private string _LicenceExpiredText;
        public string LicenceExpiredText
        {
            get => _LicenceExpiredText;
            set
            {
                _LicenceExpiredText = value;
                NotifyPropertyChanged(nameof(LicenceExpiredText));
                NotifyPropertyChanged(nameof(LicenceExpiredTextVisible));
            }
        }

        public bool LicenceExpiredTextVisible => !string.IsNullOrEmpty(LicenceExpiredText);

        private object _LicenceStatusTextColor;
        public object LicenceStatusTextColor
        {
            get => _LicenceStatusTextColor;
            set { _LicenceStatusTextColor = value; NotifyPropertyChanged(nameof(LicenceStatusTextColor)); }
        }
        #endregion

        #region features
        public bool HasCommunicationLog { get; protected set; }
        public bool HasLifeStory { get; protected set; }
        public bool InfoCards { get; protected set; }
        public bool HasGuestbook { get; protected set; }
        public bool HasADL => ProfileModel.HasADL;
        public bool HasIndividualPlan => ProfileModel.HasIndividualPlan;
        public bool HasEventDisplayOptions => ProfileModel.HasEventDisplayOptions;
        public bool HasEventsSharing => ProfileModel.HasEventsSharing;
        public bool HasCarerChangesEventsStatus => ProfileModel.HasCarerChangesEventsStatus;
        public bool GroupedEvents => ProfileModel.GroupedEvents;
        public bool ShowDoneForAllEvents => ProfileModel.ShowDoneForAllEvents;
        public int PhotosLimit => ProfileModel.PhotosLimit;
        public int CarersLimit => ProfileModel.CarersLimit;
        public bool CarersUnlimited => ProfileModel.CarersUnlimited;
        public bool ShowPhotoTitleAbove => ProfileModel.ShowPhotoTitleAbove;
        public bool ShowPhotoTitleBelow => ProfileModel.ShowPhotoTitleBelow;
        public ProfileContract.PhotoTransitionInterval PhotoGalleryTransitionInterval => ProfileModel.PhotoGalleryTransitionInterval;
        #endregion

        #region group
        public virtual bool Expanded => false;

        public virtual bool Colapsed => false;

        public virtual bool GroupMasterProfile => false;

        public virtual bool QueryDataForGroup => false;

        /// <summary>
        /// The single profile that stands for this one where one person is needed.
        /// </summary>
        public abstract SingleProfile DefaultSingleProfile { get; }

        /// <summary>
        /// The single profile with the given id within this one, or null.
        /// </summary>
        public abstract SingleProfile Select(Guid profileId);

        /// <summary>
        /// Reloads the profile's data; null when it no longer exists.
        /// </summary>
        public abstract Task<Profile> RefreshProfile(IDBUserService db);
        #endregion

        #region list state
        /// <summary>
        /// True when the profile is a member of a group.
        /// </summary>
        public bool Linked { get; set; }

        /// <summary>
        /// The group the profile belongs to, or null.
        /// </summary>
        public MultiProfile GroupProfile { get; set; }

        /// <summary>
        /// Members of a group are indented under it.
        /// </summary>
        public double ListIndent => Linked ? 20 : 0;

        public string EmbeddedPhoto => "DorveRex.XForms.Images.Profile.png";

        private object _Photo;
        public object Photo
        {
            get => _Photo;
            set { _Photo = value; NotifyPropertyChanged(nameof(Photo)); }
        }

        private object _SelectionColor;
        public object SelectionColor
        {
            get => _SelectionColor;
            set { _SelectionColor = value; NotifyPropertyChanged(nameof(SelectionColor)); }
        }

        public object StatusColor { get; private set; }

        public string StatusText { get; private set; }

        /// <summary>
        /// Online when the profile's device was in contact within the last five minutes.
        /// </summary>
        public void UpdateStatusColor(DateTime? lastContacted)
        {
            var drawing = Dependentor.Drawing.GlobalInstanceIfExists;
            if (drawing != null)
                StatusColor = lastContacted == null ? drawing.ColorTransparent : IsOnline(lastContacted) ? drawing.ColorGreen : drawing.ColorGray;
            NotifyPropertyChanged(nameof(StatusColor));
        }

        public void UpdateStatusText(DateTime? lastContacted)
        {
            StatusText = lastContacted == null ? null : IsOnline(lastContacted) ? AppResources.Online : AppResources.Offline;
            NotifyPropertyChanged(nameof(StatusText));
        }

        private static bool IsOnline(DateTime? lastContacted)
        {
            return lastContacted != null && DateTime.Now - lastContacted.Value < TimeSpan.FromMinutes(5);
        }

        private bool _ProfileLinkEnabled;
        public bool ProfileLinkEnabled
        {
            get => _ProfileLinkEnabled;
            set
            {
                _ProfileLinkEnabled = value;
                NotifyPropertyChanged(nameof(ProfileLinkEnabled));
                (ShowProfileLinkOptions as Cyvimex.Command)?.CanActionInvalid();
            }
        }

        public ICommand ShowProfileLinkOptions { get; set; }

        private bool _ProfileSharedInfoVisible;
        public bool ProfileSharedInfoVisible
        {
            get => _ProfileSharedInfoVisible;
            set
            {
                _ProfileSharedInfoVisible = value;
                NotifyPropertyChanged(nameof(ProfileSharedInfoVisible));
                (ShowProfileLinkInfoCommand as Cyvimex.Command)?.CanActionInvalid();
            }
        }

        public ICommand ShowProfileLinkInfoCommand { get; set; }

        /// <summary>
        /// True while the missed events are being loaded.
        /// </summary>
        public bool DataReloading { get; set; }

        public List<EventVM> NotDoneEvents { get; set; }

        private string _NotDoneEventLabel;
        public string NotDoneEventLabel
        {
            get => _NotDoneEventLabel;
            set
            {
                _NotDoneEventLabel = value;
                NotifyPropertyChanged(nameof(NotDoneEventLabel));
                NotifyPropertyChanged(nameof(NotDoneEventLabelVisible));
                NotifyPropertyChanged(nameof(NotDoneEventVisible));
            }
        }

        public bool NotDoneEventLabelVisible => !string.IsNullOrEmpty(NotDoneEventLabel);

        public bool NotDoneEventVisible => NotDoneEventLabelVisible;
        #endregion
    }
}
