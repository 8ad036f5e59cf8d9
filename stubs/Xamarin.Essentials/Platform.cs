// Stand-in for Xamarin.Essentials Platform (Android set-up calls): takes the Android objects as plain objects;
// nothing on this machine needs them.
using System;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static void Init(object activity, object bundle)
        {
        }

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Array grantResults)
        {
        }
    }
}
