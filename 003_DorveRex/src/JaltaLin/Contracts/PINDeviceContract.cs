/*
 * Identifies a PIN device by id, description and secret, with a flag for web app devices.
 */
namespace JaltaLin.Contracts
{
    public class PINDeviceContract
    {
        public string DeviceId { get; set; }
        public string Description { get; set; }
        public string DeviceSecret { get; set; }

        public bool IsWebAppDevice { get; set; }
    }
}
