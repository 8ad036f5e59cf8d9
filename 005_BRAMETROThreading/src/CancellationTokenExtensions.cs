/*
 * Turns a cancellation token into a task that completes successfully once the token is cancelled,
 * or at once if it already is.
 */
using System.Threading;
using System.Threading.Tasks;

namespace BRAMETRO.Threading
{
    public static class CancellationTokenExtensions
    {
        public static Task WhenCancelled(this CancellationToken cancellation)
        {
            var completion = new TaskCompletionSource<int>();
            cancellation.Register(() => completion.TrySetResult(0));
            return completion.Task;
        }
    }
}
