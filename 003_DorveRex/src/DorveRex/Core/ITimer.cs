/*
 * Starts a timer with an interval and a bool-returning callback, and stops it.
 */
using System;

namespace DorveRex.Core
{
    public interface ITimer
    {
        void StartTimer(TimeSpan interval, Func<bool> callback);
        void StopTimer();
    }
}
