/*
 * Abstracts platform facts and services: OS checks, app activity, device identifiers, main-thread
 * dispatch, timers, security state and settings navigation.
 */
using System;
using DorveRex.Core.Types;

namespace DorveRex.Core
{
    public interface IPlatform
    {
        bool IsIOS { get; }
        bool IsWindows { get; }
        bool IsAppActive { get; }
        string GetDeviceID();
        void BeginInvokeOnMainThread(Action action);
        void StartTimer(TimeSpan interval, Func<bool> callback);

        string VideoPushNotificationPlatform();
        float GetPlatformSDKVersion();

        /// <summary>
        /// Declared separately from string.GetHashCode, which in .NET can return different values
        /// in different processes.
        /// </summary>
        int GetDeterministicHashCode(string str);

        bool IsDeviceSecure();

        string GetSerialNumber();

        void NavigateToDeviceSettings(DeviceSettingsType settings);
        void NavigateToApplicationSettings();
    }
}
