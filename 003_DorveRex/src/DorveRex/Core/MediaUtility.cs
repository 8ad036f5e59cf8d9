namespace DorveRex.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using static DorveRex.Core.Dependentor;

    using JaltaLin.Contracts;

    using Xamarin.Essentials;

    /// <summary>
    /// Helper class to encapsulate camera actions.
    /// </summary>
    public static class MediaUtility
    {
        /// <summary>
        /// Determines whether a device supports camera or not.
        /// </summary>
        /// <param name="lockedDisplay">Display usage mode.</param>
        /// <returns><c>True</c> if camera is supported.</returns>
        public static bool IsCameraDeviceSupported(bool lockedDisplay)
        {
            // A locked display always reports no camera, whatever the hardware can do.
            return !lockedDisplay && Xamarin.Essentials.MediaPicker.IsCaptureSupported;
        }

        /// <summary>
        /// Checks the camera accessibility.
        /// </summary>
        /// <param name="lockedDisplay">Display usage mode.</param>
        /// <returns>Returns camera availability status.</returns>
        public static MediaAvailability CheckCameraAccessibility(bool lockedDisplay)
        {
            var isSupported = IsCameraDeviceSupported(lockedDisplay);

            return CheckAccessibility(AppPermissionType.Camera, Configuration.Current.PermissionCameraAsked, isSupported, lockedDisplay);
        }

        /// <summary>
        /// Requests the camera permission.
        /// </summary>
        /// <returns>Returns <c>True</c> if permission is granted.</returns>
        public static async Task<bool> RequestCameraPermission()
        {
            var permState = PermissionState(AppPermissionType.Camera);
            // Asked again when the state is unknown, or when it was denied but not yet asked;
            // after a recorded denial the request is not repeated.
            if (!permState.Granted.HasValue || (!permState.Granted.Value && !Configuration.Current.PermissionCameraAsked))
            {
                var permissionRes = await AppPermission.Create().RequestPermission(new List<AppPermissionType> { permState.PermissionType });
                // The asked flag is set once the request has been made, whatever the result.
                Configuration.Current.PermissionCameraAsked = true;
                permState = permissionRes.FirstOrDefault();
            }

            // A missing or undetermined result counts as not granted.
            return permState != null && permState.Granted.HasValue ? permState.Granted.Value : false;
        }

        /// <summary>
        /// Checks the gallery access rights and availability.
        /// </summary>
        /// <param name="lockedDisplay">Display usage mode.</param>
        /// <returns>The gallery access rights status.</returns>
        public static MediaAvailability CheckGalleryAccessibility(bool lockedDisplay)
        {
            var isSupported = Dependentor.MediaPicker.Create().IsGalleryAppAvailable(lockedDisplay);

            return CheckAccessibility(AppPermissionType.PhotoGallery, Configuration.Current.PermissionPhotoGalleryAsked, isSupported, lockedDisplay);
        }

        /// <summary>
        /// Requests the photo gallery permission.
        /// </summary>
        /// <returns>Returns <c>True</c> if permission is granted.</returns>
        public static async Task<bool> RequestGalleryPermission()
        {
            var permState = PermissionState(AppPermissionType.PhotoGallery);
            // Unlike the camera, gallery and location ask whenever the flag is unset, even if a
            // state is already known, and the flag is then set whatever the result.
            if (!permState.Granted.HasValue || !Configuration.Current.PermissionPhotoGalleryAsked)
            {
                var permissionRes = await AppPermission.Create().RequestPermission(new List<AppPermissionType> { permState.PermissionType });
                Configuration.Current.PermissionPhotoGalleryAsked = true;
                permState = permissionRes.FirstOrDefault();
            }

            return permState != null && permState.Granted.HasValue ? permState.Granted.Value : false;
        }

        /// <summary>
        /// Checks the location access rights and availability.
        /// </summary>
        /// <param name="lockedDisplay">Display usage mode.</param>
        /// <returns>The location access rights status.</returns>
        public static MediaAvailability CheckLocationAccessibility(bool lockedDisplay)
        {
            // Location and microphone are treated as always supported, so the locked-display
            // states are never returned for them.
            return CheckAccessibility(AppPermissionType.Location, Configuration.Current.PermissionLocationAsked, true, lockedDisplay);
        }

        /// <summary>
        /// Requests the location rights permission.
        /// </summary>
        /// <returns>Returns <c>True</c> if permission is granted.</returns>
        public static async Task<bool> RequestLocationPermission()
        {
            var permState = PermissionState(AppPermissionType.Location);
            if (!permState.Granted.HasValue || !Configuration.Current.PermissionLocationAsked)
            {
                var permissionRes = await AppPermission.Create().RequestPermission(new List<AppPermissionType> { permState.PermissionType });
                Configuration.Current.PermissionLocationAsked = true;
                permState = permissionRes.FirstOrDefault();
            }

            return permState != null && permState.Granted.HasValue ? permState.Granted.Value : false;
        }

        /// <summary>
        /// Checks the microphone access rights and availability.
        /// </summary>
        /// <param name="lockedDisplay">Display usage mode.</param>
        /// <returns>The microphone access rights status.</returns>
        public static MediaAvailability CheckMicrophoneAccessibility(bool lockedDisplay)
        {
            return CheckAccessibility(AppPermissionType.Microphone, Configuration.Current.PermissionMicrophoneAsked, true, lockedDisplay);
        }

        /// <summary>
        /// Creates the action dialog for camera permission.
        /// </summary>
        /// <param name="title">The dialog title.</param>
        /// <param name="action">The confirmation action for custom action callback.</param>
        /// <returns>The dialog for user alert.</returns>
        public static ShowInfoDialogEventArgs CreateActionDialogForCameraPermission(string title, Action action = null)
        {
            return new ShowInfoDialogEventArgs()
                          {
                              Title = title,
                              Message = AppResources.VerifyCameraSystemSettings,
                              CancelText = AppResources.Cancel,
                              OkBtnText = AppResources.GoToDeviceSettings,
                              OkAction = action
                                         ?? (() =>
                                                 {
                                                     MainThread.BeginInvokeOnMainThread(() =>
                                                         {
                                                             AppInfo.ShowSettingsUI();
                                                             // Only the camera and location dialogs report the
                                                             // new state; the gallery dialog does not.
                                                             SendPermissionUpdate();
                                                         });
                                                 })
                          };
        }

        /// <summary>
        /// Creates the action dialog for gallery permission.
        /// </summary>
        /// <param name="title">The dialog title.</param>
        /// <param name="action">The confirmation action for custom action callback.</param>
        /// <returns>The dialog for user alert.</returns>
        public static ShowInfoDialogEventArgs CreateActionDialogForGalleryPermission(string title, Action action = null)
        {
            return new ShowInfoDialogEventArgs()
            {
                Title = title,
                Message = AppResources.VerifyGallerySystemSettings,
                CancelText = AppResources.Cancel,
                OkBtnText = AppResources.GoToDeviceSettings,
                OkAction = action
                                         ?? (() =>
                                         {
                                             MainThread.BeginInvokeOnMainThread(() =>
                                             {
                                                AppInfo.ShowSettingsUI();
                                             });
                                         })
            };
        }

        /// <summary>
        /// Creates the action dialog for location permission.
        /// </summary>
        /// <param name="title">The dialog title.</param>
        /// <param name="action">The confirmation action for custom action callback.</param>
        /// <returns>The dialog for user alert.</returns>
        public static ShowInfoDialogEventArgs CreateActionDialogForLocationPermission(string title, Action action = null)
        {
            return new ShowInfoDialogEventArgs()
                       {
                           Title = title,
                           Message = AppResources.VerifyLocationSystemSettings,
                           CancelText = AppResources.Cancel,
                           OkBtnText = AppResources.GoToDeviceSettings,
                           OkAction = action
                                      ?? (() =>
                                              {
                                                  MainThread.BeginInvokeOnMainThread(() =>
                                                      {
                                                          AppInfo.ShowSettingsUI();
                                                          SendPermissionUpdate();
                                                      });
                                              })
                       };
        }

        private static MediaAvailability CheckAccessibility(AppPermissionType permissionType, bool permissionAsked, bool featureSupported, bool lockedDisplay)
        {
            if (featureSupported)
            {
                if (permissionAsked)
                {
                    var perm = PermissionState(permissionType);
                    // With no result the permission counts as not requestable; an undetermined
                    // value counts as not yet asked; otherwise granted or denied.
                    return perm != null ? perm.Granted.HasValue ? perm.Granted.Value ? MediaAvailability.Available : MediaAvailability.AvailableButPermissionDenied : MediaAvailability.AvailablePermissionNotAsked : MediaAvailability.AvailablePermissionNotRequestable;
                }
                else
                {
                    return MediaAvailability.AvailablePermissionNotAsked;
                }
            }
            else
            {
                // An unsupported feature on a locked display is reported as locked, not as
                // missing.
                if (lockedDisplay)
                {
                    return MediaAvailability.AvailableButDisplayLocked;
                }
                else
                {
                    return MediaAvailability.NotAvailable;
                }
            }
        }

        private static AppPermissionResult PermissionState(AppPermissionType permission)
        {
            return AppPermission.GlobalInstance.CheckPermission(new List<AppPermissionType> { permission }).FirstOrDefault();
        }

        /// <summary>
        /// Sends the permission update to the server
        /// </summary>
        /// <param name="dbService">Optional, if not given the <see cref="ApplicationController.Instance.DBService"/> is taken.</param>
        public static void SendPermissionUpdate(IDBUserService dbService = null)
        {
            // Only display-only devices report permission states to the server.
            if (!Configuration.Current.DisplayOnly)
            {
                return;
            }

            if (dbService == null)
            {
                dbService = ApplicationController.Instance.DBService;
            }

            // Nothing is sent unless the service is multi profile, has a profile id and yields a
            // default single profile.
            if (dbService is IDBMultiProfileService multiService && multiService.ProfileID != null)
            {
                var singleService = multiService.SelectDefaultSingleProfile();
                if (singleService != null)
                {
                    singleService.UpdateDeviceSettings(new DeviceCurrentSettingsContract()
                                                           {
                                                               CameraPermissionStatus = CheckCameraAccessibility(Configuration.Current.LockTheDisplay),
                                                               MicrophonePermissionStatus = CheckMicrophoneAccessibility(Configuration.Current.LockTheDisplay),
                                                               LocationPermissionStatus = CheckLocationAccessibility(Configuration.Current.LockTheDisplay)
                                                           }).ContinueWith(t => { var exception = t.Exception; }).ConfigureAwait(false);
                }
            }
        }
    }
}
