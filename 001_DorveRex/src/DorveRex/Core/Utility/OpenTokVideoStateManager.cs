/*
 * Runs one OpenTok video call with a session-level Stateless state machine. That machine is driven
 * by Connect and Disconnect calls and by callbacks from the engine wrapper, and it creates its own
 * state machine for the local publisher and one for each remote stream. Triggers are fired inside
 * stateLock.ChangeState, and entry actions hand their wrapper calls and public events to
 * stateLock.Postpone. After every session transition the session state, with its disconnecting
 * substates collapsed, is pushed to all media managers, which report back through their Failed and
 * Destroyed events. On reaching SessionDestroyed, desiredState, the retry counter and the first
 * recorded end reason decide between reconnecting and raising CallEnded.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using DorveRex.Core.Interfaces;
using JaltaLin.Contracts;
using BRAMETRO.Threading;
using BRAMETRO.Threading.Interfaces;
using Stateless;

namespace DorveRex.Core.Utility
{
    /// <summary>
    /// The public methods only record intent and fire Desired. All later progress comes from
    /// wrapper callbacks and configured timeouts, so none of these calls waits until a call is up
    /// or down.
    /// </summary>
    public class OpenTokVideoStateManager : IVideoEngine
    {
        public const string ProviderName = "OpenTok";
        /// <summary>
        /// Raised each time the session enters ConnectedToMedia. A call that drops back to
        /// ConnectingToMedia and then recovers raises it again.
        /// </summary>
        public event Action CallConnected;
        public event Action LocalMediaConnected;
        /// <summary>
        /// Raised when the last remote manager removes itself, or when DestroyAllRemoteMedia clears
        /// a set that was not empty.
        /// </summary>
        public event Action ParticipantLeft;
        /// <summary>
        /// Raised when a media failure leaves no retries, or immediately when local media access is
        /// denied.
        /// </summary>
        public event Action CallFailure;
        /// <summary>
        /// Carries the first end reason recorded during the call. It is raised only when
        /// SessionDestroyed is entered without a pending reconnect.
        /// </summary>
        public event Action<VideoEngineCallEndReason> CallEnded;
        public event Action<bool> LoggedIn;

        /// <summary>
        /// Read once, when the constructor configures the state timeouts. Assigning it after
        /// construction does not change the timeouts already set on ConnectingToSession,
        /// DisconnectingFromMedia, DisconnectingFromSession and DestroyingSession.
        /// </summary>
        public TimeSpan OperationTimeout = TimeSpan.FromSeconds(30);
        public TimeSpan DisconnectingTimeout = TimeSpan.FromMinutes(2);

        public event Action<string> DebugInfo;

        /// <summary>
        /// The same instance is passed to every media manager. Session and media machines therefore
        /// change state through one lock and queue their deferred work in one place.
        /// </summary>
        private readonly StateLock stateLock;
        private readonly ITimeProvider timeProvider;
        /// <summary>
        /// The logger given to the constructor. _Logger is switched to a per-conference sub-logger
        /// when session connecting starts, and is set back to this one just before CallEnded is
        /// raised.
        /// </summary>
        private readonly ILogger anonymousLogger;
        private readonly IOpenTokVideoEngineWrapper videoEngineWrapper;

        public string VideoProviderName => ProviderName;

        private ILogger _Logger;
        /// <summary>
        /// Written by Connect and read when ConnectingToSession is entered. A reconnect therefore
        /// always uses the parameters from the most recent Connect call.
        /// </summary>
        private ConnectionParams nextConnectionParams = null;
        private readonly StateMachine<SessionState, OpenTokVideoSessionState> sessionStateMachine;

        /// <summary>
        /// Connect and Disconnect come from callers. Reconnect is set by a repeated Connect or by a
        /// failure that still has retries left. Most transition guards read this value.
        /// </summary>
        private VideoDesiredState desiredState = VideoDesiredState.Disconnect;
        /// <summary>
        /// Attempts left before a media or session failure is reported as CallFailure. It is reset
        /// to connectingFailedRetryCount whenever SessionDestroyed is entered without Reconnect
        /// pending.
        /// </summary>
        private int currentConnectingFailedRetryCount;
        /// <summary>
        /// Only the first reason set through TrySetCallEndReason is kept. It is cleared on entering
        /// SessionDestroyed, so the next call starts without a reason.
        /// </summary>
        private VideoEngineCallEndReason? callEndReason = null;
        private readonly int connectingFailedRetryCount = 1;
        /// <summary>
        /// Null outside the media phase. It is created on entering ConnectingToMedia and set to
        /// null once its Destroyed event is handled. Whether it is null is part of the exit guard
        /// of DisconnectingFromMedia.
        /// </summary>
        private LocalMediaStateManager localStateManager = null;
        /// <summary>
        /// Keyed by OpenTok stream id. Entries are added only when a stream reports StreamPublished
        /// and removed when that manager raises Destroyed. The count drives several session guards.
        /// </summary>
        private readonly Dictionary<string, RemoteMediaStateManager> remoteStateManagers = new Dictionary<string, RemoteMediaStateManager>();

        public OpenTokVideoStateManager(
            IOpenTokVideoEngineWrapper videoEngineWrapper,
            ILogger logger,
            int connectingFailedRetryCount = 1,
            ITimeProvider timeProvider = null,
            Action<Exception> backgroundErrorHandler = null)
        {
            anonymousLogger = logger;
            _Logger = anonymousLogger;
            // When no handler is supplied, background errors are traced, logged with only the
            // first stack line, and turned into an Error trigger. Error moves the session toward
            // SessionFailed from the states that permit it.
            stateLock = new StateLock(backgroundErrorHandler ?? (e =>
            {
                Trace.WriteLine($"OpenTok video state error: {e.Message}, stack: {e.StackTrace}");
                _Logger.LogError($"OpenTok video state error: {e.Message}, at {e.StackTrace.Split('\n').FirstOrDefault()}");
                Fire(OpenTokVideoSessionState.Error);
            }));
            this.connectingFailedRetryCount = connectingFailedRetryCount;
            // The counter starts full. With the default of 1, the first media failure already
            // exhausts it.
            this.currentConnectingFailedRetryCount = this.connectingFailedRetryCount;
            this.videoEngineWrapper = videoEngineWrapper;
            this.timeProvider = timeProvider ?? new DefaultTimeProvider();
            // Each wrapper callback ends up inside stateLock.ChangeState, either directly or
            // through Fire, before it touches either machine.
            videoEngineWrapper.SessionStateChanged += OnSessionStateChanged;
            videoEngineWrapper.LocalMediaStateChanged += OnLocalMediaStateChanged;
            videoEngineWrapper.RemoteMediaStateChanged += OnRemoteMediaStateChanged;
            videoEngineWrapper.DebugInfo += s => DebugInfo?.Invoke(s);

            // Stateless does not run the entry action of the initial state. Construction therefore
            // neither raises CallEnded nor starts a reconnect.
            sessionStateMachine = new StateMachine<SessionState, OpenTokVideoSessionState>(SessionState.SessionDestroyed);
            // Replaces Stateless's default of throwing on a trigger the current state does not
            // accept. Such triggers are only logged, for example the change notifications fired
            // while DisconnectingFromSession tears media down.
            sessionStateMachine.OnUnhandledTrigger((cs, ds) =>
            {
                Trace.WriteLine($"OpenTok video state unhandled: {ds} at {cs} (localStateManager is{(localStateManager != null ? " not" : "")} null, RemoteMediaCount: {RemoteMediaCount})");
                _Logger.LogWarning($"OpenTok video state unhandled: {ds} at {cs} (localStateManager is{(localStateManager != null ? " not" : "")} null, RemoteMediaCount: {RemoteMediaCount})");
            });
            // After every session transition, each media manager receives the new state. All
            // DisconnectingFromMedia substates are collapsed to DisconnectingFromMedia first,
            // because the managers' lookup tables and guards key on that value.
            sessionStateMachine.OnTransitioned(t =>
            {
                Trace.WriteLine($"OpenTok video state received: {t.Trigger} and went to: {t.Destination}");
                _Logger.LogInfo($"OpenTok video state received: {t.Trigger} and went to: {t.Destination}");
                var transitionSubstate = GetSessionStateForMediaManager(t.Destination);
                foreach (var mediaManager in AllMediaStateManagers)
                {
                    mediaManager.SetSessionState(transitionSubstate);
                }
            });

            sessionStateMachine.Configure(SessionState.SessionDestroyed)
                .OnEntry(() =>
                {
                    // Example with connectingFailedRetryCount = 2: after the first failure
                    // desiredState is Reconnect, it becomes Connect here, the counter stays at 1,
                    // and OnReconnecting is queued. After the second failure desiredState is
                    // Disconnect, the counter is reset to 2, and CallEnded is queued.
                    if (desiredState == VideoDesiredState.Reconnect)
                    {
                        desiredState = VideoDesiredState.Connect;
                    }
                    else
                    {
                        currentConnectingFailedRetryCount = connectingFailedRetryCount;
                    }

                    if (desiredState == VideoDesiredState.Connect)
                    {
                        stateLock.Postpone(OnReconnecting);
                    }
                    else
                    {
                        // The reason is copied into a local before callEndReason is cleared below,
                        // so the postponed OnDestroyed still sees the value from this call.
                        var localCallEndReason = callEndReason.GetValueOrDefault();
                        stateLock.Postpone(() => OnDestroyed(localCallEndReason));
                    }
                    callEndReason = null;
                })
                .PermitIf(OpenTokVideoSessionState.Desired, SessionState.ConnectingToSession, () => desiredState == VideoDesiredState.Connect);

            // Waits for the wrapper to report Connected, Error or the timeout.
            sessionStateMachine.Configure(SessionState.ConnectingToSession)
                .OnEntry(() => stateLock.Postpone(OnStartConnectingToSession))
                .Ignore(OpenTokVideoSessionState.Desired)
                .PermitIf(OpenTokVideoSessionState.Connected, SessionState.ConnectingToMedia, () => desiredState != VideoDesiredState.Disconnect && desiredState != VideoDesiredState.Reconnect)
                .PermitIf(OpenTokVideoSessionState.Connected, SessionState.DisconnectingFromSession, () => desiredState == VideoDesiredState.Disconnect || desiredState == VideoDesiredState.Reconnect)
                .Permit(OpenTokVideoSessionState.Error, SessionState.SessionFailed)
                .Permit(OpenTokVideoSessionState.Timeout, SessionState.SessionFailed)
                .OnTimeout(OperationTimeout, () => Fire(OpenTokVideoSessionState.Timeout), this.timeProvider);

            // A superstate that is never entered directly. It holds the exits shared by
            // ConnectingToMedia and ConnectedToMedia, and Stateless checks these after the
            // substate's own rules.
            sessionStateMachine.Configure(SessionState.WithMedia)
                .PermitIf(OpenTokVideoSessionState.Desired, SessionState.DisconnectingFromMediaByLocalRequest, () => desiredState == VideoDesiredState.Disconnect)
                .Permit(OpenTokVideoSessionState.LocalMediaFailed, SessionState.DisconnectingFromMediaOnFailure)
                .Permit(OpenTokVideoSessionState.MediaAccessDenied, SessionState.DisconnectingFromMediaOnAccessDenied)
                .PermitIf(OpenTokVideoSessionState.RemoteMediaStateChanged, SessionState.DisconnectingFromMediaByRemoteRequest, () => RemoteMediaCount == 0)
                .Permit(OpenTokVideoSessionState.RemoteMediaFailed, SessionState.DisconnectingFromMediaOnFailure)
                .Permit(OpenTokVideoSessionState.Error, SessionState.SessionFailed);

            // Entered once the session is connected, and again whenever some media falls out of
            // its connected state.
            sessionStateMachine.Configure(SessionState.ConnectingToMedia)
                .SubstateOf(SessionState.WithMedia)
                .OnEntry(() => stateLock.Postpone(OnStartConnectingToMedia))
                .IgnoreIf(OpenTokVideoSessionState.LocalMediaStateChanged, () => !IsAllMediaConnected)
                .PermitIf(OpenTokVideoSessionState.LocalMediaStateChanged, SessionState.ConnectedToMedia, () => IsAllMediaConnected && 0 < RemoteMediaCount)
                .IgnoreIf(OpenTokVideoSessionState.RemoteMediaStateChanged, () => !IsAllMediaConnected && 0 < RemoteMediaCount)
                .PermitIf(OpenTokVideoSessionState.RemoteMediaStateChanged, SessionState.ConnectedToMedia, () => IsAllMediaConnected && 0 < RemoteMediaCount);

            // Any media manager leaving Published or Subscribed sends the session back to
            // ConnectingToMedia, which queues OnStartConnectingToMedia again.
            sessionStateMachine.Configure(SessionState.ConnectedToMedia)
                .SubstateOf(SessionState.WithMedia)
                .OnEntry(() => stateLock.Postpone(OnConnectedToMedia))
                .IgnoreIf(OpenTokVideoSessionState.LocalMediaStateChanged, () => IsAllMediaConnected)
                .PermitIf(OpenTokVideoSessionState.LocalMediaStateChanged, SessionState.ConnectingToMedia, () => !IsAllMediaConnected)
                .IgnoreIf(OpenTokVideoSessionState.RemoteMediaStateChanged, () => IsAllMediaConnected && 0 < RemoteMediaCount)
                .PermitIf(OpenTokVideoSessionState.RemoteMediaStateChanged, SessionState.ConnectingToMedia, () => !IsAllMediaConnected && 0 < RemoteMediaCount);


            // As a substate of DestroyingSession, entering it runs DestroyingSession's queued
            // DestroySession first and then the failure handler. Media managers receive
            // SessionFailed as SessionError and go straight to their Destroying states.
            sessionStateMachine.Configure(SessionState.SessionFailed)
                .SubstateOf(SessionState.DestroyingSession)
                .OnEntry(OnDisconnectingFromMediaOnFailure);

            // A superstate for the four disconnect reasons. It is left only when the local manager
            // is gone and no remote managers remain. The timeout moves on to
            // DisconnectingFromSession even if media never reports back.
            sessionStateMachine.Configure(SessionState.DisconnectingFromMedia)
                .PermitIf(OpenTokVideoSessionState.RemoteMediaStateChanged, SessionState.DisconnectingFromSession, () => localStateManager == null && RemoteMediaCount == 0)
                .PermitIf(OpenTokVideoSessionState.LocalMediaStateChanged, SessionState.DisconnectingFromSession, () => localStateManager == null && RemoteMediaCount == 0)
                .Permit(OpenTokVideoSessionState.Error, SessionState.SessionFailed)
                .Permit(OpenTokVideoSessionState.Timeout, SessionState.DisconnectingFromSession)
                .OnTimeout(OperationTimeout, () => Fire(OpenTokVideoSessionState.Timeout), this.timeProvider);

            // A remote hangup sets desiredState to Disconnect, so reaching SessionDestroyed raises
            // CallEnded with RemoteHungUp instead of reconnecting, unless an earlier reason was
            // already recorded.
            sessionStateMachine.Configure(SessionState.DisconnectingFromMediaByRemoteRequest)
                .SubstateOf(SessionState.DisconnectingFromMedia)
                .OnEntry(() =>
                {
                    TrySetCallEndReason(VideoEngineCallEndReason.RemoteHungUp);
                    desiredState = VideoDesiredState.Disconnect;
                });

            // Entered from WithMedia when Disconnect fires Desired. The managers then receive
            // SessionDisconnecting and unpublish or unsubscribe.
            sessionStateMachine.Configure(SessionState.DisconnectingFromMediaByLocalRequest)
                .SubstateOf(SessionState.DisconnectingFromMedia)
                .OnEntry(() =>
                {
                    TrySetCallEndReason(VideoEngineCallEndReason.LocalHungUp);
                    desiredState = VideoDesiredState.Disconnect;
                });

            // Reached from WithMedia on LocalMediaFailed or RemoteMediaFailed. The entry action
            // decides between retrying and giving up.
            sessionStateMachine.Configure(SessionState.DisconnectingFromMediaOnFailure)
                .SubstateOf(SessionState.DisconnectingFromMedia)
                .OnEntry(OnDisconnectingFromMediaOnFailure);

            // Access denied never retries. It always reports CallFailure and ends the call.
            sessionStateMachine.Configure(SessionState.DisconnectingFromMediaOnAccessDenied)
                .SubstateOf(SessionState.DisconnectingFromMedia)
                .OnEntry(OnDisconnectingFromMediaOnAccessDenied);


            // If the wrapper never reports Disconnected, the timeout fires that trigger itself so
            // teardown still proceeds.
            sessionStateMachine.Configure(SessionState.DisconnectingFromSession)
                .OnEntry(() => stateLock.Postpone(OnStartDisconnectingFromSession))
                .Permit(OpenTokVideoSessionState.Disconnected, SessionState.DestroyingSession)
                .Permit(OpenTokVideoSessionState.Error, SessionState.SessionFailed)
                .OnTimeout(OperationTimeout, () => Fire(OpenTokVideoSessionState.Disconnected), this.timeProvider);

            // The timeout fires Destroyed on its own, so SessionDestroyed is always reached after
            // OperationTimeout at most.
            sessionStateMachine.Configure(SessionState.DestroyingSession)
                .OnEntry(() => stateLock.Postpone(OnStartDestroyingSession))
                .Permit(OpenTokVideoSessionState.Destroyed, SessionState.SessionDestroyed)
                .OnTimeout(OperationTimeout, () => Fire(OpenTokVideoSessionState.Destroyed), this.timeProvider);
        }
        /// <summary>
        /// Stores the parameters and updates desiredState under the lock, then leaves the session
        /// machine to act on Desired in whatever state it is in.
        /// </summary>
        public void Connect(string token, string currentConfId, string serverAddress, string apiKey,
            IVideoConnectionSettings settings)
        {
            stateLock.ChangeState(() =>
            {
                // Settings that are not the concrete settings type the wrapper takes, including
                // null, are replaced by a new default settings object.
                nextConnectionParams = new ConnectionParams(token, currentConfId, serverAddress, apiKey, settings as VidyoConnectionSettings ?? new VidyoConnectionSettings());
                // A second Connect while one is desired becomes Reconnect: the current session is
                // torn down and then connected again with the new parameters. A Connect after
                // Disconnect, or after Reconnect, is plain Connect.
                desiredState = (desiredState == VideoDesiredState.Connect) ? VideoDesiredState.Reconnect : VideoDesiredState.Connect;
                sessionStateMachine.Fire(OpenTokVideoSessionState.Desired);
            });
        }

        /// <summary>
        /// Takes effect from ConnectingToSession, once Connected arrives, and from WithMedia. In
        /// other states Desired is ignored or logged as unhandled, while desiredState still steers
        /// the later guards.
        /// </summary>
        public void Disconnect()
        {
            stateLock.ChangeState(() =>
            {
                desiredState = VideoDesiredState.Disconnect;
                sessionStateMachine.Fire(OpenTokVideoSessionState.Desired);
            });
        }

        /// <summary>
        /// No engine call is made; success is reported at once and synchronously.
        /// </summary>
        public void Login()
        {
            _Logger.LogInfo("Login");
            LoggedIn?.Invoke(true);
        }

        public void Logout()
        {
            _Logger.LogInfo("Logout");
        }

        public void SetUserName(string currentUserName)
        {
        }


        /// <summary>
        /// Delegates to the wrapper and does not touch either state machine.
        /// </summary>
        public string CreateConferenceId() => videoEngineWrapper.CreateConferenceId();

        private void OnStartDestroyingSession()
        {
            Trace.WriteLine("OpenTok manager: OnStartDestroyingSession");
            videoEngineWrapper.DestroySession();
        }

        /// <summary>
        /// After asking the wrapper to disconnect, any remaining local or remote managers are
        /// dropped directly, so no media manager survives into session destruction. The null
        /// argument is fine because OnLocalMediaDestroyed ignores its parameter.
        /// </summary>
        private void OnStartDisconnectingFromSession()
        {
            Trace.WriteLine("OpenTok manager: OnStartDisconnectingFromSession");
            videoEngineWrapper.DisconnectFromSession();
            if (localStateManager != null)
            {
                OnLocalMediaDestroyed(null);
            }
            if (0 < remoteStateManagers.Count)
            {
                DestroyAllRemoteMedia();
            }
        }

        /// <summary>
        /// Runs directly as an entry action of SessionFailed and of
        /// DisconnectingFromMediaOnFailure, not postponed. desiredState is therefore already
        /// decided when SessionDestroyed's entry reads it.
        /// </summary>
        private void OnDisconnectingFromMediaOnFailure()
        {
            Trace.WriteLine("OpenTok manager: OnDisconnectingFromMediaOnFailure");
            TrySetCallEndReason(VideoEngineCallEndReason.ConnectingFailed);
            currentConnectingFailedRetryCount--;

            // With the default count of 1 the decrement gives 0, so the first failure gives up,
            // sets Disconnect and raises CallFailure. With 3, the first two failures reconnect.
            if (0 < currentConnectingFailedRetryCount)
            {
                desiredState = VideoDesiredState.Reconnect;
            }
            else
            {
                desiredState = VideoDesiredState.Disconnect;
                stateLock.Postpone(OnConnectingFailed);
            }
        }

        private void OnDisconnectingFromMediaOnAccessDenied()
        {
            Trace.WriteLine("OpenTok manager: OnDisconnectingFromMediaOnAccessDenied");
            TrySetCallEndReason(VideoEngineCallEndReason.MediaAccessDenied);
            desiredState = VideoDesiredState.Disconnect;
            stateLock.Postpone(OnConnectingFailed);
        }

        private void OnConnectingFailed()
        {
            Trace.WriteLine("OpenTok manager: OnConnectingFailed");
            _Logger.LogError("OpenTok manager: OnConnectingFailed");
            CallFailure?.Invoke();
        }

        private void OnConnectedToMedia()
        {
            Trace.WriteLine($"OpenTok manager: OnConnectedToMedia");
            CallConnected?.Invoke();
        }

        /// <summary>
        /// A new manager only stores the session state in its constructor and fires nothing. The
        /// explicit SetSessionState sends SessionConnecting, which starts publishing. For an
        /// existing manager, the same event is resent and ignored if it is already published.
        /// </summary>
        private void OnStartConnectingToMedia()
        {
            Trace.WriteLine($"OpenTok manager: OnStartConnectingToMedia");
            stateLock.ChangeState(() =>
            {
                EnsureLocalStateManagerCreated();
                localStateManager?.SetSessionState(GetSessionStateForMediaManager(sessionStateMachine.State));
            });
        }

        /// <summary>
        /// Keeps the earliest reason. A local hangup that runs into a later failure still ends with
        /// LocalHungUp.
        /// </summary>
        private void TrySetCallEndReason(VideoEngineCallEndReason reason)
        {
            if (!callEndReason.HasValue)
            {
                callEndReason = reason;
            }
        }

        /// <summary>
        /// The wrapper's session callbacks arrive as session triggers such as Connected,
        /// Disconnected, Destroyed or Error, and go through Fire so they run under the lock.
        /// </summary>
        private void OnSessionStateChanged(OpenTokVideoSessionState newState)
        {
            Trace.WriteLine($"OpenTok manager: OnSessionStateChanged(newState: {newState}");
            Fire(newState);
        }

        private void OnRemoteMediaStateChanged(string streamId, OpenTokRemoteMediaState newState)
        {
            Trace.WriteLine($"OpenTok manager: OnRemoteMediaStateChanged(streamId: {streamId}, newState: {newState})");
            stateLock.ChangeState(() =>
            {
                // Null means an unknown stream reported something other than StreamPublished. The
                // report is dropped and no session trigger fires.
                var stateManager = GetRemoteStateManager(streamId, newState);
                if (stateManager != null)
                {
                    stateManager.SetRemoteMediaState(newState);
                    sessionStateMachine.Fire(OpenTokVideoSessionState.RemoteMediaStateChanged);
                }
            });
        }

        /// <summary>
        /// Before a local manager exists, the media state itself is dropped, but the session is
        /// still told that local media changed so its guards are re-evaluated.
        /// </summary>
        private void OnLocalMediaStateChanged(OpenTokLocalMediaState newState)
        {
            Trace.WriteLine($"OpenTok manager: OnLocalMediaStateChanged(newState: {newState})");
            stateLock.ChangeState(() =>
            {
                localStateManager?.SetLocalMediaState(newState);
                sessionStateMachine.Fire(OpenTokVideoSessionState.LocalMediaStateChanged);
            });
        }

        /// <summary>
        /// Created lazily on entering ConnectingToMedia, with the session state it will start from.
        /// Its Published event drives the public LocalMediaConnected.
        /// </summary>
        private void EnsureLocalStateManagerCreated()
        {
            if (localStateManager == null)
            {
                localStateManager = new LocalMediaStateManager(stateLock, videoEngineWrapper, timeProvider, GetSessionStateForMediaManager(sessionStateMachine.State));
                localStateManager.Failed += OnLocalMediaFailed;
                localStateManager.Destroyed += OnLocalMediaDestroyed;
                localStateManager.Published += OnLocalMediaPublished;
            }
        }

        private void OnLocalMediaPublished()
        {
            Trace.WriteLine($"OpenTok manager: OnLocalMediaPublished");
            LocalMediaConnected?.Invoke();
        }

        private void OnLocalMediaFailed(string ignoredStreamId, MediaFailureReason reason)
        {
            Trace.WriteLine($"OpenTok manager: OnLocalMediaFailed");
            _Logger.LogError("OpenTok manager: OnLocalMediaFailed");
            // Access denied takes the session to the path that never retries. Any other reason
            // takes the retry-counting failure path.
            Fire(reason == MediaFailureReason.AccessDenied ? OpenTokVideoSessionState.MediaAccessDenied : OpenTokVideoSessionState.LocalMediaFailed);
        }

        /// <summary>
        /// The null check makes repeated calls harmless. The manager's own Destroyed event and
        /// OnStartDisconnectingFromSession can both arrive, and only the first one fires
        /// LocalMediaStateChanged.
        /// </summary>
        private void OnLocalMediaDestroyed(string ignoredStreamId)
        {
            Trace.WriteLine($"OpenTok manager: OnLocalMediaDestroyed");
            stateLock.ChangeState(() =>
            {
                if (localStateManager != null)
                {
                    localStateManager.Failed -= OnLocalMediaFailed;
                    localStateManager.Destroyed -= OnLocalMediaDestroyed;
                    localStateManager = null;
                    sessionStateMachine.Fire(OpenTokVideoSessionState.LocalMediaStateChanged);
                }
            });
        }

        /// <summary>
        /// Only a StreamPublished report creates a manager. It starts with the session state at
        /// that moment, which decides whether it subscribes at once or waits in Present.
        /// </summary>
        private RemoteMediaStateManager GetRemoteStateManager(string streamId, OpenTokRemoteMediaState newState)
        {
            if (!remoteStateManagers.TryGetValue(streamId, out var stateManager))
            {
                if (RemoteMediaStateManager.IsInitiatingState(newState))
                {
                    stateManager = new RemoteMediaStateManager(streamId, stateLock, videoEngineWrapper, timeProvider, GetSessionStateForMediaManager(sessionStateMachine.State));
                    stateManager.Failed += OnRemoteMediaFailed;
                    stateManager.Destroyed += OnRemoteMediaDestroyed;
                    remoteStateManagers.Add(streamId, stateManager);
                }
                else
                {
                    stateManager = null;
                }
            }
            return stateManager;
        }

        /// <summary>
        /// The last-stream flag is set inside the lock, and ParticipantLeft is raised only after
        /// ChangeState returns. Unknown stream ids are ignored.
        /// </summary>
        private void OnRemoteMediaDestroyed(string streamId)
        {
            Trace.WriteLine($"OpenTok manager: OnRemoteMediaDestroyed(streamId: {streamId})");
            var lastRemoteMediaDestroyed = false;
            stateLock.ChangeState(() =>
            {
                if (remoteStateManagers.TryGetValue(streamId, out var stateManager))
                {
                    stateManager.Failed -= OnRemoteMediaFailed;
                    stateManager.Destroyed -= OnRemoteMediaDestroyed;
                    remoteStateManagers.Remove(streamId);
                    lastRemoteMediaDestroyed = remoteStateManagers.Count == 0;
                    sessionStateMachine.Fire(OpenTokVideoSessionState.RemoteMediaStateChanged);
                }
            });
            if (lastRemoteMediaDestroyed)
            {
                ParticipantLeft?.Invoke();
            }
        }

        /// <summary>
        /// Handlers are detached before clearing, so later Destroyed or Failed events from the
        /// dropped managers no longer reach this class. One trigger and one ParticipantLeft are
        /// raised for the whole batch.
        /// </summary>
        private void DestroyAllRemoteMedia()
        {
            Trace.WriteLine($"OpenTok manager: DestroyAllRemoteMedia(RemoteMediaCount: {remoteStateManagers.Count})");
            var mediaExisted = false;
            stateLock.ChangeState(() =>
            {
                mediaExisted = 0 < remoteStateManagers.Count;
                if (mediaExisted)
                {
                    foreach (var stateManager in remoteStateManagers.Values)
                    {
                        stateManager.Failed -= OnRemoteMediaFailed;
                        stateManager.Destroyed -= OnRemoteMediaDestroyed;
                    }
                    remoteStateManagers.Clear();
                    sessionStateMachine.Fire(OpenTokVideoSessionState.RemoteMediaStateChanged);
                }
            });
            if (mediaExisted)
            {
                ParticipantLeft?.Invoke();
            }
        }

        /// <summary>
        /// The stream id is logged only. Every remote failure becomes the same session trigger,
        /// which WithMedia maps to the failure path.
        /// </summary>
        private void OnRemoteMediaFailed(string streamId, MediaFailureReason reason)
        {
            Trace.WriteLine($"OpenTok manager: OnRemoteMediaFailed(streamId: {streamId})");
            _Logger.LogError($"OpenTok manager: OnRemoteMediaFailed(streamId: {streamId})");
            Fire(OpenTokVideoSessionState.RemoteMediaFailed);
        }

        /// <summary>
        /// False while no local manager exists. With one published local manager and no remote
        /// managers it is true, but the guards that also require RemoteMediaCount &gt; 0 still
        /// block ConnectedToMedia.
        /// </summary>
        private bool IsAllMediaConnected => (localStateManager != null) && AllMediaStateManagers.All(m => m.IsConnected);
        private int RemoteMediaCount => remoteStateManagers.Count;
        /// <summary>
        /// Remote managers first, then the local one when present. Used for both the state
        /// broadcast and the connected check.
        /// </summary>
        private IEnumerable<IMediaStateManager> AllMediaStateManagers =>
            remoteStateManagers.Values.Concat(localStateManager != null ? new IMediaStateManager[] { localStateManager } : new IMediaStateManager[0]);

        /// <summary>
        /// Reconnect means tear the current session down, then connect again. SessionDestroyed's
        /// entry action turns it back into Connect.
        /// </summary>
        private enum VideoDesiredState
        {
            Disconnect,
            Connect,
            Reconnect
        }

        /// <summary>
        /// The single entry point for triggers fired from callbacks, timeouts and postponed work,
        /// so every such trigger runs under the lock.
        /// </summary>
        private void Fire(OpenTokVideoSessionState trigger)
        {
            stateLock.ChangeState(() => sessionStateMachine.Fire(trigger));
        }

        /// <summary>
        /// Scopes logging to the conference id from the last Connect, then asks the wrapper to join
        /// with the stored parameters.
        /// </summary>
        private void OnStartConnectingToSession()
        {
            Trace.WriteLine($"OpenTok manager: OnStartConnectingToSession");
            _Logger = anonymousLogger.CreateSubLogger(EventLogName.VideoCall, nextConnectionParams?.ConferenceId);
            videoEngineWrapper.ConnectToSession(nextConnectionParams.Token, nextConnectionParams.ConferenceId, nextConnectionParams.ServerAddress, nextConnectionParams.ApiKey, nextConnectionParams.Settings);
        }

        /// <summary>
        /// Resets logging to the base logger before reporting the end reason captured when
        /// SessionDestroyed was entered.
        /// </summary>
        private void OnDestroyed(VideoEngineCallEndReason reason)
        {
            _Logger = anonymousLogger;
            CallEnded?.Invoke(reason);
        }

        /// <summary>
        /// Runs as postponed work after SessionDestroyed has been entered with desiredState set to
        /// Connect, so Desired passes that state's guard and connecting starts again.
        /// </summary>
        private void OnReconnecting()
        {
            Fire(OpenTokVideoSessionState.Desired);
        }

        /// <summary>
        /// Checks the machine's current state rather than the argument. Any DisconnectingFromMedia
        /// substate is reported as DisconnectingFromMedia; every other state is passed through
        /// unchanged.
        /// </summary>
        private SessionState GetSessionStateForMediaManager(SessionState state)
        {
            return sessionStateMachine.IsInState(SessionState.DisconnectingFromMedia) ? SessionState.DisconnectingFromMedia : state;
        }

        /// <summary>
        /// The media managers subscribe or publish only while this is true. In the disconnecting
        /// state they unwind instead.
        /// </summary>
        private static bool DoesSessionWantToBeConnectedToMedia(SessionState state) =>
            (state == SessionState.ConnectingToMedia || state == SessionState.ConnectedToMedia);

        /// <summary>
        /// WithMedia and DisconnectingFromMedia are superstates only. Transitions target their
        /// substates, and IsInState on a superstate matches any of them.
        /// </summary>
        private enum SessionState
        {
            ConnectingToSession,
            WithMedia,
            ConnectingToMedia,
            ConnectedToMedia,
            DisconnectingFromMedia,
            DisconnectingFromSession,
            SessionFailed,
            DestroyingSession,
            SessionDestroyed,
            DisconnectingFromMediaByRemoteRequest,
            DisconnectingFromMediaByLocalRequest,
            DisconnectingFromMediaOnFailure,
            DisconnectingFromMediaOnAccessDenied
        }

        /// <summary>
        /// An immutable snapshot of one Connect call, so reconnects use exactly what was last
        /// requested.
        /// </summary>
        private class ConnectionParams
        {
            public ConnectionParams(string token, string conferenceId, string serverAddress, string apiKey, VidyoConnectionSettings settings)
            {
                Token = token;
                ConferenceId = conferenceId;
                ServerAddress = serverAddress;
                ApiKey = apiKey;
                Settings = settings;
            }
            public string Token { get; private set; }
            public string ConferenceId { get; private set; }
            public string ServerAddress { get; private set; }
            public string ApiKey { get; private set; }
            public VidyoConnectionSettings Settings { get; }
        }

        /// <summary>
        /// Tracks the single local publisher: publish when the session starts media, unpublish when
        /// it disconnects, then destroy. It reports Published, and on teardown Failed (when
        /// relevant) followed by Destroyed.
        /// </summary>
        private class LocalMediaStateManager : IMediaStateManager
        {
            private readonly StateLock stateLock;
            private readonly IOpenTokVideoEngineWrapper videoEngineWrapper;
            private readonly ITimeProvider timeProvider;
            /// <summary>
            /// Read in the constructor through DefineLocalStateMachine, so later assignments do not
            /// change the configured timeouts.
            /// </summary>
            public TimeSpan OperationTimeout = TimeSpan.FromSeconds(30);

            private readonly StateMachine<LocalMediaState, LocalMediaEvent> localStateMachine =
                new StateMachine<LocalMediaState, LocalMediaEvent>(LocalMediaState.Destroyed);

            /// <summary>
            /// Overwritten by the constructor argument before it is used.
            /// </summary>
            private SessionState currentSessionState = SessionState.ConnectingToMedia;

            public LocalMediaStateManager(
                StateLock stateLock,
                IOpenTokVideoEngineWrapper videoEngineWrapper,
                ITimeProvider timeProvider,
                SessionState sessionState)
            {
                this.stateLock = stateLock;
                this.videoEngineWrapper = videoEngineWrapper;
                this.timeProvider = timeProvider;
                currentSessionState = sessionState;
                DefineLocalStateMachine();
            }

            public bool IsConnected => localStateMachine.IsInState(LocalMediaState.Published);

            public event Action<string> Destroyed;

            public event Action<string, MediaFailureReason> Failed;

            public event Action Published;

            /// <summary>
            /// Only ConnectingToMedia, DisconnectingFromMedia and SessionFailed produce an event.
            /// Other states, such as ConnectedToMedia, only update the value the guards read.
            /// </summary>
            public void SetSessionState(SessionState sessionState)
            {
                currentSessionState = sessionState;
                if (sessionStateToEvent.TryGetValue(sessionState, out var eventBySessionState))
                {
                    localStateMachine.Fire(eventBySessionState);
                }
            }

            /// <summary>
            /// Local states missing from the table, if any, are ignored.
            /// </summary>
            public void SetLocalMediaState(OpenTokLocalMediaState state)
            {
                if (mediaStateToEvent.TryGetValue(state, out var eventByMediaState))
                {
                    localStateMachine.Fire(eventByMediaState);
                }
            }

            private void DefineLocalStateMachine()
            {
                // An empty handler swallows triggers the current state does not accept instead of
                // throwing. Repeated SessionConnecting while Published is one such case.
                localStateMachine.OnUnhandledTrigger((s, e) =>
                {
                });
                localStateMachine.OnTransitioned((t) =>
                {
                    Trace.WriteLine($"OpenTok local media event received: {t.Trigger} and went to: {t.Destination}");
                });

                // Destroyed is both the starting and the final state. Only SessionConnecting
                // starts publishing.
                localStateMachine.Configure(LocalMediaState.Destroyed)
                    .Permit(LocalMediaEvent.SessionConnecting, LocalMediaState.Publishing);
                localStateMachine.Configure(LocalMediaState.Publishing)
                    .OnEntry(() => stateLock.Postpone(OnStartPublishing))
                    .PermitIf(LocalMediaEvent.Published, LocalMediaState.Published, () => DoesSessionWantToBeConnectedToMedia(currentSessionState))
                    .PermitIf(LocalMediaEvent.Published, LocalMediaState.UnPublishing, () =>
                        currentSessionState == SessionState.DisconnectingFromMedia)
                    .Permit(LocalMediaEvent.PublishingFailed, LocalMediaState.PublishingFailed)
                    .Permit(LocalMediaEvent.MediaAccessDenied, LocalMediaState.MediaAccessDenied)
                    .Permit(LocalMediaEvent.SessionError, LocalMediaState.Destroying)
                    .OnTimeout(OperationTimeout, () => stateLock.ChangeState(() => localStateMachine.Fire(LocalMediaEvent.PublishingFailed)),
                                timeProvider);

                // SessionConnecting is not accepted here, which is why resending it from
                // OnStartConnectingToMedia has no effect.
                localStateMachine.Configure(LocalMediaState.Published)
                    .OnEntry(() => stateLock.Postpone(OnPublished))
                    .Permit(LocalMediaEvent.SessionDisconnecting, LocalMediaState.UnPublishing)
                    .Permit(LocalMediaEvent.PublishingFailed, LocalMediaState.PublishingFailed)
                    .Permit(LocalMediaEvent.SessionError, LocalMediaState.Destroying);

                localStateMachine.Configure(LocalMediaState.UnPublishing)
                    .OnEntry(() => stateLock.Postpone(OnStartUnPublishing))
                    .PermitIf(LocalMediaEvent.UnPublished, LocalMediaState.Destroying, () =>
                        currentSessionState == SessionState.DisconnectingFromMedia)
                    .PermitIf(LocalMediaEvent.UnPublished, LocalMediaState.Publishing, () =>
                        DoesSessionWantToBeConnectedToMedia(currentSessionState))
                    .Permit(LocalMediaEvent.SessionError, LocalMediaState.Destroying)
                    .OnTimeout(OperationTimeout, () => stateLock.ChangeState(() => localStateMachine.Fire(LocalMediaEvent.UnPublished)),
                                timeProvider);

                // Entry is shared with PublishingFailed and MediaAccessDenied because they are its
                // substates.
                localStateMachine.Configure(LocalMediaState.Destroying)
                    .OnEntry(() => stateLock.Postpone(OnStartDestroying))
                    .Permit(LocalMediaEvent.Destroyed, LocalMediaState.Destroyed);

                // Substates of Destroying, so entering them runs the destroy step while IsInState
                // still shows why destruction started.
                localStateMachine.Configure(LocalMediaState.PublishingFailed).SubstateOf(LocalMediaState.Destroying);
                localStateMachine.Configure(LocalMediaState.MediaAccessDenied).SubstateOf(LocalMediaState.Destroying);
            }

            private void OnStartPublishing()
            {
                videoEngineWrapper.PublishLocalMedia();
            }

            private void OnPublished()
            {
                Published?.Invoke();
            }

            private void OnStartUnPublishing()
            {
                videoEngineWrapper.UnPublishLocalMedia();
            }

            /// <summary>
            /// The failure reason is read before Destroyed fires, because afterwards the machine is
            /// in Destroyed and the substate is lost. Failed is raised before Destroyed, so the
            /// session reacts to the failure while the manager is still registered.
            /// </summary>
            private void OnStartDestroying()
            {
                MediaFailureReason? possibleReason = null;

                videoEngineWrapper.DestroyLocalMediaPublisher();
                stateLock.ChangeState(() =>
                {
                    if (localStateMachine.IsInState(LocalMediaState.PublishingFailed))
                    {
                        possibleReason = MediaFailureReason.Other;
                    }
                    else if (localStateMachine.IsInState(LocalMediaState.MediaAccessDenied))
                    {
                        possibleReason = MediaFailureReason.AccessDenied;
                    }
                    localStateMachine.Fire(LocalMediaEvent.Destroyed);
                });

                if (possibleReason.HasValue)
                {
                    // The local publisher has no stream id, and the session-side handler ignores
                    // this argument.
                    Failed?.Invoke(string.Empty, possibleReason.GetValueOrDefault());
                }

                Destroyed?.Invoke(string.Empty);
            }

            /// <summary>
            /// Maps engine-reported publisher states to events for the local machine.
            /// </summary>
            private static readonly Dictionary<OpenTokLocalMediaState, LocalMediaEvent> mediaStateToEvent =
                new Dictionary<OpenTokLocalMediaState, LocalMediaEvent>
                {
                    [OpenTokLocalMediaState.Published] = LocalMediaEvent.Published,
                    [OpenTokLocalMediaState.UnPublished] = LocalMediaEvent.UnPublished,
                    [OpenTokLocalMediaState.PublishingFailed] = LocalMediaEvent.PublishingFailed,
                    [OpenTokLocalMediaState.MediaAccessDenied] = LocalMediaEvent.MediaAccessDenied,
                };

            /// <summary>
            /// Session states that the local machine reacts to. The shared session machine pushes
            /// its collapsed state here after every transition.
            /// </summary>
            private static readonly Dictionary<SessionState, LocalMediaEvent> sessionStateToEvent =
                new Dictionary<SessionState, LocalMediaEvent>
                {
                    [SessionState.ConnectingToMedia] = LocalMediaEvent.SessionConnecting,
                    [SessionState.DisconnectingFromMedia] = LocalMediaEvent.SessionDisconnecting,
                    [SessionState.SessionFailed] = LocalMediaEvent.SessionError,
                };
            private enum LocalMediaEvent
            {
                Published,
                UnPublished,
                PublishingFailed,
                MediaAccessDenied,
                Destroyed,
                SessionConnecting,
                SessionDisconnecting,
                SessionError
            }

            private enum LocalMediaState
            {
                Publishing,
                Published,
                UnPublishing,
                PublishingFailed,
                Destroying,
                Destroyed,
                MediaAccessDenied
            }
        }

        /// <summary>
        /// Tracks one remote stream by id: subscribe while the session wants media, unsubscribe on
        /// disconnect or when the stream is dropped, then destroy. Returning to Destroyed raises
        /// Destroyed with the stream id.
        /// </summary>
        private class RemoteMediaStateManager : IMediaStateManager
        {
            public TimeSpan OperationTimeout = TimeSpan.FromSeconds(30);

            private readonly StateMachine<RemoteMediaState, RemoteMediaEvent> remoteStateMachine =
                new StateMachine<RemoteMediaState, RemoteMediaEvent>(RemoteMediaState.Destroyed);

            private SessionState currentSessionState;
            private readonly string streamId;
            private readonly StateLock stateLock;
            private readonly IOpenTokVideoEngineWrapper videoEngineWrapper;
            private readonly ITimeProvider timeProvider;

            public RemoteMediaStateManager(
                string streamId,
                StateLock stateLock,
                IOpenTokVideoEngineWrapper videoEngineWrapper,
                ITimeProvider timeProvider,
                SessionState sessionState)
            {
                this.streamId = streamId;
                this.stateLock = stateLock;
                this.videoEngineWrapper = videoEngineWrapper;
                this.timeProvider = timeProvider;
                currentSessionState = sessionState;
                DefineRemoteStateMachine();
            }

            /// <summary>
            /// Only a fully subscribed stream counts toward IsAllMediaConnected.
            /// </summary>
            public bool IsConnected => remoteStateMachine.IsInState(RemoteMediaState.Subscribed);

            public event Action<string> Destroyed;

            public event Action<string, MediaFailureReason> Failed;

            public void SetSessionState(SessionState sessionState)
            {
                currentSessionState = sessionState;
                if (sessionStateToEvent.TryGetValue(sessionState, out var eventBySessionState))
                {
                    remoteStateMachine.Fire(eventBySessionState);
                }
            }

            public void SetRemoteMediaState(OpenTokRemoteMediaState state)
            {
                if (mediaStateToEvent.TryGetValue(state, out var eventByMediaState))
                {
                    remoteStateMachine.Fire(eventByMediaState);
                }
            }

            /// <summary>
            /// Returns true only for StreamPublished.
            /// </summary>
            public static bool IsInitiatingState(OpenTokRemoteMediaState newState) =>
                newState == OpenTokRemoteMediaState.StreamPublished && newState != OpenTokRemoteMediaState.Subscribed;

            private void DefineRemoteStateMachine()
            {
                remoteStateMachine.OnUnhandledTrigger((s, e) =>
                {
                });
                remoteStateMachine.OnTransitioned(t =>
                {
                    Trace.WriteLine($"OpenTok remote media event received: {t.Trigger} and went to: {t.Destination}");
                });

                // Entry runs only on returning to Destroyed, never for the initial state. That is
                // when the owner is told to remove this manager.
                remoteStateMachine.Configure(RemoteMediaState.Destroyed)
                    .OnEntry(OnDestroyed)
                    .PermitIf(RemoteMediaEvent.StreamPublished, RemoteMediaState.Present, () => currentSessionState == SessionState.DisconnectingFromMedia)
                    .PermitIf(RemoteMediaEvent.StreamPublished, RemoteMediaState.Subscribing, () => DoesSessionWantToBeConnectedToMedia(currentSessionState));

                // A stream that appeared while the session was disconnecting media. It waits here
                // until the session either disconnects, which removes it, or connects again, which
                // starts subscribing.
                remoteStateMachine.Configure(RemoteMediaState.Present)
                    .Permit(RemoteMediaEvent.SessionDisconnecting, RemoteMediaState.Destroyed)
                    .Permit(RemoteMediaEvent.SessionConnecting, RemoteMediaState.Subscribing);

                // As with the local publisher, a subscription that completes while the session is
                // disconnecting is immediately unsubscribed. The timeout turns a slow subscribe
                // into SubscribingFailed.
                remoteStateMachine.Configure(RemoteMediaState.Subscribing)
                    .OnEntry(() => stateLock.Postpone(OnStartSubscribing))
                    .PermitIf(RemoteMediaEvent.Subscribed, RemoteMediaState.Subscribed, () => DoesSessionWantToBeConnectedToMedia(currentSessionState))
                    .PermitIf(RemoteMediaEvent.Subscribed, RemoteMediaState.UnSubscribing, () => currentSessionState == SessionState.DisconnectingFromMedia)
                    .Permit(RemoteMediaEvent.SubscribingFailed, RemoteMediaState.SubscribingFailed)
                    .Permit(RemoteMediaEvent.StreamDropped, RemoteMediaState.FinalUnSubscribing)
                    .Permit(RemoteMediaEvent.SessionError, RemoteMediaState.Destroying)
                    .OnTimeout(OperationTimeout, () => stateLock.ChangeState(() => remoteStateMachine.Fire(RemoteMediaEvent.SubscribingFailed)),
                                timeProvider);

                remoteStateMachine.Configure(RemoteMediaState.Subscribed)
                    .Permit(RemoteMediaEvent.StreamDropped, RemoteMediaState.FinalUnSubscribing)
                    .Permit(RemoteMediaEvent.SessionDisconnecting, RemoteMediaState.UnSubscribing)
                    .Permit(RemoteMediaEvent.SubscribingFailed, RemoteMediaState.SubscribingFailed)
                    .Permit(RemoteMediaEvent.SessionError, RemoteMediaState.Destroying);

                // After unsubscribing, the session state decides between destroying the subscriber
                // and subscribing again.
                remoteStateMachine.Configure(RemoteMediaState.UnSubscribing)
                    .OnEntry(() => stateLock.Postpone(OnStartUnSubscribing))
                    .PermitIf(RemoteMediaEvent.UnSubscribed, RemoteMediaState.Destroying, () => currentSessionState == SessionState.DisconnectingFromMedia)
                    .PermitIf(RemoteMediaEvent.UnSubscribed, RemoteMediaState.Subscribing, () => DoesSessionWantToBeConnectedToMedia(currentSessionState))
                    .Permit(RemoteMediaEvent.SessionError, RemoteMediaState.Destroying)
                    .OnTimeout(OperationTimeout, () => stateLock.ChangeState(() => remoteStateMachine.Fire(RemoteMediaEvent.UnSubscribed)),
                                timeProvider);

                // Used when the stream itself is gone, so unsubscribing always leads to
                // destruction, whatever the session state.
                remoteStateMachine.Configure(RemoteMediaState.FinalUnSubscribing)
                    .OnEntry(() => stateLock.Postpone(OnStartUnSubscribing))
                    .Permit(RemoteMediaEvent.UnSubscribed, RemoteMediaState.Destroying)
                    .Permit(RemoteMediaEvent.SessionError, RemoteMediaState.Destroying)
                    .OnTimeout(OperationTimeout, () => stateLock.ChangeState(() => remoteStateMachine.Fire(RemoteMediaEvent.UnSubscribed)), timeProvider);

                remoteStateMachine.Configure(RemoteMediaState.Destroying)
                    .OnEntry(() => stateLock.Postpone(OnStartDestroying))
                    .Permit(RemoteMediaEvent.Destroyed, RemoteMediaState.Destroyed);

                // A substate of Destroying, so OnStartDestroying can tell a failed subscribe apart
                // from a normal teardown.
                remoteStateMachine.Configure(RemoteMediaState.SubscribingFailed).SubstateOf(RemoteMediaState.Destroying);
            }

            private void OnStartSubscribing()
            {
                videoEngineWrapper.SubscribeToRemoteMedia(streamId);
            }

            private void OnStartUnSubscribing()
            {
                videoEngineWrapper.UnSubscribeFromRemoteMedia(streamId);
            }

            /// <summary>
            /// The failure flag is read before the subscriber is destroyed and before Destroyed
            /// fires. Failed is raised first, so the session takes the failure path while this
            /// stream is still counted.
            /// </summary>
            private void OnStartDestroying()
            {
                var wasFailed = stateLock.AnalyseState(
                    () => remoteStateMachine.IsInState(RemoteMediaState.SubscribingFailed));
                videoEngineWrapper.DestroyRemoteMediaSubscriber(streamId);

                if (wasFailed)
                {
                    // Inform of an (uncommon) subscribe connection failure / timeout
                    Failed?.Invoke(streamId, MediaFailureReason.Other);
                }

                stateLock.ChangeState(() =>
                {
                    remoteStateMachine.Fire(RemoteMediaEvent.Destroyed);
                });
            }

            private void OnDestroyed()
            {
                Destroyed?.Invoke(streamId);
            }

            /// <summary>
            /// Maps engine-reported stream states to remote events. Unmapped states are ignored.
            /// </summary>
            private static readonly Dictionary<OpenTokRemoteMediaState, RemoteMediaEvent> mediaStateToEvent =
                new Dictionary<OpenTokRemoteMediaState, RemoteMediaEvent>
                {
                    [OpenTokRemoteMediaState.Subscribed] = RemoteMediaEvent.Subscribed,
                    [OpenTokRemoteMediaState.UnSubscribed] = RemoteMediaEvent.UnSubscribed,
                    [OpenTokRemoteMediaState.StreamPublished] = RemoteMediaEvent.StreamPublished,
                    [OpenTokRemoteMediaState.StreamDropped] = RemoteMediaEvent.StreamDropped,
                    [OpenTokRemoteMediaState.SubscribingFailed] = RemoteMediaEvent.SubscribingFailed,
                };

            /// <summary>
            /// The same three session states as the local manager, so local and remote media react
            /// together to session connect, disconnect and failure.
            /// </summary>
            private static readonly Dictionary<SessionState, RemoteMediaEvent> sessionStateToEvent =
                new Dictionary<SessionState, RemoteMediaEvent>
                {
                    [SessionState.ConnectingToMedia] = RemoteMediaEvent.SessionConnecting,
                    [SessionState.DisconnectingFromMedia] = RemoteMediaEvent.SessionDisconnecting,
                    [SessionState.SessionFailed] = RemoteMediaEvent.SessionError,
                };

            private enum RemoteMediaState
            {
                Present,
                Subscribing,
                Subscribed,
                UnSubscribing,
                FinalUnSubscribing,
                SubscribingFailed,
                SessionFailed,
                Destroying,
                Destroyed
            }

            private enum RemoteMediaEvent
            {
                Subscribed,
                UnSubscribed,
                Destroyed,
                StreamDropped,
                SessionConnecting,
                SessionDisconnecting,
                SessionError,
                SubscribingFailed,
                StreamPublished
            }
        }

        /// <summary>
        /// The common surface that lets the session broadcast its state and check connectivity
        /// without knowing whether a manager is local or remote.
        /// </summary>
        private interface IMediaStateManager
        {
            void SetSessionState(SessionState sessionState);
            bool IsConnected { get; }
            event Action<string> Destroyed;
            event Action<string, MediaFailureReason> Failed;
        }

        /// <summary>
        /// AccessDenied is reported only by the local publisher. Remote failures always use Other.
        /// </summary>
        private enum MediaFailureReason
        {
            AccessDenied,
            Other
        }
    }
}
