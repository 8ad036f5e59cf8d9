/*
 * Clock whose time moves only when SetUtcNow or MoveUtcNow is called. Each Delay stores a
 * completion source under its due time in a sorted map, and moving the clock completes every
 * source due at or before the new time.
 */
using BRAMETRO.Threading.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace BRAMETRO.Threading
{
    public class ManualTimeProvider : ITimeProvider
    {
        private DateTime utcNow;

        private readonly SortedDictionary<DateTime, List<TaskCompletionSource<int>>> completions = new SortedDictionary<DateTime, List<TaskCompletionSource<int>>>();
        private readonly object completionsLock = new object();

        public ManualTimeProvider(DateTime utcNow)
        {
            this.utcNow = utcNow;
        }

        public Task Delay(TimeSpan delay, CancellationToken cancellation)
        {
            var source = new TaskCompletionSource<int>();
            // Cancellation marks the task cancelled but leaves its source in the map, so the later
            // TrySetResult has no effect.
            cancellation.Register(() => source.TrySetCanceled());
            AddDelay(delay, source);
            return source.Task;
        }

        public Task Delay(TimeSpan delay)
        {
            var source = new TaskCompletionSource<int>();
            AddDelay(delay, source);
            return source.Task;
        }

        public DateTime GetUtcNow()
        {
            return utcNow;
        }

        public void SetUtcNow(DateTime utcNow)
        {
            this.utcNow = utcNow;
            IEnumerable<KeyValuePair<DateTime, List<TaskCompletionSource<int>>>> myCompletions;
            lock (completionsLock)
            {
                // Keys are in ascending order, so TakeWhile collects exactly the due entries.
                // ToArray copies them before the removals change the map.
                myCompletions = completions.TakeWhile(c => c.Key <= utcNow).ToArray();
                foreach (var t in myCompletions.Select(c => c.Key))
                {
                    completions.Remove(t);
                }
            }
            // Sources are completed outside the lock, so their continuations never run while it is
            // held. Example: at 10:00, Delay(5s) is stored under 10:00:05; MoveUtcNow(3s)
            // completes nothing, and a further MoveUtcNow(2s) completes it.
            foreach (var completion in myCompletions.SelectMany(c => c.Value))
            {
                completion.TrySetResult(0);
            }
        }

        public void MoveUtcNow(TimeSpan span)
        {
            SetUtcNow(GetUtcNow() + span);
        }

        private void AddDelay(TimeSpan delay, TaskCompletionSource<int> source)
        {
            // A delay of exactly -1 ms, such as Timeout.InfiniteTimeSpan, is stored under
            // DateTime.MaxValue. A zero delay is stored under the current time and stays pending
            // until the next SetUtcNow call.
            var utcTime = delay.TotalMilliseconds == -1 ? DateTime.MaxValue : GetUtcNow() + delay;
            lock (completionsLock)
            {
                if (!completions.TryGetValue(utcTime, out var timeCompletion))
                {
                    timeCompletion = new List<TaskCompletionSource<int>>();
                    completions.Add(utcTime, timeCompletion);
                }
                timeCompletion.Add(source);
            }
        }
    }
}
