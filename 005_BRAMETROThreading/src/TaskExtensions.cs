/*
 * Extension methods that compose tasks. They chain an async step after another task, race a task
 * against a timer or a cancellation token, and turn a failure into normal completion when a
 * supplied condition holds. The cancellation races build on the exception swallowing and on
 * WhenCancelled, and they never stop the underlying task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace BRAMETRO.Threading
{
    public static class TaskExtensions
    {
        public static async Task Then(this Task task, Func<Task> action)
        {
            // If the first task fails, the failure propagates and the step is never called.
            await task;
            await action();
        }

        public static async Task<TResult2> Then<TResult1, TResult2>(this Task<TResult1> task, Func<TResult1, Task<TResult2>> action)
        {
            var result1 = await task;
            return await action(result1);
        }

        public static async Task Then<TResult1>(this Task<TResult1> task, Func<TResult1, Task> action)
        {
            var result1 = await task;
            await action(result1);
        }

        public static async Task<TResult2> Then<TResult2>(this Task task, Func<Task<TResult2>> action)
        {
            await task;
            return await action();
        }

        public static async Task<bool> IsCompleteWithin(this Task task, TimeSpan timeout)
        {
            // Returns true when the task ends first in any state, including faulted or cancelled;
            // the timer is left running.
            return await Task.WhenAny(task, Task.Delay(timeout)) == task;
        }

        public static async Task SwallowExceptionOn(this Task task, Func<bool> condition)
        {
            try
            {
                await task;
            }
            catch (Exception ex)
            {
                // The condition is checked only after a failure, at that moment, so its state then
                // decides between swallowing and rethrowing.
                if (condition())
                {
                    Console.WriteLine("Swallowed an exception from a cancelled task");
                }
                else
                {
                    Console.WriteLine("SwallowExceptionIfCancelled/rethrow: " + ex.Message);
                    throw;
                }
            }
        }

        public static async Task<TResult> SwallowExceptionOn<TResult>(this Task<TResult> task, Func<bool> condition, TResult resultWhenSwallowed)
        {
            try
            {
                return await task;
            }
            catch (Exception ex)
            {
                if (condition())
                {
                    Console.WriteLine("Swallowed an exception from a cancelled task");
                    return resultWhenSwallowed;
                }
                else
                {
                    Console.WriteLine("SwallowExceptionIfCancelled/rethrow: " + ex.Message);
                    throw;
                }
            }
        }

        public static async Task OrCancelled(this Task task, CancellationToken cancellation)
        {
            var internalSource = new CancellationTokenSource();
            var cancellationSource = CancellationTokenSource.CreateLinkedTokenSource(cancellation, internalSource.Token);
            // The task's failure is swallowed only if the caller's token is cancelled by then. The
            // other branch completes when either the caller's token or the internal one fires.
            var finished = await Task.WhenAny(task.SwallowExceptionOn(() => cancellation.IsCancellationRequested), cancellationSource.Token.WhenCancelled());
            // Cancelling the internal source fires the linked token, which completes the
            // WhenCancelled task if it lost the race.
            internalSource.Cancel();
            // If the task won, this rethrows any failure it kept. If cancellation won, it returns
            // normally rather than throwing OperationCanceledException, while the task keeps
            // running.
            await finished;
        }

        public static async Task<TResult> OrDefaultWhenCancelled<TResult>(this Task<TResult> task, CancellationToken cancellation, TResult resultForCancelled = default)
        {
            var internalSource = new CancellationTokenSource();
            var cancellationSource = CancellationTokenSource.CreateLinkedTokenSource(cancellation, internalSource.Token);
            // Example: if the token is cancelled while the task is pending, the second branch wins
            // and resultForCancelled is returned. A later failure of the task is swallowed,
            // because the token is then cancelled.
            var finished = await Task.WhenAny(
                task.SwallowExceptionOn(() => cancellation.IsCancellationRequested, resultForCancelled),
                cancellationSource.Token.WhenCancelled().Then(() => Task.FromResult(resultForCancelled)));
            internalSource.Cancel();
            return await finished;
        }
    }
}
