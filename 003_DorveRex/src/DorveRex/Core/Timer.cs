using System;

namespace DorveRex.Core
{
    /// <summary>
    /// ITimer on the platform's timer: the callback runs every interval until it returns false or
    /// StopTimer is called. Starting again replaces the earlier run.
    /// </summary>
    public class Timer : ITimer
    {
        private object currentRun;

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            var run = new object();
            currentRun = run;
            Dependentor.Platform.GlobalInstance.StartTimer(interval, () =>
            {
                // A run that was stopped or replaced ends at its next tick without a call.
                if (currentRun != run)
                    return false;
                var again = callback();
                if (!again && currentRun == run)
                    currentRun = null;
                return again;
            });
        }

        public void StopTimer()
        {
            currentRun = null;
        }
    }
}
