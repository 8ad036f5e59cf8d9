// Stand-in for Microsoft.AppCenter.Crashes Crashes: named only as a service to start; nothing is reported.
namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
    }
}
