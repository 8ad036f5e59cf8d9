using System;

namespace JaltaLin.Contracts
{
    /// <summary>
    /// Sent to the device settings hub when a display device connects.
    /// </summary>
    public class DeviceConnectedSignalContract
    {
        public string AppInstallationId { get; set; }
        public Guid? ProfileId { get; set; }
        public string UserId { get; set; }
    }
}
