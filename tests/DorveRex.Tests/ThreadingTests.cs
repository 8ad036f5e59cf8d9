/*
 * Tests the threading helpers the app relies on. They cover lock hand-over, clock-driven timer
 * queues, ways of waiting on a task until a timeout or cancellation, awaiting all handlers of a
 * delegate, and ordered postponed actions. Timer tests move a ManualTimeProvider instead of
 * sleeping. Queued work may run on another thread, so results go into concurrent queues,
 * countdowns or task sources. These are waited on with the shared 10-second cap.
 */
using BRAMETRO.Threading;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace DorveRex.Tests
{
    public class ThreadingTests
    {
        /// <summary>
        /// A real-time cap for awaits and Wait calls, so a broken test fails rather than hangs.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
        /// <summary>
        /// A fixed UTC start for each manual clock, so RunAt times read as offsets from it.
        /// </summary>
        private static readonly DateTime Start = new DateTime(2024, 1, 1, 8, 0, 0, DateTimeKind.Utc);

        [Fact]
        public async Task AsyncLock_SecondHolderWaitsUntilFirstReleases()
        {
            var asyncLock = new AsyncLock();
            // Nobody holds the lock, so Acquire gets it at once; the returned handle releases it
            // on Dispose.
            var first = asyncLock.Acquire();
            // Queued behind the first holder, so its task stays pending.
            var second = asyncLock.AcquireAsync();
            Assert.False(second.IsCompleted);

            // Releasing hands the lock to the waiter, whose own handle is then disposed.
            first.Dispose();
            (await second.WaitAsync(Wait)).Dispose();
        }

        [Fact]
        public void AsyncLock_DisposingTwiceReleasesOnlyOnce()
        {
            var asyncLock = new AsyncLock();
            var first = asyncLock.Acquire();
            first.Dispose();
            first.Dispose();

            // This acquire takes the lock; had the second Dispose released it again, the following
            // AcquireAsync would also get it at once.
            asyncLock.Acquire();
            Assert.False(asyncLock.AcquireAsync().IsCompleted);
        }

        [Fact]
        public async Task TimerQueue_RunsWorkWhenClockPassesItAndNotBefore()
        {
            var clock = new ManualTimeProvider(Start);
            var queue = new TaskTimerQueue(clock);
            var fired = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            // Due 10 seconds after the manual clock's current time.
            queue.RunAfter(TimeSpan.FromSeconds(10), () => fired.SetResult());

            clock.MoveUtcNow(TimeSpan.FromSeconds(9));
            Assert.False(fired.Task.IsCompleted);

            // 9 + 2 = 11 seconds, past the due time; the work may run on another thread, hence the
            // await.
            clock.MoveUtcNow(TimeSpan.FromSeconds(2));
            await fired.Task.WaitAsync(Wait);
        }

        [Fact]
        public void TimerQueue_RunsEachWorkAtItsOwnTimeInTimeOrder()
        {
            var clock = new ManualTimeProvider(Start);
            var queue = new TaskTimerQueue(clock);
            var ran = new ConcurrentQueue<string>();
            // Counts the two actions due at 10 seconds; reset to three for the rest.
            var done = new CountdownEvent(2);
            Action Run(string name) => () => { ran.Enqueue(name); done.Signal(); };
            queue.RunAt(Start.AddSeconds(20), Run("a"));
            queue.RunAt(Start.AddSeconds(10), Run("b")); // earlier: takes the head from a
            queue.RunAt(Start.AddSeconds(10), Run("c")); // joins the head
            queue.RunAt(Start.AddSeconds(30), Run("d")); // later: stored
            queue.RunAt(Start.AddSeconds(20), Run("e")); // joins a stored time

            // Setting the clock to 10 seconds runs b and c in queueing order and nothing due at 20
            // or 30.
            clock.SetUtcNow(Start.AddSeconds(10));
            Assert.True(done.Wait(Wait));
            Assert.Equal(new[] { "b", "c" }, ran);

            done.Reset(3);
            // Jumping to 30 seconds runs a and e (due at 20) before d, so due time sets the order
            // and equal times keep queueing order.
            clock.SetUtcNow(Start.AddSeconds(30));
            Assert.True(done.Wait(Wait));
            Assert.Equal(new[] { "b", "c", "a", "e", "d" }, ran);
        }

        [Fact]
        public async Task TimerQueue_CancelAllDropsQueuedWork()
        {
            var clock = new ManualTimeProvider(Start);
            var queue = new TaskTimerQueue(clock);
            var cancelledRan = false;
            var probe = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            queue.RunAfter(TimeSpan.FromSeconds(10), () => cancelledRan = true);
            queue.CancelAll();
            // Work queued after CancelAll still runs; since work runs in due-time order, the
            // 10-second work would have run before this 20-second probe had it still been queued.
            queue.RunAfter(TimeSpan.FromSeconds(20), () => probe.SetResult());

            clock.MoveUtcNow(TimeSpan.FromSeconds(20));
            await probe.Task.WaitAsync(Wait);
            Assert.False(cancelledRan);
        }

        [Fact]
        public void TimerQueue_TimeAlreadyReachedRunsAtOnce()
        {
            var queue = new TaskTimerQueue(new ManualTimeProvider(Start));
            var ran = false;
            // A time equal to now counts as reached, so the work runs inline before RunAt returns.
            queue.RunAt(Start, () => ran = true);
            Assert.True(ran);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task IsCompleteWithin_TellsWhetherTheTaskBeatTheTimeout(bool completes)
        {
            // A source that is never completed must lose to the 50 ms timeout; the completed task
            // wins.
            var task = completes ? Task.CompletedTask : new TaskCompletionSource().Task;
            Assert.Equal(completes, await task.IsCompleteWithin(TimeSpan.FromMilliseconds(50)));
        }

        [Fact]
        public async Task OrCancelled_ReturnsOnCancelWhileTheTaskKeepsRunning()
        {
            var running = new TaskCompletionSource();
            var cancellation = new CancellationTokenSource();
            // Completes when either the task or the token does.
            var waiting = running.Task.OrCancelled(cancellation.Token);
            Assert.False(waiting.IsCompleted);

            cancellation.Cancel();
            await waiting.WaitAsync(Wait);
            // Cancelling ends only the wait; the underlying task keeps running.
            Assert.False(running.Task.IsCompleted);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task OrCancelled_SwallowsAFaultOnlyWhenTheTokenIsCancelled(bool cancelled)
        {
            // The token is built already cancelled or not; the fault is absorbed only when it is
            // cancelled.
            var waiting = Task.FromException(new InvalidOperationException()).OrCancelled(new CancellationToken(cancelled));
            if (cancelled)
            {
                await waiting;
            }
            else
            {
                await Assert.ThrowsAsync<InvalidOperationException>(() => waiting);
            }
        }

        [Fact]
        public async Task OrDefaultWhenCancelled_GivesTheResultOrTheFallbackOnCancel()
        {
            var cancellation = new CancellationTokenSource();
            // The already-completed task's result passes through; the pending one gives the
            // fallback -1 once the token is cancelled.
            var pending = new TaskCompletionSource<int>().Task.OrDefaultWhenCancelled(cancellation.Token, -1);
            Assert.Equal(5, await Task.FromResult(5).OrDefaultWhenCancelled(cancellation.Token, -1));

            cancellation.Cancel();
            Assert.Equal(-1, await pending.WaitAsync(Wait));
        }

        [Fact]
        public void WhenCancelled_CompletesWithoutFaultOnceCancelled()
        {
            var cancellation = new CancellationTokenSource();
            var whenCancelled = cancellation.Token.WhenCancelled();
            Assert.False(whenCancelled.IsCompleted);

            cancellation.Cancel();
            // Checked right after Cancel with no await: the task completes synchronously and as
            // RanToCompletion, not Canceled.
            Assert.Equal(TaskStatus.RanToCompletion, whenCancelled.Status);
        }

        [Fact]
        public async Task InvokeAsync_CallsEveryHandlerAndWaitsForAll()
        {
            var calls = new List<int>();
            var slow = new TaskCompletionSource();
            Func<int, Task> handlers = a => { calls.Add(a); return Task.CompletedTask; };
            // Both handlers are combined into one multicast delegate; the second returns a task
            // still pending.
            handlers += a => { calls.Add(a * 10); return slow.Task; };

            var all = handlers.InvokeAsync(3);
            // Both handlers have already run in order with 3 when InvokeAsync returns.
            Assert.Equal(new[] { 3, 30 }, calls);
            Assert.False(all.IsCompleted);

            slow.SetResult();
            await all.WaitAsync(Wait);
        }

        [Fact]
        public void InvokeAsync_WithoutHandlersCompletesAtOnce()
        {
            Func<int, Task> none = null;
            // A null delegate is allowed and gives a task already completed.
            Assert.True(none.InvokeAsync(3).IsCompletedSuccessfully);
        }

        [Fact]
        public void StateLock_ActionsPostponedByTwoChangesRunOneAfterTheOther()
        {
            // As the video service's connect on entering Connecting and its disconnect on entering Disconnecting.
            var stateLock = new DorveRex.Core.Utility.StateLock();
            var ran = new ConcurrentQueue<string>();
            var done = new CountdownEvent(2);
            // The first postponed action sleeps 300 ms, so the second would overtake it if they
            // ran concurrently.
            stateLock.ChangeState(() => stateLock.Postpone(() => { Thread.Sleep(300); ran.Enqueue("connect"); done.Signal(); }));
            stateLock.ChangeState(() => stateLock.Postpone(() => { ran.Enqueue("disconnect"); done.Signal(); }));
            Assert.True(done.Wait(Wait));
            // The order shows the second postponed action waits for the first to finish.
            Assert.Equal(new[] { "connect", "disconnect" }, ran);
        }
    }
}
