// Stand-in for Raygun4Xamarin.Forms.RaygunClient: keeps the settings, tags and user the app sets;
// with crash reporting on, an unhandled error is written to Trace with them (nothing is sent).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Raygun4Xamarin.Forms
{
    public class RaygunClient
    {
        bool crashReporting;

        public static RaygunClient Current { get; private set; }

        public RaygunSettings Settings { get; } = new RaygunSettings();

        public IList<string> Tags { get; set; }

        public RaygunUserInfo User { get; set; }

        /// <summary>
        /// Nothing is sent, so the key is not kept.
        /// </summary>
        public static RaygunClient Init(string apiKey)
        {
            Trace.WriteLine("RaygunClient.Init");
            return Current = new RaygunClient();
        }

        public void EnableCrashReporting()
        {
            if (crashReporting)
                return;
            crashReporting = true;
            AppDomain.CurrentDomain.UnhandledException += (s, e) => Report(e.ExceptionObject as Exception);
            TaskScheduler.UnobservedTaskException += (s, e) => Report(e.Exception);
        }

        void Report(Exception exception) =>
            Trace.WriteLine($"Raygun crash report (version {Settings.ApplicationVersion}, user {User?.Identifier}, tags {string.Join(", ", Tags ?? new string[0])}): {exception}");
    }
}
