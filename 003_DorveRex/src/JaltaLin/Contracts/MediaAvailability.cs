namespace JaltaLin.Contracts
{
    /// <summary>
    /// Ordered from fully available to not available.
    /// </summary>
    public enum MediaAvailability
    {
        /// <summary>
        /// Media display is available without restrictions
        /// </summary>
        Available,

        /// <summary>
        /// User was not asked for privacy permission yet but would like to use gallery
        /// </summary>
        AvailablePermissionNotAsked,

        /// <summary>
        /// User didn't grant privacy permission, functionality is available partially
        /// </summary>
        AvailableNoPermisionGranted,

        /// <summary>
        /// Media is available but screen is locked so media cannot be displayed on unlock to avoid camera permission dialog over lock screen
        /// </summary>
        AvailableButDisplayLocked,


        /// <summary>
        /// Media is not available at all
        /// </summary>
        NotAvailable,

        /// <summary>
        /// Same value as AvailableNoPermisionGranted: permission denied, or it can no longer be
        /// requested, so only the device settings can grant it.
        /// </summary>
        AvailableButPermissionDenied = AvailableNoPermisionGranted,
        AvailablePermissionNotRequestable = AvailableNoPermisionGranted
    }
}
