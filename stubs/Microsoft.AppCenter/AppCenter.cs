// Stand-in for Microsoft.AppCenter AppCenter: writes which services were started to Trace (the secret is not written).
using System;
using System.Diagnostics;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services)
        {
            Trace.WriteLine("AppCenter.Start: " + string.Join(", ", services.Select(s => s.Name)));
        }
    }
}
