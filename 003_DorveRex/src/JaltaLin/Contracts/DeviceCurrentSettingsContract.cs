namespace JaltaLin.Contracts
{
    /// <summary>
    /// Current state of a display device. Every member is nullable, so an update can carry only
    /// the values that changed.
    /// </summary>
    public class DeviceCurrentSettingsContract
    {
        /// <summary>
        /// Percentages; -1 means unknown or the window default.
        /// </summary>
        public int? ApplicationScreenBrightness { get; set; }
        public int? DeviceScreenBrightness { get; set; }
        public int? DeviceRingVolume { get; set; }
        public int? DeviceVoiceVolume { get; set; }
        public int? DeviceBatteryChargeLevel { get; set; }
        public BatteryState? DeviceBatteryState { get; set; }
        public BatteryPowerSource? DeviceBatterySource { get; set; }
        public MediaAvailability? CameraPermissionStatus { get; set; }
        public MediaAvailability? MicrophonePermissionStatus { get; set; }
        public MediaAvailability? LocationPermissionStatus { get; set; }
        public bool? DeviceLocationTurnedOn { get; set; }
    }
}
