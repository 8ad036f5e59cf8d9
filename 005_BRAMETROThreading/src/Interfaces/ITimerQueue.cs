/*
 * Contract for scheduling actions at an absolute time or after a delay, and for dropping all
 * pending ones.
 */
using System;

namespace BRAMETRO.Threading.Interfaces
{
    public interface ITimerQueue
    {
        void RunAt(DateTime time, Action action);
        void RunAfter(TimeSpan delay, Action action);
        void CancelAll();
    }
}
