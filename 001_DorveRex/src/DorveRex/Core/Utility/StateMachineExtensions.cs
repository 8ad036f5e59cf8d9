using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Stateless;
using BRAMETRO.Threading;
using BRAMETRO.Threading.Interfaces;

namespace DorveRex.Core.Utility
{
    public static class StateMachineExtensions
    {
        /// <summary>
        /// Each entry into the state starts a timer, and leaving the state cancels it. The action
        /// runs only if the state is still active when the timeout elapses. With no provider given,
        /// DefaultTimeProvider is used.
        /// </summary>
        public static StateMachine<TState,TTrigger>.StateConfiguration
            OnTimeout<TState, TTrigger>(
                this
                StateMachine<TState,TTrigger>.StateConfiguration config, 
                TimeSpan timeout, 
                Action action,
                ITimeProvider timeProvider = null)
        {            
            if (timeProvider == null)
            {
                timeProvider = new DefaultTimeProvider();
            }

            // TimeSpan.MaxValue means no timeout, so no entry or exit handlers are added at all.
            if (timeout == TimeSpan.MaxValue)
            {
                //Executing ActionWithDelay is actually expensive, so we decided to do this shortcut
                return config;
            }
            CancellationTokenSource timeoutCancellationSource = null;
            return config
                .OnEntry(() =>
                {                    
#pragma warning disable CS4014
                    // Each entry gets its own source, captured by its continuation. Cancelling on
                    // exit silences that entry's timer even after a later entry has replaced the
                    // shared field.
                    var localTimeoutCancellationSource = new CancellationTokenSource();
                    timeoutCancellationSource = localTimeoutCancellationSource;
                    // The continuation runs only if the delay completes normally. The token check
                    // inside it also catches an exit that happens after the delay finished.
                    timeProvider.Delay(timeout,localTimeoutCancellationSource.Token)
                        .ContinueWith(t =>
                        {
                            //Task cancellation doesn't work that nice for this :(
                            //Using temp variable is the way to access localTimeoutCancellationSource from action.Invoke(), while at the same time not breaking the background timeout task
                            if (!localTimeoutCancellationSource.IsCancellationRequested)
                            {
                                //It is possible that cancellationSource was cancelled in the meantime ... and another object was created ...
                                //but the Cancellation State is best operated here ...
                                action.Invoke();
                            }
                                
                        }, TaskContinuationOptions.OnlyOnRanToCompletion);
                })
                .OnExit(()=>
                {
                    // Cancel comes before clearing, so a pending timer of the state being left
                    // never invokes the action.
                    timeoutCancellationSource?.Cancel();
                    timeoutCancellationSource = null;
                });
        }

        /// <summary>
        /// Calls machine.Fire(trigger) only if the trigger was permitted
        /// The BCL TryFire(..) is just too complicated with its state argument.
        /// </summary>
        public static bool TryFire<TState,TTrigger>(this StateMachine<TState,TTrigger> machine, TTrigger trigger)
        {
            // Checking permitted triggers first makes an unpermitted trigger return false instead
            // of reaching Fire.
            var hasTriggerPermitted = machine.GetPermittedTriggers().Contains(trigger);
            if (hasTriggerPermitted)
            {
                machine.Fire(trigger);
            }

            return hasTriggerPermitted;
        }
    }
}
