/*
 * Carries one profile's settings, feature switches, usage limits and counts, licence state,
 * identity and address as flat public properties, serialized with Newtonsoft.Json. Its four nested
 * enums hold display and alert options, and most of their members' numbers equal the minutes or
 * seconds in their names. Only two members compute anything: GatewayType is an unserialized enum
 * view over the integer GatewayTypeValue, and VideoAuthenticationLevelString renders the nullable
 * VideoAuthenticationLevel as text. ProfileWithLocationsContract and
 * ProfileWithPermissionsContract build on this class.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace JaltaLin.Contracts
{
    public class ProfileContract
    {
        /// <summary>
        /// Each member's value is its number of minutes, so Min_15 casts to 15; DontShow is 0,
        /// which is also what a property of this type holds before it is assigned.
        /// </summary>
        public enum EventTimeout : int
        {
            DontShow = 0,
            Min_1 = 1,
            Min_2 = 2,
            Min_3 = 3,
            Min_5 = 5,
            Min_10 = 10,
            Min_15 = 15,
            Min_20 = 20,
            Min_30 = 30
        }

        /// <summary>
        /// Values are minutes between alerts except the two special members: Once is 0, so an
        /// unassigned property reads as Once, and Never is 99 rather than 0, so a zero check does
        /// not detect Never.
        /// </summary>
        public enum EventAlertInterval : int
        {
            Never = 99,
            Once = 0,
            Every_1Min = 1,
            Every_2Min = 2,
            Every_3Min = 3
        }

        /// <summary>
        /// Values are seconds per photo, so Fast_2S is 2; no member is 0, so a property never
        /// assigned holds 0 and matches none of them.
        /// </summary>
        public enum PhotoTransitionInterval : int
        {
            Slow_10S = 10,
            Medium_5S = 5,
            Fast_2S = 2
        }

        /// <summary>
        /// Values are minutes, so After1_5hour is 90; Never is 0 and is the value of an unassigned
        /// property.
        /// </summary>
        public enum HideEventsInterval : int
        {
            Never = 0,
            After30minutes = 30,
            After1hour = 60,
            After1_5hour = 90,
            After2Hours = 120
        }

        public Guid Id { get; set; }
        public string PhotoPath { get; set; }
        public string ShortName { get; set; }
        /// <summary>
        /// Nullable, so an absent count stays distinct from zero minutes; ProfileOnlineInfoContract
        /// carries the same field.
        /// </summary>
        public int? MinutesSinceContacted { get; set; }
        public bool WriteAccess { get; set; }
        public bool Deleted { get; set; }

        public Guid? ProfileLinkId { get; set; }
        public bool ProfileLinkDefault { get; set; }

        public bool UserAllowVideo { get; set; }
        public string VideoAccount { get; set; }

        public bool HasImage { get; set; }
        public bool Use24Format { get; set; }
        public bool ShowDoneForAllEvents { get; set; }
        public bool ShowDoneForRequestedEvents { get; set; }
        public bool ShowEventCategoryColour { get; set; }
        public bool ShowNothingHappeningWhenNoEvents { get; set; }
        public bool LargeFontForEventTitle { get; set; }
        public bool ShowCancelledEventsInDisplayApp { get; set; }

        public EventTimeout EventScreenTimeout { get; set; }
        public EventAlertInterval EventAudioAlertInterval { get; set; }
        public PhotoTransitionInterval PhotoGalleryTransitionInterval { get; set; }
        public HideEventsInterval HideEventsAfterInterval { get; set; }
        public int? HideEventsOptionsValue { get; set; }
        public bool ShowPhotoTitleAbove { get; set; }
        public bool ShowPhotoTitleBelow { get; set; }

        /// <summary>
        /// Four separate doubles; nothing here orders them or checks their range.
        /// </summary>
        public double MorningStartsAt { get; set; }
        public double DaytimeStartsAt { get; set; }
        public double EveningStartsAt { get; set; }
        public double NighttimeStartsAt { get; set; }

        /// <summary>
        /// Limits pair with an Unlimited flag where one exists, PhotosLimit having none; counts and
        /// limits are plain ints and nothing here compares them.
        /// </summary>
        public int VideoCallsLimit { get; set; }
        public bool VideoCallsUnlimited { get; set; }
        public int VideoCallsUsedInCurrentMonth { get; set; }
        public int SMSMonthlyBaseLimit { get; set; }
        public bool SMSUnlimited { get; set; }
        public int SMSUsedInCurrentMonth { get; set; }
        public int PhotosLimit { get; set; }
        public int CarersLimit { get; set; }
        public bool CarersUnlimited { get; set; }

        public bool GroupedEvents { get; set; }
        public bool InfoCards { get; set; }
        public bool HasGuestbook { get; set; }
        public bool HasGames { get; set; }
        public bool HasStreams { get; set; }
        public bool HasEventDisplayOptions { get; set; }
        public bool HasEventsSharing { get; set; }
        public bool HasCarerChangesEventsStatus { get; set; }

        public bool InstitutionProfile { get; set; }

        public DateTime? TrialEndDate { get; set; }
        public double TrialDaysLeft { get; set; }
        public DateTime? LicenceEndDate { get; set; }
        /// <summary>
        /// Nullable, so a profile can report no status instead of whatever SubscriptionState value
        /// 0 is.
        /// </summary>
        public SubscriptionState? LicenceStatus { get; set; }
        public Guid? LicencePayerId { get; set; }
        public string LicencePayerName { get; set; }
        public bool OwnLicence { get; set; }
        public string ICSAccess { get; set; }
        public int? LicenceId { get; set; }

        public bool IsPaymentSetup { get; set; }

        public bool UnlimitedNumberOfProfiles { get; set; }
        public bool HasCommunicationLog { get; set; }
        public bool HasLifeStory { get; set; }
        public bool HasADL { get; set; }
        public bool HasIndividualPlan { get; set; }
        public bool HasProgress { get; set; }
        public bool HasCallCentre { get; set; }
        public bool CarerQRCodeLoginsEnabled { get; set; }
        public bool HasWeather { get; set; }

        /// <summary>
        /// Not initialized here, so it is null until assigned or deserialized.
        /// </summary>
        public List<Guid> Tags { get; set; }

        public NoteRotationInterval ScreenNoteRotationInterval { get; set; }
        public string PersonalIDNumber {get;set;}

        public bool HasProfilePresence { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }

        public bool MissingLocation { get; set; }

        /// <summary>
        /// Only GatewayTypeValue is serialized; this property casts it to and from GatewayTypes, so
        /// an integer with no matching member still casts without error and reads back as that
        /// number.
        /// </summary>
        [JsonIgnore]
        public GatewayTypes GatewayType { get => (GatewayTypes)GatewayTypeValue; set => GatewayTypeValue = (int)value; }
        public int GatewayTypeValue { get; set; }

        public string Unit { get; set; }
        public bool HasAuthImage { get; set; }

        public bool VideoCallNeedsAuthentication { get; set; }

        public string OrganizationCountryCode { get; set; }
        public string OrganizationName { get; set; }
        public VideoAuthenticationLevels? VideoAuthenticationLevel { get; set; }
        public VideoAuthenticationLevels? OrganizationVideoAuthenticationLevel { get; set; }
        /// <summary>
        /// Computed on each access: the enum member name, or the literal OrganizationDefault when
        /// VideoAuthenticationLevel is null, without consulting
        /// OrganizationVideoAuthenticationLevel. Having only a getter, it is written out by
        /// Newtonsoft.Json but not read back.
        /// </summary>
        public string VideoAuthenticationLevelString => VideoAuthenticationLevel?.ToString() ?? "OrganizationDefault";
        public bool AuthImageUploadOnlyAllowISLogin { get; set; }
        public bool RequiredAuthImageMissing { get; set; }
        /// <summary>
        /// Nullable bool, so unset stays distinct from false.
        /// </summary>
        public bool? VideoAuthLivenessCheckEnabled { get; set; }
        public string VideoAuthExternalLogin { get; set; }

        public bool SpecialAssistanceNeeded { get; set; }
        public bool ShowSpecialAssistanceNeeded { get; set; }

        public string Street { get; set; }
        public string City { get; set; }
        public string Province { get; set; }
        public string CountryCode { get; set; }

        /// <summary>
        /// Nullable, so no value stays distinct from every Genders member.
        /// </summary>
        public Genders? Gender { get; set; }
        public string Citizenship { get; set; }

    }
}
