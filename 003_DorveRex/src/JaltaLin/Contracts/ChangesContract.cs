namespace JaltaLin.Contracts
{
    /// <summary>
    /// Which data sets changed on the server since the versions the client sent, and the
    /// current store versions of the app.
    /// </summary>
    public class ChangesContract
    {
        public bool UserConfigChanges { get; set; }
        public bool ProfileConfigChanges { get; set; }
        public bool ScreenMessageChanges { get; set; }
        public bool EventScheduleChanges { get; set; }
        public bool EventInfoChanges { get; set; }
        public bool GalleryImageChanges { get; set; }
        public bool InfoCardChanges { get; set; }
        public bool OrganizationGalleryImageChanges { get; set; }
        public int CurrentIOSVersion { get; set; }
        public int CurrentIOSDisplayVersion { get; set; }
        public int CurrentAndroidVersionCode { get; set; }
        public int CurrentAndroidDisplayVersionCode { get; set; }
        /// <summary>
        /// Null when there is no system message.
        /// </summary>
        public int? CurrentMobileSystemMessageVersion { get; set; }
    }
}
