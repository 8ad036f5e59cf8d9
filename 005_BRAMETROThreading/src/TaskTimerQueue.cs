/*
 * Schedules actions on an ITimeProvider using a single pending delay. The earliest due time and
 * its actions sit in nextTime and nextActions, and later times wait in a sorted map. Each timeout
 * runs the due actions, promotes the next entry and restarts the delay, and all bookkeeping
 * happens under timesLock.
 */
using BRAMETRO.Threading.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace BRAMETRO.Threading
{
    public class TaskTimerQueue : ITimerQueue
    {
        private readonly ITimeProvider timeProvider;
        public TaskTimerQueue() : this(new DefaultTimeProvider())
        {
        }

        private readonly SortedDictionary<DateTime, List<Action>> times = new SortedDictionary<DateTime, List<Action>>();
        /// <summary>
        /// Replaced after each cancel, since a cancelled source cannot serve the next delay.
        /// </summary>
        private CancellationTokenSource cancellationSource = new CancellationTokenSource();
        private DateTime nextTime = DateTime.MaxValue;
        private List<Action> nextActions = new List<Action>();

        private readonly object timesLock = new object();

        public TaskTimerQueue(ITimeProvider timeProvider)
        {
            this.timeProvider = timeProvider;
        }

        public void CancelAll()
        {
            lock (timesLock)
            {
                CancelCurrent();
                nextTime = DateTime.MaxValue;
                nextActions = new List<Action>();
                times.Clear();
            }
        }

        public void RunAfter(TimeSpan delay, Action action)
        {
            RunAt(timeProvider.GetUtcNow() + delay, action);
        }

        public void RunAt(DateTime time, Action action)
        {
            var now = timeProvider.GetUtcNow();
            // Times that are not in the future run at once on the caller's thread, without being
            // queued.
            if (time <= now)
            {
                action();
                return;
            }

            lock (timesLock)
            {
                if (time < nextTime)
                {
                    CancelCurrent();
                    // The displaced front slot goes back into the sorted map before the earlier
                    // time takes its place.
                    times.Add(nextTime, nextActions);
                    nextTime = time;
                    nextActions = new List<Action> { action };
                    Start(now);
                    return;
                }
                if (time == nextTime)
                {
                    nextActions.Add(action);
                    return;
                }

                if (times.TryGetValue(time, out var actions))
                {
                    actions.Add(action);
                    return;
                }

                times.Add(time, new List<Action> { action });
            }
        }

        private void Start(DateTime now)
        {
            // OnlyOnRanToCompletion keeps delays cancelled by CancelCurrent from reaching
            // OnTimeout.
            timeProvider.Delay(nextTime - now, cancellationSource.Token).ContinueWith(OnTimeout, TaskContinuationOptions.OnlyOnRanToCompletion);
        }

        private void OnTimeout(Task task)
        {
            var now = timeProvider.GetUtcNow();
            var toPerform = new List<Action>();

            lock (timesLock)
            {
                // Example: the front is 5s with [B] and the map is {10s: [A], MaxValue: []}. A
                // timeout at 5s collects B and promotes 10s; the loop then stops because 10s is
                // later, and a 5s delay is restarted.
                while (times.Any() && nextActions.Any() && nextTime <= now)
                {
                    toPerform.AddRange(nextActions);
                    var firstTime = times.First();
                    nextTime = firstTime.Key;
                    nextActions = firstTime.Value;
                    times.Remove(nextTime);
                }

                if (nextActions.Any() && nextTime > now)
                {
                    Start(now);
                }
            }

            // Actions run after the lock is released, so a slow action does not block other
            // threads that schedule or cancel.
            foreach (var action in toPerform)
            {
                action();
            }
        }

        private void CancelCurrent()
        {
            cancellationSource.Cancel();
            cancellationSource = new CancellationTokenSource();
        }
    }
}
