// Stand-in for MR.Gestures.Android.Settings: the licence key the Android host sets at start.
namespace MR.Gestures.Android
{
    public static class Settings
    {
        public static string LicenseKey { get; set; }
    }
}
