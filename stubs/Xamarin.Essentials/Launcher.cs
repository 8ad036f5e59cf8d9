// Stand-in for Xamarin.Essentials Launcher: writes the address it would open to Trace and answers true.
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static Task<bool> TryOpenAsync(Uri uri)
        {
            if (uri == null)
                throw new ArgumentNullException(nameof(uri));
            Trace.WriteLine("Launcher.TryOpenAsync: " + uri.AbsoluteUri);
            return Task.FromResult(true);
        }
    }
}
