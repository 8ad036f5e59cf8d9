/*
 * Sets up the application at startup and logs its lifecycle and user sign-ins. The constructor
 * sets the culture, loads the XAML, starts crash reporting and AppCenter with a key chosen from
 * the build configuration, and ensures an installation id before the logger uses it. It registers
 * two callbacks with the application controller so the crash reporter's user follows login and
 * logout. Lifecycle events and user changes are logged only when the configuration is in
 * DisplayOnly mode.
 */
using MR.Gestures;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using DorveRex.Core;
using Raygun4Xamarin.Forms;
using static DorveRex.Core.Dependentor;
using Microsoft.AppCenter;
using DorveRex.Core.Utility;
using System.Linq;
using DorveRex.Core.Interfaces;
using System.Collections.Generic;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainApplication : Application
    {
        private const string AppCenterSecretDev = "APPCENTER_SECRET_DEV";
        private const string AppCenterSecretTest = "APPCENTER_SECRET_TEST";
        private const string AppCenterSecretLive = "APPCENTER_SECRET_LIVE";

        private ILogger logger;

        public MainApplication()
        {
            // A null language is passed when not in DisplayOnly mode. The culture is set before
            // InitializeComponent, so the XAML is loaded after the culture is chosen.
            string displayLanguage = Configuration.Current.DisplayOnly ? Configuration.Current.DisplayLanguage : null;
            CultureSettings.SetDefaultCultureInfo(displayLanguage);

            InitializeComponent();

            // Init must run before any use of RaygunClient.Current below, since the settings, tags
            // and user are all set on that instance.
            RaygunClient.Init("RAYGUN_API_KEY");
            RaygunClient.Current.EnableCrashReporting();

            RaygunClient.Current.Settings.ApplicationVersion = ApplicationInfo.GlobalInstance.GetVersion();

            ApplicationController.Instance.OnUserLoggedIn = UserLoggedIn;
            ApplicationController.Instance.OnUserLoggedOut = UserLoggedOut;

            BuildConfig config = ApplicationInfo.GlobalInstance.GetBuildConfig();
            string appCentreSecret;

            // Each branch replaces Tags with a one-item list and picks the matching AppCenter key
            // constant.
            if (config == BuildConfig.Debug)
            {
                RaygunClient.Current.Tags = new List<string> { "Release: DEV" };
                appCentreSecret = AppCenterSecretDev;
            }
            else
            {
                // Only a Release build that is not in test mode reports as LIVE. Any other
                // non-Debug build, including Release with RunInTestMode, reports as TEST.
                if (config == BuildConfig.Release && config != BuildConfig.ReleaseTestDisplayBRAMETRO && !Configuration.Current.RunInTestMode)
                {
                    RaygunClient.Current.Tags = new List<string> { "Release: LIVE" };
                    appCentreSecret = AppCenterSecretLive;
                }
                else
                {
                    RaygunClient.Current.Tags = new List<string> { "Release: TEST" };
                    appCentreSecret = AppCenterSecretTest;
                }
            }

            var packageName = ApplicationInfo.GlobalInstance.GetPackageName();

            // The build tag is kept and the package name is appended after it, giving for example
            // two tags: "Release: TEST" and the package name.
            if (RaygunClient.Current.Tags != null)
            {
                RaygunClient.Current.Tags.Add(packageName);
            }
            else
            {
                RaygunClient.Current.Tags = new List<string> { packageName };
            }

            // Analytics and Crashes start with the key chosen by the build branch above.
            AppCenter.Start(appCentreSecret, typeof(Analytics), typeof(Crashes));

            /* Set an id for the App installation */
            if (string.IsNullOrEmpty(Configuration.Current.AppInstallationId))
            {
                Configuration.Current.AppInstallationId = Guid.NewGuid().ToString();
            }

            // The sub-logger is created after the installation id is ensured.
            logger = Logger.Current.CreateSubLogger(EventLogName.EventsNotStored);

            // The id set by the block above is copied to the logger.
            Logger.AppInstallationId = Configuration.Current.AppInstallationId;

            // The hub connection time is cleared each time the application object is created.
            Configuration.Current.SignalHubConnectedSince = null;

            logger.LogInfo("App created");
            System.Diagnostics.Trace.WriteLine("App created");
        }

        protected override void OnStart()
        {
            base.OnStart();

            if (Configuration.Current.DisplayOnly)
            {
                (logger ?? Logger.Current).LogInfo("App started");
                System.Diagnostics.Trace.WriteLine("App started, with id: " + Configuration.Current.AppInstallationId);
            }
        }

        protected override void OnSleep()
        {
            base.OnSleep();

            if (Configuration.Current.DisplayOnly)
            {
                (logger ?? Logger.Current).LogInfo("App put to background");
                System.Diagnostics.Trace.WriteLine("App put to background");
            }
        }

        protected override void OnResume()
        {
            base.OnResume();

            if (Configuration.Current.DisplayOnly)
            {
                (logger ?? Logger.Current).LogInfo("App resumed from background");
                System.Diagnostics.Trace.WriteLine("App resumed from background");
            }
        }

        void UserLoggedOut(object sender, Guid orgUserId)
        {
            // Clearing the user means later crash reports carry no user.
            RaygunClient.Current.User = null;

            if (Configuration.Current.DisplayOnly)
            {
                var users = Configuration.Current.GetUserLogins();
                var usersAfter = users.Select(u => u.UserId.ToString()).ToList();
                // The Any check is needed because Aggregate throws on an empty sequence. Two
                // remaining ids a and b give "a, b", and no users give "none".
                var usernames = usersAfter.Any() ? usersAfter.Aggregate((u, un) => u + ", " + un) : "none";

                logger?.LogInfo($"Logging out user: {orgUserId}, still logged in users: {usernames}");
            }
        }

        void UserLoggedIn(object sender, Guid orgUserId)
        {
            // Both the identifier and UUID are the organisation user id as a string.
            RaygunClient.Current.User = new RaygunUserInfo(orgUserId.ToString())
            {
                UUID = orgUserId.ToString()
            };

            if (Configuration.Current.DisplayOnly)
            {
                var users = Configuration.Current.GetUserLogins();
                var currentAfter = users.Select(u => u.UserId.ToString()).ToList();

                // The user who just logged in is taken out so only the others are listed as
                // existing. Remove drops just the first matching entry.
                currentAfter.Remove(orgUserId.ToString());
                var usernames = currentAfter.Any() ? currentAfter.Aggregate((u, un) => u + ", " + un) : "none";

                logger?.LogInfo($"Logged in users: Current: {orgUserId}, existing: {usernames}");
            }
        }
    }
}
