// Stand-in for Microsoft.AppCenter.Analytics Analytics: writes each event and its properties to Trace.
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            var text = properties == null ? string.Empty : string.Join(", ", properties.Select(p => p.Key + "=" + p.Value));
            Trace.WriteLine("Analytics.TrackEvent: " + name + " {" + text + "}");
        }
    }
}
