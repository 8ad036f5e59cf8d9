/*
 * Holds one lazily made instance per platform service and hands it to the core. Each nested holder
 * keeps its own static state, because static fields of a generic type are separate for every type
 * argument and each holder passes itself as TSelf. The platform assigns Create. The first read of
 * GlobalInstance calls it under a lock, stores the result, then runs the actions that WhenExists
 * queued before that. Clear drops the instance so the next read calls Create again, and Log sends
 * messages to a replaceable logger.
 */
using System;
using System.Collections.Generic;

namespace DorveRex.Core
{
    /// <summary>
    /// Service locator for the platform services: the platform sets each holder's Create, and the
    /// core reads GlobalInstance, which is made once from Create.
    /// </summary>
    public static class Dependentor
    {
        public enum ScreenSize
        {
            Small = 0,
            Large = 1
        }

        /// <summary>
        /// TSelf only keeps one service's static state apart from another's and names the service
        /// in the error message; T is the service interface.
        /// </summary>
        public class Holder<TSelf, T> where T : class
        {
            private static readonly object sync = new object();
            private static T instance;
            /// <summary>
            /// Actions waiting for the first instance; GlobalInstance swaps in a new list when it
            /// creates the instance, so each queued action runs once.
            /// </summary>
            private static List<Action<T>> pending = new List<Action<T>>();

            public static Func<T> Create { get; set; }

            public static T GlobalInstance
            {
                get
                {
                    List<Action<T>> actions;
                    lock (sync)
                    {
                        if (instance != null) return instance;
                        // Reading before the platform has set Create throws rather than returning
                        // null; GlobalInstanceIfExists gives null instead.
                        if (Create == null) throw new InvalidOperationException(typeof(TSelf).Name + " has no Create set");
                        instance = Create();
                        // The queued list is taken and replaced inside the lock but run outside
                        // it, so other threads are not held while the actions run; an action
                        // queued after this point sees a non-null instance and WhenExists runs it
                        // at once.
                        actions = pending;
                        pending = new List<Action<T>>();
                    }
                    actions.ForEach(a => a(instance));
                    return instance;
                }
            }

            /// <summary>
            /// The instance when one exists or can be made, else null.
            /// </summary>
            public static T GlobalInstanceIfExists => instance ?? (Create != null ? GlobalInstance : null);

            public static void Clear()
            {
                // Only the instance is dropped: Create stays set, so the next GlobalInstance read
                // makes a new one, and actions queued by WhenExists from now on wait for that.
                lock (sync) instance = null;
            }

            /// <summary>
            /// Runs the action on the instance now when it exists, else once it is made.
            /// </summary>
            public static void WhenExists(Action<T> action)
            {
                lock (sync)
                {
                    if (instance == null)
                    {
                        pending.Add(action);
                        return;
                    }
                }
                action(instance);
            }
        }

        /// <summary>
        /// Each holder passes its own type as TSelf, so for example Platform and UserDialogs keep
        /// separate instances, Create delegates and queued actions.
        /// </summary>
        public sealed class Platform : Holder<Platform, IPlatform> { }
        public sealed class UserDialogs : Holder<UserDialogs, IUserDialogs> { }
        public sealed class ScreenControl : Holder<ScreenControl, IScreenControl> { }
        public sealed class NetworkControl : Holder<NetworkControl, INetworkControl> { }
        public sealed class ImageUtility : Holder<ImageUtility, IImageUtility> { }
        public sealed class DeviceDisplay : Holder<DeviceDisplay, IDeviceDisplay> { }
        public sealed class SecureStorage : Holder<SecureStorage, ISecureStorage> { }
        public sealed class VideoService : Holder<VideoService, IMobileVideoService> { }
        public sealed class Localize : Holder<Localize, ILocalize> { }
        public sealed class InteractiveProfileSelector : Holder<InteractiveProfileSelector, IInteractiveProfileSelector> { }
        public sealed class Drawing : Holder<Drawing, IDrawing> { }
        public sealed class AudioVolume : Holder<AudioVolume, IAudioVolume> { }
        public sealed class NotificationService : Holder<NotificationService, IPushNotificationService> { }
        public sealed class PushNotificationRegister : Holder<PushNotificationRegister, IPushNotificationRegister> { }
        public sealed class Location : Holder<Location, ILocation> { }
        public sealed class ErrorReport : Holder<ErrorReport, IErrorReport> { }
        public sealed class ApplicationInfo : Holder<ApplicationInfo, IApplicationInfo> { }
        public sealed class SettingsStorage : Holder<SettingsStorage, ISettingsStorage> { }
        public sealed class DateTimeSettings : Holder<DateTimeSettings, IDateTimeSettings> { }
        public sealed class AppStore : Holder<AppStore, IAppStore> { }
        public sealed class Ringer : Holder<Ringer, IRinger> { }
        public sealed class FileSystem : Holder<FileSystem, IFileSystem> { }
        public sealed class ApplicationState : Holder<ApplicationState, IApplicationState> { }
        public sealed class AppPermission : Holder<AppPermission, IAppPermission> { }
        public sealed class MediaPicker : Holder<MediaPicker, IMediaPicker> { }
        public sealed class MediaPlayer : Holder<MediaPlayer, IMediaPlayer> { }
        public sealed class AccountPicker : Holder<AccountPicker, IAccountPicker> { }

        /// <summary>
        /// Defaults to the debugger output.
        /// </summary>
        private static Action<string> logger = s => System.Diagnostics.Debug.WriteLine(s);

        public static void SetLogger(Action<string> log)
        {
            logger = log;
        }

        public static void Log(string message, bool isError = false)
        {
            // A null logger given to SetLogger silences Log, since the call is skipped; error
            // messages get an "ERROR: " prefix.
            logger?.Invoke(isError ? "ERROR: " + message : message);
        }
    }
}
