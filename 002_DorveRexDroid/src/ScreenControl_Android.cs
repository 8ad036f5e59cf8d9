/*
 * Controls screen wake state, brightness, orientation and a screen-saver signal for the activity
 * given to Initialize, which must run before any other call. EnterScreenBrightnessControlMode
 * starts a 10-second timer whose ticks count toward the configured saver timeout and re-run
 * ManageScreenBright. ManageScreenBright holds or releases a full wake lock and raises
 * ShowScreenSaver. While the saver shows, the window is dimmed to zero; when it hides, a remote,
 * stored system or default brightness is restored. Brightness changes are reported to the default
 * profile, and static fields keep the screen-off receiver and the brightness observer.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Database;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using DorveRex.Core;
using static DorveRex.Core.Dependentor;
using DorveRex.Droid.BroadcastReceivers;
using JaltaLin.Contracts;
using Xamarin.Forms;
using Platform = DorveRex.Core.Dependentor.Platform;
using Timer = System.Timers.Timer;

#endregion

namespace DorveRex.Droid
{
    public class ScreenControl_Android : IScreenControl
    {
        /// <summary>
        /// Timer period; the saver timeout in seconds is divided by this to get a tick count, e.g.
        /// 60 / 10 = 6 ticks.
        /// </summary>
        private static readonly double TIMER_INTERVAL_SECONDS = 10;
        /// <summary>
        /// Package name used both to find the locker's launch intent and to build its store link.
        /// </summary>
        private static readonly string cyvimexLockerApp = "com.cyvimex.locker";
        /// <summary>
        /// Non-null exactly while this class holds a wake lock, because isScreenOn reads it; it
        /// must be nulled whenever the lock is released.
        /// </summary>
        private PowerManager.WakeLock wakeLock;
        /// <summary>
        /// Static, so one observer object is created once and reused by later registrations.
        /// </summary>
        private static ContentObserver contentobserver;
        private Timer timer;
        private Activity mainActivity;
        /// <summary>
        /// Timer ticks since the last reset. It is reset by user interaction, by leaving the dim
        /// window, and when the saver is shown.
        /// </summary>
        private int screenSaverCounter;
        /// <summary>
        /// System brightness as a 0..1 fraction of the 0..255 setting, or null when the setting
        /// could not be read.
        /// </summary>
        private float? systemBrightness;
        public EventHandler<bool> ShowScreenSaver { get; set; }
        private bool isScreenOn { get { return wakeLock != null; } }
        private readonly float defaultBrightness = 0.65f;
        /// <summary>
        /// When true, ManageScreenBright keeps the wake lock whatever the configuration says and
        /// never shows the saver.
        /// </summary>
        private bool forceScreenBright { get; set; }
        /// <summary>
        /// Last state sent through ShowScreenSaver, so the event fires only on transitions.
        /// </summary>
        private bool screenSaverVisible;
        /// <summary>
        /// Completion for a pending unlock; a newer unlock request cancels the older one.
        /// </summary>
        private TaskCompletionSource<bool> lockDeviceCompletionTask;
        private static ScreenLockReceiver screenLockReceiver;
        public bool IsScreenLocked { get; private set; }
        private Action OnsystemBrightnesschanged;
        private bool isRegisteredForScreenBrightnessEvents;
        /// <summary>
        /// Brightness control mode is active exactly while the timer exists.
        /// </summary>
        private bool IsManageScreenMode { get { return timer != null; } }

        public bool IsMediaPickerActive { get; set; }

        public bool IsRegisteredForScreenEvents { get; private set; }

        /// <summary>
        /// Nearly every other member dereferences mainActivity, so this must be called first.
        /// </summary>
        public void Initialize(Activity mainActivity)
        {
            this.mainActivity = mainActivity;
        }

        /// <summary>
        /// lock(this) keeps the release from interleaving with the main-thread code in
        /// LockScreenBright that replaces wakeLock.
        /// </summary>
        private void UnlockScreenBright()
        {
            lock (this)
            {
                // KeepScreenOn is cleared only when this class had a lock; the window change is
                // posted because callers may be on the timer thread.
                if (wakeLock != null)
                    Device.BeginInvokeOnMainThread(() => mainActivity.Window.ClearFlags(WindowManagerFlags.KeepScreenOn));
                if (wakeLock != null && wakeLock.IsHeld)
                    wakeLock.Release();
                wakeLock = null;
            }
        }

        /// <summary>
        /// Drops any current lock, then on the main thread sets the turn-on and keep-on window
        /// state and acquires a new wake lock. Exceptions inside the posted work are caught and
        /// discarded.
        /// </summary>
        private void LockScreenBright()
        {
            if (isScreenOn)
                UnlockScreenBright();

            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    UnlockAndKeepScreenOn(true, true);
                    var powerManager = (PowerManager)mainActivity.ApplicationContext.GetSystemService(Context.PowerService);

                    lock (this)
                    {
                        // Checked again inside the lock because another posted call may have
                        // acquired a lock after this call's initial release.
                        if (wakeLock != null && wakeLock.IsHeld)
                            wakeLock.Release();
                        // Full keeps the screen at full brightness, AcquireCausesWakeup turns the
                        // screen on at acquire, and OnAfterRelease counts the release as user
                        // activity so the screen stays on a little longer.
                        wakeLock = powerManager.NewWakeLock(WakeLockFlags.Full | WakeLockFlags.OnAfterRelease | WakeLockFlags.AcquireCausesWakeup, "Cyvimex");
                        wakeLock.Acquire();
                    }
                }
                catch (System.Exception ex)
                {
                    string m = ex.Message;
                }
            });
        }

        /// <summary>
        /// From API 27 on, this uses the activity's show-when-locked and turn-screen-on settings;
        /// older versions use window flags. keepOn toggles KeepScreenOn independently. The window
        /// is touched directly, so callers must be on the main thread.
        /// </summary>
        public void UnlockAndKeepScreenOn(bool screenOn, bool keepOn)
        {
            System.Diagnostics.Trace.WriteLine(string.Format("ScreenControl: UnlockAndKeepScreenOn, sreenOn: {0}, keepOn: {1}", screenOn, keepOn));
            if ((int)Build.VERSION.SdkInt >= 27)
            {
                mainActivity.SetShowWhenLocked(screenOn);
                mainActivity.SetTurnScreenOn(screenOn);

                // Dismissal is requested only for a device without a secure lock; on a secure
                // device the activity is shown over the lock screen instead.
                if (screenOn && !Dependentor.Platform.GlobalInstance.IsDeviceSecure())
                {
                    var keyguardManager = (KeyguardManager)mainActivity.GetSystemService(Context.KeyguardService);
                    keyguardManager.RequestDismissKeyguard(mainActivity, null);
                }
            }
            else
            {
                if (screenOn)
                {
                    mainActivity.Window.AddFlags(WindowManagerFlags.TurnScreenOn);
                    mainActivity.Window.AddFlags(WindowManagerFlags.DismissKeyguard);
                }
                else
                {
                    mainActivity.Window.ClearFlags(WindowManagerFlags.TurnScreenOn);
                    mainActivity.Window.ClearFlags(WindowManagerFlags.DismissKeyguard);
                }
            }
            if (keepOn)
                mainActivity.Window.AddFlags(WindowManagerFlags.KeepScreenOn);
            else
                mainActivity.Window.ClearFlags(WindowManagerFlags.KeepScreenOn);
        }

        /// <summary>
        /// Raised on a thread-pool thread by System.Timers.Timer, so ShowScreenSaver may also be
        /// raised off the main thread from here.
        /// </summary>
        protected void t_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            screenSaverCounter++;
            ManageScreenBright();
        }

        /// <summary>
        /// Replaces any existing timer so repeated calls don't double the tick rate. It then
        /// evaluates once immediately and sets the initial window brightness.
        /// </summary>
        public void EnterScreenBrightnessControlMode()
        {
            if (timer != null)
            {
                timer.Stop();
                // Removing a newly built delegate works because delegate equality compares target
                // and method.
                timer.Elapsed -= new System.Timers.ElapsedEventHandler(t_Elapsed);
                timer = null;
            }
            timer = new Timer();
            // 10 s × 1000 = 10000 ms per tick.
            timer.Interval = TIMER_INTERVAL_SECONDS * 1000;
            timer.Elapsed += new System.Timers.ElapsedEventHandler(t_Elapsed);
            timer.Start();

            bool screenSaverOn = ManageScreenBright();
            SetDefaultApplicationBrightnessIfNeeded(screenSaverOn);
        }

        /// <summary>
        /// When forcing brightness while the display is not on, the device is woken with a wake
        /// lock first; the re-evaluation then keeps the lock and hides the saver.
        /// </summary>
        public void ForceScreenBright(bool brightOn)
        {
            if ((mainActivity.WindowManager.DefaultDisplay.State != Android.Views.DisplayState.On) && brightOn)
                LockScreenBright();

            forceScreenBright = brightOn;
            ManageScreenBright();
        }

        /// <summary>
        /// Fullscreen and keep-on are set or cleared together on the main thread.
        /// </summary>
        public void FullScreen(bool fullScreenOn)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (fullScreenOn)
                {
                    mainActivity.Window.AddFlags(WindowManagerFlags.Fullscreen);
                    mainActivity.Window.AddFlags(WindowManagerFlags.KeepScreenOn);
                }
                else
                {
                    mainActivity.Window.ClearFlags(WindowManagerFlags.Fullscreen);
                    mainActivity.Window.ClearFlags(WindowManagerFlags.KeepScreenOn);
                }
            });
        }

        /// <summary>
        /// Locking only posts the flag change and returns at once. Unlocking awaits until the main
        /// thread has cleared IsScreenLocked, so callers see the unlocked state when the await
        /// finishes.
        /// </summary>
        public async Task LockDevice(bool lockDevice, bool changeFullScreenMode = true)
        {
            if (lockDevice)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if(changeFullScreenMode)
                        mainActivity.Window.AddFlags(WindowManagerFlags.Fullscreen);
                    IsScreenLocked = true;                    
                });
                await Task.CompletedTask;
            }
            else
            {
                if (lockDeviceCompletionTask != null)
                {
                    // The earlier unlock's awaiter ends with a canceled task.
                    lockDeviceCompletionTask.SetCanceled();
                    lockDeviceCompletionTask = null;
                }

                lockDeviceCompletionTask = new TaskCompletionSource<bool>();
                // The task is captured before posting because the posted code nulls the field once
                // it completes it.
                var task = lockDeviceCompletionTask.Task;
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (changeFullScreenMode)
                        mainActivity.Window.ClearFlags(WindowManagerFlags.Fullscreen);
                    IsScreenLocked = false;                    
                    lockDeviceCompletionTask?.SetResult(true);
                    lockDeviceCompletionTask = null;
                });
                await task;
            }
        }

        /// <summary>
        /// If the locker app can't be launched, a confirm dialog offers its store page; otherwise
        /// the locker starts directly.
        /// </summary>
        public async Task LockDeviceInteractive()
        {
            if (!IsCyvimexLockerInstalled())
            {
                if (await UserDialogs.GlobalInstance.ConfirmAsync(AppResourcesDisplay.TheCyvimexLockAppNeedsToBeInstalled, AppResourcesDisplay.CyvimexLockAppIsNotInstalled, AppResources.Ok, AppResources.Cancel))
                    LaunchCyvimexLockerInstall();
            }
            else
                LaunchCyvimexLocker();
        }

        private void LaunchCyvimexLockerInstall()
        {
            mainActivity.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("https://play.google.com/store/apps/details?id=" + cyvimexLockerApp)));
        }

        /// <summary>
        /// Awaits the main-thread unlock before handing off to the locker app.
        /// </summary>
        public async Task UnlockDeviceInteractive()
        {
            await LockDevice(false);
            LaunchCyvimexLocker();
        }

        /// <summary>
        /// Counts as installed only if a launch intent exists and at least one activity resolves
        /// for it with default-category matching.
        /// </summary>
        private bool IsCyvimexLockerInstalled()
        {
            Intent launchIntent = mainActivity.PackageManager.GetLaunchIntentForPackage(cyvimexLockerApp);
            if (launchIntent == null)
                return false;
            //Return  the list of packages which has the same launchActivity# as provided by
            //getLaunchIntent
            IList<ResolveInfo> list = mainActivity.PackageManager.
                             QueryIntentActivities(launchIntent, PackageInfoFlags.MatchDefaultOnly);
            return (list.Count > 0);
        }

        private void LaunchCyvimexLocker()
        {
            Intent launchIntent = mainActivity.PackageManager.GetLaunchIntentForPackage(cyvimexLockerApp);
            if (launchIntent == null)
                return;
            // Replaces the launch intent's action, so the locker receives this custom action
            // instead of the main launch action.
            launchIntent.SetAction("com.cyvimex.locker.force");
            mainActivity.StartActivity(launchIntent);
        }

        /// <summary>
        /// Decides whether to hold the wake lock and whether the saver may show. The lock is held
        /// when forced, or when the timer runs and KeepOn is configured; otherwise it is released.
        /// The return value says whether the current time lies inside the configured dim window,
        /// which is checked only when KeepOn and DimTheScreen are both set.
        /// </summary>
        private bool ManageScreenBright()
        {
            // True here means the wake lock should be released.
            bool screenSaverOn;

            bool screenSaverTime = false;
            if (forceScreenBright)
                screenSaverOn = false;
            else
            {
                if (!IsManageScreenMode || !Configuration.Current.KeepOn)
                    screenSaverOn = true;
                else
                {
                    if (Configuration.Current.DimTheScreen)
                    {
                        screenSaverOn = false;
                        TimeSpan currentTime = DateTime.Now.TimeOfDay;
                        TimeSpan fromTime = Configuration.Current.DimFromTime;
                        TimeSpan toTime = Configuration.Current.DimToTime;
                        // If toTime is later, the window lies within one day, e.g. 09:00–17:00.
                        // Otherwise it wraps midnight: 22:00–06:00 matches 23:00 and 05:00 but not
                        // 12:00. Equal bounds match every time except that instant, and endpoints
                        // are excluded.
                        if (toTime > fromTime)
                            screenSaverTime = (currentTime > fromTime && currentTime < toTime);
                        else
                            screenSaverTime = (currentTime < toTime || currentTime > fromTime);
                    }
                    else
                        screenSaverOn = false;
                }
            }
            if (isScreenOn && screenSaverOn)
                UnlockScreenBright();

            if (!isScreenOn && !screenSaverOn)
                LockScreenBright();

            if (screenSaverTime)
            {
                // The counter must equal the quotient exactly: with a 60 s timeout the saver shows
                // on tick 6, and the count then restarts.
                if (!screenSaverOn && screenSaverCounter == Configuration.Current.ProfileScreenSaverTimeOutSeconds / TIMER_INTERVAL_SECONDS)
                {
                    screenSaverCounter = 0;
                    NotifyShowScreenSaver(true);
                }
            }
            else
            {
                // Outside the dim window, every evaluation restarts the count and hides a visible
                // saver.
                screenSaverCounter = 0;
                NotifyShowScreenSaver(false);
            }
            return screenSaverTime;
        }

        /// <summary>
        /// Stops the timer and releases the lock; saver state and window brightness are left as
        /// they are.
        /// </summary>
        public void LeaveScreenBrightnessControlMode()
        {
            if (timer != null)
            {
                timer.Stop();
                timer.Elapsed -= new System.Timers.ElapsedEventHandler(t_Elapsed);
                timer = null;
            }

            if (isScreenOn)
                UnlockScreenBright();
        }

        /// <summary>
        /// The sensor setting allows either portrait direction; nothing happens before Initialize.
        /// </summary>
        public void SetPotraitOrientation()
        {
            if (mainActivity != null)
                mainActivity.RequestedOrientation = Android.Content.PM.ScreenOrientation.SensorPortrait;
        }

        public void SetLandscapeOrientation()
        {
            if (mainActivity != null)
                mainActivity.RequestedOrientation = Android.Content.PM.ScreenOrientation.SensorLandscape;
        }

        /// <summary>
        /// Unspecified lets the system choose the orientation again.
        /// </summary>
        public void SetDefaultOrientation()
        {
            if (mainActivity != null)
                mainActivity.RequestedOrientation = Android.Content.PM.ScreenOrientation.Unspecified;
        }

        /// <summary>
        /// Call on user input: restarts the timeout count and hides a visible saver.
        /// </summary>
        public void NoteUserInteraction()
        {
            screenSaverCounter = 0;
            NotifyShowScreenSaver(false);
        }

        /// <summary>
        /// Only transitions raise ShowScreenSaver. With no subscriber, nothing changes, including
        /// the brightness and the visible flag.
        /// </summary>
        private void NotifyShowScreenSaver(bool show)
        {
            if (ShowScreenSaver != null)
            {
                if (!screenSaverVisible && show)
                {
                    ShowScreenSaver.Invoke(this, show);
                    screenSaverVisible = show;
                    // A window brightness of 0 is the darkest override.
                    SetScreenBrightness(0f);
                }
                else if (screenSaverVisible && !show)
                {
                    ShowScreenSaver.Invoke(this, show);
                    SetDeviceDefaultBrightness();
                    screenSaverVisible = show;
                }
            }
        }

        /// <summary>
        /// The value is stored as RemoteApplicationBrightness, which then wins when the saver
        /// hides, and it is reported to the profile.
        /// </summary>
        public void AdjustScreenBrightness(float brightness)
        {
            SetScreenBrightness(brightness, true);
        }

        /// <summary>
        /// Window brightness is the app override, negative when none is set. Device brightness is
        /// the 0..255 system setting scaled to 0..1 (e.g. 128 → about 0.502), or -1 when
        /// unreadable.
        /// </summary>
        public DeviceBrightnessSettings GetScreenBrightness()
        {
            var applicationScreenBrightness = mainActivity.Window.Attributes.ScreenBrightness;
            int deviceScreenBrightness = Settings.System.GetInt(mainActivity.ApplicationContext.ContentResolver, Settings.System.ScreenBrightness,-1);
            return new DeviceBrightnessSettings()
            {
                ApplicationScreenBrightness = applicationScreenBrightness,
                DeviceScreenBrightness = deviceScreenBrightness >= 0 ? deviceScreenBrightness / 255f : -1
            };
        }

        /// <summary>
        /// The system brightness is read the first time an override is applied, so it can be
        /// restored later. The try covers only the posting, not the work run on the main thread.
        /// </summary>
        private void SetScreenBrightness(float brightness, bool remotly = false)
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    WindowManagerLayoutParams layoutparams = new WindowManagerLayoutParams();
                    // The current attributes are copied so only brightness changes; assigning
                    // Attributes back applies them.
                    layoutparams.CopyFrom(mainActivity.Window.Attributes);
                    if (!systemBrightness.HasValue)
                        StoreDeviceSystemBrightness();
                    layoutparams.ScreenBrightness = brightness;
                    mainActivity.Window.Attributes = layoutparams;
                    if (remotly)
                    {
                        Configuration.Current.RemoteApplicationBrightness = brightness;
                        SendBrightnessUpdate();
                    }
                });
            }
            catch (System.Exception)
            {
            }
        }

        private void SetDeviceDefaultBrightness()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                WindowManagerLayoutParams layoutparams = new WindowManagerLayoutParams();
                layoutparams.CopyFrom(mainActivity.Window.Attributes);
                // Priority is remote value, then stored system value, then 0.65; e.g. with no
                // remote value and a system value of 102/255, 0.4 is used.
                layoutparams.ScreenBrightness = Configuration.Current.RemoteApplicationBrightness ?? systemBrightness ?? defaultBrightness;
                mainActivity.Window.Attributes = layoutparams;
                SendBrightnessUpdate();
            });
        }

        /// <summary>
        /// At start the window has no override (negative brightness). The system value is read and,
        /// if no remote value exists and the system brightness is below 5 of 255 (e.g. 3/255), 0.65
        /// is stored as the remote value so the restored screen isn't nearly black.
        /// </summary>
        private void SetDefaultApplicationBrightnessIfNeeded(bool screenSaverOn)
        {
            //window brightness may be negative at start
            if (mainActivity.Window.Attributes.ScreenBrightness < 0)
            {
                StoreDeviceSystemBrightness();

                if (Configuration.Current.RemoteApplicationBrightness == null && systemBrightness != null)
                {
                    // Converts the fraction back to the 0..255 scale for the threshold check.
                    var test = systemBrightness * 255;
                    if (test < 5)
                        Configuration.Current.RemoteApplicationBrightness = defaultBrightness;
                }
                SetDeviceDefaultBrightness();
            }
            else
                SendBrightnessUpdate();
        }

        /// <summary>
        /// The -1 default marks an unreadable setting, which leaves systemBrightness null.
        /// </summary>
        private void StoreDeviceSystemBrightness()
        {
            //default device brightness
            int brightness = Android.Provider.Settings.System.GetInt(mainActivity.ApplicationContext.ContentResolver, Android.Provider.Settings.System.ScreenBrightness, -1);
            if (brightness >= 0)
                systemBrightness = brightness / 255f;
            else
                systemBrightness = null;
        }

        /// <summary>
        /// Creates the shared static receiver on first use and registers it for screen-off
        /// broadcasts on this activity.
        /// </summary>
        public void RegisterForSystemScreenEvents()
        {
            if (screenLockReceiver == null)
            {
                screenLockReceiver = new ScreenLockReceiver();
            }
            mainActivity.RegisterReceiver(screenLockReceiver, new IntentFilter(Intent.ActionScreenOff));
            IsRegisteredForScreenEvents = true;
        }

        /// <summary>
        /// Unregisters and drops the shared receiver, so the next registration creates a new one.
        /// </summary>
        public void UnRegisterForSystemScreenEvents()
        {
            if (screenLockReceiver != null)
            {
                mainActivity.UnregisterReceiver(screenLockReceiver);
                screenLockReceiver = null;
            }
            IsRegisteredForScreenEvents = false;
        }

        /// <summary>
        /// Reports current brightness as percentages to the default profile, e.g. 0.65 → 65,
        /// keeping -1 for unset values. It does nothing for a service without multi-profile support
        /// or without a ProfileID. The update is not awaited; the continuation only reads the
        /// exception so a failure is not left unobserved.
        /// </summary>
        private void SendBrightnessUpdate(IDBUserService dbService = null)
        {
            if (dbService == null)
                dbService = ApplicationController.Instance.DBService;
            var dbMultiService = dbService as IDBMultiProfileService;
            if (dbMultiService != null)
            {
                if (dbMultiService.ProfileID != null)
                {
                    var dbProfileService = dbMultiService.SelectDefaultSingleProfile();
                    if (dbProfileService != null)
                    {
                        var brightnessSettings = GetScreenBrightness();
                        var task = dbProfileService.UpdateDeviceSettings(new DeviceCurrentSettingsContract()
                        {
                            DeviceScreenBrightness = brightnessSettings.DeviceScreenBrightness >= 0 ? (int)(brightnessSettings.DeviceScreenBrightness * 100) : -1,
                            ApplicationScreenBrightness = brightnessSettings.ApplicationScreenBrightness >= 0 ? (int)(brightnessSettings.ApplicationScreenBrightness * 100) : -1,
                        });
                        task.ContinueWith((t) =>
                        {
                            var message = t.Exception;
                        }).ConfigureAwait(false);
                    }
                }
            };
        }

        /// <summary>
        /// Built with no Handler, so OnChange is not posted to the main thread's Looper.
        /// </summary>
        private class ScreenBrightnessObserver : ContentObserver
        {
            Action brightnessChanged;
            public ScreenBrightnessObserver(Action brightnessChanged) : base(null)
            {
                this.brightnessChanged = brightnessChanged;
            }
            public override void OnChange(bool selfChange)
            {
                base.OnChange(selfChange);
                brightnessChanged?.Invoke();
            }
        }

        /// <summary>
        /// Refreshes the stored fraction before reporting, so a later restore uses the new system
        /// value.
        /// </summary>
        private void SystemBrightnessChanged()
        {
            StoreDeviceSystemBrightness();
            SendBrightnessUpdate();
        }

        /// <summary>
        /// Guarded by an instance flag. The observer keeps the delegate value it was created with,
        /// so later changes to OnsystemBrightnesschanged don't reach it. On an exception the flag
        /// stays false and a later call can retry.
        /// </summary>
        public void RegisterForScreenBrightnessEvent()
        {
            if (!isRegisteredForScreenBrightnessEvents)
            {
                try
                {
                    if (contentobserver == null)
                    {
                        OnsystemBrightnesschanged += SystemBrightnessChanged;
                        contentobserver = new ScreenBrightnessObserver(OnsystemBrightnesschanged);
                    }

                    mainActivity.ContentResolver.RegisterContentObserver
                    (
                        Settings.System.GetUriFor(Settings.System.ScreenBrightness), false, contentobserver
                    );
                    isRegisteredForScreenBrightnessEvents = true;
                }
                catch (System.Exception)
                {

                }
            }
        }

        /// <summary>
        /// Unregisters the shared observer but keeps the object, so the next registration reuses
        /// it.
        /// </summary>
        public void UnregisterForScreenBrightnessEvent()
        {
            try
            {
                OnsystemBrightnesschanged -= SystemBrightnessChanged;
                if (contentobserver != null)
                {
                    mainActivity.ContentResolver.UnregisterContentObserver(contentobserver);
                }
                isRegisteredForScreenBrightnessEvents = false;
            }
            catch (System.Exception)
            {

            }
        }
    }
}
