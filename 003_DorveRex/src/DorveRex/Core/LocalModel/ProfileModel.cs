/*
 * Holds one profile's settings as a local row: display and event options, licence limits and
 * feature flags, day-part start times, sync version counters, personal and organization details,
 * and video-authentication settings. CreateDefault builds a new profile with fixed display
 * defaults and with limits taken from a licence when one is given. FromContract and
 * FillFromContract copy ProfileContract values through ModelHelper. They then set the values whose
 * names differ or that depend on conditions. ToContract copies back by name and type only.
 * Modified and Deleted come from IDeletableSynchronizable.
 */
using JaltaLin.Contracts;
using SQLite;
using System;

namespace DorveRex.Core.LocalModel
{
    public class ProfileModel : IDeletableSynchronizable
    {
        public ProfileModel()
        {
            // Every new instance gets a fresh Guid key, including those made by CreateDefault and
            // FromContract; the reflective copy may then replace it when the contract has an Id of
            // the same name and type.
            Id = Guid.NewGuid();
        }

        /// <summary>
        /// Without a licence, each limit falls back to a fixed value (10 photos, 10 video calls, 10
        /// monthly SMS and 3 carers) and every licence feature flag is false. With a licence, those
        /// values and LicenceId are read from it. The trial ends 30 days after the current UTC
        /// time, and InstitutionProfile always starts false.
        /// </summary>
        public static ProfileModel CreateDefault(string ShortName, bool hasImage, LicenceModelLocalized licence)
        {
            return new ProfileModel()
            {
                ShortName = ShortName,
                WriteAccess = true,
                EventAudioAlertInterval = ProfileContract.EventAlertInterval.Once,
                HideEventsAfterInterval = ProfileContract.HideEventsInterval.Never,
                EventScreenTimeout = ProfileContract.EventTimeout.Min_10,
                PhotoGalleryTransitionInterval = ProfileContract.PhotoTransitionInterval.Medium_5S,
                ShowDoneForAllEvents = true,
                ShowDoneForRequestedEvents = false,
                ShowPhotoTitleBelow = true,
                ShowPhotoTitleAbove = false,
                Use24Format = true,
                ShowEventCategoryColour = true,
                HasImage = hasImage,
                LicenceId = licence?.Id,
                TrialEndDate = DateTime.UtcNow.AddDays(30),
                PhotosLimit = licence != null ? licence.PhotosLimit : 10,
                VideoCallsLimit = licence != null ? licence.VideoCallsLimit : 10,
                VideoCallsUnlimited = licence != null ? licence.VideoCallsUnlimited : false,
                SMSUnlimited = licence != null ? licence.SMSUnlimited : false,
                SMSMonthlyBaseLimit = licence != null ? licence.SMSMonthlyLimit : 10,
                CarersLimit = licence != null ? licence.CarersLimit : 3,
                CarersUnlimited = licence != null ? licence.CarersUnlimited : false,
                InfoCards = licence != null ? licence.InfoCards : false,
                HasGuestbook = licence != null ? licence.HasGuestbook : false,
                HasGames = licence != null ? licence.HasGames : false,
                HasStreams = licence != null ? licence.HasStreams : false,
                HasEventDisplayOptions = licence != null ? licence.HasEventDisplayOptions : false,
                HasEventsSharing = licence != null ? licence.HasEventsSharing : false,
                HasCarerChangesEventsStatus = licence != null ? licence.HasCarerChangesEventsStatus : false,
                HasWeather = licence != null ? licence.HasWeather : false,
                InstitutionProfile = false,
                GroupedEvents = licence != null ? licence.GroupedEvents : false,
                UnlimitedNumberOfProfiles = licence != null ? licence.UnlimitedNumberOfProfiles : false,
                MorningStartsAt = 7,
                DaytimeStartsAt = 12,
                EveningStartsAt = 19,
                NighttimeStartsAt = 23.5,
                ScreenNoteRotationInterval = NoteRotationInterval.Seconds_30
            };
        }

        public static ProfileModel FromContract(ProfileContract contract)
        {
            var result = new ProfileModel();
            result.FillFromContract(contract);
            return result;
        }

        public void FillFromContract(ProfileContract contract)
        {
            // The copy runs first; the assignments below then supply values that the name-and-type
            // match does not cover, or replace what it set.
            ModelHelper.CopySimpleProperties(contract, this);
            // The contract names this value UserAllowVideo, so the reflective copy cannot pair it
            // with AllowVideo.
            AllowVideo = contract.UserAllowVideo;
            GatewayType = contract.GatewayType;
            OrganizationCountryCode = contract.OrganizationCountryCode;
            AuthImageUploadOnlyAllowISLogin = contract.AuthImageUploadOnlyAllowISLogin;
            // For institution profiles, the three video-authentication values are taken from the
            // contract here; for other profiles this block leaves whatever the copy or earlier
            // state put there.
            if (contract.InstitutionProfile)
            {
                VideoAuthenticationLevel = contract.VideoAuthenticationLevel;
                OrganizationVideoAuthenticationLevel = contract.OrganizationVideoAuthenticationLevel;
                VideoAuthLivenessCheckEnabled = contract.VideoAuthLivenessCheckEnabled;
            }
            // The contract gives elapsed minutes, which become a local-time timestamp: 90 minutes
            // at 14:00 gives 12:30. A null value leaves LastContacted unchanged.
            if (contract.MinutesSinceContacted != null)
            {
                LastContacted = DateTime.Now.AddMinutes(-contract.MinutesSinceContacted ?? 0);
            }
        }

        /// <summary>
        /// Only the reflective copy runs, so AllowVideo reaches the contract only if the contract
        /// has a property of that exact name and type; nothing maps it back to UserAllowVideo.
        /// </summary>
        public ProfileContract ToContract()
        {
            var result = new ProfileContract();
            ModelHelper.CopySimpleProperties(this, result);
            return result;
        }

        public int VideoCallsUsedInCurrentMonth { get; set; }
        public int SMSUsedInCurrentMonth { get; set; }

        public bool Modified { get; set; }
        public bool Deleted { get; set; }

        /// <summary>
        /// The key value is generated in the constructor.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public Guid Id { get; set; }

        public string PhotoPath { get; set; }

        public string ShortName { get; set; }

        /// <summary>
        /// Local time rather than UTC, since FillFromContract derives it from DateTime.Now.
        /// </summary>
        public DateTime? LastContacted { get; set; }

        public bool WriteAccess { get; set; }

        public Guid? ProfileLinkId { get; set; }

        public bool ProfileLinkDefault { get; set; }
        public bool AllowVideo { get; set; }
        public bool HasImage { get; set; }
        public int EventSchedulesVersion { get; set; }
        public int EventInfosVersion { get; set; }
        public int ScreenMessagesVersion { get; set; }
        public int ProfileConfigVersion { get; set; }
        public int GalleryImagesVersion { get; set; }
        public int InfoCardsVersion { get; set; }
        public DateTime? LastSynced { get; set; }
        public string VideoAccount { get; set; }

        public bool Use24Format { get; set; }
        public bool ShowEventCategoryColour { get; set; }
        public bool ShowNothingHappeningWhenNoEvents { get; set; }
        public bool ShowDoneForRequestedEvents { get; set; }
        public bool ShowDoneForAllEvents { get; set; }
        public bool LargeFontForEventTitle { get; set; }
        public bool ShowCancelledEventsInDisplayApp { get; set; }
        public ProfileContract.EventTimeout EventScreenTimeout { get; set; }
        public ProfileContract.EventAlertInterval EventAudioAlertInterval { get; set; }
        public ProfileContract.HideEventsInterval HideEventsAfterInterval { get; set; }
        /// <summary>
        /// Stored form of HideEventsOptions, which is not a column itself; null means no option is
        /// stored.
        /// </summary>
        public int? HideEventsOptionsValue { get; set; }

        [Ignore]
        public HideEventsOption? HideEventsOptions {
            get {
                if (HideEventsOptionsValue == null || HideEventsAfterInterval == ProfileContract.HideEventsInterval.Never)
                    return null;
                return (HideEventsOption)HideEventsOptionsValue.Value; 
            }
            set
            {
                if (HideEventsAfterInterval == ProfileContract.HideEventsInterval.Never)
                {
                    HideEventsOptionsValue = null;
                }
                // The option passes through byte? into int?, so null stays null and an option is
                // stored as its number.
                HideEventsOptionsValue = (int?)((byte?)value);
            }
        }
        public ProfileContract.PhotoTransitionInterval PhotoGalleryTransitionInterval { get; set; }
        public bool ShowPhotoTitleAbove { get; set; }
        public bool ShowPhotoTitleBelow { get; set; }

        /// <summary>
        /// VideoEnabled lets VideoCallsUnlimited override this count.
        /// </summary>
        public int VideoCallsLimit { get; set; }
        public bool VideoCallsUnlimited { get; set; }

        public int SMSMonthlyBaseLimit { get; set; }
        public bool SMSUnlimited { get; set; }

        public int CarersLimit { get; set; }
        public bool CarersUnlimited { get; set; }

        public int PhotosLimit { get; set; }
        public bool GroupedEvents { get; set; }
        public bool InfoCards { get; set; }
        public bool HasGuestbook { get; set; }
        public bool HasGames { get; set; }
        public bool HasStreams { get; set; }
        public bool HasEventDisplayOptions { get; set; }
        public bool HasEventsSharing { get; set; }
        public bool HasCarerChangesEventsStatus { get; set; }
        public bool HasWeather { get; set; }

        public bool HasCallCentre { get; set; }

        public bool InstitutionProfile { get; set; }

        public DateTime? TrialEndDate { get; set; }
        public DateTime? LicenceEndDate { get; set; }
        public int? LicenceId { get; set; }
        public bool IsPaymentSetup { get; set; }
        public GatewayTypes GatewayType { get; set; }
        public SubscriptionState? LicenceStatus { get; set; }
        public bool UnlimitedNumberOfProfiles { get; set; }
        public bool HasCommunicationLog { get; set; }
        public bool HasLifeStory { get; set; }
        public bool CarerQRCodeLoginsEnabled { get; set; }
        /// <summary>
        /// Fractional values are allowed, as CreateDefault's 23.5 for NighttimeStartsAt shows.
        /// </summary>
        public double MorningStartsAt { get; set; }
        public double DaytimeStartsAt { get; set; }
        public double EveningStartsAt { get; set; }
        public double NighttimeStartsAt { get; set; }
        public Guid? LocationId { get; set; }
        public NoteRotationInterval ScreenNoteRotationInterval { get; set; }

        /// <summary>
        /// True when calls are unlimited or at least one is allowed: limit 0 without
        /// VideoCallsUnlimited gives false, and limit 0 with it gives true.
        /// </summary>
        public bool VideoEnabled()
        {
            return VideoCallsUnlimited || VideoCallsLimit > 0;
        }

        public bool MissingLocation { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public string PersonalIDNumber { get; set; }
        public string Unit { get; set; }
        public bool HasADL { get; set; }
        public bool HasIndividualPlan { get; set; }
        public bool HasProgress { get; set; }
        public bool VideoCallNeedsAuthentication { get; set; }
        public bool HasAuthImage { get; set; }
        public string OrganizationCountryCode { get; set; }
        public string OrganizationName { get; set; }
        /// <summary>
        /// FillFromContract sets this value and the two after the next one explicitly only for
        /// institution profiles.
        /// </summary>
        public VideoAuthenticationLevels? VideoAuthenticationLevel { get; set; }
        public VideoAuthenticationLevels? OrganizationVideoAuthenticationLevel { get; set; }
        public bool AuthImageUploadOnlyAllowISLogin { get; set; }
        public bool? VideoAuthLivenessCheckEnabled { get; set; }
        public string VideoAuthExternalLogin { get; set; }
        public bool SpecialAssistanceNeeded { get; set; }
        public string Street { get; set; }
        public string City { get; set; }
        public string Province { get; set; }
        public string CountryCode { get; set; }
        public Genders? Gender { get; set; }
        public string Citizenship { get; set; }
        public Guid? LicencePayerId { get; set; }
        public string LicencePayerName { get; set; }
        public bool OwnLicence { get; set; }
    }
}
