/*
 * Controls the device display: full screen, locking, brightness, orientation, keep-awake and
 * system screen events, plus a screen-saver signal sent through a handler property.
 */
using System;
using System.Threading.Tasks;

namespace DorveRex.Core
{
    public interface IScreenControl
    {
        /// <summary>
        /// A settable handler with a bool argument. Assigning it with = replaces any earlier
        /// handler instead of adding to it.
        /// </summary>
        EventHandler<bool> ShowScreenSaver { get; set; }
        /// <summary>
        /// Lets callers check the registration state before calling RegisterForSystemScreenEvents
        /// or its undo.
        /// </summary>
        bool IsRegisteredForScreenEvents { get; }

        void EnterScreenBrightnessControlMode();
        void LeaveScreenBrightnessControlMode();

        void FullScreen(bool fullScreenOn);
        Task LockDevice(bool lockDevice, bool changeFullScreenMode = true);
        Task LockDeviceInteractive();
        Task UnlockDeviceInteractive();

        void ForceScreenBright(bool brightOn);

        void SetPotraitOrientation();
        void SetLandscapeOrientation();
        void SetDefaultOrientation();

        void NoteUserInteraction();
        void RegisterForSystemScreenEvents();
        void UnRegisterForSystemScreenEvents();

        void RegisterForScreenBrightnessEvent();
        void UnregisterForScreenBrightnessEvent();

        void UnlockAndKeepScreenOn(bool screenOn, bool keepOn);

        void AdjustScreenBrightness(float brightness);
        /// <summary>
        /// The read side of brightness: it returns a DeviceBrightnessSettings, while
        /// AdjustScreenBrightness takes a float.
        /// </summary>
        DeviceBrightnessSettings GetScreenBrightness();
    }
}
