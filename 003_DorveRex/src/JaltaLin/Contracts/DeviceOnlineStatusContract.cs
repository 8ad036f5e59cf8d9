using System;

namespace JaltaLin.Contracts
{
    /// <summary>
    /// Online status of the device showing a profile. A null serial number registers none.
    /// </summary>
    public class DeviceOnlineStatusContract
    {
        public Guid ProfileId { get; set; }
        public string VideoAccount { get; set; }
        public string Platform { get; set; }
        public string DeviceSerialNumber { get; set; }
        public string DisplayVersion { get; set; }
        public bool IsActive { get; set; }
        public bool FromBackgroundService { get; set; }
    }
}
