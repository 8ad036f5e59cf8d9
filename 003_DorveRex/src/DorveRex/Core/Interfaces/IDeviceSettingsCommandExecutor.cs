/*
 * Reports the current device settings and applies brightness, ring volume and voice volume as
 * ints. Each setter returns bool.
 */
using JaltaLin.API.Results;
using JaltaLin.Contracts;

namespace DorveRex.Core.Interfaces
{
    public interface IDeviceSettingsCommandExecutor
    {
        CurrentDeviceSettingsResult GetDeviceSettings();
        bool SetScreenBrightness(int brightness);
        bool SetRingVolume(int ringVolume);
        bool SetVoiceVolume(int voiceVolume);
    }
}
