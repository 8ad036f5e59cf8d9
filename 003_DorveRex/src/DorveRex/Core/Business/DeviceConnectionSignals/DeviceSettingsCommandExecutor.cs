/*
 * Reads a snapshot of device state (screen brightness, ring and voice volume, battery, camera,
 * microphone and location permissions, GPS state) and applies brightness and volume changes
 * requested from outside. GetDeviceSettings queries each source in its own try block, so a source
 * that throws only leaves its own fields null and never stops the other sources or the call. The
 * setters return false when the needed platform service is absent, or for brightness when the
 * value is out of range. They return true once the change has been handed to that service.
 */
using DorveRex.Core.Interfaces;
using JaltaLin.API.Results;
using JaltaLin.Contracts;
using System;

namespace DorveRex.Core.Business.DeviceConnectionSignals
{
    public class DeviceSettingsCommandExecutor : IDeviceSettingsCommandExecutor
    {
        /// <summary>
        /// Battery source from the constructor; every read in GetDeviceSettings goes through ?. so
        /// a null here just leaves the three battery fields null.
        /// </summary>
        readonly IDeviceBatteryStatus battery;

        public DeviceSettingsCommandExecutor(IDeviceBatteryStatus battery)
        {
            this.battery = battery;
        }

        public CurrentDeviceSettingsResult GetDeviceSettings()
        {

            var result = new CurrentDeviceSettingsResult();

            // Every value starts as null so that a source that throws or is unavailable reports
            // null rather than a default such as 0.
            int? globalBrightnessAsPercent = null;
            int? screenBrightnessAsPercent = null;
            int? ringVolumeLevel = null;
            int? voiceVolumeLevel = null;

            MediaAvailability? cameraPermissionStatus = null;
            MediaAvailability? microphonePermissionStatus = null;
            MediaAvailability? locationPermissionStatus = null;

            bool? locationTurnedOn = null;

            try
            {
                var brightness = Dependentor.ScreenControl.GlobalInstance?.GetScreenBrightness();

                // A negative reading is passed through unchanged (e.g. -1 stays -1); otherwise the
                // 0–1 fraction becomes a truncated percentage, e.g. 0.456 gives 45. If the screen
                // service is missing or anything here throws, both brightness values stay null.
                globalBrightnessAsPercent = brightness.ApplicationScreenBrightness < 0
                    ? (int)brightness.ApplicationScreenBrightness
                    : (int)(brightness.ApplicationScreenBrightness * 100);

                screenBrightnessAsPercent = brightness.DeviceScreenBrightness < 0
                    ? (int)brightness.DeviceScreenBrightness
                    : (int)(brightness.DeviceScreenBrightness * 100);
            }
            catch (Exception)
            {
            }

            try
            {
                ringVolumeLevel = Dependentor.AudioVolume.GlobalInstance.GetRingVolume();
            }
            catch (Exception)
            {
            }

            try
            {
                voiceVolumeLevel = Dependentor.AudioVolume.GlobalInstance.GetVoiceVolume();
            }
            catch (Exception)
            {
            }

            try
            {
                // All three checks use the display-lock setting from the configuration; if one of
                // them or the following update throws, statuses already read are kept and the rest
                // stay null.
                cameraPermissionStatus = MediaUtility.CheckCameraAccessibility(Configuration.Current.LockTheDisplay);
                microphonePermissionStatus = MediaUtility.CheckMicrophoneAccessibility(Configuration.Current.LockTheDisplay);
                locationPermissionStatus = MediaUtility.CheckLocationAccessibility(Configuration.Current.LockTheDisplay);
                MediaUtility.SendPermissionUpdate(null);
            }
            catch (Exception)
            {
            }

            try
            {
                locationTurnedOn = Dependentor.Location.GlobalInstance?.IsGpsTurnedOn();
            }
            catch (Exception)
            {
            }

            result.DeviceRingVolume = ringVolumeLevel;
            result.DeviceVoiceVolume = voiceVolumeLevel;

            result.ApplicationScreenBrightness = globalBrightnessAsPercent;
            result.DeviceScreenBrightness = screenBrightnessAsPercent;

            result.DeviceBatteryChargeLevel = battery?.GetChargeLevel();
            result.DeviceBatterySource = battery?.GetPowerSource();
            result.DeviceBatteryState = battery?.GetState();

            result.CameraPermissionStatus = cameraPermissionStatus;
            result.MicrophonePermissionStatus = microphonePermissionStatus;
            result.LocationPermissionStatus = locationPermissionStatus;

            result.DeviceLocationTurnedOn = locationTurnedOn;


            return result;
        }

        /// <summary>
        /// The value is passed on without a range check; the result is true whenever the audio
        /// service exists, and an exception from the service reaches the caller.
        /// </summary>
        public bool SetRingVolume(int ringVolume)
        {
            if (Dependentor.AudioVolume.GlobalInstance == null)
                return false;

            Dependentor.AudioVolume.GlobalInstance.SetRingVolume(ringVolume);

            return true;
        }

        public bool SetScreenBrightness(int brightness)
        {
            if (Dependentor.ScreenControl.GlobalInstance == null)
                return false;

            // Only 0–100 is accepted; e.g. 75 becomes 0.75f for the screen service.
            if (brightness < 0 || brightness > 100)
                return false;

            var fixedBrightness = (float)(brightness / 100f);

            Dependentor.ScreenControl.GlobalInstance.AdjustScreenBrightness(fixedBrightness);

            return true;
        }
       
        /// <summary>
        /// Same contract as SetRingVolume: no range check, false only when the audio service is
        /// missing.
        /// </summary>
        public bool SetVoiceVolume(int voiceVolume)
        {
            if (Dependentor.AudioVolume.GlobalInstance == null)
                return false;

            Dependentor.AudioVolume.GlobalInstance?.SetVoiceVolume(voiceVolume);

            return true;
        }
    }
}
