/*
 * Abstracts the current UTC time and delays, so callers can run against a real or a manually
 * driven clock.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace BRAMETRO.Threading.Interfaces
{
    public interface ITimeProvider
    {
        DateTime GetUtcNow();

        Task Delay(TimeSpan delay, CancellationToken cancellation);
        Task Delay(TimeSpan delay);
    }
}
