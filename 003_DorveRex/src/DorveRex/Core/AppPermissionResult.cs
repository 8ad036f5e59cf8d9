namespace DorveRex.Core
{
    /// <summary>
    /// State of one app permission: Granted is null while the permission was never asked for.
    /// </summary>
    public class AppPermissionResult
    {
        public AppPermissionType PermissionType { get; set; }
        public bool? Granted { get; set; }
    }
}
