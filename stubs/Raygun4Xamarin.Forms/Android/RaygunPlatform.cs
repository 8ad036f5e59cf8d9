// Stand-in for Raygun4Xamarin.Forms.Android.RaygunPlatform: the Android host hands over its
// activity once the app is loaded; there is no device to read, so the call is only noted.
using System.Diagnostics;

namespace Raygun4Xamarin.Forms.Android
{
    public static class RaygunPlatform
    {
        public static void Configure(object activity) =>
            Trace.WriteLine($"RaygunPlatform.Configure({activity?.GetType().Name})");
    }
}
