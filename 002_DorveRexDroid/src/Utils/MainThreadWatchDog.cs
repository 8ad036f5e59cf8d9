/*
 * Detects a stalled UI thread by posting a no-op to it every cycle and waiting up to 30 seconds
 * for it to run. Initialize must be called on the main thread, because it records the calling
 * thread as the one to abort.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Threading;
using DorveRex.Core;

namespace DorveRex.Droid.Utils
{
    public class MainThreadWatchDog
    {
        static readonly TimeSpan interval = TimeSpan.FromSeconds(30);
        static readonly TimeSpan timeout = TimeSpan.FromSeconds(30);

        static volatile int initialized = 0;
        static Thread mainThread;

        public static void Initialize()
        {          
            // Only the call that finds 0 swaps in 1 and starts the loop; later calls leave
            // mainThread unchanged.
            if (Interlocked.CompareExchange(
                ref initialized, 1, 0) == 0)
            {
                mainThread = Thread.CurrentThread;
                Task.Run(async () => await Interval(interval, async () => await PingMainThread()));
            }
        }

        static async Task PingMainThread()
        {
            Trace.WriteLine("+MainThreadWatchDog.PingMainThread");
            TaskCompletionSource<bool> mainThreadPingCompletion = new TaskCompletionSource<bool>();
            Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
            {
                mainThreadPingCompletion.TrySetResult(true);
            });

            // If the 30 s delay finishes first, the posted action has not run and the recorded
            // thread is aborted. A late run still calls TrySetResult without throwing.
            if (await Task.WhenAny(mainThreadPingCompletion.Task, Task.Delay(timeout)) != mainThreadPingCompletion.Task)
            {
                Trace.WriteLine("MainThreadWatchDog.PingMainThread TIMEOUT!!!");
                mainThread.Abort();
            }
            Trace.WriteLine("-MainThreadWatchDog.PingMainThread");
        }


        static async Task Interval(TimeSpan timeSpan, Func<Task> storeStack)
        {
            while (true)
            {
                // Waiting before each ping puts the first ping 30 s after Initialize and up to 60
                // s between ping starts.
                await Task.Delay(timeSpan); //Wait for a few seconds
                await storeStack();
            }
        }
    }
}
