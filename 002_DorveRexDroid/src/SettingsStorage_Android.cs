/*
 * Keeps app settings as strings in one SharedPreferences file, reopened on each call from the
 * context given to the constructor. ClearAll removes every key except a fixed list and keys with
 * the PIN users prefix, so language, version, permission, device secret and database passphrase
 * entries survive. The shared-value methods use the same file as the plain ones.
 */
#region Using Directives

using System;
using System.Linq;
using Android.Content;
using DorveRex.Core;

#endregion

namespace DorveRex.Droid
{
    public class SettingsStorage_Android : ISettingsStorage
    {
        private Context context;
        /// <summary>
        /// Name of the preferences file used by every method.
        /// </summary>
        string AppName = "Cyvimex";
        /// <summary>
        /// Private, so an instance can't be created without a context.
        /// </summary>
        private SettingsStorage_Android()
        {
            
        }

        public SettingsStorage_Android(Context context)
        {
            this.context = context;
        }

        public bool ClearAll()
        {
            // Mode 0 opens the file as private to this app.
            ISharedPreferences settings = context.GetSharedPreferences(AppName, 0);
            ISharedPreferencesEditor editor = settings.Edit();

            //block all removed keys from removal - remove all possible information keys
            var safeToRemove = new [] { 
                SettingsKeys.UserPreferredLanguageKey,
                SettingsKeys.RunInTestModeKey,
                SettingsKeys.LastRunInTestValueKey,
                SettingsKeys.LockTheDisplayKey,
                SettingsKeys.TestIslandLogin,
                SettingsKeys.AppDisplayVersionCodeKey,
                SettingsKeys.ObsoleteDisplayVersionSinceKey,
                SettingsKeys.ObsoleteNotificationSentKey,
                SettingsKeys.AppVersionCodeKey,
                SettingsKeys.ObsoleteVersionSinceKey,
                SettingsKeys.PermissionContactsAskedKey,
                SettingsKeys.PermissionCameraAskedKey,
                SettingsKeys.PermissionMicrophoneAskedKey,
                SettingsKeys.PermissionPhotoGalleryAskedKey,
                SettingsKeys.PermissionLocationAskedKey,
                SettingsKeys.DeviceSecretKey,
                SettingsKeys.DeviceSecretIVKey,
                SettingsKeys.LocalDBEncryptedPassphraseKey,
                SettingsKeys.LocalDBEncryptedPassphraseIVKey,
                "UsersAskedToLoginWithPIN",
                SettingsKeys.FirstUseKey,
                SettingsKeys.AppInstallationId,
                SettingsKeys.SystemMessageKey,
                "SignalHubConnectedSince",
                "APIPath",
                "WebAppPath"
            };
            // Keys come from the snapshot returned by All; the removals take effect only on
            // Commit.
            foreach (var key in settings.All.Keys)
            {
                // The prefix check keeps every entry whose key begins with PINUsersKey, whatever
                // follows it.
                if(!safeToRemove.Contains(key) && !key.StartsWith(SettingsKeys.PINUsersKey))
                    editor.Remove(key);
            }
            // Commit writes synchronously and returns false if the write failed.
            bool ret = editor.Commit();
            return ret;
        }

        public void PutValue(string key, string value)
        {
            ISharedPreferences settings = context.GetSharedPreferences(AppName, 0);
            ISharedPreferencesEditor editor = settings.Edit();
            editor.PutString(key, value);
            // Writes synchronously; the success result is not passed on.
            editor.Commit();
        }

        public string GetValue(string key)
        {
            ISharedPreferences settings = context.GetSharedPreferences(AppName, 0);
            // Returns null when the key is absent.
            return settings.GetString(key, null);
        }

        /// <summary>
        /// Uses the same private file as GetValue.
        /// </summary>
        public string GetSharedValue(string key)
        {
            return GetValue(key);
        }

        public void PutSharedValue(string key, string value)
        {
            PutValue(key, value);
        }
    }
}
