/*
 * Contract for a lock taken synchronously or asynchronously and released by disposing.
 */
using System;
using System.Threading.Tasks;

namespace BRAMETRO.Threading.Interfaces
{
    public interface IAsyncLock
    {
        Task<IDisposable> AcquireAsync();
        IDisposable Acquire();
    }
}
