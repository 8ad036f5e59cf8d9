/*
 * Maps the app's permission types onto Android runtime permissions and the write-settings screen.
 * The check methods read the current state at once. The request methods start a system dialog or
 * settings activity and return the task of a completion source held in a field. That task
 * completes only when the matching result method is called with the outcome. One request of each
 * kind is tracked at a time, and each result method clears its field after completing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using DorveRex.Core;
using Application = Android.App.Application;

namespace DorveRex.Droid
{
    class AppPermission : IAppPermission
    {
        /// <summary>
        /// Request codes passed to StartActivityForResult and RequestPermissions, so that the
        /// write-settings result and the runtime-permission result can be told apart when they come
        /// back.
        /// </summary>
        internal const int WRITE_SETTINGS_PERMISSION_REQ_ID = 99;
        internal const int PERMISSION_REQ_ID = 1;

        /// <summary>
        /// Pending runtime-permission request, completed by PersmissionRequestResult; null when
        /// nothing is waiting.
        /// </summary>
        TaskCompletionSource<IEnumerable<AppPermissionResult>> permissionCompletionTask;
        /// <summary>
        /// Pending write-settings request, completed by SettingsPersmissionRequestResult; null when
        /// nothing is waiting.
        /// </summary>
        TaskCompletionSource<bool> settingsPermissionCompletionTask;
        Android.App.Activity activity;

        public AppPermission(Android.App.Activity activity)
        {
            this.activity = activity;
        }       

        public IEnumerable<AppPermissionResult> CheckPermission(IEnumerable<AppPermissionType> permissions)
        {
            // A null input gives an empty list. Every type starts with Granted false except
            // Notifications, which starts as true and keeps that because it has no Android
            // permission name.
            var _permissions = (permissions == null ? new List<AppPermissionResult>() : permissions.Select(p => new AppPermissionResult { PermissionType = p, Granted = (p == AppPermissionType.Notifications) })).ToList();

            foreach (var permissn in _permissions)
            {
                var systemPermission = GetPermissionNameByType(permissn.PermissionType);
                if (systemPermission != null)
                {
                    var result = permissn;
                    // Tri-state result: true when granted, false when not granted and the system
                    // says no rationale is needed, and null when not granted but a rationale
                    // should be shown. For example, a denied Camera with a rationale pending
                    // yields null.
                    result.Granted = ContextCompat.CheckSelfPermission(activity.ApplicationContext, systemPermission) == Android.Content.PM.Permission.Granted ? true : !(ActivityCompat.ShouldShowRequestPermissionRationale(activity, systemPermission)) ? false : (bool?)null;
                }
            }
            return _permissions;
        }

        public bool CheckSettingsPermission()
        {            
            // Write-settings access is only a runtime grant from API 23 (M); below that it is
            // treated as always held.
            return (Android.OS.Build.VERSION.SdkInt < Android.OS.BuildVersionCodes.M || Android.Provider.Settings.System.CanWrite(activity.ApplicationContext));
        }

        public Task<bool> RequestSettingsPermission()
        {
            // Below M, or when access is already held, the task completes with true at once and no
            // screen is opened.
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.M)
            {
                if (Android.Provider.Settings.System.CanWrite(activity.ApplicationContext))
                {
                    return Task.FromResult<bool>(true);
                }

                if (settingsPermissionCompletionTask != null)
                {
                    settingsPermissionCompletionTask = null;
                }


                // Any earlier pending source is replaced here, so only the newest request is
                // completed by SettingsPersmissionRequestResult.
                settingsPermissionCompletionTask = new TaskCompletionSource<bool>();

                Android.Content.Intent intent = new Android.Content.Intent(Android.Provider.Settings.ActionManageWriteSettings);
                // The package URI makes the system screen open for this app's own entry.
                intent.SetData(Android.Net.Uri.Parse("package:" + activity.PackageName));
                activity.StartActivityForResult(intent, WRITE_SETTINGS_PERMISSION_REQ_ID);

                return settingsPermissionCompletionTask.Task;
            }
            else
            {
                return Task.FromResult<bool>(true);
            }
        }

        public Task<IEnumerable<AppPermissionResult>> RequestPermission(IEnumerable<AppPermissionType> permissions, string permissionExlpanation = null)
        {            
            // Same defaulting as CheckPermission. Duplicate names are kept, so Storage plus
            // PhotoGallery adds WriteExternalStorage twice.
            var _permissions = (permissions == null ? new List<AppPermissionResult>() : permissions.Select(p => new AppPermissionResult { PermissionType = p, Granted = (p == AppPermissionType.Notifications) })).ToList();
            var permissionName = new List<string>();

            foreach (var permissn in _permissions)
            {
                var systemPermission = GetPermissionNameByType(permissn.PermissionType);
                if (systemPermission != null)
                {
                    permissionName.Add(systemPermission);
                }
            }

            if (permissionCompletionTask != null)
            {
                permissionCompletionTask = null;
            }

            // A fresh source replaces any pending one, so only the latest request is completed by
            // PersmissionRequestResult.
            permissionCompletionTask = new TaskCompletionSource<IEnumerable<AppPermissionResult>>();

            // When there is no Android name to ask for (empty input, or only types such as
            // Notifications), the task completes at once with the default results.
            if (_permissions.Count > 0 && permissionName.Count > 0)
            {
                // With an explanation, the system dialog is shown only after the user dismisses
                // the alert. The task is returned before that happens.
                if (permissionExlpanation != null)
                {
                    Dependentor.UserDialogs.GlobalInstance.AlertAsync(permissionExlpanation, title: AppResourcesDisplay.CyvimexPermission, okText: AppResourcesDisplay._OK).ContinueWith(t =>
                    {
                        // A faulted or cancelled alert does not reach this branch, so the caller's
                        // task fails instead of staying pending.
                        if (t.Status == TaskStatus.RanToCompletion)
                        {
                            //request the permission here
                            AndroidX.Core.App.ActivityCompat.RequestPermissions(activity, permissionName.ToArray(),
                                AppPermission.PERMISSION_REQ_ID);
                            return;
                        }
                        else
                        {
                            permissionCompletionTask.SetException(new Exception("No user response"));
                            permissionCompletionTask = null;
                            return;
                        }
                    });
                    return permissionCompletionTask.Task;
                }
                else
                    AndroidX.Core.App.ActivityCompat.RequestPermissions(activity, permissionName.ToArray(), AppPermission.PERMISSION_REQ_ID);
            }
            else
            {
                permissionCompletionTask.SetResult(_permissions);
            }

            return permissionCompletionTask.Task;
        }

        internal void PersmissionRequestResult(object sender, IEnumerable<AppPermissionResult> e)
        {            
            // Calls with no pending request are ignored. Clearing the field afterwards stops a
            // second call from completing an already completed source, which would throw.
            if (permissionCompletionTask != null)
            {
                permissionCompletionTask.SetResult(e);
                permissionCompletionTask = null;
            }
        }

        internal void SettingsPersmissionRequestResult(object sender, bool e)
        {          
            // Same guard and clearing as PersmissionRequestResult, but for the write-settings
            // request.
            if (settingsPermissionCompletionTask != null)
            {
                settingsPermissionCompletionTask.SetResult(e);
                settingsPermissionCompletionTask = null;
            }
        }

        /// <summary>
        /// Returns null for types with no Android runtime permission, such as Notifications;
        /// callers take null to mean nothing to request.
        /// </summary>
        static string GetPermissionNameByType(AppPermissionType permission)
        {
            switch (permission)
            {
                case AppPermissionType.Camera:
                    return Android.Manifest.Permission.Camera;
                case AppPermissionType.Microphone:
                    return Android.Manifest.Permission.RecordAudio;
                case AppPermissionType.Contacts:
                    // Contacts is checked through the GetAccounts permission.
                    return Android.Manifest.Permission.GetAccounts;
                case AppPermissionType.Storage:
                case AppPermissionType.PhotoGallery:
                    return Android.Manifest.Permission.WriteExternalStorage;
                case AppPermissionType.CyvimexHandoverGeoLocation:
                    return Android.Manifest.Permission.AccessFineLocation;
                default:
                    return null;
            }
        }
        /// <summary>
        /// Reverse of GetPermissionNameByType for names from the system result; unknown, null or
        /// blank names give None.
        /// </summary>
        public static AppPermissionType GetPermissionTypeByName(string name)
        {
            // Stays Undefined unless the name matches one of the five known names exactly.
            // PhotoGallery never comes back, because WriteExternalStorage maps back to Storage.
            AppPermissionType appPermsissionType = AppPermissionType.Undefined;
            if (!string.IsNullOrWhiteSpace(name))
            {
                if (name == Android.Manifest.Permission.Camera)
                {
                    appPermsissionType = AppPermissionType.Camera;
                }
                else if (name == Android.Manifest.Permission.RecordAudio)
                {
                    appPermsissionType = AppPermissionType.Microphone;
                }
                else if (name == Android.Manifest.Permission.GetAccounts)
                {
                    appPermsissionType = AppPermissionType.Contacts;
                }
                else if (name == Android.Manifest.Permission.WriteExternalStorage)
                {
                    appPermsissionType = AppPermissionType.Storage;
                }
                else if (name == Android.Manifest.Permission.AccessFineLocation)
                {
                    appPermsissionType = AppPermissionType.CyvimexHandoverGeoLocation;
                }
            }
            return appPermsissionType;
        }

    }
}
