/*
 * Mutual-exclusion lock that can be taken by blocking or by awaiting. Both paths share a one-slot
 * semaphore and return a disposable whose Dispose frees the slot.
 */
using BRAMETRO.Threading.Interfaces;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace BRAMETRO.Threading
{
    public class AsyncLock : IAsyncLock
    {
        /// <summary>
        /// The semaphore has one slot and does not track an owner, so the lock is not reentrant.
        /// </summary>
        private readonly SemaphoreSlim semaphore = new SemaphoreSlim(1);

        public IDisposable Acquire()
        {
            semaphore.Wait();
            return new Releaser(semaphore);
        }

        public async Task<IDisposable> AcquireAsync()
        {
            await semaphore.WaitAsync();
            return new Releaser(semaphore);
        }

        private class Releaser : IDisposable
        {
            private SemaphoreSlim semaphore;

            public Releaser(SemaphoreSlim semaphore)
            {
                this.semaphore = semaphore;
            }

            public void Dispose()
            {
                // Clearing the field turns a repeated Dispose into a no-op rather than a second
                // Release.
                semaphore?.Release();
                semaphore = null;
            }
        }
    }
}
