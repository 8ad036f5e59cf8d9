using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using Process = System.Diagnostics.Process;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DorveRex.Tests
{
    /// <summary>
    /// Launches the app once per test run as the Android host does: a fresh data folder, the
    /// backend stand-in on a free port, MainActivity created on the main-thread queue.
    /// </summary>
    public static class AppHost
    {
        private static readonly Lazy<DorveRex.Droid.MainActivity> activity = new Lazy<DorveRex.Droid.MainActivity>(Launch);
        private static Process backend;

        public static string ApiPath { get; private set; }

        /// <summary>
        /// What the backend stand-in printed, such as the mails it sends.
        /// </summary>
        public static readonly System.Collections.Concurrent.ConcurrentQueue<string> BackendOutput = new System.Collections.Concurrent.ConcurrentQueue<string>();

        public static DorveRex.Droid.MainActivity Activity => activity.Value;

        /// <summary>
        /// A client of the backend stand-in signed in as the user, as the organisation's web page is.
        /// </summary>
        public static async Task<System.Net.Http.HttpClient> SignedIn(string email, string password)
        {
            var http = new System.Net.Http.HttpClient();
            var token = Newtonsoft.Json.Linq.JObject.Parse(await (await http.PostAsync(ApiPath + "Token", new System.Net.Http.FormUrlEncodedContent(new System.Collections.Generic.Dictionary<string, string>
                { ["grant_type"] = "password", ["username"] = email, ["password"] = password }))).Content.ReadAsStringAsync())["access_token"];
            http.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);
            return http;
        }

        private static DorveRex.Droid.MainActivity Launch()
        {
            Android.App.Application.DataFolder = Path.Combine(Path.GetTempPath(), "dorverex-tests-" + Guid.NewGuid().ToString("N"));
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "DorveRex.sln"))) root = Path.GetDirectoryName(root);
            backend = Process.Start(new ProcessStartInfo("dotnet", $"run --no-build --project \"{Path.Combine(root, "stubs", "Backend")}\" -- {port}") { RedirectStandardOutput = true });
            while (!(backend.StandardOutput.ReadLine() ?? throw new InvalidOperationException("backend did not start")).Contains("listening")) { }
            new Thread(() => { string line; while ((line = backend.StandardOutput.ReadLine()) != null) BackendOutput.Enqueue(line); }) { IsBackground = true }.Start();
            AppDomain.CurrentDomain.ProcessExit += (s, e) => backend.Kill(true);
            ApiPath = $"http://127.0.0.1:{port}/";
            Android.App.Application.Context.GetSharedPreferences("Cyvimex", 0).Edit()
                .PutString("APIPath", ApiPath).PutString("WebAppPath", ApiPath).Commit();
            Firebase.Messaging.FirebaseMessaging.Server = ApiPath;

            new Thread(Looper.MainLooper.Run) { IsBackground = true }.Start();
            return OnMain(() =>
            {
                var created = new DorveRex.Droid.MainActivity();
                created.PerformCreate(null);
                created.PerformStart();
                created.PerformResume();
                return created;
            });
        }

        /// <summary>
        /// Runs the function on the app's main thread and returns its result.
        /// </summary>
        public static T OnMain<T>(Func<T> function)
        {
            var result = new TaskCompletionSource<T>();
            Looper.MainLooper.Post(() =>
            {
                try { result.SetResult(function()); }
                catch (Exception e) { result.SetException(e); }
            });
            return result.Task.Wait(TimeSpan.FromSeconds(30)) ? result.Task.Result : throw new TimeoutException();
        }

        /// <summary>
        /// Waits, letting the main thread run, until the condition (checked on it) holds and no
        /// navigation is under way: the app ignores a tap while its view loader is navigating.
        /// </summary>
        public static void WaitFor(Func<bool> condition, int seconds = 20)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            while (!OnMain(() => condition() && DorveRex.Core.ApplicationController.viewLoader?.Navigating != true))
            {
                if (DateTime.UtcNow > until) throw new TimeoutException("condition not met");
                Thread.Sleep(50);
            }
        }
    }
}
