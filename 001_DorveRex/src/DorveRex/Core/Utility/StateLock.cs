/*
 * Serialises state changes on one private monitor and defers side effects. A change run through
 * ChangeState can queue work with Postpone, and after the lock is released a thread-pool task
 * drains that queue in order. AnalyseState reads under the same lock. PauseExecution holds the
 * lock until its handle is disposed, which blocks both changes and draining in the meantime. The
 * draining flag makes sure only one drain runs at a time.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DorveRex.Core.Utility
{
    /// <summary>
    /// Same as C++ critical section. Everything locked within changeState is executed under lock
    /// - the execution may be postponed until lock released, so WP41 shouldn't be an issue.
    ///  
    /// </summary>
    public class StateLock
    {
        private readonly object stateLock = new object();        
        /// <summary>
        /// Receives exceptions thrown by postponed actions. When it is null, a failing action stops
        /// the drain and its exception faults the background task.
        /// </summary>
        private readonly Action<Exception> backgroundErrorHandler;
        /// <summary>
        /// FIFO of deferred work; actions queued during a change run in enqueue order.
        /// </summary>
        private readonly Queue<Action> postponedActions = new Queue<Action>();
        private bool draining;
        

        public StateLock(Action<Exception> backgroundErrorHandler = null)
        {
            this.backgroundErrorHandler = backgroundErrorHandler;
        }
        /// <summary>
        /// Runs the change under the lock and then always requests a drain; if nothing was queued,
        /// the drain finds an empty queue and just clears the flag.
        /// </summary>
        public void ChangeState(Action changeAction)
        {
            lock (stateLock)
            {
                changeAction.Invoke();
            }

            ExecutePostponed();
        }
        public TResult AnalyseState<TResult>(Func<TResult> getter)        
        {
            lock (stateLock)
            {
                return getter();                
            }
        }
        /// <summary>
        /// Enqueuing starts nothing; queued actions run only once a later ChangeState requests a
        /// drain.
        /// </summary>
        public void Postpone(Action onEntryAction)
        {
            postponedActions.Enqueue(onEntryAction);
        }

        /// <summary>
        /// The argument values are captured in a closure now and passed to the action when it
        /// finally runs.
        /// </summary>
        public void Postpone<TArg>(Action<TArg> onEntryAction, TArg arg)
        {
            postponedActions.Enqueue(() => onEntryAction(arg));
        }

        public void Postpone<TArg1, TArg2>(Action<TArg1, TArg2> onEntryAction, TArg1 arg1, TArg2 arg2)
        {
            postponedActions.Enqueue(() => onEntryAction(arg1, arg2));
        }

        /// <summary>
        /// Enters the monitor on the calling thread and leaves it on Dispose. The handle must be
        /// disposed on that same thread, because Monitor.Exit from another thread throws.
        /// </summary>
        public IDisposable PauseExecution()
        {
            System.Threading.Monitor.Enter(stateLock);
            return new RunOnDispose(() => System.Threading.Monitor.Exit(stateLock));
        }

        private void ExecutePostponed()
        {            
            // One drain at a time: a second one would run the next action beside the current one.
            lock (stateLock)
            {
                if (draining)
                    return;
                draining = true;
            }
            // The drain runs on the thread pool, so ChangeState returns without waiting for
            // postponed actions.
            Task.Run(() =>
            {
                var tryExecuting = true;

                while (tryExecuting)
                {
                    // This default action ends the loop and is replaced only when the queue has
                    // work. An empty queue therefore stops the loop and clears draining inside the
                    // same lock, so a later change can start a fresh drain.
                    Action nextAction = () => { tryExecuting = false; };
                    lock (stateLock)
                    {
                        if (postponedActions.Count > 0)
                        {
                            nextAction = postponedActions.Dequeue();
                        }
                        else
                        {
                            draining = false;
                        }
                    }

                    try
                    {
                        // Actions run outside the lock, so they can call ChangeState themselves.
                        // Their nested drain request returns early because draining is set, and
                        // this loop picks up whatever they queued.
                        nextAction();
                    }
                    catch (Exception ex)
                    {
                        if (backgroundErrorHandler != null)
                        {
                            backgroundErrorHandler(ex);
                        }
                        else
                        {
                            // Clears the flag before rethrowing so a later ChangeState can start a
                            // new drain; any actions still queued wait for that drain.
                            lock (stateLock) { draining = false; }
                            throw;
                        }
                    }
                }
            });

        }


        class RunOnDispose : IDisposable
        {
            private Action action;
            public RunOnDispose(Action action)
            {
                this.action = action;
            }
            #region IDisposable Members

            public void Dispose()
            {
                // Swapping the action out first makes Dispose idempotent: a second call finds null
                // and returns, so the monitor is exited only once.
                var actionToBeExecuted = action;
                action = null;
                if (actionToBeExecuted == null)
                {
                    return;
                }
                actionToBeExecuted();
            }

            #endregion
        }
    }
}
