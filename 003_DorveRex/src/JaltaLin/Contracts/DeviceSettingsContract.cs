namespace JaltaLin.Contracts
{
    /// <summary>
    /// Device settings of a profile as listed with its permissions. No caller reads a member
    /// yet.
    /// </summary>
    public class DeviceSettingsContract
    {
    }
}
