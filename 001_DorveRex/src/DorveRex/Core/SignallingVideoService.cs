/*
 * Runs the signalling side of a video call as one Stateless state machine. Public methods called
 * by the UI (StartCall, AcceptCall, EndCall, RejectCall), by the signalling back end
 * (IncomingCall, VideoAnswered, EndCall with a conference id, Authenticated, RemoteAuthenticated)
 * and by IVideoEngine events are all turned into Signal triggers, and every trigger is fired
 * inside stateLock.ChangeState. The constructor builds the whole state graph. Entry and exit
 * actions do not run their side effects inline; they queue them with stateLock.Postpone. Those
 * side effects include back-end signals sent through the nested CallDescriptor, ringing,
 * connecting the engine and raising the public events. Each call's data lives in a CallDescriptor:
 * StartCall and IncomingCall stage it in requestedCallDescriptor, the CallingOut and IncomingCall
 * entry actions promote it to currentCallDescriptor, and each Disconnected substate's entry hands
 * it to its handler and then clears the field.
 */
using BRAMETRO.Threading;
using BRAMETRO.Threading.Interfaces;
using DorveRex.Core.Interfaces;
using DorveRex.Core.Utility;
using JaltaLin.API.Contracts;
using JaltaLin.Contracts;
using Stateless;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Threading;
using Cyvimex.Common.Video.Interfaces;

namespace DorveRex.Core
{
    public class SignallingVideoService : IVideoService
    {
        /// <summary>
        /// Every trigger in this class is fired inside its ChangeState and every state query goes
        /// through its AnalyseState; entry and exit actions queue their work on it with Postpone
        /// instead of running it during the transition.
        /// </summary>
        private readonly StateLock stateLock;
        /// <summary>
        /// Starts in Disconnected. The graph is hierarchical through SubstateOf, so
        /// IsInState(Disconnected) is also true in every DisconnectedBy* substate. Stateless runs a
        /// superstate's entry or exit action only when a transition crosses that superstate's
        /// boundary.
        /// </summary>
        private readonly StateMachine<SignallingState, Signal> signallingStateMachine = new StateMachine<SignallingState, Signal>(SignallingState.Disconnected);
        private readonly IVideoEngine videoEngine;
        private readonly ILogger logger;
        private readonly ITimeProvider timeProvider;
        private readonly Action<Exception> backgroundErrorHandler;
        private readonly Func<IMediaPlayer> mediaPlayerFactory;
        private readonly IRinger ringer;
        private readonly Action<Action> executeOnMainThread;

        public virtual bool SupportsIncomingCallNotification => false;

        /// <summary>
        /// Authentication feature supported/enabled
        /// </summary>
        public bool AuthenticationSupported { get; private set; }
        /// <summary>
        /// Operation timeout
        /// </summary>
        public TimeSpan OperationTimeout = TimeSpan.FromSeconds(90);

        /// <summary>
        /// Created inside StartCallingOutRinging and stopped, released and cleared inside
        /// StopCallingOutRinging; both of them touch it only from the action passed to
        /// executeOnMainThread.
        /// </summary>
        private IMediaPlayer ringbackPlayer = null;

        /// <summary>
        /// The call the state machine is currently handling. It is set by the CallingOut and
        /// IncomingCall entry actions and cleared by each Disconnected substate's entry once the
        /// value has been handed to Postpone. Most guards dereference it without a null check, so
        /// they rely on being evaluated only while a call is in progress.
        /// </summary>
        private CallDescriptor currentCallDescriptor = null;
        /// <summary>
        /// Staging slot. StartCall and IncomingCall fill it just before firing their trigger, and
        /// the entry action that takes the call moves it into currentCallDescriptor. If UIStartCall
        /// is refused, the staged descriptor stays here until it is replaced. IncomingCall always
        /// clears it after firing.
        /// </summary>
        private CallDescriptor requestedCallDescriptor = null;

        /// <summary>
        /// Holds 0 or 1 and is changed only with Interlocked.CompareExchange. As a result,
        /// StartRinger and StopRinger are each requested at most once per ringing period, whichever
        /// thread starts or stops the ringing.
        /// </summary>
        private volatile int isIncomingCallRinging = 0;

        /// <summary>
        /// Builds the full state graph. The order of steps matters. AuthenticationSupported is
        /// assigned before any Configure call, because several PermitIf destinations read it once,
        /// at configuration time. stateLock is created only after backgroundErrorHandler has been
        /// settled, because the lock is given that handler.
        /// </summary>
        public SignallingVideoService(IVideoEngine videoEngine, ILogger logger, Func<IMediaPlayer> mediaPlayerFactory,
            IRinger ringer, Action<Action> executeOnMainThread, ITimeProvider timeProvider = null,
            bool authenticationSupported = false, Action<Exception> backgroundErrorHandler = null, IApplicationLockerSuppressor lockerSuppressor = null)
        {
            this.videoEngine = videoEngine;
            this.logger = logger;
            this.mediaPlayerFactory = mediaPlayerFactory;
            this.ringer = ringer;
            this.executeOnMainThread = executeOnMainThread;
            // A null provider falls back to DefaultTimeProvider, which is then passed to every
            // OnTimeout below.
            this.timeProvider = timeProvider ?? new DefaultTimeProvider();
            this.AuthenticationSupported = authenticationSupported;
            // Used when the caller passes no handler. A background failure is written to Trace and
            // to the current call's logger (or to the service logger when no call is current),
            // keeping only the first stack line. The handler then fires UIEndCall. In the
            // Disconnected family that trigger has no permit, so it is only logged by
            // OnUnhandledTrigger.
            this.backgroundErrorHandler = backgroundErrorHandler ?? new Action<Exception>((e) => 
            {
                Trace.WriteLine($"Signalling background error: {e.Message}, stack: {e.StackTrace}");
                (currentCallDescriptor?.CallLogger ?? this.logger).LogError($"Signalling background error: {e.Message}, at {e.StackTrace?.Split('\n').FirstOrDefault()}");
                Fire(Signal.UIEndCall);
            });
            // Created after the handler above, so work queued with Postpone can report its errors
            // through it.
            this.stateLock = new StateLock(this.backgroundErrorHandler);

            // Engine callbacks either fire a trigger through Fire or send a back-end signal
            // through the current descriptor; LoggedIn only updates SignedIn.
            videoEngine.CallConnected += VideoEngine_CallConnected;
            videoEngine.CallEnded += VideoEngine_CallEnded;
            videoEngine.LoggedIn += VideoEngine_LoggedIn;
            videoEngine.ParticipantLeft += VideoEngine_ParticipantLeft;
            videoEngine.LocalMediaConnected += VideoEngine_LocalMediaConnected;
            videoEngine.CallFailure += VideoEngine_CallFailure;

            // By default Stateless throws when a trigger has no permitted transition, or when all
            // of its guards fail. Here such triggers are logged as warnings and dropped. This is
            // what lets late results be ignored, for example a StartCallSignalled that arrives
            // after the call was already ended.
            signallingStateMachine.OnUnhandledTrigger((cs, ds) => {
                Trace.WriteLine($"Signalling ignored: {ds} at {cs}");
                (currentCallDescriptor?.CallLogger ?? this.logger).LogWarning($"Signalling ignored: {ds} at {cs}");
            });

            // Logs every transition to the call's own logger when a call is current, and to the
            // service logger otherwise.
            signallingStateMachine.OnTransitioned((t) => {
                Trace.WriteLine($"Signalling received: {t.Trigger} and went to: {t.Destination}");
                (currentCallDescriptor?.CallLogger ?? this.logger).LogInfo($"Signalling received: {t.Trigger} and went to: {t.Destination}");
            });
            // Root of the idle states. Leaving it, for CallingOutWaitingForAnswer or IncomingCall,
            // suppresses the application locker. Arriving in any DisconnectedBy* substate from
            // outside resumes the locker. The substates inherit these two permits, so a new call
            // can start from any of them.
            signallingStateMachine.Configure(SignallingState.Disconnected)
                .OnEntry(() => lockerSuppressor?.ResumeLocker())
                .OnExit(() => lockerSuppressor?.SuppressLocker())
                .Permit(Signal.UIStartCall, SignallingState.CallingOutWaitingForAnswer)
                .Permit(Signal.NotifiedIncomingCall, SignallingState.IncomingCall);

            // Postpone receives currentCallDescriptor before the next statement clears the field,
            // so the queued handler works on the captured descriptor. The lambda discards the Task
            // returned by the async handler, so Postpone has no handle on when that handler
            // finishes.
            signallingStateMachine.Configure(SignallingState.DisconnectedByRejection)
                .SubstateOf(SignallingState.Disconnected)
                .OnEntry(() => { stateLock.Postpone(d => { OnDisconnectedByRejection(d); }, currentCallDescriptor); currentCallDescriptor = null; });
            // Same capture-then-clear pattern as above. The async handler's Task is discarded here
            // too, so the reject-no-permission send is not awaited by Postpone.
            signallingStateMachine.Configure(SignallingState.DisconnectedByLocalRejectionNoPermission)
                .SubstateOf(SignallingState.Disconnected)
                .OnEntry(() => { stateLock.Postpone(d => { OnDisconnectedByLocalRejectionNoPermission(d); }, currentCallDescriptor); currentCallDescriptor = null; });
            // From here on, handlers are passed as method groups. Each one receives the descriptor
            // captured before the field is cleared, which is why the handlers never read
            // currentCallDescriptor.
            signallingStateMachine.Configure(SignallingState.DisconnectedByRemoteRejection)
                .SubstateOf(SignallingState.Disconnected)
                .OnEntry(() => { stateLock.Postpone(OnDisconnectedByRemoteRejection, currentCallDescriptor); currentCallDescriptor = null; });
            // Reached straight from the signalling or authenticating states on
            // NotifiedCallCancelled, or through DisconnectingByRemoteCancel once the engine has
            // ended the connection.
            signallingStateMachine.Configure(SignallingState.DisconnectedByRemoteCancel)
                .SubstateOf(SignallingState.Disconnected)
                .OnEntry(() => { stateLock.Postpone(OnDisconnectedByRemoteCancel, currentCallDescriptor); currentCallDescriptor = null; });
            // Reached when EndCall(conferenceId, reason) maps the reason to
            // NotifiedAuthenticatingFailed while the remote is expected to authenticate, or while
            // the incoming call is ringing.
            signallingStateMachine.Configure(SignallingState.DisconnectedByRemoteAuthenticationFailure)
                .SubstateOf(SignallingState.Disconnected)
                .OnEntry(() => { stateLock.Postpone(OnDisconnectedByRemoteAuthenticationFailure, currentCallDescriptor); currentCallDescriptor = null; });
            signallingStateMachine.Configure(SignallingState.DisconnectedByRemoteAuthenticationTimeout)
                .SubstateOf(SignallingState.Disconnected)
                .OnEntry(() => { stateLock.Postpone(OnDisconnectedByRemoteAuthenticationTimeout, currentCallDescriptor); currentCallDescriptor = null; });
            // Reached from IncomingCall when its OperationTimeout expires. It is also reached from
            // DisconnectingByAnsweringCallTimeout once the engine reports that the call ended or
            // failed.
            signallingStateMachine.Configure(SignallingState.DisconnectedByIncomingCallTimeout)
                .SubstateOf(SignallingState.Disconnected)
                .OnEntry(() => { stateLock.Postpone(OnDisconnectedByIncomingCallTimeout, currentCallDescriptor); currentCallDescriptor = null; });
            // Reached from the outgoing waiting states on Timeout, either directly or through
            // DisconnectingByCallingOutTimeout. Its handler also sends the no-answer signal before
            // CallEnded is raised.
            signallingStateMachine.Configure(SignallingState.DisconnectedByCallingOutTimeout)
                .SubstateOf(SignallingState.Disconnected)
                .OnEntry(() => { stateLock.Postpone(OnDisconnectedByCallingOutTimeout, currentCallDescriptor); currentCallDescriptor = null; });
            // One example path: Connected, then UIEndCall to DisconnectingByLocalRequest, then
            // VideoEngineCallEnded to here. Signalling states and the authenticating states come
            // here directly on UIEndCall.
            signallingStateMachine.Configure(SignallingState.DisconnectedByLocalRequest)
                .SubstateOf(SignallingState.Disconnected)
                .OnEntry(() => { stateLock.Postpone(OnDisconnectedByLocalRequest, currentCallDescriptor); currentCallDescriptor = null; });
            // Reached when the remote ends the call during Signalling or LocallyAuthenticating, or
            // when the engine ends the call while it is Connecting or Connected.
            signallingStateMachine.Configure(SignallingState.DisconnectedByRemoteRequest)
                .SubstateOf(SignallingState.Disconnected)
                .OnEntry(() => { stateLock.Postpone(OnDisconnectedByRemoteRequest, currentCallDescriptor); currentCallDescriptor = null; });
            signallingStateMachine.Configure(SignallingState.DisconnectedByAnswerElsewhere)
                .SubstateOf(SignallingState.Disconnected)
                .OnEntry(() => { stateLock.Postpone(OnDisconnectedByAnswerElsewhere, currentCallDescriptor); currentCallDescriptor = null; });
            // Reached when the start-call or answer request fails, or when the engine reports
            // VideoEngineCallFailed while Connecting or Connected. The handler reports any
            // EndCallReason already stored on the descriptor.
            signallingStateMachine.Configure(SignallingState.DisconnectedByError)
                .SubstateOf(SignallingState.Disconnected)
                .OnEntry(() => { stateLock.Postpone(OnDisconnectedByError, currentCallDescriptor); currentCallDescriptor = null; });
            // Reached when Authenticated reports a failure. It is also reached from
            // StartCallSignalled or AcceptCallSignalled when authentication is required but
            // AuthenticationSupported was false at construction.
            signallingStateMachine.Configure(SignallingState.DisconnectedByLocalAuthenticationFailed)
                .SubstateOf(SignallingState.Disconnected)
                .OnEntry(() => { stateLock.Postpone(OnDisconnectedByAuthenticationFailed, currentCallDescriptor); currentCallDescriptor = null; });
            signallingStateMachine.Configure(SignallingState.DisconnectedByLocalAuthenticationFailedTimeout)
                .SubstateOf(SignallingState.Disconnected)
                .OnEntry(() => { stateLock.Postpone(OnDisconnectedByAuthenticationFailedTimeout, currentCallDescriptor); currentCallDescriptor = null; });
            // Reached only from CallingOut's StartCallSignalled guard, after the start-call
            // response cleared IsLocalVideoProviderAcceptable.
            signallingStateMachine.Configure(SignallingState.DisconnectedByProviderNotSupportedByServer)
                .SubstateOf(SignallingState.Disconnected)
                .OnEntry(() => { stateLock.Postpone(OnDisconnectedByProviderNotSupportedByServer, currentCallDescriptor); currentCallDescriptor = null; });
            signallingStateMachine.Configure(SignallingState.DisconnectedByProviderUnknownToRemote)
                .SubstateOf(SignallingState.Disconnected)
                .OnEntry(() => { stateLock.Postpone(OnDisconnectedByProviderUnknownToRemote, currentCallDescriptor); currentCallDescriptor = null; });
            signallingStateMachine.Configure(SignallingState.DisconnectedByProviderDeprecatedByRemote)
                .SubstateOf(SignallingState.Disconnected)
                .OnEntry(() => { stateLock.Postpone(OnDisconnectedByProviderDeprecatedByRemote, currentCallDescriptor); currentCallDescriptor = null; });
            // Every configured path into this state first passes a guard requiring that
            // IsRemoteVideoProviderAcceptable is false.
            signallingStateMachine.Configure(SignallingState.DisconnectedByProviderNotSupportedLocally)
                .SubstateOf(SignallingState.Disconnected)
                .OnEntry(() => { stateLock.Postpone(OnDisconnectedByProviderNotSupportedLocally, currentCallDescriptor); currentCallDescriptor = null; });
            // Reached when the start-call response, or the accepted incoming call, has
            // RequiredAuthImageIsMissing set while the remote provider is acceptable.
            signallingStateMachine.Configure(SignallingState.DisconnectedByRequiredAuthImageIsMissingRemote)
                .SubstateOf(SignallingState.Disconnected)
                .OnEntry(() => { stateLock.Postpone(OnDisconnectedByRequiredAuthImageIsMissingRemote, currentCallDescriptor); currentCallDescriptor = null; });
            signallingStateMachine.Configure(SignallingState.DisconnectedByRequiredAuthImageIsMissingLocally)
                .SubstateOf(SignallingState.Disconnected)
                .OnEntry(() => { stateLock.Postpone(OnDisconnectedByRequiredAuthImageIsMissingLocally, currentCallDescriptor); currentCallDescriptor = null; });

            // Superstate of both connection phases. For outgoing calls these are
            // ConnectingCallingOut and CallingOutFullyAuthenticated; for incoming calls it is
            // AnsweringCallFullyAuthenticated. Entering it queues OnStartedConnecting, which
            // connects the engine with the token and server data written by SignalWith. Remote
            // endings go through Disconnecting* states, so the engine is disconnected before the
            // final state.
            signallingStateMachine.Configure(SignallingState.Connecting)
                .OnEntry(() => stateLock.Postpone(OnStartedConnecting, currentCallDescriptor))
                .Permit(Signal.VideoEngineCallConnected, SignallingState.Connected)
                .Permit(Signal.VideoEngineCallFailed, SignallingState.DisconnectedByError)
                .Permit(Signal.VideoEngineCallEnded, SignallingState.DisconnectedByRemoteRequest)
                .Permit(Signal.NotifiedCallCancelled, SignallingState.DisconnectingByRemoteCancel)
                .Permit(Signal.NotifiedEndCall, SignallingState.DisconnectingByRemoteRequest);

            // Superstate of CallingOut and AnsweringCall, the states in which a back-end request
            // may still be in flight. Only a direct exit to DisconnectedByRemoteRequest or
            // DisconnectedByLocalRequest cancels that request. If ConferenceId is still null (for
            // example, CreateConferenceId returned null), UIEndCall goes instead to
            // DisconnectedByLocalRequestDelayedBySignalling. That destination is not in the cancel
            // list, so the request finishes and can supply the id.
            signallingStateMachine.Configure(SignallingState.Signalling)
                .OnExit(t => { if (t.Destination == SignallingState.DisconnectedByRemoteRequest || t.Destination == SignallingState.DisconnectedByLocalRequest) { currentCallDescriptor.CancelSignalling(); } })
                .Permit(Signal.NotifiedEndCall, SignallingState.DisconnectedByRemoteRequest)
                .Permit(Signal.NotifiedCallCancelled, SignallingState.DisconnectedByRemoteCancel)
                .PermitIf(Signal.UIEndCall, SignallingState.DisconnectedByLocalRequest, () => currentCallDescriptor.ConferenceId != null)
                .PermitIf(Signal.UIEndCall, SignallingState.DisconnectedByLocalRequestDelayedBySignalling, () => currentCallDescriptor.ConferenceId == null);

            // Superstate of CallingOutSignalled and AnsweringCallSignalled. Entry sets
            // IsAuthenticating and raises AuthenticationRequired once; moving between its
            // substates does not raise it again. A UIEndCall here goes straight to
            // DisconnectedByLocalRequest, so InvokeCallEnded reports WasAuthenticating as true.
            signallingStateMachine.Configure(SignallingState.LocallyAuthenticating)
                .OnEntry(() => stateLock.Postpone(OnStartedAuthenticating, currentCallDescriptor))
                .Permit(Signal.CallAuthenticatingFailed, SignallingState.DisconnectedByLocalAuthenticationFailed)
                .Permit(Signal.CallAuthenticatingFailedTimeout, SignallingState.DisconnectedByLocalAuthenticationFailedTimeout)
                .Permit(Signal.NotifiedEndCall, SignallingState.DisconnectedByRemoteRequest)
                .Permit(Signal.NotifiedCallCancelled, SignallingState.DisconnectedByRemoteCancel)
                .Permit(Signal.UIEndCall, SignallingState.DisconnectedByLocalRequest);

            // Entered from Disconnected through its substate CallingOutWaitingForAnswer. Stateless
            // runs Signalling's entry first, then this one, then the substate's. Moving between
            // CallingOutWaitingForAnswer and CallingOutRemoteAnswered stays inside CallingOut, so
            // the start request is neither repeated nor cancelled.
            signallingStateMachine.Configure(SignallingState.CallingOut)
                .SubstateOf(SignallingState.Signalling)
                .OnEntry(() => { 
                    // Must happen before the Postpone below: the start request and every guard in
                    // this subtree read currentCallDescriptor.
                    currentCallDescriptor = requestedCallDescriptor; 
                    requestedCallDescriptor = null;
                    stateLock.Postpone(OnStartedCallingOut, currentCallDescriptor); })
                .OnExit(t => {
                    // Ringback is stopped on exit unless the destination is one of the three
                    // states that carry on while authentication is pending. For example, leaving
                    // for CallingOutFullyAuthenticated or for any Disconnected state runs
                    // OnFinishedCallingOut with false.
                    if (t.Destination != SignallingState.CallingOutSignalledWaitingForAnswer
                        && t.Destination != SignallingState.CallingOutSignalledRemoteAnswered
                        && t.Destination != SignallingState.CallingOutWaitingForRemoteAuthentication)
                    {
                        stateLock.Postpone(OnFinishedCallingOut, currentCallDescriptor, false);
                    }
                    // A local hang-up during this phase also sends the user-cancel signal for the
                    // call.
                    if (t.Destination == SignallingState.DisconnectedByLocalRequest)
                    {
                        stateLock.Postpone(OnEarlyCancellingCallingOut, currentCallDescriptor);
                    }
                })
                .PermitIf(Signal.StartCallSignalled, SignallingState.CallingOutWaitingForRemoteAuthentication, () => !currentCallDescriptor.AuthenticationRequired && currentCallDescriptor.RemoteAuthenticationRequired && !currentCallDescriptor.IsRemoteAuthenticating && currentCallDescriptor.IsLocalVideoProviderAcceptable && !currentCallDescriptor.RequiredAuthImageIsMissing)
                .PermitIf(Signal.StartCallSignalled, SignallingState.CallingOutRemoteAuthenticating, () => !currentCallDescriptor.AuthenticationRequired && currentCallDescriptor.RemoteAuthenticationRequired && currentCallDescriptor.IsRemoteAuthenticating && currentCallDescriptor.IsLocalVideoProviderAcceptable && !currentCallDescriptor.RequiredAuthImageIsMissing)
                .PermitIf(Signal.StartCallSignalled, SignallingState.CallingOutFullyAuthenticated, () => !currentCallDescriptor.AuthenticationRequired && !currentCallDescriptor.RemoteAuthenticationRequired && currentCallDescriptor.IsLocalVideoProviderAcceptable && !currentCallDescriptor.RequiredAuthImageIsMissing)
                .PermitIf(Signal.StartCallSignalled, SignallingState.DisconnectedByProviderNotSupportedByServer, () => !currentCallDescriptor.IsLocalVideoProviderAcceptable && !currentCallDescriptor.RequiredAuthImageIsMissing)
                .PermitIf(Signal.StartCallSignalled, SignallingState.DisconnectedByRequiredAuthImageIsMissingRemote, () => currentCallDescriptor.IsRemoteVideoProviderAcceptable && currentCallDescriptor.RequiredAuthImageIsMissing)
                .Permit(Signal.StartCallSignallingFailed, SignallingState.DisconnectedByError)
                .Permit(Signal.NotifiedVideoProviderUnknown, SignallingState.DisconnectedByProviderUnknownToRemote)
                .Permit(Signal.NotifiedVideoProviderDeprecated, SignallingState.DisconnectedByProviderDeprecatedByRemote)
                .Permit(Signal.NotifiedRequiredAuthImageIsMissing, SignallingState.DisconnectedByRequiredAuthImageIsMissingLocally);

            // StartCallSignalled normally arrives here. This state's own guard handles
            // AuthenticationRequired; when that guard fails, Stateless falls back to CallingOut's
            // guards. Example: AuthenticationRequired false, RemoteAuthenticationRequired true,
            // IsRemoteAuthenticating false, both providers acceptable, image present →
            // CallingOutWaitingForRemoteAuthentication. With RemoteAuthenticationRequired false
            // instead, the call goes to CallingOutFullyAuthenticated and connecting begins.
            signallingStateMachine.Configure(SignallingState.CallingOutWaitingForAnswer)
                .SubstateOf(SignallingState.CallingOut)
                .PermitIf(Signal.NotifiedVideoAnswered, SignallingState.CallingOutRemoteAnswered, () => currentCallDescriptor.IsRemoteVideoProviderAcceptable && !currentCallDescriptor.RequiredAuthImageIsMissing)
                .PermitIf(Signal.NotifiedVideoAnswered, SignallingState.DisconnectedByProviderNotSupportedLocally, () => !currentCallDescriptor.IsRemoteVideoProviderAcceptable && !currentCallDescriptor.RequiredAuthImageIsMissing)
                .PermitIf(Signal.StartCallSignalled, AuthenticationSupported ? SignallingState.CallingOutSignalledWaitingForAnswer : SignallingState.DisconnectedByLocalAuthenticationFailed, () => currentCallDescriptor.AuthenticationRequired && currentCallDescriptor.IsLocalVideoProviderAcceptable && !currentCallDescriptor.RequiredAuthImageIsMissing);

            // The remote answered before the start-call response arrived. When local
            // authentication is required, the response moves the call to the Signalled
            // counterpart; otherwise CallingOut's guards decide.
            signallingStateMachine.Configure(SignallingState.CallingOutRemoteAnswered)
                .SubstateOf(SignallingState.CallingOut)
                .PermitIf(Signal.StartCallSignalled, AuthenticationSupported ? SignallingState.CallingOutSignalledRemoteAnswered : SignallingState.DisconnectedByLocalAuthenticationFailed, () => currentCallDescriptor.AuthenticationRequired && currentCallDescriptor.IsLocalVideoProviderAcceptable && !currentCallDescriptor.RequiredAuthImageIsMissing);

            // An outgoing call waiting for local authentication. It sits under
            // LocallyAuthenticating, not Signalling, so the start request has already completed.
            // CallAuthenticated leads to CallingOutWaitingForRemoteAuthentication while the remote
            // is still authenticating, and to CallingOutFullyAuthenticated otherwise. A remote end
            // call here is reported as a rejection.
            signallingStateMachine.Configure(SignallingState.CallingOutSignalled)
                .SubstateOf(SignallingState.LocallyAuthenticating)
                .OnExit(t => 
                {
                    // The DisconnectedByLocalRequest exit comes from LocallyAuthenticating's
                    // UIEndCall permit; the remote is then sent a user cancel.
                    if (t.Destination == SignallingState.DisconnectedByLocalRequest)
                    {
                        stateLock.Postpone(OnEarlyCancellingCallingOut, currentCallDescriptor);
                    }
                })
                .PermitIf(Signal.CallAuthenticated, SignallingState.CallingOutWaitingForRemoteAuthentication, () => currentCallDescriptor.IsRemoteAuthenticating && !currentCallDescriptor.RequiredAuthImageIsMissing)
                .PermitIf(Signal.CallAuthenticated, SignallingState.CallingOutFullyAuthenticated, () => !currentCallDescriptor.IsRemoteAuthenticating && !currentCallDescriptor.RequiredAuthImageIsMissing)
                .Permit(Signal.NotifiedEndCall, SignallingState.DisconnectedByRemoteRejection)
                .Permit(Signal.NotifiedVideoProviderUnknown, SignallingState.DisconnectedByProviderUnknownToRemote)
                .Permit(Signal.NotifiedVideoProviderDeprecated, SignallingState.DisconnectedByProviderDeprecatedByRemote)
                .Permit(Signal.NotifiedRequiredAuthImageIsMissing, SignallingState.DisconnectedByRequiredAuthImageIsMissingLocally);

            // The only CallingOutSignalled substate with a timeout. OperationTimeout is a TimeSpan
            // and is passed by value when this line runs, so assigning the public field after
            // construction changes none of the configured timeouts. On expiry, the callback fires
            // Timeout through the lock and the call ends as unanswered.
            signallingStateMachine.Configure(SignallingState.CallingOutSignalledWaitingForAnswer)
                .SubstateOf(SignallingState.CallingOutSignalled)
                .PermitIf(Signal.NotifiedVideoAnswered, SignallingState.CallingOutSignalledRemoteAnswered, () => currentCallDescriptor.IsRemoteVideoProviderAcceptable && !currentCallDescriptor.RequiredAuthImageIsMissing)
                .PermitIf(Signal.NotifiedVideoAnswered, SignallingState.DisconnectedByProviderNotSupportedLocally, () => !currentCallDescriptor.IsRemoteVideoProviderAcceptable && !currentCallDescriptor.RequiredAuthImageIsMissing)
                .PermitIf(Signal.Timeout, SignallingState.DisconnectedByCallingOutTimeout)
                .OnTimeout(OperationTimeout, () => Fire(Signal.Timeout), this.timeProvider);

            // The answer has already been received. Only the inherited permits apply here, chiefly
            // waiting for CallAuthenticated.
            signallingStateMachine.Configure(SignallingState.CallingOutSignalledRemoteAnswered)
                .SubstateOf(SignallingState.CallingOutSignalled);

            // The outgoing connection phase, entered through its substate
            // CallingOutFullyAuthenticated. Leaving it always queues OnFinishedCallingOut, passing
            // true only when the destination is Connected. LocalMediaConnected is an internal
            // transition, so it starts the ringback without running exit or entry. Remote and
            // local endings pass through Disconnecting* states so the engine is disconnected
            // first.
            signallingStateMachine.Configure(SignallingState.ConnectingCallingOut)
                .SubstateOf(SignallingState.Connecting)
                .OnExit(t => stateLock.Postpone(OnFinishedCallingOut, currentCallDescriptor, t.Destination == SignallingState.Connected))
                .InternalTransition(Signal.VideoEngineLocalMediaConnected, () => stateLock.Postpone(OnCallingOutRinging))
                .Permit(Signal.UIEndCall, SignallingState.EarlyCancellingCallingOut)
                .Permit(Signal.NotifiedEndCall, SignallingState.DisconnectingByRemoteRejection)
                .PermitIf(Signal.NotifiedVideoAnswered, SignallingState.DisconnectingByProviderNotSupportedLocally, () => !currentCallDescriptor.IsRemoteVideoProviderAcceptable)
                .Permit(Signal.NotifiedVideoProviderUnknown, SignallingState.DisconnectingByProviderUnknownToRemote)
                .Permit(Signal.NotifiedRequiredAuthImageIsMissing, SignallingState.DisconnectingByRequiredAuthImageIsMissingLocally)
                .Permit(Signal.NotifiedVideoProviderDeprecated, SignallingState.DisconnectingByProviderDeprecatedByRemote)
                .Permit(Signal.Timeout, SignallingState.DisconnectingByCallingOutTimeout)
                .OnTimeout(OperationTimeout, () => Fire(Signal.Timeout), this.timeProvider);

            // Superstate for outgoing calls in which local authentication is settled but the
            // remote still has to authenticate. It lies outside both Signalling and Connecting, so
            // nothing is connected yet and no request is cancelled on exit.
            signallingStateMachine.Configure(SignallingState.CallingOutLocallyAuthenticated)
                .OnExit(t =>
                {
                    // As in CallingOutSignalled, a local hang-up from here sends the user-cancel
                    // signal.
                    if (t.Destination == SignallingState.DisconnectedByLocalRequest)
                    {
                        stateLock.Postpone(OnEarlyCancellingCallingOut, currentCallDescriptor);
                    }
                })
                .Permit(Signal.UIEndCall, SignallingState.DisconnectedByLocalRequest)
                .Permit(Signal.NotifiedEndCall, SignallingState.DisconnectedByRemoteRejection)
                .Permit(Signal.NotifiedCallCancelled, SignallingState.DisconnectedByRemoteCancel)
                .PermitIf(Signal.NotifiedVideoAnswered, SignallingState.DisconnectedByProviderNotSupportedLocally, () => !currentCallDescriptor.IsRemoteVideoProviderAcceptable)
                .Permit(Signal.NotifiedVideoProviderUnknown, SignallingState.DisconnectedByProviderUnknownToRemote)
                .Permit(Signal.NotifiedVideoProviderDeprecated, SignallingState.DisconnectedByProviderDeprecatedByRemote)
                .Permit(Signal.NotifiedRequiredAuthImageIsMissing, SignallingState.DisconnectedByRequiredAuthImageIsMissingLocally);

            // NotifiedVideoAnswered moves on only when the remote is authenticating and its
            // provider is acceptable. An unacceptable provider fails this guard and falls through
            // to the superstate's guard, which ends the call.
            signallingStateMachine.Configure(SignallingState.CallingOutWaitingForRemoteAuthentication)
                .SubstateOf(SignallingState.CallingOutLocallyAuthenticated)
                .PermitIf(Signal.NotifiedVideoAnswered, SignallingState.CallingOutRemoteAuthenticating, () => currentCallDescriptor.IsRemoteAuthenticating && currentCallDescriptor.IsRemoteVideoProviderAcceptable)
                .Permit(Signal.Timeout, SignallingState.DisconnectedByCallingOutTimeout)
                .OnTimeout(OperationTimeout, () => Fire(Signal.Timeout), this.timeProvider);

            // Entry raises RemoteParticipantStartedAuthenticating. RemoteAuthenticated() marks the
            // descriptor as Authenticated and fires NotifiedRemoteAuthenticated, which starts
            // connecting. Failure or timeout reasons passed to EndCall(conferenceId, reason) end
            // the call.
            signallingStateMachine.Configure(SignallingState.CallingOutRemoteAuthenticating)
                .SubstateOf(SignallingState.CallingOutLocallyAuthenticated)
                .OnEntry(() => { stateLock.Postpone(OnRemoteStartedAuthenticating); })
                .Permit(Signal.NotifiedAuthenticatingFailed, SignallingState.DisconnectedByRemoteAuthenticationFailure)
                .Permit(Signal.NotifiedAuthenticatingFailedTimeout, SignallingState.DisconnectedByRemoteAuthenticationTimeout)
                .Permit(Signal.NotifiedRemoteAuthenticated, SignallingState.CallingOutFullyAuthenticated);

            // Entering this state also enters ConnectingCallingOut and Connecting, so the engine
            // connection starts here. It has its own Timeout permit and timer in addition to those
            // it inherits from ConnectingCallingOut.
            signallingStateMachine.Configure(SignallingState.CallingOutFullyAuthenticated)
                .SubstateOf(SignallingState.ConnectingCallingOut)
                .Permit(Signal.Timeout, SignallingState.DisconnectingByCallingOutTimeout)
                .OnTimeout(OperationTimeout, () => Fire(Signal.Timeout), this.timeProvider);

            // Entry promotes the staged descriptor and starts ringing; exit stops it.
            // PermitReentry lets a repeated NotifiedIncomingCall run exit and then entry, swapping
            // in the new descriptor and ringing again unless that descriptor is NotifiedOnly.
            // UIAcceptCall goes to AnsweringCall when the provider is acceptable and the image is
            // present. An unacceptable provider leads to
            // DisconnectedByProviderNotSupportedLocally, and a missing image leads to
            // DisconnectedByRequiredAuthImageIsMissingRemote. NotifiedVideoAnswered is reported as
            // CallAnsweredElsewhere.
            signallingStateMachine.Configure(SignallingState.IncomingCall)
                .OnEntry(() => { currentCallDescriptor = requestedCallDescriptor; requestedCallDescriptor = null; stateLock.Postpone(OnStartedSignallingIncomingCall); })
                .OnExit(() => stateLock.Postpone(OnFinishedSignallingIncomingCall))
                .PermitReentry(Signal.NotifiedIncomingCall)
                .PermitIf(Signal.UIAcceptCall, SignallingState.AnsweringCall, () => currentCallDescriptor.IsRemoteVideoProviderAcceptable && !currentCallDescriptor.RequiredAuthImageIsMissing)
                .PermitIf(Signal.UIAcceptCall, SignallingState.DisconnectedByProviderNotSupportedLocally, () => !currentCallDescriptor.IsRemoteVideoProviderAcceptable && !currentCallDescriptor.RequiredAuthImageIsMissing)
                .PermitIf(Signal.UIAcceptCall, SignallingState.DisconnectedByRequiredAuthImageIsMissingRemote, () => currentCallDescriptor.IsRemoteVideoProviderAcceptable && currentCallDescriptor.RequiredAuthImageIsMissing)
                .Permit(Signal.UIEndCall, SignallingState.DisconnectedByRejection)
                .Permit(Signal.NotifiedVideoAnswered, SignallingState.DisconnectedByAnswerElsewhere)
                .Permit(Signal.NotifiedEndCall, SignallingState.DisconnectedByRemoteRejection)
                .Permit(Signal.NotifiedCallCancelled, SignallingState.DisconnectedByRemoteCancel)
                .Permit(Signal.NotifiedAuthenticatingFailed, SignallingState.DisconnectedByRemoteAuthenticationFailure)
                .Permit(Signal.NotifiedAuthenticatingFailedTimeout, SignallingState.DisconnectedByRemoteAuthenticationTimeout)
                .Permit(Signal.RejectNoPermission, SignallingState.DisconnectedByLocalRejectionNoPermission)
                .Permit(Signal.Timeout, SignallingState.DisconnectedByIncomingCallTimeout)
                .OnTimeout(OperationTimeout, () => Fire(Signal.Timeout), this.timeProvider);

            // Entry raises CallAnswered and sends the answered signal; the request's outcome fires
            // AcceptCallSignalled or AcceptCallSignallingFailed. If local authentication is
            // required, AcceptCallSignalled leads to AnsweringCallSignalled, or to
            // DisconnectedByLocalAuthenticationFailed when AuthenticationSupported was false at
            // construction. Otherwise it leads to the remote-authentication wait when the remote
            // is authenticating, and to AnsweringCallFullyAuthenticated when it is not. A local
            // hang-up here sends a reject.
            signallingStateMachine.Configure(SignallingState.AnsweringCall)
                .SubstateOf(SignallingState.Signalling)
                .OnEntry(() => stateLock.Postpone(OnStartedAnsweringCall, currentCallDescriptor))
                .OnExit(t => {
                    if (t.Destination == SignallingState.DisconnectedByLocalRequest)
                    {
                        stateLock.Postpone(OnEarlyCancellingAnsweringCall, currentCallDescriptor);
                    }
                })
                .PermitIf(Signal.AcceptCallSignalled, AuthenticationSupported ? SignallingState.AnsweringCallSignalled : SignallingState.DisconnectedByLocalAuthenticationFailed, () => currentCallDescriptor.AuthenticationRequired)
                .PermitIf(Signal.AcceptCallSignalled, SignallingState.AnsweringCallWaitingForRemoteAuthentication, () => !currentCallDescriptor.AuthenticationRequired && currentCallDescriptor.IsRemoteAuthenticating)
                .PermitIf(Signal.AcceptCallSignalled, SignallingState.AnsweringCallFullyAuthenticated, () => !currentCallDescriptor.AuthenticationRequired && !currentCallDescriptor.IsRemoteAuthenticating)
                .Permit(Signal.AcceptCallSignallingFailed, SignallingState.DisconnectedByError);

            // An incoming call waiting for local authentication, under LocallyAuthenticating.
            // CallAuthenticated moves on according to whether the remote is still authenticating.
            // A local end sends a reject, as in AnsweringCall.
            signallingStateMachine.Configure(SignallingState.AnsweringCallSignalled)
                .SubstateOf(SignallingState.LocallyAuthenticating)
                .OnExit(t =>
                {
                    if (t.Destination == SignallingState.DisconnectedByLocalRequest)
                    {
                        stateLock.Postpone(OnEarlyCancellingAnsweringCall, currentCallDescriptor);
                    }
                })
                .PermitIf(Signal.CallAuthenticated, SignallingState.AnsweringCallWaitingForRemoteAuthentication, () => currentCallDescriptor.IsRemoteAuthenticating)
                .PermitIf(Signal.CallAuthenticated, SignallingState.AnsweringCallFullyAuthenticated, () => !currentCallDescriptor.IsRemoteAuthenticating);

            // A top-level state, with no superstate. Entry raises
            // RemoteParticipantStartedAuthenticating only if the descriptor still says the remote
            // is authenticating at that moment. NotifiedRemoteAuthenticated moves the call on to
            // connecting, and a local end sends a reject.
            signallingStateMachine.Configure(SignallingState.AnsweringCallWaitingForRemoteAuthentication)
                .OnEntry(() => { if (currentCallDescriptor.IsRemoteAuthenticating) stateLock.Postpone(OnRemoteStartedAuthenticating); })
                .OnExit(t =>
                {
                    if (t.Destination == SignallingState.DisconnectedByLocalRequest)
                    {
                        stateLock.Postpone(OnEarlyCancellingAnsweringCall, currentCallDescriptor);
                    }
                })
                .Permit(Signal.UIEndCall, SignallingState.DisconnectedByLocalRequest)
                .Permit(Signal.NotifiedCallCancelled, SignallingState.DisconnectedByRemoteCancel)
                .Permit(Signal.NotifiedAuthenticatingFailed, SignallingState.DisconnectedByRemoteAuthenticationFailure)
                .Permit(Signal.NotifiedAuthenticatingFailedTimeout, SignallingState.DisconnectedByRemoteAuthenticationTimeout)
                .Permit(Signal.NotifiedRequiredAuthImageIsMissing, SignallingState.DisconnectedByRequiredAuthImageIsMissingLocally)
                .Permit(Signal.NotifiedRemoteAuthenticated, SignallingState.AnsweringCallFullyAuthenticated);

            // The incoming connection phase under Connecting. A local end first asks the engine to
            // disconnect (EarlyCancellingAnsweringCall) and then ends the call as a local request.
            // OperationTimeout ends it as DisconnectedByIncomingCallTimeout.
            signallingStateMachine.Configure(SignallingState.AnsweringCallFullyAuthenticated)
                .SubstateOf(SignallingState.Connecting)
                .Permit(Signal.UIEndCall, SignallingState.EarlyCancellingAnsweringCall)
                .Permit(Signal.Timeout, SignallingState.DisconnectingByAnsweringCallTimeout)
                .OnTimeout(OperationTimeout, () => Fire(Signal.Timeout), this.timeProvider);

            // Entry raises CallConnected, sends the connected signal, and raises
            // AuthenticateRemoteRequired only for the EmployeeVerification level. Exit sends the
            // hang-up signal only when the trigger was UIEndCall, not when the engine ended or
            // failed the call. A local end waits in DisconnectingByLocalRequest for the engine.
            signallingStateMachine.Configure(SignallingState.Connected)
                .OnEntry(() => stateLock.Postpone(OnConnected, currentCallDescriptor))
                .OnExit(t => { if (t.Trigger == Signal.UIEndCall) { stateLock.Postpone(OnUserEndedConnectedCall); } })
                .Permit(Signal.VideoEngineCallEnded, SignallingState.DisconnectedByRemoteRequest)
                .Permit(Signal.VideoEngineCallFailed, SignallingState.DisconnectedByError)
                .Permit(Signal.UIEndCall, SignallingState.DisconnectingByLocalRequest);

            // Superstate of every Disconnecting* and EarlyCancelling* state. Entering any of them
            // from outside runs videoEngine.Disconnect. The engine's later CallEnded or CallFailed
            // report then chooses the final Disconnected state through the substate's permits.
            signallingStateMachine.Configure(SignallingState.Disconnecting)
                .OnEntry(() => { stateLock.Postpone(OnDisconnecting); })
                .Permit(Signal.VideoEngineCallEnded, SignallingState.DisconnectedByLocalRequest)
                .Permit(Signal.VideoEngineCallFailed, SignallingState.DisconnectedByRemoteRequest);

            // Whatever the engine reports, the outcome stays the calling-out timeout, so the
            // no-answer signal is still sent.
            signallingStateMachine.Configure(SignallingState.DisconnectingByCallingOutTimeout)
                .SubstateOf(SignallingState.Disconnecting)
                .Permit(Signal.VideoEngineCallEnded, SignallingState.DisconnectedByCallingOutTimeout)
                .Permit(Signal.VideoEngineCallFailed, SignallingState.DisconnectedByCallingOutTimeout);

            // Stateless runs Disconnecting's entry first, so the engine disconnect is requested
            // before the user-cancel signal is sent. Either engine outcome ends the call as a
            // local request.
            signallingStateMachine.Configure(SignallingState.EarlyCancellingCallingOut)
                .SubstateOf(SignallingState.Disconnecting)
                .OnEntry(() => stateLock.Postpone(OnEarlyCancellingCallingOut, currentCallDescriptor))
                .Permit(Signal.VideoEngineCallEnded, SignallingState.DisconnectedByLocalRequest)
                .Permit(Signal.VideoEngineCallFailed, SignallingState.DisconnectedByLocalRequest);

            // Same order as EarlyCancellingCallingOut, but sends a reject for the answered
            // incoming call.
            signallingStateMachine.Configure(SignallingState.EarlyCancellingAnsweringCall)
                .SubstateOf(SignallingState.Disconnecting)
                .OnEntry(() => stateLock.Postpone(OnEarlyCancellingAnsweringCall, currentCallDescriptor))
                .Permit(Signal.VideoEngineCallEnded, SignallingState.DisconnectedByLocalRequest)
                .Permit(Signal.VideoEngineCallFailed, SignallingState.DisconnectedByLocalRequest);

            // The answer timed out while connecting; either engine outcome is reported as
            // IncomingCallTimeout.
            signallingStateMachine.Configure(SignallingState.DisconnectingByAnsweringCallTimeout)
                .SubstateOf(SignallingState.Disconnecting)
                .Permit(Signal.VideoEngineCallEnded, SignallingState.DisconnectedByIncomingCallTimeout)
                .Permit(Signal.VideoEngineCallFailed, SignallingState.DisconnectedByIncomingCallTimeout);

            // The remote ended the call during Connecting. The engine is disconnected first, and
            // both engine outcomes end as DisconnectedByRemoteRequest.
            signallingStateMachine.Configure(SignallingState.DisconnectingByRemoteRequest)
                .SubstateOf(SignallingState.Disconnecting)
                .Permit(Signal.VideoEngineCallFailed, SignallingState.DisconnectedByRemoteRequest)
                .Permit(Signal.VideoEngineCallEnded, SignallingState.DisconnectedByRemoteRequest);

            // The remote cancelled during Connecting; both engine outcomes keep the cancel as the
            // reported reason.
            signallingStateMachine.Configure(SignallingState.DisconnectingByRemoteCancel)
                .SubstateOf(SignallingState.Disconnecting)
                .Permit(Signal.VideoEngineCallFailed, SignallingState.DisconnectedByRemoteCancel)
                .Permit(Signal.VideoEngineCallEnded, SignallingState.DisconnectedByRemoteCancel);

            // The local user hung up a connected call; both engine outcomes end as a local
            // request.
            signallingStateMachine.Configure(SignallingState.DisconnectingByLocalRequest)
                .SubstateOf(SignallingState.Disconnecting)
                .Permit(Signal.VideoEngineCallEnded, SignallingState.DisconnectedByLocalRequest)
                .Permit(Signal.VideoEngineCallFailed, SignallingState.DisconnectedByLocalRequest);

            // The remote ended the call while the outgoing call was connecting; the ending is
            // reported as a rejection.
            signallingStateMachine.Configure(SignallingState.DisconnectingByRemoteRejection)
                .SubstateOf(SignallingState.Disconnecting)
                .Permit(Signal.VideoEngineCallEnded, SignallingState.DisconnectedByRemoteRejection)
                .Permit(Signal.VideoEngineCallFailed, SignallingState.DisconnectedByRemoteRejection);

            signallingStateMachine.Configure(SignallingState.DisconnectingByRemoteAuthenticationFailure)
                .SubstateOf(SignallingState.Disconnecting)
                .Permit(Signal.VideoEngineCallEnded, SignallingState.DisconnectedByRemoteAuthenticationFailure)
                .Permit(Signal.VideoEngineCallFailed, SignallingState.DisconnectedByRemoteAuthenticationFailure)
                .Permit(Signal.VideoEngineCallEnded, SignallingState.DisconnectedByRemoteAuthenticationTimeout)
                .Permit(Signal.VideoEngineCallFailed, SignallingState.DisconnectedByRemoteAuthenticationTimeout);

            // The following Disconnecting* states keep the provider or auth-image reason while the
            // engine closes the connection.
            signallingStateMachine.Configure(SignallingState.DisconnectingByProviderUnknownToRemote)
                .SubstateOf(SignallingState.Disconnecting)
                .Permit(Signal.VideoEngineCallEnded, SignallingState.DisconnectedByProviderUnknownToRemote)
                .Permit(Signal.VideoEngineCallFailed, SignallingState.DisconnectedByProviderUnknownToRemote);

            signallingStateMachine.Configure(SignallingState.DisconnectingByProviderDeprecatedByRemote)
                .SubstateOf(SignallingState.Disconnecting)
                .Permit(Signal.VideoEngineCallEnded, SignallingState.DisconnectedByProviderDeprecatedByRemote)
                .Permit(Signal.VideoEngineCallFailed, SignallingState.DisconnectedByProviderDeprecatedByRemote);

            signallingStateMachine.Configure(SignallingState.DisconnectingByProviderNotSupportedLocally)
                .SubstateOf(SignallingState.Disconnecting)
                .Permit(Signal.VideoEngineCallEnded, SignallingState.DisconnectedByProviderNotSupportedLocally)
                .Permit(Signal.VideoEngineCallFailed, SignallingState.DisconnectedByProviderNotSupportedLocally);

            signallingStateMachine.Configure(SignallingState.DisconnectingByRequiredAuthImageIsMissingRemote)
                .SubstateOf(SignallingState.Disconnecting)
                .Permit(Signal.VideoEngineCallEnded, SignallingState.DisconnectedByRequiredAuthImageIsMissingRemote)
                .Permit(Signal.VideoEngineCallFailed, SignallingState.DisconnectedByRequiredAuthImageIsMissingRemote);

            signallingStateMachine.Configure(SignallingState.DisconnectingByRequiredAuthImageIsMissingLocally)
                .SubstateOf(SignallingState.Disconnecting)
                .Permit(Signal.VideoEngineCallEnded, SignallingState.DisconnectedByRequiredAuthImageIsMissingLocally)
                .Permit(Signal.VideoEngineCallFailed, SignallingState.DisconnectedByRequiredAuthImageIsMissingLocally);

            // Waits for a start-call request that was sent before the user hung up. On success,
            // ConferenceId is now known, so the exit sends user-cancel and the call ends as a
            // local request. On failure, the call ends as an error without a cancel signal. This
            // state is not under Disconnected, so HaveCall stays true meanwhile.
            signallingStateMachine.Configure(SignallingState.DisconnectedByLocalRequestDelayedBySignalling)
                .OnExit(t => { if (t.Destination != SignallingState.DisconnectedByError) { stateLock.Postpone(OnEarlyCancellingCallingOut, currentCallDescriptor); } })
                .Permit(Signal.StartCallSignalled, SignallingState.DisconnectedByLocalRequest)
                .Permit(Signal.StartCallSignallingFailed, SignallingState.DisconnectedByError);
        }

        public bool SignedIn { get; private set; }
        /// <summary>
        /// True in Connecting and in each of its substates: ConnectingCallingOut,
        /// CallingOutFullyAuthenticated and AnsweringCallFullyAuthenticated.
        /// </summary>
        public bool WaitingForRemoteToJoin => stateLock.AnalyseState(() => signallingStateMachine.IsInState(SignallingState.Connecting));

        public event Action CallConnected;
        public event Action<EndCallResult> CallEnded;
        public event Action<ICallDescriptor> CallAnswered;
        public event Action<VideoAuthenticationLevels?> CallStarted;
        public event Action<string, string, VideoAuthenticationLevels?, string> AuthenticationRequired;
        public event Action<VideoAuthenticationLevels?> AuthenticateRemoteRequired;
        public event Action RemoteParticipantStartedAuthenticating;

        /// <summary>
        /// This function is called when a user answers a call. dbService can be null but then IncomMingCall should be called first with a dbService
        /// </summary>
        /// <param name="dbService"></param>
        /// <returns></returns>
        public void AcceptCall(IDBVideoSignallingService dbService, Guid acceptingUserId)
        {
            // Does nothing when no call is current. A non-null dbService replaces the descriptor's
            // service, and the answered request then goes through it, carrying acceptingUserId.
            using (PauseProcessing())
            {
                stateLock.ChangeState(() =>
                {
                    if (currentCallDescriptor != null)
                    {
                        if (dbService != null)
                        {
                            currentCallDescriptor.DBService = dbService;
                        }
                        currentCallDescriptor.AcceptingUserId = acceptingUserId;
                        signallingStateMachine.Fire(Signal.UIAcceptCall);
                    }
                });
            }
        }

        /// <summary>
        /// For subclasses: keeps the DBService already stored on the descriptor by IncomingCall.
        /// </summary>
        protected void AcceptCall(Guid acceptingUserId) => AcceptCall(null, acceptingUserId);

        /// <summary>
        /// Builds the outgoing descriptor, asking the engine for a conference id when none is
        /// given, and fires UIStartCall. Outside the Disconnected family the trigger is only
        /// logged.
        /// </summary>
        public virtual void StartCall(IDBVideoSignallingService dbService, string callTo, string conferenceId = null, Guid? organizationUserId = null)
        {
            using (PauseProcessing())
            {
                stateLock.ChangeState(() =>
                {
                    requestedCallDescriptor = new CallDescriptor(CallDescriptor.CallTypes.Outgoing, conferenceId ?? CreateConferenceId(), 
                        callTo, organizationUserId, dbService, logger, videoEngine.VideoProviderName, backgroundErrorHandler);
                    signallingStateMachine.Fire(Signal.UIStartCall);
                });
            }
        }

        /// <summary>
        /// Marks the remote as Authenticated before firing, so a later VideoAnswered on an outgoing
        /// call cannot reset it. Only CallingOutRemoteAuthenticating and
        /// AnsweringCallWaitingForRemoteAuthentication permit the trigger. Elsewhere it is logged
        /// and ignored, but the descriptor's state stays set.
        /// </summary>
        public void RemoteAuthenticated()
        {
            using (PauseProcessing())
            {
                stateLock.ChangeState(() =>
                {
                    if (currentCallDescriptor != null)
                    {
                        currentCallDescriptor.RemoteAuthenticationState = CallDescriptor.RemoteAuthenticationStates.Authenticated;
                    }
                    signallingStateMachine.Fire(Signal.NotifiedRemoteAuthenticated);
                });
            }
        }

        public void FallbackAuthRequested()
        {
            Fire(Signal.NotifiedFallbackAuthRequested);
        }

        /// <summary>
        /// The local hang-up; where it leads depends on the state. Examples: IncomingCall goes to
        /// DisconnectedByRejection, which sends a reject. Connected goes to
        /// DisconnectingByLocalRequest. ConnectingCallingOut goes to EarlyCancellingCallingOut.
        /// </summary>
        public virtual void EndCall()
        {
            Fire(Signal.UIEndCall);
        }

        /// <summary>
        /// False in Disconnected and in every DisconnectedBy* substate, because IsInState counts
        /// substates. True in any other state, including
        /// DisconnectedByLocalRequestDelayedBySignalling.
        /// </summary>
        public bool HaveCall() => stateLock.AnalyseState(() => !signallingStateMachine.IsInState(SignallingState.Disconnected));

        public void Login()
        {
            videoEngine.Login();
        }

        public void SetUserName(string currentUserName)
        {
            videoEngine.SetUserName(currentUserName);
        }

        public void Logout()
        {
            // SignedIn is cleared right away; only the engine's LoggedIn event sets it again.
            videoEngine.Logout();
            SignedIn = false;
        }

        /// <summary>
        /// Fires the same trigger as EndCall(); while in IncomingCall this declines the call and
        /// sends a reject.
        /// </summary>
        public void RejectCall()
        {
            Fire(Signal.UIEndCall);
        }

        /// <summary>
        /// Only IncomingCall permits this trigger. It leads to
        /// DisconnectedByLocalRejectionNoPermission, which sends the no-permission reject.
        /// </summary>
        public void RejectCallNoPermission()
        {
            Fire(Signal.RejectNoPermission);
        }

        /// <summary>
        /// Virtual so a subclass can supply its own ids. A null result leaves ConferenceId empty
        /// until the start-call response fills it.
        /// </summary>
        protected virtual string CreateConferenceId() => videoEngine.CreateConferenceId();

        /// <summary>
        /// This is called by the engine with an incoming call unless another is ongoing.
        /// Note: This method could be called twice with same parameters if the IVideoSignallingService doesn't connect to carers when updated from notification and then second time when it connects.
        /// </summary>
        /// <returns>0 - Incoming call notification posted, otherwise don't post notification.</returns>
        public virtual IncomingCallResult IncomingCall(IDBVideoSignallingService dbService, IncomingCallParams incomingCallParams)
        {
            // The descriptor is always built for a new or same-conference call, but it is promoted
            // only if NotifiedIncomingCall is fired and taken. The flags are set inside the lambda
            // and read after the lock is released.
            using (PauseProcessing())
            {
                bool anotherCallOngoing = false;
                bool anyCallOngoing = false;
                stateLock.ChangeState(() =>
                {
                    // Any DisconnectedBy* substate also counts as Disconnected, so a call that has
                    // just ended does not count as ongoing.
                    anyCallOngoing = !signallingStateMachine.IsInState(SignallingState.Disconnected);
                    // Whether the call now being handled came only from a notification; false when
                    // there is no descriptor.
                    bool previousNotificationOnly = currentCallDescriptor?.NotifiedOnly ?? false;

                    // Example: while Connected on conference A, an incoming call for B sets this
                    // true and is answered busy below, but a repeat for A leaves it false. With no
                    // call ongoing it is false whatever the ids are.
                    anotherCallOngoing = anyCallOngoing && currentCallDescriptor?.ConferenceId != incomingCallParams.ConferenceId;
                    if (!anotherCallOngoing)
                    {
                        // The remote starts in the Authenticating state when its required level
                        // calls for authentication, and in None otherwise.
                        bool remoteAuthenticationRequired = incomingCallParams.RequiredAuthenticationLevelRemote.ShouldPerformAuthentication();
                        requestedCallDescriptor = new CallDescriptor(CallDescriptor.CallTypes.Incoming, incomingCallParams.ConferenceId, incomingCallParams.FromVideoAccount, null, dbService, logger, videoEngine.VideoProviderName, backgroundErrorHandler)
                        {
                            DBService = dbService,
                            FromUserName = incomingCallParams.FromUserName,
                            NotifiedOnly = incomingCallParams.IsNotification,
                            WasAppActive = incomingCallParams.WasAppActive ?? currentCallDescriptor?.WasAppActive,
                            AuthenticationRequired = incomingCallParams.RequiresAuthentication,
                            RemoteAuthenticationState = remoteAuthenticationRequired ? CallDescriptor.RemoteAuthenticationStates.Authenticating : CallDescriptor.RemoteAuthenticationStates.None,
                            RemoteVideoProviderNames = incomingCallParams.VideoProviders,
                            RequiredAuthenticationLevelLocal = incomingCallParams.RequiredAuthenticationLevelLocal,
                            RequiredAuthenticationLevelRemote = incomingCallParams.RequiredAuthenticationLevelRemote,
                            RequiredAuthImageIsMissing = incomingCallParams.RequiredAuthImageIsMissing,
                            VideoAuthExternalLoginLocal = incomingCallParams.VideoAuthExternalLoginCallee
                        };
                        // Fired for a first call, or when a real signal follows a
                        // notification-only one for the same conference. In IncomingCall the
                        // reentry swaps in the new descriptor and rings; in any later state the
                        // trigger is only logged.
                        if (!anyCallOngoing || previousNotificationOnly && !incomingCallParams.IsNotification)
                        {
                            signallingStateMachine.Fire(Signal.NotifiedIncomingCall);
                        }
                        // Cleared whether or not the trigger was taken, so a refused descriptor
                        // does not stay staged.
                        requestedCallDescriptor = null;
                        if (anyCallOngoing && previousNotificationOnly && !incomingCallParams.IsNotification)
                        {
                            //Call was notification only and there wasn't an ongoing call, but a user accepted it, which created an ongoing call, but another device signalled with call not notification, so convert this into non-notified call.
                            currentCallDescriptor.NotifiedOnly = false;
                            // Clearing both flags turns the result into NewIncomingCall instead of
                            // SameCallOngoing. For example, a call answered from a notification
                            // and then signalled for real from another device reports
                            // NewIncomingCall.
                            anyCallOngoing = false;
                            anotherCallOngoing = false;
                        }
                    }
                });
                if (anotherCallOngoing)
                {
                    // The busy reply goes out after the lock has been released, through the
                    // dbService passed in with this call.
                    dbService.VideoSignalRejectBusy(incomingCallParams.FromVideoAccount, incomingCallParams.ConferenceId);
                }
                // The outcome maps to: a different conference gives AnotherCallOngoing; the same
                // conference already active gives SameCallOngoing; otherwise the call was newly
                // taken in and the result is NewIncomingCall.
                return anotherCallOngoing ? IncomingCallResult.AnotherCallOngoing : anyCallOngoing ? IncomingCallResult.SameCallOngoing : IncomingCallResult.NewIncomingCall;
            }
        }

        /// <summary>
        /// Called by the IVideoSignallingService when the other has answered
        /// </summary>
        /// <param name="isAuthenticating">If carer should expect to receive responsible to authenticate.</param>
        /// <param name="remoteVideoProviders">Null will assume it's another carer except when RejectDeprecatedProvider is called and based on that remote video will close. Cee App always sends provider.</param>
        public virtual bool VideoAnswered(string conferenceId, bool isAuthenticating = false, IEnumerable<string> remoteVideoProviders = null)
        {
            // A null list becomes the local provider name, so IsRemoteVideoProviderAcceptable is
            // true and no provider guard ends the call.
            if (remoteVideoProviders == null)
            {
                remoteVideoProviders = new string[] { videoEngine.VideoProviderName };
            }
            using (PauseProcessing())
            {
                bool answered = false;
                stateLock.ChangeState(() =>
                {
                    // Answers for any other conference, or with no current call, change nothing
                    // and return false.
                    if (currentCallDescriptor?.ConferenceId == conferenceId)
                    {
                        //Always overwrite previous authentication state when call is outgoing.
                        if (currentCallDescriptor.CallType == CallDescriptor.CallTypes.Outgoing 
                            && currentCallDescriptor.RemoteAuthenticationState != CallDescriptor.RemoteAuthenticationStates.Authenticated)
                        {
                            // A remote already marked Authenticated keeps that state. Incoming
                            // calls keep the state set by IncomingCall.
                            currentCallDescriptor.RemoteAuthenticationState = isAuthenticating ? CallDescriptor.RemoteAuthenticationStates.Authenticating : CallDescriptor.RemoteAuthenticationStates.None;
                        }
                        currentCallDescriptor.RemoteVideoProviderNames = remoteVideoProviders;
                        // Returns what TryFire reports. The provider list is stored on the
                        // descriptor even when the trigger is refused.
                        answered = signallingStateMachine.TryFire(Signal.NotifiedVideoAnswered);
                    }
                });
                return answered;
            }
        }

        public virtual void RemoteLocallyAuthenticated(bool success)
        {
            // Only logs the remote's authentication outcome through the descriptor's DBService.
            // There is no state change and no lock, and currentCallDescriptor must be non-null.
            currentCallDescriptor.RemoteLocallyAuthenticated(success);
        }

        public virtual void Authenticated(AuthenticationResult result)
        {
            using (PauseProcessing())
            {
                stateLock.ChangeState(() =>
                {
                    // Cleared before firing, so a failure reported here ends the call with
                    // WasAuthenticating false. Any result other than Success or FailedTimeout
                    // counts as a plain failure.
                    if (currentCallDescriptor != null) currentCallDescriptor.IsAuthenticating = false;
                    signallingStateMachine.Fire(result == AuthenticationResult.Success ? Signal.CallAuthenticated :
                                                result == AuthenticationResult.FailedTimeout ? Signal.CallAuthenticatingFailedTimeout : Signal.CallAuthenticatingFailed);
                });
            }
        }
        /// <summary>
        /// The remote side's end of a call. It returns false for any other conference, or when the
        /// chosen trigger is refused in the current state.
        /// </summary>
        public virtual bool EndCall(string conferenceId, string reason = null)
        {
            using (PauseProcessing())
            {
                bool canEndCall = false;
                stateLock.ChangeState(() =>
                {
                    Signal endCallSignal = Signal.NotifiedEndCall;
                    if (currentCallDescriptor?.ConferenceId == conferenceId)
                    {
                        // reason is parsed case-insensitively as a LogVideoEventType name, and
                        // null or unknown text keeps the plain NotifiedEndCall. Example:
                        // "userreject" while in IncomingCall stores CallDeclined and reaches
                        // DisconnectedByRemoteRejection, whose handler reports that reason.
                        if (Enum.TryParse<LogVideoEventType>(reason, true, out var parsedReason))
                        {
                            switch (parsedReason)
                            {
                                case LogVideoEventType.AuthenticationFailed:
                                case LogVideoEventType.CallEndedAuthenticationFailed:
                                    endCallSignal = Signal.NotifiedAuthenticatingFailed; break;
                                case LogVideoEventType.CallEndedAuthenticationFailedTimeout:
                                    endCallSignal = Signal.NotifiedAuthenticatingFailedTimeout; break;
                                case LogVideoEventType.VideoProviderUnknown:
                                    endCallSignal = Signal.NotifiedVideoProviderUnknown; break;
                                case LogVideoEventType.VideoProviderDeprecated:
                                    endCallSignal = Signal.NotifiedVideoProviderDeprecated; break;
                                case LogVideoEventType.RequiredAuthImageMissing:
                                    endCallSignal = Signal.NotifiedRequiredAuthImageIsMissing; break;
                                case LogVideoEventType.UserCancel:
                                    endCallSignal = Signal.NotifiedCallCancelled; break;
                                case LogVideoEventType.UserHangUp:
                                    // The EndCallReason values stored here replace the defaults in
                                    // OnDisconnectedByRemoteRejection,
                                    // OnDisconnectedByRemoteRequest and OnDisconnectedByError.
                                    endCallSignal = Signal.NotifiedEndCall; currentCallDescriptor.EndCallReason = EndCallReason.RemoteHangUp; break;
                                case LogVideoEventType.UserReject:
                                    endCallSignal = Signal.NotifiedEndCall; currentCallDescriptor.EndCallReason = EndCallReason.CallDeclined; break;
                                case LogVideoEventType.UserRejectMissingPermission:
                                    endCallSignal = Signal.NotifiedEndCall; currentCallDescriptor.EndCallReason = EndCallReason.RemoteRejectNoPermission; break;
                                case LogVideoEventType.VideoSignalBusy:
                                    endCallSignal = Signal.NotifiedEndCall; currentCallDescriptor.EndCallReason = EndCallReason.RemoteBusy; break;
                                case LogVideoEventType.VideoNoAnswer:
                                    endCallSignal = Signal.NotifiedEndCall; currentCallDescriptor.EndCallReason = EndCallReason.CallUnanswered; break;
                                case LogVideoEventType.VideoServiceError:
                                    endCallSignal = Signal.NotifiedEndCall; currentCallDescriptor.EndCallReason = EndCallReason.RemoteError; break;
                                default:
                                    endCallSignal = Signal.NotifiedEndCall; break;
                            }
                        }
                        canEndCall = signallingStateMachine.TryFire(endCallSignal);
                    }
                });
                return canEndCall;
            }
        }

        public virtual void EnterDesktopMode()
        {
        }

        public virtual void ExitDesktopMode()
        {
        }

        /// <summary>
        /// Wraps stateLock.PauseExecution. The methods that stage data on a descriptor before
        /// firing hold a pause around their ChangeState; Fire-only methods such as EndCall() do
        /// not.
        /// </summary>
        public IDisposable PauseProcessing() => stateLock.PauseExecution();

        /// <summary>
        /// Virtual hooks that subclasses can override; by default they start and stop the incoming
        /// ringer.
        /// </summary>
        protected virtual void OnStartedSignallingIncomingCall()
        {
            StartIncomingCallRinging();
        }

        protected virtual void OnFinishedSignallingIncomingCall()
        {
            StopIncomingCallRinging();
        }

        /// <summary>
        /// AnsweringCall is under Signalling, so this request can be cancelled. A Canceled task
        /// matches neither branch, so no trigger is fired after a cancellation.
        /// </summary>
        private void OnStartedAnsweringCall(CallDescriptor callDescriptor)
        {
            CallAnswered?.Invoke(callDescriptor);
            callDescriptor.VideoSignalCallAnswered().ContinueWith((t) =>
            {
                if (t.Status == TaskStatus.RanToCompletion)
                {
                    Fire(Signal.AcceptCallSignalled);
                }
                else if (t.Status == TaskStatus.Faulted)
                {
                    Fire(Signal.AcceptCallSignallingFailed);
                }
            });
        }

        /// <summary>
        /// CallStarted is raised once the request settles, whether or not it succeeded. Any status
        /// other than RanToCompletion, including Canceled, fires StartCallSignallingFailed, which
        /// is only logged if the call has already ended.
        /// </summary>
        protected virtual void OnStartedCallingOut(CallDescriptor callDescriptor)
        {
            callDescriptor.VideoSignalStartCall().ContinueWith((t) =>
            {
                CallStarted?.Invoke(callDescriptor.RequiredAuthenticationLevelRemote);
                FinishSignallingCallingOut(callDescriptor, t.Status == TaskStatus.RanToCompletion);
            });
        }

        protected virtual void OnRemoteStartedAuthenticating()
        {
            RemoteParticipantStartedAuthenticating?.Invoke();
        }

        /// <summary>
        /// Virtual so a subclass can intervene between the response and the trigger.
        /// </summary>
        protected virtual void FinishSignallingCallingOut(CallDescriptor callDescriptor, bool success)
        {
            Fire(success ? Signal.StartCallSignalled : Signal.StartCallSignallingFailed);
        }

        /// <summary>
        /// Connects with the Token, ServerAddress, ApiKey and ConnectionSettings stored by
        /// SignalWith.
        /// </summary>
        protected virtual void OnStartedConnecting(CallDescriptor callDescriptor)
        {
            callDescriptor.Connect(videoEngine);
        }

        /// <summary>
        /// Sets the flag that InvokeCallEnded later reports as WasAuthenticating, then asks the UI
        /// for local authentication.
        /// </summary>
        protected virtual void OnStartedAuthenticating(CallDescriptor callDescriptor)
        {
            callDescriptor.IsAuthenticating = true;
            AuthenticationRequired?.Invoke(callDescriptor.ConferenceId, callDescriptor.CallWith, callDescriptor.RequiredAuthenticationLevelLocal, callDescriptor.VideoAuthExternalLoginLocal);
        }

        protected virtual void OnCallingOutRinging()
        {
            StartCallingOutRinging();
        }

        /// <summary>
        /// Stops the ringback whatever the outcome; the flag is only for subclasses that override
        /// this.
        /// </summary>
        protected virtual void OnFinishedCallingOut(CallDescriptor callDescriptor, bool successfullyConnected)
        {
            StopCallingOutRinging();
        }

        /// <summary>
        /// Remote verification is requested only for the EmployeeVerification level; every other
        /// level connects silently.
        /// </summary>
        private void OnConnected(CallDescriptor callDescriptor)
        {
            CallConnected?.Invoke();
            callDescriptor.VideoSignalCallConnected();
            if (callDescriptor.RequiredAuthenticationLevelRemote == VideoAuthenticationLevels.EmployeeVerification)
            {
                AuthenticateRemoteRequired?.Invoke(callDescriptor.RequiredAuthenticationLevelRemote);
            }
        }

        private void OnDisconnecting()
        {
            videoEngine.Disconnect();
        }

        /// <summary>
        /// Reads currentCallDescriptor when the queued action runs. DisconnectingByLocalRequest
        /// does not clear the field.
        /// </summary>
        private void OnUserEndedConnectedCall()
        {
            currentCallDescriptor.VideoSignalUserHangUp();
        }

        private void OnEarlyCancellingCallingOut(CallDescriptor callDescriptor)
        {
            callDescriptor.VideoSignalUserCancel();
        }

        private void OnEarlyCancellingAnsweringCall(CallDescriptor callDescriptor)
        {
            callDescriptor.VideoSignalReject();
        }

        /// <summary>
        /// If the reject task faults, the await rethrows and CallEnded is not raised here.
        /// VideoSignalReject's continuation also passes the same failure to backgroundErrorHandler.
        /// </summary>
        protected virtual async Task OnDisconnectedByRejection(CallDescriptor callDescriptor)
        {
            Trace.WriteLine($"SignallingVideoService: +{nameof(OnDisconnectedByRejection)}()");
            await callDescriptor.VideoSignalReject();
            Trace.WriteLine($"SignallingVideoService: {nameof(OnDisconnectedByRejection)}: CallEnded");
            InvokeCallEnded(EndCallReason.CallEnded, callDescriptor);
            Trace.WriteLine($"SignallingVideoService: -{nameof(OnDisconnectedByRejection)}()");
        }

        /// <summary>
        /// Same pattern as OnDisconnectedByRejection, but sends the no-permission reject and
        /// reports RejectNoPermission.
        /// </summary>
        protected virtual async Task OnDisconnectedByLocalRejectionNoPermission(CallDescriptor callDescriptor)
        {
            Trace.WriteLine($"SignallingVideoService: +{nameof(OnDisconnectedByLocalRejectionNoPermission)}()");
            await callDescriptor.VideoSignalRejectNoPermission();
            Trace.WriteLine($"SignallingVideoService: {nameof(OnDisconnectedByLocalRejectionNoPermission)}: CallEnded");
            InvokeCallEnded(EndCallReason.RejectNoPermission, callDescriptor);
            Trace.WriteLine($"SignallingVideoService: -{nameof(OnDisconnectedByLocalRejectionNoPermission)}()");
        }

        /// <summary>
        /// Defaults to CallDeclined, unless EndCall(conferenceId, reason) stored something more
        /// specific such as RemoteBusy.
        /// </summary>
        protected virtual void OnDisconnectedByRemoteRejection(CallDescriptor callDescriptor)
        {
            Trace.WriteLine($"{nameof(OnDisconnectedByRemoteRejection)} - EndCallreason: " + callDescriptor.EndCallReason);
            InvokeCallEnded(callDescriptor.EndCallReason ?? EndCallReason.CallDeclined, callDescriptor);
        }

        protected virtual void OnDisconnectedByRemoteCancel(CallDescriptor callDescriptor)
        {
            InvokeCallEnded(EndCallReason.CallCancelled, callDescriptor);
        }

        protected virtual void OnDisconnectedByRemoteAuthenticationFailure(CallDescriptor callDescriptor)
        {
            InvokeCallEnded(EndCallReason.AuthenticationFailed, callDescriptor);
        }

        protected virtual void OnDisconnectedByRemoteAuthenticationTimeout(CallDescriptor callDescriptor)
        {
            InvokeCallEnded(EndCallReason.AuthenticationFailedTimeout, callDescriptor);
        }

        /// <summary>
        /// Defaults to RemoteHangUp; a reason stored by EndCall(conferenceId, reason), such as
        /// CallUnanswered, replaces it.
        /// </summary>
        protected virtual void OnDisconnectedByRemoteRequest(CallDescriptor callDescriptor)
        {
            InvokeCallEnded(callDescriptor.EndCallReason ?? EndCallReason.RemoteHangUp, callDescriptor);
        }

        protected virtual void OnDisconnectedByLocalRequest(CallDescriptor callDescriptor)
        {
            InvokeCallEnded(EndCallReason.CallEnded, callDescriptor);
        }

        protected virtual void OnDisconnectedByAnswerElsewhere(CallDescriptor callDescriptor)
        {
            InvokeCallEnded(EndCallReason.CallAnsweredElsewhere, callDescriptor);
        }

        /// <summary>
        /// Tells the remote the call went unanswered before reporting CallUnanswered locally.
        /// </summary>
        protected virtual void OnDisconnectedByCallingOutTimeout(CallDescriptor callDescriptor)
        {
            callDescriptor.VideoSignalNoAnswer();
            InvokeCallEnded(EndCallReason.CallUnanswered, callDescriptor);
        }

        protected virtual void OnDisconnectedByIncomingCallTimeout(CallDescriptor callDescriptor)
        {
            InvokeCallEnded(EndCallReason.IncomingCallTimeout, callDescriptor);
        }

        /// <summary>
        /// Without a stored reason, the error is reported as RemoteHangUp. VideoEngine_CallEnded
        /// stores MediaAccessDenied for denied media.
        /// </summary>
        protected virtual void OnDisconnectedByError(CallDescriptor callDescriptor)
        {
            InvokeCallEnded(callDescriptor.EndCallReason ?? EndCallReason.RemoteHangUp, callDescriptor);
        }

        /// <summary>
        /// The authentication-failure signal is sent without waiting for it; its failure only
        /// reaches backgroundErrorHandler.
        /// </summary>
        protected virtual void OnDisconnectedByAuthenticationFailed(CallDescriptor callDescriptor)
        {
            callDescriptor.VideoSignalAuthenticationFailed();
            InvokeCallEnded(EndCallReason.AuthenticationFailed, callDescriptor);
        }

        protected virtual void OnDisconnectedByAuthenticationFailedTimeout(CallDescriptor callDescriptor)
        {
            callDescriptor.VideoSignalAuthenticationFailedTimeout();
            InvokeCallEnded(EndCallReason.AuthenticationFailedTimeout, callDescriptor);
        }

        /// <summary>
        /// The provider handlers map reasons as follows: NotSupportedByServer and
        /// DeprecatedByRemote both report LocalVideoProviderDeprecated, and UnknownToRemote reports
        /// RemoteVideoProviderDeprecated.
        /// </summary>
        protected virtual void OnDisconnectedByProviderNotSupportedByServer(CallDescriptor callDescriptor)
        {
            Trace.WriteLine($"SignallingVideoService: {nameof(OnDisconnectedByProviderNotSupportedByServer)}");
            InvokeCallEnded(EndCallReason.LocalVideoProviderDeprecated, callDescriptor);
        }

        protected virtual void OnDisconnectedByProviderUnknownToRemote(CallDescriptor callDescriptor)
        {
            Trace.WriteLine($"SignallingVideoService: {nameof(OnDisconnectedByProviderUnknownToRemote)}");
            InvokeCallEnded(EndCallReason.RemoteVideoProviderDeprecated, callDescriptor);
        }

        protected virtual void OnDisconnectedByProviderDeprecatedByRemote(CallDescriptor callDescriptor)
        {
            Trace.WriteLine($"SignallingVideoService: {nameof(OnDisconnectedByProviderDeprecatedByRemote)}");
            InvokeCallEnded(EndCallReason.LocalVideoProviderDeprecated, callDescriptor);
        }

        /// <summary>
        /// Every configured path into this state passed a guard requiring
        /// IsRemoteVideoProviderAcceptable to be false, so the name list was non-null at that
        /// point. Example: if all the remote's names are in deprecatedVideoProviderNames, the
        /// reason is IncompatibleVideoProvider; if any name is not, it is
        /// RemoteVideoProviderUnavailable.
        /// </summary>
        protected virtual void OnDisconnectedByProviderNotSupportedLocally(CallDescriptor callDescriptor)
        {
            callDescriptor.VideoSignalProviderNotSupported();
            EndCallReason endCallReason = callDescriptor.IsRemoteVideoProviderDeprecated ? EndCallReason.IncompatibleVideoProvider : EndCallReason.RemoteVideoProviderUnavailable;
            Trace.WriteLine($"SignallingVideoService: {nameof(OnDisconnectedByProviderNotSupportedLocally)}, reason: {endCallReason}, video provider: {string.Join(", ", callDescriptor.RemoteVideoProviderNames)}");
            InvokeCallEnded(endCallReason, callDescriptor);
        }

        protected virtual void OnDisconnectedByRequiredAuthImageIsMissingRemote(CallDescriptor callDescriptor)
        {
            callDescriptor.VideoSignalRequiredAuthImageMissing();
            Trace.WriteLine($"SignallingVideoService: {nameof(OnDisconnectedByRequiredAuthImageIsMissingRemote)}");
            InvokeCallEnded(EndCallReason.RemoteRequiredAuthImageIsMissing, callDescriptor);
        }

        protected virtual void OnDisconnectedByRequiredAuthImageIsMissingLocally(CallDescriptor callDescriptor)
        {
            Trace.WriteLine($"SignallingVideoService: {nameof(OnDisconnectedByRequiredAuthImageIsMissingLocally)}");
            InvokeCallEnded(EndCallReason.LocalRequiredAuthImageIsMissing, callDescriptor);
        }

        /// <summary>
        /// Checks only the current call, whatever its direction, despite the name.
        /// </summary>
        protected bool IncomingCallInProgress(string conferenceId) => currentCallDescriptor?.ConferenceId == conferenceId;

        /// <summary>
        /// WasAuthenticating is true when local authentication had started and no Authenticated
        /// result cleared it.
        /// </summary>
        private void InvokeCallEnded(EndCallReason reason, CallDescriptor callDescriptor)
        {
            CallEnded?.Invoke(new EndCallResult
            {
                Reason = reason,
                WasAppActive = callDescriptor.WasAppActive,
                WasAuthenticating = callDescriptor.IsAuthenticating
            });
        }

        private void VideoEngine_LoggedIn(bool success)
        {
            SignedIn = success;
        }

        /// <summary>
        /// ConnectingFailed and MediaAccessDenied both become VideoEngineCallFailed; any other
        /// reason becomes VideoEngineCallEnded.
        /// </summary>
        private void VideoEngine_CallEnded(VideoEngineCallEndReason reason)
        {
            switch (reason)
            {
                case VideoEngineCallEndReason.ConnectingFailed:
                    Fire(Signal.VideoEngineCallFailed);
                    break;
                case VideoEngineCallEndReason.MediaAccessDenied:
                    // The reason is stored and the trigger fired in one ChangeState. For example,
                    // from Connected the call ends as DisconnectedByError and reports
                    // MediaAccessDenied instead of RemoteHangUp.
                    stateLock.ChangeState(() =>
                    {
                        if (currentCallDescriptor != null) currentCallDescriptor.EndCallReason = EndCallReason.MediaAccessDenied;
                        signallingStateMachine.Fire(Signal.VideoEngineCallFailed);
                    });
                    break;
                default:
                    Fire(Signal.VideoEngineCallEnded);
                    break;
            }
        }

        private void VideoEngine_CallConnected()
        {
            Fire(Signal.VideoEngineCallConnected);
        }

        private void VideoEngine_LocalMediaConnected()
        {
            Fire(Signal.VideoEngineLocalMediaConnected);
        }

        /// <summary>
        /// Only sends a back-end signal. The state changes when the engine raises CallEnded.
        /// </summary>
        private void VideoEngine_ParticipantLeft()
        {
            currentCallDescriptor?.VideoSignalCallEnded();
        }

        /// <summary>
        /// Only signals the back end; no trigger is fired here.
        /// </summary>
        private void VideoEngine_CallFailure()
        {
            currentCallDescriptor?.VideoSignalCallFailure();
        }


        /// <summary>
        /// Each call creates a fresh player from the factory on the main thread and loops the
        /// ringback.
        /// </summary>
        private void StartCallingOutRinging()
        {
            executeOnMainThread(() =>
            {
                Trace.WriteLine($"{nameof(SignallingVideoService)}: +{nameof(StartCallingOutRinging)}()");
                ringbackPlayer = mediaPlayerFactory();
                ringbackPlayer.PlayRingbackLoop();
                Trace.WriteLine($"{nameof(SignallingVideoService)}: -{nameof(StartCallingOutRinging)}()");
            });
        }

        private void StopCallingOutRinging()
        {
            // The check runs on the main thread, where the player is also released and cleared.
            executeOnMainThread(() =>
            {
                if (ringbackPlayer != null)
                {
                    Trace.WriteLine($"{nameof(SignallingVideoService)}: +{nameof(StopCallingOutRinging)}()");
                    ringbackPlayer.Stop();
                    ringbackPlayer.Release();
                    ringbackPlayer = null;
                    Trace.WriteLine($"{nameof(SignallingVideoService)}: -{nameof(StopCallingOutRinging)}()");
                }
            });
        }
        /// <summary>
        /// Notification-only calls do not ring. The 0-to-1 CompareExchange means a second start
        /// while already ringing does nothing.
        /// </summary>
        protected virtual void StartIncomingCallRinging()
        {
            Trace.WriteLine($"{nameof(SignallingVideoService)}: +{nameof(StartIncomingCallRinging)}, NotifiedOnly: {currentCallDescriptor?.NotifiedOnly ?? false}");
            if (currentCallDescriptor?.NotifiedOnly != true)
            {
                if (Interlocked.CompareExchange(ref isIncomingCallRinging, 1, 0) == 0)
                {
                    executeOnMainThread(() =>
                    {
                        ringer.StartRinger();
                    });
                }
            }
        }
        /// <summary>
        /// Only the call that flips 1 to 0 stops the ringer, so a second stop, or a stop without a
        /// start, does nothing.
        /// </summary>
        protected virtual void StopIncomingCallRinging()
        {
            if (Interlocked.CompareExchange(ref isIncomingCallRinging, 0, 1) == 1)
            {
                executeOnMainThread(() =>
                {
                    ringer.StopRinger();
                });
            }
        }


        /// <summary>
        /// Used when no descriptor data has to change together with the trigger. A refused trigger
        /// is logged by OnUnhandledTrigger.
        /// </summary>
        private void Fire(Signal trigger)
        {
            stateLock.ChangeState(() =>
            {
                signallingStateMachine.Fire(trigger);
            });
        }

        /// <summary>
        /// True in LocallyAuthenticating and its substates: CallingOutSignalled, its two children,
        /// and AnsweringCallSignalled.
        /// </summary>
        public bool IsAuthorising()
        {
            return stateLock.AnalyseState(() => signallingStateMachine.IsInState(SignallingState.LocallyAuthenticating));
        }

        /// <summary>
        /// Guid.ToString() already gives the lower-case hyphenated form; lower-casing both sides
        /// also lets an upper-case id match.
        /// </summary>
        protected bool IsInConference(string internalCallId)
        {
            return currentCallDescriptor != null && currentCallDescriptor.InternalCallId.ToString().ToLowerInvariant() == internalCallId.ToLowerInvariant();
        }
        protected CallDescriptor CurrentCallDescriptor => currentCallDescriptor;

        /// <summary>
        /// Holds one call's data and sends all of that call's back-end signals. The service creates
        /// one per StartCall or IncomingCall, and the state machine's guards read its flags.
        /// </summary>
        protected class CallDescriptor : ICallDescriptor
        {
            private readonly string localVideoProviderName;
            private readonly Action<Exception> backgroundErrorHandler;

            public string ConferenceId { get; private set; }
            public string CallWith { get; private set; }
            public Guid? OrganizationUserId { get; private set; }
            public IDBVideoSignallingService DBService { get; set; }
            public string Token { get; set; }
            public string ServerAddress { get; set; }
            public string ApiKey { get; set; }
            public VidyoConnectionSettings ConnectionSettings { get; set; }
            public Guid AcceptingUserId { get; set; }
            public string FromUserName { get; set; }
            public bool NotifiedOnly { get; set; }
            public CallTypes CallType { get; private set; }
            public bool? WasAppActive { get; set; }
            public bool AuthenticationRequired { get; set; }
            public VideoAuthenticationLevels? RequiredAuthenticationLevelRemote { get; set; }
            public VideoAuthenticationLevels? RequiredAuthenticationLevelLocal { get; set; }
            public bool IsAuthenticating { get; set; }
            public bool IsRemoteAuthenticating => RemoteAuthenticationState == RemoteAuthenticationStates.Authenticating;
            public bool RemoteAuthenticationRequired => RequiredAuthenticationLevelRemote.ShouldPerformAuthentication();
            public RemoteAuthenticationStates RemoteAuthenticationState { get; set; }
            public IEnumerable<string> RemoteVideoProviderNames { get; set; }
            /// <summary>
            /// A null list, meaning nothing has been reported yet, counts as acceptable. Otherwise
            /// the list must contain the local provider name.
            /// </summary>
            public bool IsRemoteVideoProviderAcceptable => RemoteVideoProviderNames == null || RemoteVideoProviderNames.Contains(localVideoProviderName);
            /// <summary>
            /// A null list counts as not deprecated. An empty list counts as deprecated, because
            /// All over no items is true.
            /// </summary>
            public bool IsRemoteVideoProviderDeprecated => RemoteVideoProviderNames != null && RemoteVideoProviderNames.All(IsVideoProviderDeprecated);
            public ILogger CallLogger { get; private set; }
            public EndCallReason? EndCallReason { get; set; }
            public bool RequiredAuthImageIsMissing { get; set; }
            public string VideoAuthExternalLoginLocal { get; set; }
            /// <summary>
            /// Fresh for each descriptor; IsInConference compares against it.
            /// </summary>
            public Guid InternalCallId { get; private set; } = Guid.NewGuid();
            /// <summary>
            /// Cleared only when the start-call response reports VideoProviderNotSupported.
            /// </summary>
            public bool IsLocalVideoProviderAcceptable { get; private set; } = true;

            /// <summary>
            /// Created at the start of each SignalWith and cleared only after a response that was
            /// not cancelled.
            /// </summary>
            private CancellationTokenSource signallingCancellationSource = null;

            public CallDescriptor(CallTypes callType, string conferenceId, string callWith, Guid? organizationUserId,
                IDBVideoSignallingService dbService, ILogger logger, string localVideoProviderName, Action<Exception> backgroundErrorHandler)
            {
                CallType = callType;
                ConferenceId = conferenceId;
                CallWith = callWith;
                OrganizationUserId = organizationUserId;
                DBService = dbService;
                this.localVideoProviderName = localVideoProviderName;
                this.backgroundErrorHandler = backgroundErrorHandler;
                // A logger scoped to this conference and peer; the service logs transitions
                // through it while the call is current.
                CallLogger = logger.CreateSubLogger(EventLogName.VideoCall, conferenceId, callWith);
            }

            /// <summary>
            /// Which SignalWith overload runs is chosen by the task type that the DB call returns.
            /// </summary>
            public Task VideoSignalCallAnswered()
            {
                return SignalWith(() => DBService.VideoSignalCallAnswered(AcceptingUserId, CallWith, ConferenceId, AuthenticationRequired, localVideoProviderName));
            }

            public Task VideoSignalStartCall()
            {
                Trace.WriteLine("C#: VideoSignalStartCall");
                return SignalWith(() => DBService.VideoSignalStartCall(CallWith, ConferenceId, localVideoProviderName, OrganizationUserId));
            }

            /// <summary>
            /// Only the token is cancelled; the awaited back-end call is not told. The check after
            /// the await then throws and the response is discarded.
            /// </summary>
            public void CancelSignalling()
            {
                signallingCancellationSource?.Cancel();
            }

            public void Connect(IVideoEngine videoEngine)
            {
                videoEngine.Connect(Token, ConferenceId, ServerAddress, ApiKey, ConnectionSettings);
            }

            /// <summary>
            /// If the token was cancelled during the await, the thrown OperationCanceledException
            /// leaves the returned task Canceled. Otherwise the response's Error decides which
            /// fields are taken. Example: VideoProviderNotSupported only clears
            /// IsLocalVideoProviderAcceptable, leaving Token unset. The StartCallSignalled guards
            /// then end the call as DisconnectedByProviderNotSupportedByServer.
            /// </summary>
            private async Task SignalWith(Func<Task<VideoConferenceStartCallContract>> signaller)
            {
                try
                {
                    signallingCancellationSource = new CancellationTokenSource();
                    VideoConferenceStartCallContract result = await signaller();
                    Trace.WriteLine($"C#: VideoConferenceStartCallContract(ConferenceId: {result.ConferenceId}, Error: {result.Error})");
                    signallingCancellationSource.Token.ThrowIfCancellationRequested();
                    signallingCancellationSource = null;
                    switch (result.Error)
                    {
                        case VideoConferenceAuthContractError.VideoProviderNotSupported:
                            IsLocalVideoProviderAcceptable = false;
                            break;
                        case VideoConferenceAuthContractError.FaceRecognitionAuthImageMissing:
                            SetStartCallProperties(result);
                            RequiredAuthImageIsMissing = true;
                            break;
                        default:
                            SetStartCallProperties(result);
                            break;
                    }
                }
                catch (Exception e)
                {
                    // Rethrown after logging, so the caller's continuation sees a task that did
                    // not run to completion.
                    Trace.WriteLine($"C#: VideoConferenceStartCallContract Exception: {e.Message}, {e.StackTrace}");
                    throw;
                }
            }

            /// <summary>
            /// AuthenticationRequired comes from the caller's level, and the remote's required
            /// level from the callee's. ConferenceId is filled only when the call started without
            /// one, which DisconnectedByLocalRequestDelayedBySignalling relies on.
            /// </summary>
            private void SetStartCallProperties(VideoConferenceStartCallContract result)
            {
                Token = result.Token;
                ServerAddress = result.ServerAddress;
                AuthenticationRequired = result.VideoAuthenticationLevelCaller.ShouldPerformAuthentication();
                RequiredAuthenticationLevelRemote = result.VideoAuthenticationLevelCallee;
                RequiredAuthenticationLevelLocal = result.VideoAuthenticationLevelCaller;
                VideoAuthExternalLoginLocal = result.VideoAuthExternalLoginCaller;
                ApiKey = result.ApiKey;
                if (ConferenceId == null)
                {
                    ConferenceId = result.ConferenceId;
                }
            }

            /// <summary>
            /// Uses the same cancellation check as the other overload, but has no error switch and
            /// no catch, and it also stores ConnectionSettings for Connect.
            /// </summary>
            private async Task SignalWith(Func<Task<VideoConferenceAuthConrtact>> signaller)
            {
                signallingCancellationSource = new CancellationTokenSource();
                VideoConferenceAuthConrtact result = await signaller();
                signallingCancellationSource.Token.ThrowIfCancellationRequested();
                signallingCancellationSource = null;
                Token = result.Token;
                ServerAddress = result.ServerAddress;
                ApiKey = result.ApiKey;
                ConnectionSettings = result.VidyoConnectionSettings;
            }

            /// <summary>
            /// Returns the task so OnDisconnectedByRejection can await it. The fault-only
            /// continuation also passes a failure to backgroundErrorHandler.
            /// </summary>
            public Task VideoSignalReject()
            {
                Task rejectTask = DBService.VideoSignalUserReject(CallWith, ConferenceId);
                rejectTask.ContinueWith(t =>
                {
                    Trace.WriteLine($"Failed to send video signal user reject, error: {t.Exception?.Message}");
                    backgroundErrorHandler(t.Exception);
                }, TaskContinuationOptions.OnlyOnFaulted);
                return rejectTask;
            }

            public Task VideoSignalRejectNoPermission()
            {
                Task rejectTask = DBService.VideoSignalUserRejectPermission(CallWith, ConferenceId);
                rejectTask.ContinueWith(t =>
                {
                    Trace.WriteLine($"Failed to send video signal user reject nopermission, error: {t.Exception?.Message}");
                    backgroundErrorHandler(t.Exception);
                }, TaskContinuationOptions.OnlyOnFaulted);
                return rejectTask;
            }

            /// <summary>
            /// This and the signal senders below are not awaited by their callers; a failure only
            /// reaches backgroundErrorHandler, which by default also fires UIEndCall.
            /// </summary>
            public void VideoSignalAuthenticationFailed()
            {
                DBService.VideoSignalAuthFailed(CallWith, ConferenceId).ContinueWith(t =>
                {
                    Trace.WriteLine($"Failed to send video signal authentication failed, error: {t.Exception?.Message}");
                    backgroundErrorHandler(t.Exception);
                }, TaskContinuationOptions.OnlyOnFaulted);
            }

            public void VideoSignalAuthenticationFailedTimeout()
            {
                DBService.VideoSignalAuthFailedTimeout(CallWith, ConferenceId).ContinueWith(t =>
                {
                    Trace.WriteLine($"Failed to send video signal authentication failed timeout, error: {t.Exception?.Message}");
                    backgroundErrorHandler(t.Exception);
                }, TaskContinuationOptions.OnlyOnFaulted);
            }

            /// <summary>
            /// Nothing is sent when the remote listed no providers.
            /// </summary>
            public void VideoSignalProviderNotSupported()
            {
                if (RemoteVideoProviderNames.Any())
                {
                    DBService.VideoSignalProviderNotSupported(CallWith, ConferenceId, IsRemoteVideoProviderDeprecated, RemoteVideoProviderNames).ContinueWith(t =>
                    {
                        Trace.WriteLine($"Failed to send video signal provider not supported, error: {t.Exception?.Message}");
                        backgroundErrorHandler(t.Exception);
                    }, TaskContinuationOptions.OnlyOnFaulted);
                }
            }

            public void VideoSignalRequiredAuthImageMissing()
            {
                DBService.VideoSignalRequiredAuthImageMissing(CallWith, ConferenceId).ContinueWith(t =>
                {
                    Trace.WriteLine($"Failed to send video signal reqired auth image missing, error: {t.Exception?.Message}");
                    backgroundErrorHandler(t.Exception);
                }, TaskContinuationOptions.OnlyOnFaulted);
            }

            public void VideoSignalNoAnswer()
            {
                DBService.VideoSignalNoAnswer(CallWith, ConferenceId).ContinueWith(t =>
                {
                    Trace.WriteLine($"Failed to send video signal no answer, error: {t.Exception?.Message}");
                    backgroundErrorHandler(t.Exception);
                }, TaskContinuationOptions.OnlyOnFaulted);
            }

            public void VideoSignalCallConnected()
            {
                DBService.VideoSignalCallConnected(CallWith, ConferenceId).ContinueWith(t =>
                {
                    Trace.WriteLine($"Failed to send participant joined signal, error: {t.Exception?.Message}");
                    backgroundErrorHandler(t.Exception);
                }, TaskContinuationOptions.OnlyOnFaulted);
            }

            public void VideoSignalCallEnded()
            {
                DBService.VideoSignalCallEnded(CallWith, ConferenceId).ContinueWith(t =>
                {
                    Trace.WriteLine($"Failed to send participant left signal, error: {t.Exception?.Message}");
                    backgroundErrorHandler(t.Exception);
                }, TaskContinuationOptions.OnlyOnFaulted);
            }

            public void VideoSignalUserCancel()
            {
                DBService.VideoSignalUserCancel(CallWith, ConferenceId).ContinueWith(t =>
                {
                    Trace.WriteLine($"Failed to send user cancel signal, error: {t.Exception?.Message}");
                    backgroundErrorHandler(t.Exception);
                }, TaskContinuationOptions.OnlyOnFaulted);
            }

            public void VideoSignalCallFailure()
            {
                Trace.WriteLine("Cyvimex Signalling: VideoEngine_CallFailure");
                CallLogger.LogInfo("Cyvimex Signalling: VideoEngine_CallFailure");
                // The null-conditional covers the whole chain, so with no DBService nothing is
                // sent and no continuation is attached.
                DBService?.VideoSignalCallFailed(CallWith, ConferenceId).ContinueWith(t =>
                {
                    Trace.WriteLine($"SignallingVideoService:CallFailed() failed, error: {t.Exception?.Message}");
                    backgroundErrorHandler(t.Exception);
                }, TaskContinuationOptions.OnlyOnFaulted);
            }

            public void VideoSignalUserHangUp()
            {
                DBService?.VideoSignalUserHangUp(CallWith, ConferenceId).ContinueWith(t =>
                {
                    Trace.WriteLine("SignallingVideoService:EndCall() VideoSignalUserHangUp faulted");
                    backgroundErrorHandler(t.Exception);
                }, TaskContinuationOptions.OnlyOnFaulted);
            }

            /// <summary>
            /// Requires RequiredAuthenticationLevelRemote to hold a value, since .Value is read in
            /// both branches.
            /// </summary>
            internal void RemoteLocallyAuthenticated(bool success)
            {
                if (success)
                {
                    DBService?.VideoSignalLogAuthSucceeded(CallWith, ConferenceId, RequiredAuthenticationLevelRemote.Value);
                }
                else
                {
                    DBService?.VideoSignalLogAuthFailed(CallWith, ConferenceId, RequiredAuthenticationLevelRemote.Value);
                }
            }

            /// <summary>
            /// Names are matched exactly and case-sensitively against the list below.
            /// </summary>
            private bool IsVideoProviderDeprecated(string remoteVideoProviderName) => deprecatedVideoProviderNames.Contains(remoteVideoProviderName);

            private static readonly string[] deprecatedVideoProviderNames = new string[] { "Vidyo" };

            /// <summary>
            /// Only Outgoing changes behaviour: VideoAnswered overwrites the remote authentication
            /// state only for outgoing calls.
            /// </summary>
            public enum CallTypes
            {
                Incoming,
                Outgoing
            }

            /// <summary>
            /// Authenticating is set by IncomingCall or VideoAnswered. Authenticated is set only by
            /// RemoteAuthenticated(), and VideoAnswered never overwrites it.
            /// </summary>
            public enum RemoteAuthenticationStates
            {
                None,
                Authenticating,
                Authenticated
            }
        }

        /// <summary>
        /// Triggers grouped by origin. UI* come from the public UI methods and VideoEngine* from
        /// engine events. Notified* come from back-end calls such as IncomingCall, VideoAnswered
        /// and EndCall(conferenceId, reason). *Signalled and *SignallingFailed come from this
        /// service's own requests completing. Timeout comes from OnTimeout.
        /// </summary>
        private enum Signal
        {
            UIStartCall,
            UIEndCall,
            UIAcceptCall,

            VideoEngineCallConnected,
            VideoEngineCallEnded,
            VideoEngineCallFailed,
            VideoEngineLocalMediaConnected,

            NotifiedVideoAnswered,
            NotifiedEndCall,
            NotifiedIncomingCall,

            StartCallSignalled,
            StartCallSignallingFailed,

            AcceptCallSignalled,
            AcceptCallSignallingFailed,
            Timeout,
            RejectNoPermission,

            CallAuthenticated,
            CallAuthenticatingFailed,
            CallAuthenticatingFailedTimeout,
            NotifiedAuthenticatingFailed,
            NotifiedAuthenticatingFailedTimeout,
            NotifiedVideoProviderUnknown,
            NotifiedVideoProviderDeprecated,
            NotifiedRemoteAuthenticated,
            NotifiedFallbackAuthRequested,
            NotifiedRequiredAuthImageIsMissing,
            NotifiedCallCancelled,
        }

        /// <summary>
        /// The superstate hierarchy comes only from the SubstateOf calls in the constructor; the
        /// grouping and order of names here mean nothing to Stateless. The enum is protected so
        /// subclasses can refer to states.
        /// </summary>
        protected enum SignallingState
        {
            Disconnected,
            DisconnectedByRejection,
            DisconnectedByRemoteRejection,
            DisconnectedByLocalRequest,
            DisconnectedByRemoteRequest,
            DisconnectedByAnswerElsewhere,
            DisconnectedByIncomingCallTimeout,
            DisconnectedByCallingOutTimeout,
            DisconnectedByError,
            DisconnectedByRemoteCancel,
            DisconnectedByLocalRejectionNoPermission,

            Signalling,
            CallingOut,
            CallingOutWaitingForAnswer,
            CallingOutRemoteAnswered,

            ConnectingCallingOut,
            CallingOutSignalled,
            CallingOutSignalledWaitingForAnswer,
            CallingOutSignalledRemoteAnswered,
            CallingOutWaitingForRemoteAuthentication,
            CallingOutFullyAuthenticated,

            IncomingCall,
            AnsweringCall,
            AnsweringCallSignalled,

            Connecting,
            Connected,

            Disconnecting,
            DisconnectingByRemoteRequest,
            DisconnectingByLocalRequest,
            DisconnectingByRemoteRejection,
            DisconnectingByCallingOutTimeout,
            
            EarlyCancellingCallingOut,
            EarlyCancellingAnsweringCall,

            LocallyAuthenticating,
            AnsweringCallWaitingForRemoteAuthentication,
            AnsweringCallFullyAuthenticated,

            DisconnectedByLocalAuthenticationFailed,
            DisconnectedByLocalAuthenticationFailedTimeout,

            CallingOutRemoteAuthenticating,
            DisconnectingByRemoteAuthenticationFailure,
            DisconnectedByRemoteAuthenticationTimeout,
            DisconnectedByLocalRequestDelayedBySignalling,
            DisconnectedByRemoteAuthenticationFailure,
            
            DisconnectedByProviderNotSupportedByServer,//VideoProvider not accepted from the server.
            DisconnectingByProviderUnknownToRemote,
            DisconnectedByProviderUnknownToRemote,
            DisconnectingByProviderDeprecatedByRemote,
            DisconnectedByProviderDeprecatedByRemote,  //VideoProvider confirmed deprecated by remote, but not from the server.
            DisconnectingByProviderNotSupportedLocally,
            DisconnectedByProviderNotSupportedLocally,

            DisconnectingByRequiredAuthImageIsMissingRemote,
            DisconnectedByRequiredAuthImageIsMissingRemote,
            DisconnectingByRequiredAuthImageIsMissingLocally,
            DisconnectedByRequiredAuthImageIsMissingLocally,

            DisconnectingByAnsweringCallTimeout,
            CallingOutLocallyAuthenticated,
            DisconnectingByRemoteCancel
        }
    }
}
