/*
 * Answers platform questions for shared code on Android: device identity, the running SDK level,
 * whether the device has a screen lock, and whether the app is active. It also wraps main-thread
 * dispatch and repeating timers, and opens system settings screens. Failures when reading the
 * serial number or launching settings are caught, so these methods do not throw to callers.
 */
using System;
using Android.App;
using Android.Content;
using Java.Util;
using DorveRex.Core;
using DorveRex.Core.Types;
using ID = Android.Provider.Settings.Secure;
using AndroidDevice = Android.OS.Build;
using Timer = Java.Util.Timer;

namespace DorveRex.Droid
{
    public class Platform : IPlatform
    {
        public bool IsIOS
        {
            get
            {
                return false;
            }
        }
		public bool IsWindows
		{
			get
			{
				return false;
			}
		}

        //https://developer.android.com/reference/androidx/lifecycle/Lifecycle.State
        public int AppActiveCounter { get; set; }
        /// <summary>
        /// True while AppActiveCounter is positive; the counter is set by callers of this class.
        /// </summary>
        public bool IsAppActive
        {
            get
            {
                return AppActiveCounter > 0;
            }
        }

        public string GetDeviceID()
        {
            // Returns the Settings.Secure ANDROID_ID value for this device.
            return ID.GetString(Application.Context.ContentResolver, ID.AndroidId);
        }

        public void BeginInvokeOnMainThread(Action action)
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(action);
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            // The callback's boolean keeps the Forms timer repeating; an exception in it is
            // swallowed and stops the timer by returning false.
            Xamarin.Forms.Device.StartTimer(interval, () =>
            {
                var result = false;
                try
                {
                    result = callback.Invoke();
                }
                catch (Exception)
                {
                    return false; //end loop
                }
                return result;
            });
        }        

        public string VideoPushNotificationPlatform()
        {
            return null;
        }

        private class MyTimerTask : Java.Util.TimerTask
        {
            Timer timer;
            Func<bool> callback;
            public MyTimerTask(Timer timer, Func<bool> callback)
            {
                this.timer = timer;
                this.callback = callback;
            }

            public override void Run()
            {
                if (!callback.Invoke())
                {
                    timer.Cancel(); //end loop
                }
            }
        }
        public float GetPlatformSDKVersion()
        {
            // The API level as a number, for example API 29 gives 29.0.
            return (int)Android.OS.Build.VERSION.SdkInt;
        }

        /// <summary>
        /// returns if device has a secure protection (PIN, Password, TouchID, FaceID)
        /// </summary>
        /// <returns><c>true</c>, if device is secure <c>false</c> otherwise.</returns>
        public bool IsDeviceSecure()
        {
            var keyguardMgr = (KeyguardManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.KeyguardService);
            // From API 23, KeyguardManager.IsDeviceSecure is used; older devices fall back to
            // IsKeyguardSecure.
            if ((int)Android.OS.Build.VERSION.SdkInt >= 23)
            {
                return keyguardMgr.IsDeviceSecure;
            }
            return keyguardMgr.IsKeyguardSecure;
        }

        public int GetDeterministicHashCode(string str)
        {
            // Two djb2-style accumulators run in parallel: hash1 takes the characters at even
            // indexes and hash2 those at odd indexes. The result does not depend on the runtime's
            // string hash. Arithmetic wraps on overflow, an empty string returns the combined
            // seeds, and a null string throws.
            int hash1 = (5381 << 16) + 5381;
            int hash2 = hash1;

            for (var i = 0; i < str.Length; i += 2)
            {
                hash1 = ((hash1 << 5) + hash1) ^ str[i];
                // For odd lengths, the last character goes only into hash1 and the loop stops
                // before reading past the end.
                if (i == str.Length - 1)
                    break;
                hash2 = ((hash2 << 5) + hash2) ^ str[i + 1];
            }

            return hash1 + (hash2 * 1566083941);
        }

        public string GetSerialNumber()
        {
            string serial = string.Empty;
            try
            {
                // Reads hidden system properties by reflection on android.os.SystemProperties.get.
                // The listed keys are tried in order until one gives a non-empty value, then
                // Build.Serial is used as the last fallback.
                Java.Lang.Class c = Java.Lang.Class.ForName("android.os.SystemProperties");
                Java.Lang.Reflect.Method get = c.GetMethod("get", new Java.Lang.Class[] { Java.Lang.Class.FromType(typeof(Java.Lang.String)) });
                serial = get.Invoke(c, "gsm.sn1").ToString();
                if (String.IsNullOrEmpty(serial))
                {
                    serial = get.Invoke(c, "ril.serialnumber").ToString();
                }
                if (String.IsNullOrEmpty(serial))
                {
                    serial = get.Invoke(c, "ro.serialno").ToString();
                }
                if (String.IsNullOrEmpty(serial))
                {
                    serial = get.Invoke(c, "sys.serialnumber").ToString();
                }
                if (String.IsNullOrEmpty(serial))
                {
                    serial = get.Invoke(c, "ro.boot.serialno").ToString();
                }               
                if (String.IsNullOrEmpty(serial))
                {
                    serial = AndroidDevice.Serial;	
                }

            }
            catch (Exception)
            {
            }
            // After an exception, this is whatever value was read before the failure, or an empty
            // string if none was.
            return serial;
        }

        public void NavigateToDeviceSettings(DeviceSettingsType settings)
        {
            global::Android.Content.Intent intent;
            string settingsType;
            // Security goes to the security settings screen; every other value opens the main
            // settings screen.
            if (settings == DeviceSettingsType.Security)
            {
                settingsType = global::Android.Provider.Settings.ActionSecuritySettings;
            }
            else
            {
                settingsType = global::Android.Provider.Settings.ActionSettings;
            }
            intent = new global::Android.Content.Intent(settingsType);
            // NewTask is needed because the activity is started from the application context
            // rather than from an activity.
            intent.SetFlags(ActivityFlags.NewTask);
            try
            {
                global::Android.App.Application.Context.StartActivity(intent);
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("Error in navigating to device {0} settings, error: {1}", settings, e.Message));
            }
        }

        public void NavigateToApplicationSettings()
        {
            // The package URI on this intent selects this application's details screen.
            global::Android.Content.Intent intent = new global::Android.Content.Intent(global::Android.Provider.Settings.ActionApplicationDetailsSettings);
            intent.SetData(global::Android.Net.Uri.FromParts("package", global::Android.App.Application.Context.PackageName, null));
            // Same NewTask requirement as in NavigateToDeviceSettings, since this also starts from
            // the application context.
            intent.SetFlags(ActivityFlags.NewTask);
            try
            {
                global::Android.App.Application.Context.StartActivity(intent);
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Error in navigating to application settings, error: " + e.Message);
            }
        }
    }
}
