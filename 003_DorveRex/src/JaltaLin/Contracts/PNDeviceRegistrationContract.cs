/*
 * Registers a device by platform and handle, both plain strings.
 */
namespace JaltaLin.Contracts
{
    public class PNDeviceRegistrationContract
    {
        public string Platform { get; set; }
        public string Handle { get; set; }
    }
}
