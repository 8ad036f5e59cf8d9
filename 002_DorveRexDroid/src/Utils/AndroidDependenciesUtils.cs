/*
 * Registers the Android implementations into the shared Dependentor registry and installs
 * process-wide exception hooks, once per process. SetApplicationDependencies guards itself with an
 * atomic flag. It chains a new ErrorHandler in front of the previous Java default
 * uncaught-exception handler and routes task and Android runtime exceptions into it. Each service
 * is registered as a Create factory that captures the passed Context, so construction happens
 * whenever the registry invokes it, not here. SetVideoDependencies registers a factory that picks
 * a video service by Android API level when it runs.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using DorveRex.Core;

namespace DorveRex.Droid.Utils
{
    public static class AndroidDependenciesUtils
    {
        /// <summary>
        /// Assigned inside the guarded block before any event handler is subscribed, so the
        /// handlers below can use it without a null check.
        /// </summary>
        private static ErrorHandler errorHandler;

        /// <summary>
        /// Zero until the first call; Interlocked.Exchange sets it to 1 atomically, so a repeated
        /// or concurrent call with another Context is ignored and the first Context stays captured
        /// by every factory.
        /// </summary>
        private static volatile int applicationDependenciesSet;
        public static void SetApplicationDependencies(Context context)
        {
            if (0 == Interlocked.Exchange(ref applicationDependenciesSet, 1))
            {
                // The previous default handler is read here, before it is overwritten below, so
                // ErrorHandler receives the earlier handler rather than itself.
                errorHandler = new ErrorHandler(Java.Lang.Thread.DefaultUncaughtExceptionHandler, context);
                // ErrorReport hands out this same instance instead of building a new one, so
                // reports and crash hooks share one handler.
                Dependentor.ErrorReport.Create = () => errorHandler;
                Java.Lang.Thread.DefaultUncaughtExceptionHandler = errorHandler;

                // Subscribing only inside the guard attaches each handler once; otherwise repeated
                // calls would deliver every exception several times.
                TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
                Android.Runtime.AndroidEnvironment.UnhandledExceptionRaiser += AndroidEnvironment_UnhandledExceptionRaiser;

                Dependentor.SetLogger(s => Android.Util.Log.Info("CYVIMEX", s));
                Dependentor.PushNotificationRegister.Create = () => new PushNotificationRegister();
                Dependentor.DeviceDisplay.Create = () => new DeviceDisplay(context);
                Dependentor.MediaPicker.Create = () => new MediaPicker(context);
                Dependentor.AccountPicker.Create = () => new AccountPicker();
                Dependentor.FileSystem.Create = () => new FileSystemUtils(context);
                Dependentor.UserDialogs.Create = () => new UserDialogs();
                Dependentor.Platform.Create = () => new Platform();
                Dependentor.Drawing.Create = () => new Drawing();
                Dependentor.NetworkControl.Create = () => new Core.Utility.NetworkControl();
                Dependentor.NotificationService.Create = () => new PushNotificationService();
                Dependentor.SettingsStorage.Create = () => new SettingsStorage_Android(context);
                // Its factory reads MediaPlayer, Ringer and Platform from the registry only when
                // it runs, so those registrations just need to exist before a video service is
                // created.
                SetVideoDependencies(context);
                Dependentor.MediaPlayer.Create = () => new MediaPlayerService(context);
                Dependentor.AudioVolume.Create = () => new AudioVolumeService(context);
                Dependentor.Localize.Create = () => new UsingResxLocalization.Android.Localize(context);
                // Both this factory and the secure storage one must call Initialize(context) after
                // construction, so they use block lambdas that initialize before returning.
                Dependentor.AppStore.Create = () => { var googleStore = new GooglePlayStore(); googleStore.Initialize(context); return googleStore; };
                Dependentor.ApplicationInfo.Create = () => new ApplicationInfo(context);
                Dependentor.DateTimeSettings.Create = () => new DateTimeSettings();
                Dependentor.ImageUtility.Create = () => new ImageUtils(context);
                Dependentor.SecureStorage.Create = () => { var storage = new SecureStorage(); storage.Initialize(context); return storage; };
                Dependentor.Ringer.Create = () => new Ringer(context);
                Dependentor.InteractiveProfileSelector.Create = () => new InteractiveProfileSelector();
                Configuration.Current.DisplayOnly = true;
                Dependentor.Location.Create = () => new LocationController(context);
                Configuration.Current.DisplayMDM = false;
            }
        }

        /// <summary>
        /// Public and separate from the guarded setup; each call replaces VideoService.Create, and
        /// nothing is constructed until that factory is invoked.
        /// </summary>
        public static void SetVideoDependencies(Context context)
        {
            Dependentor.VideoService.Create = () =>
            {
                var mobileVideoEngine = new Core.Utility.OpenTokMobileVideoStateManager(new DorveRex.Droid.Services.AndroidOpenTokVideoEngineWrapper(), 1);
                bool allowWiFiCalling = true;

                // Copy across the singleton instance of the application locker and provide that to the video connection service so that it can control it (more efficient than having multiple instances)
                var applicationLocker = Core.Utility.ApplicationLocker.GetInstance();
                // Below API 28 (for example 26) the factory builds SignallingMobileVideoService
                // with a video-calling sub-logger, Ringer and main-thread dispatcher. At 28 or
                // above it builds VOIPSignallingVideoService with a full-screen intent provider.
                // Both get the same engine, Wi-Fi flag and shared locker.
                if ((int)Android.OS.Build.VERSION.SdkInt < 28) //Build.VERSION_CODES.P = 28
                {
                    var logger = Core.Utility.Logger.Current.CreateSubLogger(Core.Utility.EventLogName.VideoCalling, null, null);
                    return new Core.Utility.SignallingMobileVideoService(mobileVideoEngine, logger, Dependentor.MediaPlayer.Create, Dependentor.Ringer.GlobalInstance, Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread, null, allowWiFiCalling, null, applicationLocker);
                }
                else
                {
                    return new Core.Utility.VOIPSignallingVideoService(mobileVideoEngine, new DorveRex.Droid.PushNotificatons.FullScreenIntentVOIPProvider(context), null, allowWiFiCalling, applicationLocker);
                }
            };
        }

        private static void AndroidEnvironment_UnhandledExceptionRaiser(object sender, Android.Runtime.RaiseThrowableEventArgs e)
        {
            // Events carrying a null Exception are skipped; others go to the same handler as Java
            // crashes.
            if (e.Exception != null)
            {
                errorHandler.UncaughtException(e.Exception);
            }
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
        }

        private static void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            //According to https://msdn.microsoft.com/en-us/library/system.threading.tasks.taskscheduler.unobservedtaskexception(v=vs.110).aspx
            //Make Android Raise the Exception because if the app doesn't crash, the users will have errors because the TASK said the app is broken, this these errors can come unpredictable time
            errorHandler.UncaughtException(new System.Exception("Unobserved (probably non-crashing) exeption", e.Exception));
        }
    }
}
