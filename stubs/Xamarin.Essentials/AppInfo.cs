// Stand-in for Xamarin.Essentials AppInfo: the package name is the running program's name; the settings
// screen it would show is written to Trace.
using System.Diagnostics;
using System.Reflection;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        public static string PackageName => Assembly.GetEntryAssembly()?.GetName().Name ?? string.Empty;

        public static void ShowSettingsUI()
        {
            Trace.WriteLine("AppInfo.ShowSettingsUI: would open the settings of " + PackageName);
        }
    }
}
