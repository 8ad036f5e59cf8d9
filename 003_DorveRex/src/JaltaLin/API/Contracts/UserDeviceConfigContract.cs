/*
 * Holds a user's device lock settings: an optional lock timeout and a flag for locking along with
 * the device.
 */
using JaltaLin.Contracts;

namespace JaltaLin.API.Contracts
{
    public class UserDeviceConfigContract
    {
        public DeviceLockTimeout? AccessLockTimeout { get; set; }
        public bool LockWhenTheDeviceIsLockedByUser { get; set; }
    }
}
