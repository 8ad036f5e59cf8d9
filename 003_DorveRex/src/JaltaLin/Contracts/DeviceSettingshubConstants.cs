namespace JaltaLin.Contracts
{
    /// <summary>
    /// Hub and command names of the device settings SignalR hub.
    /// </summary>
    public static class DeviceSettingshubConstants
    {
        public const string HubName = "DeviceSettingsHub";
        /// <summary>
        /// Push command that asks a device to connect to the hub.
        /// </summary>
        public const string HubConnectCommand = "ConnectToDeviceSettingsHub";
        public const string HubGetCurrentSettingsCommand = "GetCurrentSettings";
        public const string HubSetBrightnessCommand = "SetBrightness";
        public const string HubSetRingVolumeCommand = "SetRingVolume";
        public const string HubSetVoiceVolumeCommand = "SetVoiceVolume";
    }
}
