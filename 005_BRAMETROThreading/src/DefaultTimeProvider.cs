/*
 * Time source backed by the system clock and Task.Delay, so code written against the interface
 * runs in real time; ManualTimeProvider offers the same members with a clock moved by hand.
 */
using BRAMETRO.Threading.Interfaces;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace BRAMETRO.Threading
{
    public class DefaultTimeProvider : ITimeProvider
    {
        public Task Delay(TimeSpan delay, CancellationToken cancellation)
        {
            return Task.Delay(delay, cancellation);
        }

        public Task Delay(TimeSpan delay)
        {
            return Task.Delay(delay);
        }

        public DateTime GetUtcNow()
        {
            return DateTime.UtcNow;
        }
    }
}
