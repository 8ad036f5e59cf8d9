namespace JaltaLin.Contracts
{
    /// <summary>
    /// Anonymous request for the PIN users of a device, identified by its id and secret.
    /// </summary>
    public class AskDeviceUserContract
    {
        public string DeviceId { get; set; }
        public string DeviceSecret { get; set; }
    }
}
