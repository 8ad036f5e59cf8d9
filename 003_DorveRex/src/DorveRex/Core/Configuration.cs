/*
 * Loads the app's settings from a key-value settings store when the type is first used, keeps them
 * in fields, and writes each change straight back through the property setters. Startup order
 * matters: the shared test-mode flags are read first, since a change of test mode wipes the store
 * before anything else is loaded. After that, the build configuration and flags pick the server
 * and external login URLs, and paths saved in the store can override both. User logins are stored
 * as parallel indexed collections ("<key>count", "<key>_0", ...), with secret fields sent through
 * a secure store under one key alias. They are rebuilt into UserLogin objects on load and
 * rewritten in full after each change. Clear wipes the store and swaps Current for a freshly
 * loaded instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using JaltaLin.Contracts;
using DorveRex.Core;
using DorveRex.Core.Business;
using Newtonsoft.Json;

namespace DorveRex.Core
{
    /// <summary>
    /// The constructor is private and the static constructor creates the only instance, so callers
    /// reach settings through Current. Clear replaces that instance rather than resetting it, so a
    /// reference kept from before Clear still shows the old values.
    /// </summary>
    public class Configuration
    {
        /// <summary>
        /// Assigned once in the constructor, before anything reads or writes. Every persisted
        /// setter and every collection helper goes through it, so it must be set before
        /// SetSharedSettings and ReadUserLogins run.
        /// </summary>
        protected ISettingsStorage storage;

        public static Configuration Current { get; private set; }

        #region static constructor, initial value initialization

        /// <summary>
        /// Runs once, the first time the type is touched. The whole load happens then, including
        /// secure-storage key creation and any store wipe. An exception thrown while loading
        /// reaches the caller wrapped in a TypeInitializationException.
        /// </summary>
        static Configuration()
        {
            Current = new Configuration();
        }

        /// <summary>
        /// Index 0 is treated as the default login: SetDefaultUserLogin moves a login to the front,
        /// and OrganizationUser reads element 0. GetUserLogins returns this same list, not a copy.
        /// </summary>
        private List<UserLogin> UserLogins = new List<UserLogin>();
        /// <summary>
        /// Each tuple holds a user id string, the display text and an expiry string, in that order.
        /// Only AddPINUser and RemovePINUser change it, and both persist the whole list afterwards.
        /// </summary>
        private List<(string, string, string)> _PINUsers = new List<(string, string, string)>();

        /// <summary>
        /// The hard-coded values below are defaults that later steps may replace. Steps after
        /// SetSharedSettings read from the store, which may just have been emptied, so every read
        /// needs a fallback.
        /// </summary>
        private Configuration()
        {
            APIPath = "https://testapi.example/";
            WebAppPath = "https://testweb.example/";
            DismissWindowTimeOutSeconds = 120;
            ProfileScreenSaverTimeOutSeconds = 140;
            VideoAlwaysOnline = true;
            // The store must be assigned here because SetSharedSettings receives it as a parameter
            // and may clear it.
            storage = Dependentor.SettingsStorage.GlobalInstance;

            // This has to run before any GetValue call. When the shared test-mode flag differs
            // from the last recorded one, the store is cleared here, and the rest of the
            // constructor then falls back to its defaults.
            SetSharedSettings(storage);

            // A value that is missing or unparsable leaves the field at 0. The setter stores the
            // plain decimal string, which parses back the same way.
            if (int.TryParse(storage.GetValue("AppVersionCode"), out var _AppVersionCode))
                this._AppVersionCode = _AppVersionCode;
            if (int.TryParse(storage.GetValue("AppDisplayVersionCode"), out var _AppDisplayVersionCode))
                this._AppDisplayVersionCode = _AppDisplayVersionCode;

            // The DateTime? setters store value.ToString() in the current culture, and
            // DateTime.TryParse reads that same culture here. A null was stored as an empty
            // string, which fails to parse and leaves the field null.
            if (DateTime.TryParse(storage.GetValue("ObsoleteVersionSince"), out var dt1))
                this._ObsoleteVersionSince = dt1;
            if (DateTime.TryParse(storage.GetValue("ObsoleteDisplayVersionSince"), out var dt2))
                this._ObsoleteDisplayVersionSince = dt2;
            if (DateTime.TryParse(storage.GetValue("ObsoleteNotificationSent"), out var dt3))
                this._ObsoleteNotificationSent = dt3;

            // Only the exact text "Sunday" gives Sunday. A missing key or any other day name loads
            // as Monday, so a stored "Saturday" comes back as Monday.
            this._FirstDayOfWeek = storage.GetValue("FirstDayOfWeek") == DayOfWeek.Sunday.ToString() ? DayOfWeek.Sunday : DayOfWeek.Monday;

            // When no collection-format logins exist, this falls back to the single-login keys.
            // That path may create the secure-storage key and rewrites the logins in collection
            // form.
            ReadUserLogins();

            // Loads DeviceSecret from plain or secure storage, or creates a new one. This can
            // generate the key alias and write an encrypted value.
            GetSecureValues();

            this._PNRegistration = storage.GetValue("PNRegistration");
            this._VOIPPNRegistration = storage.GetValue("VOIPPNRegistration");
            this._UserPreferredLanguage = storage.GetValue("UserPreferredLanguage");

            // A missing or empty value leaves _SystemMessage null. The setter writes Json.NET
            // output, so a stored "null" deserializes back to null as well.
            string ss = storage.GetValue("SystemMessage");
            if (!String.IsNullOrEmpty(ss))
            {
                this._SystemMessage = JsonConvert.DeserializeObject<SystemMessage>(ss);
            }

            this._WeatherForecastUrlCached = storage.GetValue("WeatherForecastUrlCached");
            this._WeatherForecastCityNameCached = storage.GetValue("WeatherForecastCityNameCached");
            // The setter stores the enum's integer value. The cast does not check that the number
            // is a defined Screen member. A missing key falls back to the Clock screen.
            if (int.TryParse(storage.GetValue("ProfileScreen"), out int screen))
            {
                this._ProfileScreen = (ProfileViewContract.Screen)screen;
            }
            else
            {
                this._ProfileScreen = ProfileViewContract.Screen.Clock;
            }
            // Booleans are stored with bool.ToString(), which gives "True" or "False", and
            // compared case-sensitively against true.ToString(). A missing key or any other text
            // reads as false.
            this._KeepOn = storage.GetValue("KeepOn") == true.ToString();
            this._DimTheScreen = storage.GetValue("DimTheScreen") == true.ToString();
            // The out argument writes the field directly. The setter stores the invariant "c"
            // format, for example "22:00:00", which TimeSpan.TryParse reads back. A missing or bad
            // value gives 22 hours.
            if (!TimeSpan.TryParse(storage.GetValue("DimFromTime"), out _DimFromTime))
                this._DimFromTime = TimeSpan.FromHours(22);
            // Same parsing as DimFromTime; a missing or bad value also falls back to 22 hours.
            if (!TimeSpan.TryParse(storage.GetValue("DimToTime"), out _DimToTime))
                this._DimToTime = TimeSpan.FromHours(22);
            this._DesktopView = storage.GetValue("DesktopView") == true.ToString();
            // Reads a three-state value. "True" gives true, "False" gives false, and anything else
            // gives null. The setter writes an empty string for null, so an unset value comes back
            // as null.
            this._EchoCancellationEnabled = storage.GetValue("EchoCancellationEnabled") == true.ToString() ? (bool?)true : storage.GetValue("EchoCancellationEnabled") == false.ToString() ? (bool?)false : null;
            this._DisplayLanguage = storage.GetValue("DisplayLanguage");
            this._DisplayScreenType = storage.GetValue("DisplayScreenType");
            this._PermissionContactsAsked = storage.GetValue("PermissionContactsAsked") == true.ToString();
            this._PermissionCameraAsked = storage.GetValue("PermissionCameraAsked") == true.ToString();
            this._PermissionLocationAsked = storage.GetValue("PermissionLocationAsked") == true.ToString();
            this._PermissionMicrophoneAsked = storage.GetValue("PermissionMicrophoneAsked") == true.ToString();
            this._PermissionPhotoGalleryAsked = storage.GetValue("PermissionPhotoGalleryAsked") == true.ToString();
            string b = storage.GetValue("FirstUse");
            this._FirstUse = false;
            // Each entry is stored as "id,text,expiry" and split on commas. ElementAtOrDefault
            // turns a missing part into null, so "id,Desk," gives (id, "Desk", "").
            this._PINUsers = StorageGetCollection("PINUsers", (a) =>
            {
                var s = a.Split(',');
                return (s.ElementAtOrDefault(0), s.ElementAtOrDefault(1), s.ElementAtOrDefault(2));
            });
            // The out argument writes the field directly, and a missing or unparsable value falls
            // back to 60000. After ReduceDisplayCornerButtonsTime has run, 10000 is stored and
            // loads instead.
            if (!uint.TryParse(storage.GetValue("DisplayCornerButtonsTime"), out this._DisplayCornerButtonsTime))
                this._DisplayCornerButtonsTime = 60000;
            // Only a stored "False" makes this false. A missing key, as on a fresh or cleared
            // store, loads as completed.
            this._ProfileWizardCompleted = !(storage.GetValue("ProfileWizardCompleted") == false.ToString());
            if (DateTime.TryParse(storage.GetValue("UserLastLoginDateTime"), out DateTime userLastLoginDateTime))
                this._UserLastLoginDateTime = userLastLoginDateTime;
            if (DateTime.TryParse(storage.GetValue("LastUserInteraction"), out DateTime lastUserInteraction))
                this._LastUserInteraction = lastUserInteraction;
            if (DateTime.TryParse(storage.GetValue("SignalHubConnectedSince"), out DateTime signalHubConnectedSince))
                this._SignalHubConnectedSince = signalHubConnectedSince;
            if (float.TryParse(storage.GetValue("RemoteApplicationBrightness"), out float remoteApplicationBrightness))
                this._RemoteApplicationBrightness = remoteApplicationBrightness;

            this._AppLockActive = storage.GetValue("AppLockActive") == true.ToString();
            this._AppInstallationId = storage.GetValue("AppInstallationId");

            // Loads the initial lock state from the shared settings rather than the per-app store.
            RefreshLockValue();

            // Only a Release build that is not in test mode takes the live server and login URLs
            // and sets Live. Every other combination leaves Live false and uses the test login
            // URLs.
            var buildConfig = Dependentor.ApplicationInfo.GlobalInstance.GetBuildConfig();
            if (buildConfig == BuildConfig.Release && buildConfig != BuildConfig.ReleaseTestDisplayBRAMETRO && !RunInTestMode)
            {
                APIPath = "https://api.example/";
                WebAppPath = "https://go.example/";
                IslandIsLoginUrl = string.Format("https://innskraning.island.is/?id=app.example&authid={0}&qaa=4", APIConstants.MobileAppAuthId);
                IslandIsLoginUrlForDeviceUser = "https://innskraning.island.is/?id=app.example&authid=" + Constants.externalAuthUserIdKey + "&qaa=4";
                IslandIsRegisterUrl = string.Format("https://innskraning.island.is/?id=app.example&authid={0}&qaa=4", APIConstants.MobileRegisterAuthId);
                Live = true;
            }
            else
            {
                // Island.is login url
                IslandIsLoginUrl = this.TestIslandLogin ? this.WebAppPath + string.Format("ExternalLoginTest?authid={0}", APIConstants.MobileAppAuthId)
                    : string.Format("https://innskraning.island.is/?id=test.app.example&authid={0}&qaa=4", APIConstants.MobileAppAuthId);
                // When TestIslandLogin is set, the device-user login goes to the ExternalLoginTest
                // page on the current WebAppPath. Otherwise it uses the external service's test
                // id. The auth id placeholder constant is appended, not formatted in.
                IslandIsLoginUrlForDeviceUser = this.TestIslandLogin ? this.WebAppPath + "ExternalLoginTest?authid=" + Constants.externalAuthUserIdKey
                    : "https://innskraning.island.is/?id=test.app.example&authid=" + Constants.externalAuthUserIdKey + "&qaa=4";
                // The register URL follows the same choice as the login URL, but uses the register
                // auth id.
                IslandIsRegisterUrl = this.TestIslandLogin ? this.WebAppPath + string.Format("ExternalLoginTest?authid={0}", APIConstants.MobileRegisterAuthId)
                    : string.Format("https://innskraning.island.is/?id=test.app.example&authid={0}&qaa=4", APIConstants.MobileRegisterAuthId);
            }

            // Overrule app urls if set
            if (buildConfig == BuildConfig.ReleaseTest || buildConfig == BuildConfig.ReleaseTestDisplayBRAMETRO || RunInTestMode)
            {
                APIPath = "https://testapi.example/";
                WebAppPath = "https://testweb.example/";
            }

            // Paths stored in settings storage point the app at another server, such as a
            // stand-in on this machine.
            APIPath = storage.GetValue("APIPath") ?? APIPath;
            // These overrides come last, so the login URLs above were built from the WebAppPath
            // chosen before them. A stored null keeps the path picked by build configuration and
            // test mode.
            WebAppPath = storage.GetValue("WebAppPath") ?? WebAppPath;
        }

        /// <summary>
        /// Matches the first tuple element against the Guid's default "D" text. AddPINUser stores
        /// ids in that same form, so the two agree.
        /// </summary>
        public bool CurrentUserHasPINLogin(Guid userId)
        {
            return PINUsers.Any(pin => pin.Item1 == userId.ToString());
        }
        /// <summary>
        /// Base64 of n bytes is 4·ceil(n/3) characters, which is never shorter than n, so the
        /// Substring cannot overrun. For example, 16 bytes give 24 characters and the first 16 are
        /// kept. Any '+' becomes 'm'; '/' is left as is.
        /// </summary>
        private string GenerateSecureRandomPassword(int passwordLength = 16)
        {
            string rv;
            using (var provider = new RNGCryptoServiceProvider())
            {
                var byteArray = new byte[passwordLength];
                provider.GetBytes(byteArray);

                //convert random bytes to Base64 string then cut it to the requested length
                rv = Convert.ToBase64String(byteArray);
            }
            rv = rv.Substring(0, passwordLength);
            return rv.Replace('+', 'm');
        }

        /// <summary>
        /// There are three paths. Without secure storage, the secret is read as plain text. If the
        /// key alias is missing, a key is created and the plain value is pushed through the
        /// DeviceSecret setter, which encrypts it. Otherwise the value is decrypted. A blank result
        /// in any path gets a new 16-character secret, persisted through the setter.
        /// </summary>
        private void GetSecureValues()
        {
            //Keystore key
            var keyStoreKeyAlias = "secures";

            //If IsSecureStorageSupported
            if (!Dependentor.SecureStorage.GlobalInstance.IsSecureStorageSupported())
            {
                //Read as plain text
                _DeviceSecret = storage.GetValue("DeviceSecret");
            }
            //If key not exist
            else if (!Dependentor.SecureStorage.GlobalInstance.KeyExists(keyStoreKeyAlias))
            {
                //Generate key
                Dependentor.SecureStorage.GlobalInstance.GenerateKey(keyStoreKeyAlias);
                //Read as plain text and store it encrypted
                DeviceSecret = storage.GetValue("DeviceSecret");
            }
            else
            {
                //Read encrypted
                _DeviceSecret = Dependentor.SecureStorage.GlobalInstance.Decrypt(keyStoreKeyAlias, "DeviceSecret");
            }

            //If empty fill it
            if (string.IsNullOrWhiteSpace(_DeviceSecret))
            {
                // The setter stores the value only when it differs from the field. A null plain
                // value was therefore never written above, and this call is what persists the
                // first secret.
                DeviceSecret = GenerateSecureRandomPassword(16);
            }
        }

        /// <summary>
        /// All secret writes go through here: DeviceSecret, and the login collections for video
        /// passwords, tokens and token expirations. The key is created on demand, so a first write
        /// works even before GetSecureValues has run. Without secure storage, the value goes into
        /// the plain store under the same key.
        /// </summary>
        private void PutSecureValue(string key, string value)
        {
            //If IsSecureStorageSupported
            if (Dependentor.SecureStorage.GlobalInstance.IsSecureStorageSupported())
            {
                //Keystore key
                var keyStoreKeyAlias = "secures";

                //If key not exist
                if (!Dependentor.SecureStorage.GlobalInstance.KeyExists(keyStoreKeyAlias))
                    //Generate key
                    Dependentor.SecureStorage.GlobalInstance.GenerateKey(keyStoreKeyAlias);

                //Save as encripted
                Dependentor.SecureStorage.GlobalInstance.EncryptAndStore(keyStoreKeyAlias, key, value);
            }
            else
                storage.PutValue(key, value);
        }

        /// <summary>
        /// Compares lower-cased text, so "true" and "True" both count, and a missing shared value
        /// gives false. LockTheDisplay has no setter, so calling this again is the only way its
        /// value changes after load.
        /// </summary>
        public void RefreshLockValue()
        {
            _LockTheDisplay = storage.GetSharedValue("LockTheDisplay")?.ToLower() == true.ToString().ToLower();
        }

        /// <summary>
        /// Reads the flags from the shared values, compared case-insensitively, and compares the
        /// new test mode with the one recorded last run. If they differ, the store is wiped and the
        /// new mode is recorded. Every exception is caught, so the constructor goes on with
        /// whatever flags were set before the failure.
        /// </summary>
        private void SetSharedSettings(ISettingsStorage userStorage)
        {
            try
            {
                // RunInTestMode and TestIslandLogin are only kept in memory; each load takes them
                // from the shared values again.
                string testMode = userStorage.GetSharedValue("RunInTestMode");
                this.RunInTestMode = testMode != null && testMode.Equals(true.ToString(), StringComparison.CurrentCultureIgnoreCase);

                // LastRunInTestValue is read straight from the store here, because its in-memory
                // field still holds false at this point.
                testMode = userStorage.GetValue("LastRunInTestValue");
                bool lastTestMode = testMode != null && testMode.Equals(true.ToString(), StringComparison.CurrentCultureIgnoreCase);

                string testLogin = userStorage.GetSharedValue("TestIslandLogin");
                this.TestIslandLogin = testLogin != null && testLogin.Equals(true.ToString(), StringComparison.CurrentCultureIgnoreCase);

                // Toggle on LocalDB encryption
                this.EncryptLocalDB = true;

                // Check if RunInTestMode has changed
                // Then user logged out and all users removed
                if (lastTestMode != this.RunInTestMode)
                {
                    // The value is copied before ClearAll so that the last-run value is recorded
                    // in the cleared store. When the new mode is false, the setter sees no change
                    // and writes nothing, but an absent key also reads as false on the next run.
                    var settingValue = this.RunInTestMode;
                    // Clear all app settings, log out
                    userStorage.ClearAll();
                    this.LastRunInTestValue = settingValue;
                    this.RunInTestMode = settingValue;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The new instance reloads from the emptied store. It gets a fresh DeviceSecret and
        /// default settings, but still reads the shared flags. RunsOnTVDevice, DisplayOnly and
        /// DisplayMDM exist only in memory, so they are copied from the old Current, which the
        /// initializer still reads before the new one is assigned.
        /// </summary>
        public void Clear()
        {
            storage.ClearAll();
            // Retain display/TV setting
            Current = new Configuration() { RunsOnTVDevice = Current.RunsOnTVDevice,
                DisplayOnly = Current.DisplayOnly, DisplayMDM = Current.DisplayMDM };
        }

        #endregion

        #region CurrentScreenSize

        public enum ScreenSize
        {
            CompactScreen = 0, // phone
            LargeScreen = 1 // tablet or TV
        }

        /// <summary>
        /// Asks the device on every read instead of caching the answer.
        /// </summary>
        public ScreenSize CurrentScreenSize =>
            Dependentor.DeviceDisplay.GlobalInstance.isTablet() ? ScreenSize.LargeScreen : ScreenSize.CompactScreen;

        #endregion

        #region Live or test server

        /// <summary>
        /// Is the app running on the live or test server?
        /// </summary>
        public bool Live { get; set; }

        #endregion

        #region DisplayOnly

        private bool _DisplayOnly;

        /// <summary>
        /// Kept only in memory, so it starts false on each load. Clear carries it over by copying.
        /// </summary>
        public bool DisplayOnly { 
            get => _DisplayOnly; 
            set {
                if (_DisplayOnly != value)
                {
                    _DisplayOnly = value;
                } 
            } 
        }

        private bool _DisplayMDM;

        /// <summary>
        /// Kept only in memory, like DisplayOnly, and also carried across Clear.
        /// </summary>
        public bool DisplayMDM
        {
            get => _DisplayMDM;
            set
            {
                if (_DisplayMDM != value)
                {
                    _DisplayMDM = value;
                }
            }
        }
        #endregion

        #region WebAccessClientId

        /// <summary>
        /// Recomputed on every read, so a change to DisplayOnly changes the client id right away.
        /// </summary>
        public string WebAccessClientId { get { return DisplayOnly ? "memaxidisplayapp" : "memaxicareapp"; } }

        #endregion

        #region api and web app path

        /// <summary>
        /// URL for the Cyvimex API.
        /// Access from Core and UI.
        /// Access from outside only by reference in Configuration.Current
        /// to keep it in one place.
        /// </summary>
        public string APIPath { get; private set; }
        /// <summary>
        /// URL of Cyvimex web application. If not marked as otherwise, it is same as API URL.
        /// </summary>
        public string WebAppPath { get; private set; }
        #endregion

        /// <summary>
        /// To grace the user dismissing the video call without pressing the Exit button.
        /// </summary>
        public int DismissWindowTimeOutSeconds { get; private set; }

        /// <summary>
        /// Set only in the constructor; nothing else assigns it.
        /// </summary>
        public int ProfileScreenSaverTimeOutSeconds { get; private set; }

        public bool VideoAlwaysOnline { get; set; }

        private bool _FirstUse;
        /// <summary>
        /// Every assignment writes "True" or "False" to the store, even when the value is
        /// unchanged.
        /// </summary>
        public bool FirstUse
        {
            get { return _FirstUse; }
            set
            {
                _FirstUse = value;
                storage.PutValue("FirstUse", value.ToString());
            }
        }

        private bool _ProfileWizardCompleted;
        /// <summary>
        /// The constructor treats anything but a stored "False" as true, so this setter is the only
        /// way to mark the wizard as not completed.
        /// </summary>
        public bool ProfileWizardCompleted
        {
            get { return _ProfileWizardCompleted; }
            set
            {
                _ProfileWizardCompleted = value;
                storage.PutValue("ProfileWizardCompleted", value.ToString());
            }
        }

        private int _AppVersionCode;
        /// <summary>
        /// Written on every assignment as a decimal string that int.TryParse reads back.
        /// </summary>
        public int AppVersionCode { get { return _AppVersionCode; } set { _AppVersionCode = value; storage.PutValue("AppVersionCode", value.ToString()); } }

        private DateTime? _ObsoleteVersionSince;
        /// <summary>
        /// value.ToString() gives a current-culture date, or an empty string for null, which
        /// matches how the constructor parses it.
        /// </summary>
        public DateTime? ObsoleteVersionSince { get { return _ObsoleteVersionSince; } set { _ObsoleteVersionSince = value; storage.PutValue("ObsoleteVersionSince", value.ToString()); } }

        private DateTime? _ObsoleteNotificationSent;
        public DateTime? ObsoleteNotificationSent { get { return _ObsoleteNotificationSent; } set { _ObsoleteNotificationSent = value; storage.PutValue("ObsoleteNotificationSent", value.ToString()); } }

        private int _AppDisplayVersionCode;
        public int AppDisplayVersionCode { get { return _AppDisplayVersionCode; } set { _AppDisplayVersionCode = value; storage.PutValue("AppDisplayVersionCode", value.ToString()); } }

        private DateTime? _ObsoleteDisplayVersionSince;
        public DateTime? ObsoleteDisplayVersionSince { get { return _ObsoleteDisplayVersionSince; } set { _ObsoleteDisplayVersionSince = value; storage.PutValue("ObsoleteDisplayVersionSince", value.ToString()); } }

        private DateTime? _SignalHubConnectedSince;
        public DateTime? SignalHubConnectedSince { get { return _SignalHubConnectedSince; } set { _SignalHubConnectedSince = value; storage.PutValue("SignalHubConnectedSince", value.ToString()); } }

        private float? _RemoteApplicationBrightness;
        /// <summary>
        /// Stored with the current culture's number format, which float.TryParse reads back with
        /// the same culture. A null is stored as an empty string and loads as null.
        /// </summary>
        public float? RemoteApplicationBrightness { get { return _RemoteApplicationBrightness; } set { _RemoteApplicationBrightness = value; storage.PutValue("RemoteApplicationBrightness", value.ToString()); } }

        #region accessTokens

        /// <summary>
        /// Guid.TryParse sets the result to Guid.Empty on failure, so a missing or malformed
        /// element becomes Guid.Empty rather than an error.
        /// </summary>
        private Guid GetGuid(string text)
        {
            Guid.TryParse(text, out var result);
            return result;
        }

        /// <summary>
        /// A failed parse leaves DateTime.MinValue.
        /// </summary>
        private DateTime GetDateTime(string text)
        {
            DateTime.TryParse(text, out var result);
            return result;
        }

        /// <summary>
        /// The UserIds count decides how many logins are built. The first sixteen collections are
        /// indexed directly, which stays in range because PutUserLogins writes every collection
        /// with the same count. The last five use ElementAtOrDefault, so a shorter or missing
        /// collection gives false or null instead of throwing.
        /// </summary>
        private void ReadUserLogins()
        {
            // PutUserLogins writes a null profile id as an empty string, and GetGuid turns that
            // into Guid.Empty. A login saved without a profile therefore loads with Guid.Empty,
            // not null.
            var displayProfileIds = StorageGetCollection("DisplayProfileIds", u => GetGuid(u));
            var deviceUserIds = StorageGetCollection("DeviceUserIds", u => u);
            var userIds = StorageGetCollection("UserIds", u => GetGuid(u));
            var organizationIds = StorageGetCollection("OrganizationIds", u => GetGuid(u));
            var emails = StorageGetCollection("Emails", u => u);
            var userIdentityNames = StorageGetCollection("UserIdentityNames", u => u);
            var organizationNames = StorageGetCollection("OrganizationNames", u => u);
            var organizationUsers = StorageGetCollection("OrganizationUsers", u => u == true.ToString());
            var videoAccounts = StorageGetCollection("VideoAccounts", u => u);
            // The secure collections use the same element keys, but each value is read through
            // decryption when the key alias exists.
            var videoPasswords = StorageGetSecureCollection("VideoPasswords", u => u);
            var authorizationAccessTokens = StorageGetSecureCollection("AuthorizationAccessTokens", u => u);
            // Written with the sortable "s" format, which DateTime.TryParse reads back. An
            // unreadable element becomes DateTime.MinValue.
            var authorizationAccessTokenExpirations = StorageGetSecureCollection("AuthorizationAccessTokenExpirations", u => GetDateTime(u));
            var refreshAccessTokens = StorageGetSecureCollection("RefreshAccessTokens", u => u);
            var externalUsers = StorageGetCollection("ExternalUsers", u => u == true.ToString());
            var pnRegistrations = StorageGetCollection("PNRegistrations", u => u);
            var voipPNRegistrations = StorageGetCollection("VOIPPNRegistrations", u => u);
            var onlySecureDeviceAlloweds = StorageGetCollection("OnlySecureDeviceAlloweds", u => u == true.ToString());
            // Written with the round-trip "O" format. An empty string loads as null; a non-empty
            // value is passed to DateTime.Parse, which throws if it does not parse.
            var pinExpiresUtc = StorageGetCollection("PinExpiresUtc", u => !String.IsNullOrEmpty(u) ? (DateTime?) DateTime.Parse(u) : null);
            var extendedLoginSession = StorageGetCollection("ExtendedLoginSession", u => u == true.ToString());
            var countryCode = StorageGetCollection("CountryCode", u => u);
            var displayName = StorageGetCollection("DisplayName", u => u);


            List<UserLogin> userLogins = new List<UserLogin>(userIds.Count);
            for (int i = 0; i < userIds.Count; i++)
            {
                userLogins.Add(new UserLogin
                {
                    DisplayProfileId = displayProfileIds[i],
                    DeviceUserId = deviceUserIds[i],
                    UserId = userIds[i],
                    OrganizationId = organizationIds[i],
                    Email = emails[i],
                    UserIdentityName = userIdentityNames[i],
                    OrganizationName = organizationNames[i],
                    OrganizationUser = organizationUsers[i],
                    VideoAccount = videoAccounts[i],
                    VideoPassword = videoPasswords[i],
                    AuthorizationAccessToken = authorizationAccessTokens[i],
                    AuthorizationAccessTokenExpiration = authorizationAccessTokenExpirations[i],
                    RefreshAccessToken = refreshAccessTokens[i],
                    ExternalUser = externalUsers[i],
                    PNRegistration = pnRegistrations[i],
                    VOIPPNRegistration = voipPNRegistrations[i],
                    OnlySecureDeviceAllowed = onlySecureDeviceAlloweds.ElementAtOrDefault(i),
                    PinExpiresUtc = pinExpiresUtc.ElementAtOrDefault(i),
                    ExtendedLoginSession = extendedLoginSession.ElementAtOrDefault(i),
                    CountryCode = countryCode.ElementAtOrDefault(i),
                    DisplayName = displayName.ElementAtOrDefault(i)

                });
            }
            // The freshly built list replaces the field as a whole, so any reference returned by
            // GetUserLogins before this point is not updated.
            UserLogins = userLogins;
            if (!UserLogins.Any())
            {
                ReadObsoleteLogin();
            }
        }

        /// <summary>
        /// Reads the single-value keys, including "DeviceId" and "ProfileId", into one login. It
        /// returns without adding anything when UserId is missing or not a Guid. The tokens follow
        /// the same three paths as GetSecureValues. The result is saved straight away in collection
        /// form, so the next load finds it through ReadUserLogins.
        /// </summary>
        private void ReadObsoleteLogin()
        {
            UserLogin userLogin = new UserLogin();
            if (Guid.TryParse(storage.GetValue("UserId"), out var userId))
            {
                userLogin.UserId = userId;
            }
            else
            {
                return;
            }
            userLogin.Email = storage.GetValue("Email");
            userLogin.UserIdentityName = storage.GetValue("UserIdentityName");
            userLogin.OrganizationName = storage.GetValue("OrganizationName");
            if (DateTime.TryParse(storage.GetValue("AuthorizationAccessTokenExpiration"), out var expiration))
            {
                userLogin.AuthorizationAccessTokenExpiration = expiration;
            }
            if (Guid.TryParse(storage.GetValue("OrganizationId"), out var organizationId))
            {
                userLogin.OrganizationId = organizationId;
            }
            userLogin.VideoAccount = storage.GetValue("VideoAccount");
            userLogin.VideoPassword = storage.GetValue("VideoPassword");
            // The single-value store names this key "DeviceId", while the collection form uses
            // "DeviceUserIds".
            userLogin.DeviceUserId = storage.GetValue("DeviceId");

            userLogin.OrganizationUser = storage.GetValue("OrganizationUser") == true.ToString();
            if (Guid.TryParse(storage.GetValue("ProfileId"), out var displayProfileId))
            {
                userLogin.DisplayProfileId = displayProfileId;
            }
            userLogin.ExternalUser = storage.GetValue("ExternalUser") == true.ToString();
            if (!Dependentor.SecureStorage.GlobalInstance.IsSecureStorageSupported())
            {
                userLogin.AuthorizationAccessToken = storage.GetValue("AuthorizationAccessToken");
                userLogin.RefreshAccessToken = storage.GetValue("RefreshAccessToken");
            }
            else
            {
                var keyStoreKeyAlias = "secures";
                if (!Dependentor.SecureStorage.GlobalInstance.KeyExists(keyStoreKeyAlias))
                {
                    Dependentor.SecureStorage.GlobalInstance.GenerateKey(keyStoreKeyAlias);
                    userLogin.AuthorizationAccessToken = storage.GetValue("AuthorizationAccessToken");
                    userLogin.RefreshAccessToken = storage.GetValue("RefreshAccessToken");
                }
                else
                {
                    userLogin.AuthorizationAccessToken = Dependentor.SecureStorage.GlobalInstance.Decrypt(keyStoreKeyAlias, "AuthorizationAccessToken");
                    userLogin.RefreshAccessToken = Dependentor.SecureStorage.GlobalInstance.Decrypt(keyStoreKeyAlias, "RefreshAccessToken");
                }
            }
            // The list is empty here, because this method only runs when no collection logins were
            // found, so the migrated login becomes the default at index 0.
            UserLogins.Add(userLogin);
            PutUserLogins(UserLogins);
        }

        /// <summary>
        /// Returns the live list. A caller's edits stay in memory only until some other method
        /// calls PutUserLogins.
        /// </summary>
        public List<UserLogin> GetUserLogins()
        {
            return UserLogins;
        }
        
        public UserLogin GetUserLogin(Guid userId)
        {
            return UserLogins.FirstOrDefault((d) => d.UserId == userId);
        }

        /// <summary>
        /// Only logins that have a DeviceUserId can match, so a login with that profile id but no
        /// device user returns null.
        /// </summary>
        public UserLogin GetUserLoginByProfileId(Guid profileId)
        {
            return UserLogins
                .FirstOrDefault(ul => ul.DeviceUserId != null && ul.DisplayProfileId == profileId);
        }

        /// <summary>
        /// Does nothing for an unknown id. Once the list is shorter, "&lt;key&gt;count" drops and
        /// the now-extra "_n" keys are ignored on read.
        /// </summary>
        internal void RemoveUserLogin(Guid userId)
        {
            var item = UserLogins.FirstOrDefault((d) => d.UserId == userId);
            if (item != null)
            {
                UserLogins.Remove(item);
                PutUserLogins(UserLogins);
            }
        }

        /// <summary>
        /// Moves the login to index 0, the position that OrganizationUser and other default-login
        /// readers use, and keeps the order of the others. An unknown id changes nothing.
        /// </summary>
        internal void SetDefaultUserLogin(Guid userId)
        {
            var item = UserLogins.FirstOrDefault((d) => d.UserId == userId);
            if (item != null)
            {
                UserLogins.Remove(item);
                UserLogins.Insert(0, item);
                PutUserLogins(UserLogins);
            }
        }

        /// <summary>
        /// Rewrites every field as its own indexed collection from the same list, so all counts
        /// match, which ReadUserLogins relies on. Password, access-token, expiration and
        /// refresh-token values go through PutSecureValue; everything else goes to the plain store.
        /// Language is not written.
        /// </summary>
        private void PutUserLogins(List<UserLogin> data)
        {
            System.Diagnostics.Trace.WriteLine("Configuration.PutUserLogins");
            StoragePutCollection(data.Select(d => (Guid?)d.DisplayProfileId),
                "DisplayProfileIds", u => u.ToString());
            StoragePutCollection(data.Select(d => d.DeviceUserId),
                "DeviceUserIds", u => u);
            StoragePutCollection(data.Select(d => d.UserId),
                "UserIds", u => u.ToString());
            StoragePutCollection(data.Select(d => (Guid?)d.OrganizationId),
                "OrganizationIds", u => u.ToString());
            StoragePutCollection(data.Select(d => d.Email),
                "Emails", u => u);
            StoragePutCollection(data.Select(d => d.UserIdentityName),
                "UserIdentityNames", u => u);
            StoragePutCollection(data.Select(d => d.OrganizationName),
                "OrganizationNames", u => u);
            StoragePutCollection(data.Select(d => d.OrganizationUser),
                "OrganizationUsers", u => u.ToString());
            StoragePutCollection(data.Select(d => d.VideoAccount),
                "VideoAccounts", u => u);
            StoragePutCollection(data.Select(d => d.VideoPassword),
                "VideoPasswords", u => u, PutSecureValue);
            StoragePutCollection(data.Select(d => d.AuthorizationAccessToken),
                "AuthorizationAccessTokens", u => u, PutSecureValue);
            // The "s" format drops the time zone, so the expiration loads back with Unspecified
            // kind.
            StoragePutCollection(data.Select(d => d.AuthorizationAccessTokenExpiration),
                "AuthorizationAccessTokenExpirations", u => u.ToString("s"), PutSecureValue);
            StoragePutCollection(data.Select(d => d.RefreshAccessToken),
                "RefreshAccessTokens", u => u, PutSecureValue);
            StoragePutCollection(data.Select(d => d.ExternalUser),
                "ExternalUsers", u => u.ToString());
            StoragePutCollection(data.Select(d => d.PNRegistration),
                "PNRegistrations", u => u);
            StoragePutCollection(data.Select(d => d.VOIPPNRegistration),
                "VOIPPNRegistrations", u => u);
            StoragePutCollection(data.Select(d => d.OnlySecureDeviceAllowed),
                "OnlySecureDeviceAlloweds", u => u.ToString());
            // "O" keeps the DateTime kind and full precision. A null is written through ?. as
            // null.
            StoragePutCollection(data.Select(d => d.PinExpiresUtc),
                "PinExpiresUtc", u => u?.ToString("O"));
            StoragePutCollection(data.Select(d => d.ExtendedLoginSession),
                "ExtendedLoginSession", u => u.ToString());
            StoragePutCollection(data.Select(d => d.CountryCode),
                "CountryCode", u => u);
            StoragePutCollection(data.Select(d => d.DisplayName),
                "DisplayName", u => u);
        }

        /// <summary>
        /// Does nothing for an unknown user or for Guid.Empty, so an empty profile id never
        /// overwrites a known one.
        /// </summary>
        internal void UpdateUserLoginProfile(Guid userId, Guid profileId)
        {
            var userLogin = GetUserLogin(userId);
            if (userLogin != null && profileId != Guid.Empty)
            {
                userLogin.DisplayProfileId = profileId;
                UpdateUserLogin(userLogin);
            }
        }

        /// <summary>
        /// Only updates an existing login. It returns the stored instance after the merge, or null
        /// for an unknown user, and adds nothing; SetUserLogin is the method that adds.
        /// </summary>
        internal UserLogin UpdateUserLogin(UserLogin userLogin)
        {
            System.Diagnostics.Trace.WriteLine(
                string.Format("Configuration.UpdateUserLogin1, step 1, userLogin.UserId: {0}, UserLogins.Ids: {1}",
                userLogin.UserId, string.Join(", ", UserLogins.Select(u => u.UserId))));
            var existingUserLogin = UserLogins.FirstOrDefault(dp => dp.UserId == userLogin.UserId);
            if (existingUserLogin != null)
            {
                System.Diagnostics.Trace.WriteLine("Configuration.UpdateUserLogin1, updating existing user login");
                UpdateUserLogin(existingUserLogin, userLogin);
                PutUserLogins(UserLogins);
            }
            return existingUserLogin;
        }

        /// <summary>
        /// Adds a new login at the end, or merges into the existing one with the same UserId. A new
        /// login therefore only becomes the default when the list was empty or SetDefaultUserLogin
        /// is called.
        /// </summary>
        internal void SetUserLogin(UserLogin userLogin)
        {
            System.Diagnostics.Trace.WriteLine(
                string.Format("Configuration.SetUserLogin, userLogin.UserId: {0}, UserLogins.Ids: {1}",
                userLogin.UserId, string.Join(", ", UserLogins.Select(u => u.UserId))));
            var existingUserLogin = UserLogins.FirstOrDefault(dp => dp.UserId == userLogin.UserId);
            if (existingUserLogin == null)
            {
                UserLogins.Add(userLogin);
            }
            else
            {
                // Update is needed because user might log in from multiple register IDs. 
                // Concurrency is always pessimistic, so ignore registration ID conflicts.
                UpdateUserLogin(existingUserLogin, userLogin);
            }
            // Maps the two-letter language to a culture: "pl", "is", "de" and "da" get their
            // region forms, and any other non-blank code becomes "en-GB", so "fr" gives "en-GB". A
            // blank language stores null. This goes through Current, not this instance.
            Current.UserPreferredLanguage = String.IsNullOrWhiteSpace(userLogin.Language) ? null :
                (userLogin.Language == "pl" ? "pl-PL" :
                    (userLogin.Language == "is" ? "is-IS" :
                        (userLogin.Language == "de" ? "de-DE" :
                            (userLogin.Language == "da" ? "da-DK" : "en-GB"))));
            PutUserLogins(UserLogins);
        }

        /// <summary>
        /// DisplayProfileId and DeviceUserId are overwritten only when the incoming login has them.
        /// Every other field is copied as is, so an incoming null clears the stored value. Language
        /// is not copied; SetUserLogin handles it separately.
        /// </summary>
        private void UpdateUserLogin(UserLogin existingUserLogin, UserLogin userLogin)
        {
            System.Diagnostics.Trace.WriteLine("Configuration.UpdateUserLogin2");
            // Profile ID might not have been known at login; ensure it gets set when available:
            if (userLogin.DisplayProfileId.HasValue)
            {
                existingUserLogin.DisplayProfileId = userLogin.DisplayProfileId;
            }
            if (userLogin.DeviceUserId != null)
            {
                existingUserLogin.DeviceUserId = userLogin.DeviceUserId;
            }
            existingUserLogin.OrganizationId = userLogin.OrganizationId;
            existingUserLogin.Email = userLogin.Email;
            existingUserLogin.UserIdentityName = userLogin.UserIdentityName;
            existingUserLogin.OrganizationName = userLogin.OrganizationName;
            existingUserLogin.OrganizationUser = userLogin.OrganizationUser;
            existingUserLogin.VideoAccount = userLogin.VideoAccount;
            existingUserLogin.VideoPassword = userLogin.VideoPassword;
            existingUserLogin.AuthorizationAccessToken = userLogin.AuthorizationAccessToken;
            existingUserLogin.AuthorizationAccessTokenExpiration = userLogin.AuthorizationAccessTokenExpiration;
            existingUserLogin.RefreshAccessToken = userLogin.RefreshAccessToken;
            existingUserLogin.ExternalUser = userLogin.ExternalUser;
            existingUserLogin.PNRegistration = userLogin.PNRegistration;
            existingUserLogin.VOIPPNRegistration = userLogin.VOIPPNRegistration;
            existingUserLogin.OnlySecureDeviceAllowed = userLogin.OnlySecureDeviceAllowed;
            existingUserLogin.PinExpiresUtc = userLogin.PinExpiresUtc;
            existingUserLogin.ExtendedLoginSession = userLogin.ExtendedLoginSession;
            existingUserLogin.CountryCode = userLogin.CountryCode;
            existingUserLogin.DisplayName = userLogin.DisplayName;
        }

        /// <summary>
        /// A null id returns false. Otherwise the result is true when any stored login has that
        /// DisplayProfileId.
        /// </summary>
        public bool IsCurrentOwnProfile(Guid? profileId)
        {
            if (profileId == null)
            {
                return false;
            }
            return UserLogins.Any(ud =>
                ud.DisplayProfileId == profileId);
        }

        /// <summary>
        /// Returns true when any of the profile's Ids equals a non-null DisplayProfileId of a
        /// stored login. For example, Ids {A, B} against logins with profile {B} returns true.
        /// </summary>
        public bool IsCurrentOwnProfile(ProfileID profileID)
        {
            if (profileID == null)
            {
                return false;
            }
            return profileID.Ids.Join(UserLogins.Where(ud => ud.DisplayProfileId != null)
                .Select(ud => ud.DisplayProfileId.Value), p1 => p1, p2 => p2, (p1, p2) => p1)
                .Any();
        }

        #endregion

        #region profile Screen

        private ProfileViewContract.Screen _ProfileScreen;
        /// <summary>
        /// Stored as the integer value, which the constructor casts back.
        /// </summary>
        public ProfileViewContract.Screen ProfileScreen
        {
            get
            {
                return _ProfileScreen;
            }
            set
            {
                _ProfileScreen = value;
                storage.PutValue("ProfileScreen", ((int)value).ToString());
            }
        }

        private DayOfWeek _FirstDayOfWeek;
        /// <summary>
        /// Stored as the enum name, but the constructor only recognizes "Sunday". Any other day
        /// reloads as Monday.
        /// </summary>
        public DayOfWeek FirstDayOfWeek
        {
            get
            {
                return _FirstDayOfWeek;
            }
            set
            {
                _FirstDayOfWeek = value;
                storage.PutValue("FirstDayOfWeek", value.ToString());
            }
        }

        private bool _KeepOn;
        public bool KeepOn
        {
            get
            {
                return _KeepOn;
            }
            set
            {
                _KeepOn = value;
                storage.PutValue("KeepOn", value.ToString());
            }
        }

        private bool _DimTheScreen;
        public bool DimTheScreen
        {
            get
            {
                return _DimTheScreen;
            }
            set
            {
                _DimTheScreen = value;
                storage.PutValue("DimTheScreen", value.ToString());
            }
        }

        private TimeSpan _DimFromTime;
        /// <summary>
        /// The "c" format is culture-invariant, so the stored value parses the same way under any
        /// culture.
        /// </summary>
        public TimeSpan DimFromTime
        {
            get
            {
                return _DimFromTime;
            }
            set
            {
                _DimFromTime = value;
                storage.PutValue("DimFromTime", value.ToString("c"));
            }
        }

        private TimeSpan _DimToTime;
        public TimeSpan DimToTime
        {
            get
            {
                return _DimToTime;
            }
            set
            {
                _DimToTime = value;
                storage.PutValue("DimToTime", value.ToString("c"));
            }
        }

        private bool _ShowNightTimeText;
        public bool ShowNightTimeText
        {
            get
            {
                return _ShowNightTimeText;
            }
            set
            {
                _ShowNightTimeText = value;
                storage.PutValue("ShowNightTimeText", value.ToString());
            }
        }

        private bool _ShowNightTimeClock;
        public bool ShowNightTimeClock
        {
            get
            {
                return _ShowNightTimeClock;
            }
            set
            {
                _ShowNightTimeClock = value;
                storage.PutValue("ShowNightTimeClock", value.ToString());
            }
        }

        private ProfileViewContract.Clock _ClockType;
        public ProfileViewContract.Clock ClockType
        {
            get
            {
                return _ClockType;
            }
            set
            {
                _ClockType = value;
                storage.PutValue("ClockType", value.ToString());
            }
        }

        private bool _ShowNightTimeIcon;
        public bool ShowNightTimeIcon
        {
            get
            {
                return _ShowNightTimeIcon;
            }
            set
            {
                _ShowNightTimeIcon = value;
                storage.PutValue("ShowNightTimeIcon", value.ToString());
            }
        }

        private string _PNRegistration;
        /// <summary>
        /// This is the top-level registration, kept apart from the per-login PNRegistration in each
        /// UserLogin.
        /// </summary>
        public string PNRegistration
        {
            get
            {
                return _PNRegistration;
            }
            set
            {
                _PNRegistration = value;
                storage.PutValue("PNRegistration", value);
            }
        }

        private string _VOIPPNRegistration;
        public string VOIPPNRegistration
        {
            get
            {
                return _VOIPPNRegistration;
            }
            set
            {
                _VOIPPNRegistration = value;
                storage.PutValue("VOIPPNRegistration", value);
            }
        }
        #endregion

        #region desktopView
        private bool _DesktopView;
        /// <summary>
        /// Writes only when the value changes, so repeating the same value does not touch the
        /// store.
        /// </summary>
        public bool DesktopView
        {
            get
            {
                return _DesktopView;
            }
            set
            {
                if (_DesktopView != value)
                {
                    _DesktopView = value;
                    storage.PutValue("DesktopView", value.ToString());
                }
            }
        }

        /// <summary>
        /// Whether the current profile's data is held here; cleared when the server deletes it.
        /// </summary>
        public bool P2P_DataExistsForCurrentProfile { get; set; }
        #endregion

        #region Language

        private string _DisplayLanguage;
        public string DisplayLanguage
        {
            get
            {
                return _DisplayLanguage;
            }
            set
            {
                _DisplayLanguage = value;
                storage.PutValue("DisplayLanguage", value);
            }
        }

        private string _DisplayScreenType;
        public string DisplayScreenType
        {
            get
            {
                return _DisplayScreenType;
            }
            set
            {
                _DisplayScreenType = value;
                storage.PutValue("DisplayScreenType", value);
            }
        }

        private string _UserPreferredLanguage;
        /// <summary>
        /// Writes only on change. Null is allowed and is what SetUserLogin passes when the login
        /// has no language.
        /// </summary>
        public string UserPreferredLanguage
        {
            get
            {
                return _UserPreferredLanguage;
            }
            set
            {
                if (_UserPreferredLanguage != value)
                {
                    _UserPreferredLanguage = value;
                    storage.PutValue("UserPreferredLanguage", value);
                }
            }
        }

        #endregion

        #region SystemMessage

        private SystemMessage _SystemMessage;
        /// <summary>
        /// The field is set before serializing, so the stored JSON always matches what the getter
        /// returns.
        /// </summary>
        public SystemMessage SystemMessage {
            get => _SystemMessage;
            set { 
                _SystemMessage = value;
                storage.PutValue("SystemMessage", JsonConvert.SerializeObject(_SystemMessage));
            }
        }

        #endregion
               
        #region HasOnlineAccount

        /// <summary>
        /// Reads only the default login at index 0, and returns false when there are no logins.
        /// </summary>
        [Obsolete("To be removed: use dbService.OrganizationUser instead")]
        public bool OrganizationUser => UserLogins.Any() && UserLogins[0].OrganizationUser;

        public bool HasOnlineAccount => true;

        #endregion

        #region EchoCancellationEnabled

        private bool? _EchoCancellationEnabled;

        /// <summary>
        /// For null, value.ToString() gives an empty string, which the constructor reads back as
        /// null.
        /// </summary>
        public bool? EchoCancellationEnabled
        {
            get { return _EchoCancellationEnabled; }
            set
            {
                if (_EchoCancellationEnabled != value)
                {
                    _EchoCancellationEnabled = value;
                    storage.PutValue("EchoCancellationEnabled", value.ToString());
                }
            }
        }

        #endregion

        #region LockTheDisplay

        private bool _LockTheDisplay;
        /// <summary>
        /// Has no setter; only the constructor and RefreshLockValue change it, both reading the
        /// shared settings.
        /// </summary>
        public bool LockTheDisplay
        {
            get
            {
                return _LockTheDisplay;
            }
        }

        #endregion

        #region DisplayCornerButtonsTime

        private uint _DisplayCornerButtonsTime;
        /// <summary>
        /// The setter is private, so only ReduceDisplayCornerButtonsTime changes this after load,
        /// and it writes only on change.
        /// </summary>
        public uint DisplayCornerButtonsTime
        {
            get
            {
                return _DisplayCornerButtonsTime;
            }
            private set
            {
                if (_DisplayCornerButtonsTime != value)
                {
                    _DisplayCornerButtonsTime = value;
                    storage.PutValue("DisplayCornerButtonsTime", value.ToString());
                }
            }
        }

        /// <summary>
        /// Lowers the value from the 60000 default to 10000 and persists it, so later loads keep
        /// the reduced value.
        /// </summary>
        public void ReduceDisplayCornerButtonsTime()
        {
            DisplayCornerButtonsTime = 10000;
        }
        #endregion

        private bool _RunsOnTVDevice;
        /// <summary>
        /// Kept only in memory; Clear copies it over to the new instance.
        /// </summary>
        public bool RunsOnTVDevice { get => _RunsOnTVDevice; set { if (_RunsOnTVDevice != value) { _RunsOnTVDevice = value; } } }

        #region permission asking

        private bool _PermissionContactsAsked;
        /// <summary>
        /// Each permission flag writes only on change. Once set to true, it loads as true until the
        /// store is cleared.
        /// </summary>
        public bool PermissionContactsAsked
        {
            get
            {
                return _PermissionContactsAsked;
            }
            set
            {
                if (_PermissionContactsAsked != value)
                {
                    _PermissionContactsAsked = value;
                    storage.PutValue("PermissionContactsAsked", value.ToString());
                }
            }
        }

        private bool _PermissionCameraAsked;
        public bool PermissionCameraAsked
        {
            get
            {
                return _PermissionCameraAsked;
            }
            set
            {
                if (_PermissionCameraAsked != value)
                {
                    _PermissionCameraAsked = value;
                    storage.PutValue("PermissionCameraAsked", value.ToString());
                }
            }
        }

        private bool _PermissionLocationAsked;
        public bool PermissionLocationAsked
        {
            get
            {
                return _PermissionLocationAsked;
            }
            set
            {
                if (_PermissionLocationAsked != value)
                {
                    _PermissionLocationAsked = value;
                    storage.PutValue("PermissionLocationAsked", value.ToString());
                }
            }
        }

        private bool _PermissionMicrophoneAsked;
        public bool PermissionMicrophoneAsked
        {
            get
            {
                return _PermissionMicrophoneAsked;
            }
            set
            {
                if (_PermissionMicrophoneAsked != value)
                {
                    _PermissionMicrophoneAsked = value;
                    storage.PutValue("PermissionMicrophoneAsked", value.ToString());
                }
            }
        }

        private bool _PermissionPhotoGalleryAsked;
        public bool PermissionPhotoGalleryAsked
        {
            get
            {
                return _PermissionPhotoGalleryAsked;
            }
            set
            {
                if (_PermissionPhotoGalleryAsked != value)
                {
                    _PermissionPhotoGalleryAsked = value;
                    storage.PutValue("PermissionPhotoGalleryAsked", value.ToString());
                }
            }
        }
        #endregion

        #region test mode fields
        private bool _RunInTestMode;
        /// <summary>
        /// Kept only in memory. SetSharedSettings sets it from the shared value on every load, and
        /// it affects URL choice only during construction.
        /// </summary>
        public bool RunInTestMode
        {
            get
            {
                return _RunInTestMode;
            }
            set
            {
                if (_RunInTestMode != value)
                {
                    _RunInTestMode = value;
                }
            }
        }

        private bool _LastRunInTestValue;
        /// <summary>
        /// Persisted and compared with the shared test mode at the next startup. The in-memory
        /// field is never loaded, so it starts false on every load.
        /// </summary>
        public bool LastRunInTestValue
        {
            get
            {
                return _LastRunInTestValue;
            }
            set
            {
                if (_LastRunInTestValue != value)
                {
                    _LastRunInTestValue = value;
                    storage.PutValue("LastRunInTestValue", value.ToString());
                }
            }
        }


        private bool _EncryptLocalDB = false;
        /// <summary>
        /// Kept only in memory. SetSharedSettings sets it to true on every load.
        /// </summary>
        public bool EncryptLocalDB
        {
            get
            {
                return _EncryptLocalDB;
            }
            set
            {
                if (_EncryptLocalDB != value)
                {
                    _EncryptLocalDB = value;
                }
            }
        }
        private bool _TestIslandLogin = false;
        /// <summary>
        /// Set from the shared value during load. It chooses between the ExternalLoginTest page and
        /// the external service's test id when the login URLs are built.
        /// </summary>
        public bool TestIslandLogin
        {
            get
            {
                return _TestIslandLogin;
            }
            set
            {
                if (_TestIslandLogin != value)
                {
                    _TestIslandLogin = value;
                }
            }
        }

        #endregion

        #region IslandIsLoginUrl

        /// <summary>
        /// Built in the constructor from the build configuration, test mode and TestIslandLogin.
        /// Later assignments are not persisted.
        /// </summary>
        public string IslandIsLoginUrl { get; set; }
        public string IslandIsLoginUrlForDeviceUser { get; set; }

        public string IslandIsRegisterUrl { get; set; }

        #endregion

        #region UserLastLoginDateTime

        private DateTime? _UserLastLoginDateTime;
        public DateTime? UserLastLoginDateTime
        {
            get
            {
                return _UserLastLoginDateTime;
            }
            set
            {
                _UserLastLoginDateTime = value;
                // A value is written in "s" format, which has no zone and loads back with
                // Unspecified kind. A null is written as an empty string and loads as null.
                storage.PutValue("UserLastLoginDateTime", value.HasValue ? value.Value.ToString("s") : value.ToString());
            }
        }

        #endregion


        #region LastUserInteraction

        private DateTime? _LastUserInteraction;
        public DateTime? LastUserInteraction
        {
            get
            {
                return _LastUserInteraction;
            }
            set
            {
                _LastUserInteraction = value;
                // Same format as UserLastLoginDateTime: "s" text for a value, empty for null.
                storage.PutValue("LastUserInteraction", value.HasValue ? value.Value.ToString("s") : value.ToString());
            }
        }

        #endregion

        #region Storage methods

        /// <summary>
        /// Writes "&lt;key&gt;count" and then "&lt;key&gt;_0", "&lt;key&gt;_1" and so on. The
        /// sequence is enumerated twice, once to count and once to write, so it must yield the same
        /// items both times. The elements go through storagePutter when one is given (the count
        /// stays plain).
        /// </summary>
        private void StoragePutCollection<T>(IEnumerable<T> collection, string key, Func<T, string> elementString, Action<string, string> storagePutter = null)
        {
            // StorageGetCollection reads the count with storage.GetValue whatever getter it is
            // given, which is why the count must stay in the plain store even for secure
            // collections.
            storage.PutValue(key + "count", collection.Count().ToString());
            int i = 0;
            foreach (var item in collection)
            {
                (storagePutter ?? storage.PutValue)(key + "_" + (i++), elementString(item));
            }
        }

        /// <summary>
        /// Reads elements saved with PutSecureValue. As in GetSecureValues, they are plain text
        /// without secure storage or its key; an element saved before it was encrypted has no IV
        /// and is read as plain text until the logins are saved again.
        /// </summary>
        private List<T> StorageGetSecureCollection<T>(string key, Func<string, T> elementType)
        {
            // This alias must match the one used in GetSecureValues, PutSecureValue and
            // ReadObsoleteLogin, or encrypted values would be looked up under a different key.
            var keyStoreKeyAlias = "secures";
            return StorageGetCollection(key, elementType, k =>
            {
                // This mirrors PutSecureValue: with no secure storage or no key, values were
                // written to the plain store, so they are read from it.
                if (!Dependentor.SecureStorage.GlobalInstance.IsSecureStorageSupported() || !Dependentor.SecureStorage.GlobalInstance.KeyExists(keyStoreKeyAlias))
                    return storage.GetValue(k);
                try
                {
                    return Dependentor.SecureStorage.GlobalInstance.Decrypt(keyStoreKeyAlias, k);
                }
                catch (SecureStorageException e) when (e.Reasaon == SecureStorageExceptionReason.NoInitializationVectorFound)
                {
                    return storage.GetValue(k);
                }
            });
        }

        /// <summary>
        /// Plain-store read; used for every login field that PutUserLogins does not send through
        /// PutSecureValue.
        /// </summary>
        private List<T> StorageGetCollection<T>(string key, Func<string, T> elementType)
        {
            return StorageGetCollection(key, elementType, k => storage.GetValue(k));
        }

        /// <summary>
        /// A missing or unparsable count gives an empty list, and a count of zero or less does the
        /// same. A missing element key passes null to the converter, for example GetGuid(null)
        /// gives Guid.Empty, and a comparison with "True" gives false.
        /// </summary>
        private List<T> StorageGetCollection<T>(string key, Func<string, T> elementType, Func<string, string> storageGetter)
        {
            var list = new List<T>();
            int count = 0;
            if (!int.TryParse(storage.GetValue(key + "count"), out count))
            {
                return list;
            }
            for (var i = 0; i < count; i++)
            {
                var value = storageGetter(key + "_" + i);
                list.Add(elementType(value));
            }
            return list;
        }

        /// <summary>
        /// Zero or more ValueTuple of (userid, display name with organization name, PIN expiry) where third element can also be
        /// null/empty.
        /// </summary>
        /// <value></value>
        public List<(string, string, string)> PINUsers { get => _PINUsers.ToList(); }

        /// <summary>
        /// The setter is private and writes through PutSecureValue only when the value changes. It
        /// is set only by GetSecureValues.
        /// </summary>
        private string _DeviceSecret;
        public string DeviceSecret
        {
            get { return _DeviceSecret; }
            private set
            {
                if (value != _DeviceSecret)
                {
                    _DeviceSecret = value;
                    PutSecureValue("DeviceSecret", value);
                }
            }
        }

        private string _AppInstallationId;
        /// <summary>
        /// Writes only when the value changes; the constructor loads it as a plain string.
        /// </summary>
        public string AppInstallationId
        {
            get
            {
                return _AppInstallationId;
            }
            set
            {
                if (value != _AppInstallationId)
                {
                    _AppInstallationId = value;
                    storage.PutValue("AppInstallationId", value);
                }
            }
        }

        private bool _AppLockActive;
        /// <summary>
        /// Written on every assignment as "True" or "False".
        /// </summary>
        public bool AppLockActive { get => _AppLockActive; set { _AppLockActive = value; storage.PutValue("AppLockActive", value.ToString()); } }

        private int _LocationRefreshIntervalMinutes;
        /// <summary>
        /// Kept only in memory, so it starts at 0 on every load.
        /// </summary>
        public int LocationRefreshIntervalMinutes { get => _LocationRefreshIntervalMinutes;
            set {
                _LocationRefreshIntervalMinutes = value;
            }
        }

        private string _WeatherForecastUrlCached;
        /// <summary>
        /// Persisted as a plain string and loaded back in the constructor.
        /// </summary>
        public string WeatherForecastUrlCached { get => _WeatherForecastUrlCached; set { _WeatherForecastUrlCached = value; storage.PutValue("WeatherForecastUrlCached", value.ToString()); } }

        private string _WeatherForecastCityNameCached;
        /// <summary>
        /// Stored and loaded the same way as WeatherForecastUrlCached.
        /// </summary>
        public string WeatherForecastCityNameCached { get => _WeatherForecastCityNameCached; set { _WeatherForecastCityNameCached = value; storage.PutValue("WeatherForecastCityNameCached", value.ToString()); } }

        #endregion

        #region PIN login

        /// <summary>
        /// When no entry matches, the result is the default tuple, with all three elements null.
        /// </summary>
        public (string, string, string) GetPinUser(Guid userId)
        {
            return PINUsers.FirstOrDefault(pu => pu.Item1 == userId.ToString());
        }
        /// <summary>
        /// Takes the organization name and PIN expiry from the stored login for dbService.UserId.
        /// Without one, it passes an empty organization and a null expiry.
        /// </summary>
        public void AddPINUser(string displayName, IDBUserService dbService)
        {
            string organizationName = string.Empty;
            var userLogin = UserLogins.FirstOrDefault(ud => ud.UserId == dbService.UserId);
            if (userLogin != null)
            {
                organizationName = userLogin.OrganizationName;
            }
            AddPINUser(dbService.UserId, organizationName, displayName, userLogin?.PinExpiresUtc);
        }

        /// <summary>
        /// An id that is already present is left unchanged, so the display text and expiry are
        /// never refreshed. The display text is the name, plus " / " and the organization when one
        /// is given. A null expiry is stored as an empty string. For example, ("Desk", "Ward 3",
        /// null) stores (id, "Desk / Ward 3", "").
        /// </summary>
        public void AddPINUser(Guid userId, string organizationName, string displayName, DateTime? expiresUtc)
        {
            if (!PINUsers.Any(a => a.Item1 == userId.ToString()))
            {
                var userNameOrganizationName = displayName +
                    (string.IsNullOrWhiteSpace(organizationName) ? "" : " / " + organizationName);
                _PINUsers.Add((userId.ToString(), userNameOrganizationName, expiresUtc.ToString()));
                // The whole list is rewritten each time, one "id,text,expiry" string per entry,
                // which is the format the constructor splits.
                StoragePutCollection(_PINUsers, "PINUsers", a => a.Item1 + "," + a.Item2 + "," + a.Item3);
            }
        }

        /// <summary>
        /// Matching is exact string equality, so the id must be in the same Guid text form that
        /// AddPINUser stored. All matching entries are removed and the list is rewritten.
        /// </summary>
        internal void RemovePINUser(string userId)
        {
            if (PINUsers.Any(a => a.Item1 == userId.ToString()))
            {
                _PINUsers.RemoveAll(pu => pu.Item1 == userId);
                StoragePutCollection(_PINUsers, "PINUsers", a => a.Item1 + "," + a.Item2 + "," + a.Item3);
            }
        }

        #endregion
    }
}
