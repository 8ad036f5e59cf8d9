/*
 * Reports this device's online status to the web API for every stored login while the app is in
 * the background, run as an AndroidX WorkManager worker. The constructor sets up the app's
 * dependencies first, because DoWork reads Dependentor.Platform and Configuration. DoWork drops a
 * SignalR hub connection that has been open for more than 12 hours, returns at once if the app is
 * in the foreground, and otherwise keeps only logins that have a device user id and a display
 * profile id. It then blocks on the async Run, which posts each login in turn and reports whether
 * any of them failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Runtime;
using AndroidX.Work;
using DorveRex.Core;
using static DorveRex.Core.Dependentor;
using DorveRex.Core.Utility;
using DorveRex.Droid.Utils;


namespace DorveRex.Droid
{
    [Preserve]
    public class ApplicationStatusWorker : Worker
    {
        private static readonly string LogTag = nameof(ApplicationStatusWorker);

        public ApplicationStatusWorker(Context context,
                                       WorkerParameters workerParameters) : base(context, workerParameters)
        {
            System.Diagnostics.Trace.WriteLine($"{nameof(ApplicationStatusWorker)} ctor start, worker id: {this.Id}", LogTag);

            // Must run before DoWork, which reads Configuration.Current and Dependentor.Platform
            // through the dependencies set here.
            AndroidDependenciesUtils.SetApplicationDependencies(this.ApplicationContext);

            System.Diagnostics.Trace.WriteLine($"{nameof(ApplicationStatusWorker)} ctor ends", LogTag);
        }

        /// <summary>
        /// Posts the status for each login in order and returns true if at least one login threw,
        /// false otherwise, including for an empty list. Each login has its own try/catch, so one
        /// failure is logged and the remaining logins are still posted. A login whose
        /// authentication returns null is skipped and does not count as a failure.
        /// </summary>
        private async Task<bool> Run(IEnumerable<UserLogin> userLogins)
        {
            System.Diagnostics.Trace.WriteLine($"Run({userLogins.Count()})", LogTag);

            var withException = false;

            // Both values are read once before the loop, so every login is posted with the same
            // foreground flag and platform.
            var isAppActive = Dependentor.Platform.GlobalInstance.IsAppActive;
            var platform = Dependentor.Platform.GlobalInstance.VideoPushNotificationPlatform();

            System.Diagnostics.Trace.WriteLine($"Run, isAppActive: {isAppActive}, platform: {platform}", LogTag);

            foreach (var userLogin in userLogins)
            {
                try
                {
                    var dbSrv = Core.DBWrappper.WebAPIService.AuthenticateWebAPIUser(userLogin);

                    System.Diagnostics.Trace.WriteLine($"PostDeviceOnlineStatus, dbSrv: {dbSrv != null},  DisplayProfileId: {userLogin.DisplayProfileId?.ToString() ?? null}", LogTag);

                    if (dbSrv != null)
                    {
                        // DoWork passes only logins whose DisplayProfileId has a value, so .Value
                        // does not throw for those logins.
                        await dbSrv.PostDeviceOnlineStatus(userLogin.DisplayProfileId.Value, platform, isAppActive);
                    }
                } 
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("PostDeviceOnlineStatus failed: " + ex.Message, LogTag);
                    System.Diagnostics.Trace.WriteLine("Stack trace:: " + ex.StackTrace, LogTag);

                    withException = true;
                }
            }

            return withException;
        }

        public override ListenableWorker.Result DoWork()
        {
            if (Configuration.Current.SignalHubConnectedSince.HasValue)
            {
                // Uses local time. For example, connected since 08:00 and run at 20:30 gives 12.5
                // hours, which is over 12, so the hub is disconnected. A failed disconnect is only
                // logged, and the worker carries on.
                if ((DateTime.Now - Configuration.Current.SignalHubConnectedSince.Value).TotalHours > 12)
                {
                    try
                    {
                        DeviceHubConnectionHandler.CreateInstance().Disconnect();
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine($"{nameof(DoWork)} execute Run failed to disconnect from signalr hub: {ex.Message}", LogTag);
                    }
                }
            }

            // While the app is in the foreground nothing is posted, and the worker still reports
            // success.
            if (Dependentor.Platform.GlobalInstance.IsAppActive)
            {
                System.Diagnostics.Trace.WriteLine($"Worker is on foreground, do nothing", LogTag);

                return ListenableWorker.Result.InvokeSuccess();
            }

            System.Diagnostics.Trace.WriteLine($"{nameof(DoWork)} starts, worker id: {this.Id}", LogTag);

            var userLogins = Configuration.Current.GetUserLogins()
                                                  .Where(ul => !string.IsNullOrEmpty(ul.DeviceUserId) && ul.DisplayProfileId.HasValue)
                                                  .ToList();

            System.Diagnostics.Trace.WriteLine($"{nameof(DoWork)}, logins: {userLogins.Count}", LogTag);

            // Starts as true, so the final log shows a failure when Run throws before it can
            // return its own result.
            bool withException = true;

            try
            {
                var task = Run(userLogins);

                // Worker.DoWork is synchronous, so the worker thread blocks until every post has
                // finished. An exception thrown inside Run arrives here wrapped in an
                // AggregateException.
                task.Wait();

                withException = task.Result;
            }
            catch (ObjectDisposedException ex)
            {
                System.Diagnostics.Trace.WriteLine($"{nameof(DoWork)} execute Run failed (ObjectDisposedException): {ex.Message}", LogTag);
            }
            catch (AggregateException ex)
            {
                System.Diagnostics.Trace.WriteLine($"{nameof(DoWork)} execute Run failed (AggregateException): {ex.Message}", LogTag);

                if (ex.InnerExceptions != null)
                {
                    foreach (var e in ex.InnerExceptions)
                    {
                        System.Diagnostics.Trace.WriteLine($"{nameof(DoWork)} execute Run failed, inner exception: {e.Message}", LogTag);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"{nameof(DoWork)} execute Run failed (Exception): {ex.Message}", LogTag);
            }

            System.Diagnostics.Trace.WriteLine($"{nameof(DoWork)} ends, with exception: {withException}", LogTag);

            // Success is returned on every path, even when withException is true. Failed posts
            // show up only in the trace log, and this result does not ask WorkManager for a retry.
            return ListenableWorker.Result.InvokeSuccess();
        }

        public override void OnStopped()
        {
            System.Diagnostics.Trace.WriteLine($"OnStopped", LogTag);

            base.OnStopped();
        }
    }
}
