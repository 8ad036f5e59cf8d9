/*
 * Represents a group of linked profiles as one profile, keeping the main single profile it was
 * built from and the sub profiles, and deriving the group's licence, trial, payment, feature and
 * status values from them. The constructor and RefreshProfile both assign SubProfiles before
 * calling ApplyGroupProperties, which enumerates them. RefreshProfile reloads every id in ID.Ids
 * and updates this same instance, while Expand changes the expanded and collapsed state.
 */
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using DorveRex.Core.HelperModels;
using System;
using DorveRex.Core.LocalModel;

namespace DorveRex.Core
{
    public class MultiProfile : Profile
    {
        /// <summary>
        /// Changed only through Expand, so that change notifications are raised.
        /// </summary>
        private bool _Expanded;
        public IEnumerable<SingleProfile> SubProfiles { get; private set; }

        public override bool Expanded { get => _Expanded; }

        /// <summary>
        /// True only when the group is not expanded and its main profile is the link default; a
        /// null main profile gives false.
        /// </summary>
        public override bool Colapsed { get => !Expanded && defaultProfile?.ProfileLinkDefault == true; }

        public void Expand(bool value)
        {
            // Unchanged values raise no notifications; Colapsed is raised too because it is
            // computed from Expanded.
            if (_Expanded != value)
            {
                _Expanded = value;
                NotifyPropertyChanged(nameof(Expanded));
                NotifyPropertyChanged(nameof(Colapsed));
            }
        }

        public override SingleProfile DefaultSingleProfile
        {
            get { return defaultProfile; }
        }
        private SingleProfile defaultProfile { get; set; }

        public override bool GroupMasterProfile
        {
            get { return defaultProfile.ProfileLinkDefault && !defaultProfile.InstitutionProfile && SubProfiles?.Any() == true; }
        }

        public override bool QueryDataForGroup
        {
            // Group data is queried when there are sub profiles and the main profile is either the
            // link default or a linked institution profile.
            get { return SubProfiles?.Any() == true && (defaultProfile.ProfileLinkDefault || (defaultProfile.ProfileLinkId.HasValue && defaultProfile.InstitutionProfile)); }
        }

        public MultiProfile(SingleProfile mainProfileModel, IEnumerable<SingleProfile> subProfiles, ProfileID profileID)
            : base(mainProfileModel.ProfileModel)
        {
            ID = profileID;
            SubProfiles = subProfiles;
            defaultProfile = mainProfileModel;
            ApplyGroupProperties();
        }

        // This method is used during creation of the profile instance and during refresh.
        private void ApplyGroupProperties()
        {
            ShortName = Name;
            ProfileLinkDefault = false;
            AllowVideo = SubProfiles.Any(p => p.AllowVideo);
            videoEnabled = SubProfiles.Any(p => p.VideoEnabled());

            IsTrialLicence = false;
            // Payment counts as set up unless a qualifying sub profile in the loops below supplies
            // its own value.
            IsPaymentSetup = true;
            bool trialEndDateIsSet = false;

            // Keeps the earliest trial end among sub profiles whose payment is not set up; for
            // example, unpaid trials ending on day 10 and day 5 leave day 5 and IsPaymentSetup
            // false.
            foreach (var subProfile in SubProfiles)
            {
                if (subProfile.TrialEndDate != null && subProfile.IsPaymentSetup == false)
                {
                    trialEndDateIsSet = true;
                    if (TrialEndDate != null)
                    {
                        if (TrialEndDate > subProfile.TrialEndDate)
                        {
                            TrialEndDate = subProfile.TrialEndDate;
                            IsPaymentSetup = subProfile.IsPaymentSetup;
                        }
                    }
                    else
                    {
                        TrialEndDate = subProfile.TrialEndDate;
                        IsPaymentSetup = subProfile.IsPaymentSetup;
                    }
                }
            }
            foreach (var subProfile in SubProfiles)
            {
                // We take the earliest licence end date only if no profile has the trial date set or if the sub profile's licence has ended
                if (subProfile.LicenceEndDate != null && (!trialEndDateIsSet || DateTime.UtcNow >= subProfile.LicenceEndDate.Value))
                {
                    if (LicenceEndDate != null)
                    {
                        // The sub profile with the earliest qualifying licence end also decides
                        // IsPaymentSetup, overwriting any value set in the trial pass.
                        if (LicenceEndDate > subProfile.LicenceEndDate)
                        {
                            LicenceEndDate = subProfile.LicenceEndDate;
                            IsPaymentSetup = subProfile.IsPaymentSetup;
                        }
                    }
                    else
                    {
                        LicenceEndDate = subProfile.LicenceEndDate;
                        IsPaymentSetup = subProfile.IsPaymentSetup;
                    }
                }
            }
            LicenceExpired = IsLicenceExpired();

            // Each feature flag is on when any sub profile has it.
            HasCommunicationLog = SubProfiles.Any(sp => sp.HasCommunicationLog);
            HasLifeStory = SubProfiles.Any(sp => sp.HasLifeStory);
            InfoCards = SubProfiles.Any(sp => sp.InfoCards);
            HasGuestbook = SubProfiles.Any(sp => sp.HasGuestbook);

            // Status is based on the most recent contact time across all sub profiles.
            UpdateStatusColor(SubProfiles.Max(sp => sp.ProfileModel.LastContacted));
            UpdateStatusText(SubProfiles.Max(sp => sp.ProfileModel.LastContacted));
        }

        public override async Task<Profile> RefreshProfile(IDBUserService db)
        {
            // Loads every profile id of the group concurrently; the results keep the order of
            // ID.Ids.
            var profileModels = await Task.WhenAll(ID.Ids.Select(p => db.GetProfileAsync(p)));

            if (!profileModels.Any())
            {
                // If no profile is available return null.
                return null;
            }
            else
            {
                // The main profile stays the one the group was made with.
                var main = profileModels.FirstOrDefault(p => p != null && p.Id == Id);
                if (main == null)
                {
                    return null;
                }

                ApplyProfileModel(main);
                // Sub profiles are rebuilt from all loaded models, while defaultProfile keeps the
                // instance given to the constructor.
                SubProfiles = profileModels.Select(p => new SingleProfile(p)).ToList();
                ApplyGroupProperties();
            }

            return this;
        }

        public override SingleProfile Select(Guid profileId)
        {
            // Returns null when no sub profile has the given id.
            return SubProfiles.FirstOrDefault(p => profileId == p.Id);
        }
    }
}
