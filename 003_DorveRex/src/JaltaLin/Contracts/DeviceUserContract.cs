using System;

namespace JaltaLin.Contracts
{
    /// <summary>
    /// A user who may sign in on a device by PIN, until ExpiresUtc when set.
    /// </summary>
    public class DeviceUserContract
    {
        public Guid UserId { get; set; }
        public string UserDisplayName { get; set; }
        public string OrganizationName { get; set; }
        public DateTime? ExpiresUtc { get; set; }
    }
}
