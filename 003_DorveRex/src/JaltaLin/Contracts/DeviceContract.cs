namespace JaltaLin.Contracts
{
    /// <summary>
    /// Turns PIN login on or off for a registered device.
    /// </summary>
    public class DeviceContract
    {
        public string DeviceId { get; set; }
        public string Description { get; set; }
        public bool Active { get; set; }
    }
}
