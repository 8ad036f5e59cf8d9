/*
 * Unit tests for the signalling video services that run with no device, UI thread or server. Each
 * test gets a fresh service built from FakeEngine, a Recorder proxy for the database signalling
 * interface, and a ManualTimeProvider. Timeouts therefore fire only when a test moves the clock.
 * The service's CallEnded event completes the ended task source, which tests await with a real
 * 10-second cap. The Recorder's Calls queue shows which server signals the service sent, as
 * "Name(args)" strings.
 */
using BRAMETRO.Threading;
using Cyvimex.Common.Video.Interfaces;
using DorveRex.Core;
using DorveRex.Core.Interfaces;
using DorveRex.Core.Utility;
using JaltaLin.Contracts;
using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Threading.Tasks;
using Xunit;

namespace DorveRex.Tests
{
    public class SignallingVideoServiceTests
    {
        /// <summary>
        /// A real-time cap on each await, separate from the manual clock, so a broken test fails
        /// rather than hangs.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Timeouts in these tests are triggered by moving this clock, not by waiting.
        /// </summary>
        private readonly ManualTimeProvider clock = new ManualTimeProvider(new DateTime(2024, 1, 1, 8, 0, 0, DateTimeKind.Utc));
        private readonly FakeEngine engine = new FakeEngine();
        /// <summary>
        /// xUnit builds a new class instance per test, so Calls starts empty; the test comparing
        /// Calls in full relies on that.
        /// </summary>
        private readonly Recorder db = Recorder.For<IDBVideoSignallingService>();
        /// <summary>
        /// RunContinuationsAsynchronously keeps the awaiting test from resuming inline on the
        /// thread that raises CallEnded.
        /// </summary>
        private readonly TaskCompletionSource<EndCallResult> ended = new TaskCompletionSource<EndCallResult>(TaskCreationOptions.RunContinuationsAsynchronously);
        private readonly SignallingVideoService service;

        public SignallingVideoServiceTests()
        {
            // No UI thread here: work sent to the main thread (ringer, ringback) is dropped.
            service = new SignallingVideoService(engine, (ILogger)Recorder.For<ILogger>(), () => null, null, _ => { }, clock);
            // TrySetResult keeps only the first result and does not throw if CallEnded is raised
            // again.
            service.CallEnded += result => ended.TrySetResult(result);
        }

        /// <summary>
        /// The proxy object also implements the interface, so it is cast back to it to hand to the
        /// service.
        /// </summary>
        private IDBVideoSignallingService Db => (IDBVideoSignallingService)db;

        /// <summary>
        /// Calls "bob" and waits until the server's reply has the engine connecting.
        /// </summary>
        private async Task StartOutgoingCall()
        {
            service.StartCall(Db, "bob", "conf-1");
            // Connect joins token and conference id, so "token@conf-1" shows the server's "token"
            // reply reached the engine for this conference.
            Assert.Equal("token@conf-1", await engine.Connected.Task.WaitAsync(Wait));
            // string.Join prints the trailing null argument as nothing after the last comma;
            // FakeVideo is the engine's provider name.
            Assert.Contains("VideoSignalStartCall(bob,conf-1,FakeVideo,)", db.Calls);
        }

        /// <summary>
        /// A null reason counts as a decline; only the busy signal name gives RemoteBusy.
        /// </summary>
        [Theory]
        [InlineData("UserReject", EndCallReason.CallDeclined)]
        [InlineData(null, EndCallReason.CallDeclined)]
        [InlineData("VideoSignalBusy", EndCallReason.RemoteBusy)]
        public async Task OutgoingCall_EndedByRemote_ReportsTheReasonItSent(string reason, EndCallReason expected)
        {
            await StartOutgoingCall();

            // Returns true because conf-1 is the current call.
            Assert.True(service.EndCall("conf-1", reason));
            Assert.Equal(expected, (await ended.Task.WaitAsync(Wait)).Reason);
            Assert.False(service.HaveCall());
        }

        [Fact]
        public async Task OutgoingCall_Unanswered_TimesOutAndTellsTheServer()
        {
            await StartOutgoingCall();
            // Another conference id is not the current call, so EndCall returns false and the call
            // keeps running.
            Assert.False(service.EndCall("other-conf"));

            // Moving by exactly OperationTimeout is enough to fire the unanswered-call timeout.
            clock.MoveUtcNow(service.OperationTimeout);
            Assert.Equal(EndCallReason.CallUnanswered, (await ended.Task.WaitAsync(Wait)).Reason);
            // On timeout the server is also told, with a no-answer signal naming the callee and
            // the conference.
            Assert.Contains("VideoSignalNoAnswer(bob,conf-1)", db.Calls);
        }

        [Fact]
        public async Task OutgoingCall_StartSignalFails_EndsWithoutConnecting()
        {
            // Makes the start-call reply a faulted task, so no token ever reaches the service.
            db.StartCallFails = true;
            service.StartCall(Db, "bob", "conf-1");

            // The failure is reported as RemoteHangUp, and Connect is never called.
            Assert.Equal(EndCallReason.RemoteHangUp, (await ended.Task.WaitAsync(Wait)).Reason);
            Assert.False(engine.Connected.Task.IsCompleted);
        }

        [Fact]
        public void IncomingCall_NewThenSameConferenceThenBusyForAnother()
        {
            var call = new IncomingCallParams { FromVideoAccount = "ann", ConferenceId = "conf-1" };
            Assert.Equal(IncomingCallResult.NewIncomingCall, service.IncomingCall(Db, call));
            Assert.Equal(IncomingCallResult.SameCallOngoing, service.IncomingCall(Db, call));

            var other = new IncomingCallParams { FromVideoAccount = "cid", ConferenceId = "conf-2" };
            // A second conference while one is ongoing is refused with a busy signal to its
            // caller.
            Assert.Equal(IncomingCallResult.AnotherCallOngoing, service.IncomingCall(Db, other));
            // Only the busy refusal is recorded; accepting conf-1 sent nothing to the server.
            Assert.Equal(new[] { "VideoSignalRejectBusy(cid,conf-2)" }, db.Calls);
        }

        [Fact]
        public void IncomingCall_RealSignalTakesOverANotificationOnlyCall()
        {
            var notified = new IncomingCallParams { FromVideoAccount = "ann", ConferenceId = "conf-1", IsNotification = true };
            var signalled = new IncomingCallParams { FromVideoAccount = "ann", ConferenceId = "conf-1" };
            // A call known only from a notification is replaced by the real signal for the same
            // conference, which again reports NewIncomingCall; only after that is a repeat the
            // same call.
            Assert.Equal(IncomingCallResult.NewIncomingCall, service.IncomingCall(Db, notified));
            Assert.Equal(IncomingCallResult.NewIncomingCall, service.IncomingCall(Db, signalled));
            Assert.Equal(IncomingCallResult.SameCallOngoing, service.IncomingCall(Db, signalled));
        }

        [Fact]
        public async Task IncomingCall_NotAnswered_EndsWithIncomingCallTimeout()
        {
            service.IncomingCall(Db, new IncomingCallParams { FromVideoAccount = "ann", ConferenceId = "conf-1" });

            // An incoming call left for OperationTimeout ends with its own timeout reason, not
            // CallUnanswered.
            clock.MoveUtcNow(service.OperationTimeout);
            Assert.Equal(EndCallReason.IncomingCallTimeout, (await ended.Task.WaitAsync(Wait)).Reason);
        }

        [Fact]
        public async Task VoipOutgoingCall_AllowedByTheProvider_IsRequestedOnceAndConnects()
        {
            // The value is discarded; the property is read only for what its getter does before
            // the VOIP service is built.
            _ = AppHost.Activity;
            var provider = new CallingOutProvider();
            var voip = new VOIPSignallingVideoService(engine, provider, (ILogger)Recorder.For<ILogger>());
            voip.StartCall(Db, "bob", "conf-1");
            Assert.Equal("token@conf-1", await engine.Connected.Task.WaitAsync(Wait));
            // One request shows the service asked the provider once and connected on the first
            // CallingOutAllowed.
            Assert.Equal(1, provider.StartRequests);
        }

        /// <summary>
        /// A VOIP provider that allows calling out at once, as the Android one does; it stops
        /// after three requests so that a service asking again and again ends.
        /// </summary>
        private class CallingOutProvider : IVOIPProvider
        {
            /// <summary>
            /// Counts every RequestStartCall, including those past the third that raise no event.
            /// </summary>
            public int StartRequests;
            public event Action<string> CallEndRequested;
            public event Action<string, Guid> CallAnswered;
            public event Action<string, Guid> CallRejected;
            public event Action<string> CallingOutAllowed;
            public void RequestIncomingCall(IDBVideoSignallingService dbService, IncomingCallParams incomingCallParams, bool callOngoing = false) { }
            public void RequestStartCall(IDBVideoSignallingService dbService, string receipientId, string callId)
            {
                // Pre-increment: requests 1 to 3 raise CallingOutAllowed synchronously; from the
                // 4th on only the count grows.
                if (++StartRequests <= 3)
                    CallingOutAllowed?.Invoke(callId);
            }
            public void RequestEndCall(string conferenceId) { }
            public void UpdateCallStatus(string callId, OutgoingCallStatus status) { }
        }

        /// <summary>
        /// Test-only stand-in for an interface: records each call as "Name(arg,...)"; Task methods
        /// complete at once, the start-call reply carries a token, and CreateSubLogger returns itself.
        /// </summary>
        public class Recorder : DispatchProxy
        {
            /// <summary>
            /// A concurrent queue keeps calls in arrival order and can be written from any thread.
            /// </summary>
            public readonly ConcurrentQueue<string> Calls = new ConcurrentQueue<string>();
            /// <summary>
            /// Read on each start-call invocation, so setting it before StartCall is enough.
            /// </summary>
            public bool StartCallFails;

            /// <summary>
            /// Create returns the proxy typed as T; the cast through object recovers the Recorder,
            /// so tests can read Calls and set StartCallFails.
            /// </summary>
            public static Recorder For<T>() => (Recorder)(object)Create<T, Recorder>();

            protected override object Invoke(MethodInfo method, object[] args)
            {
                // Logger calls are not recorded, so Calls holds only signalling traffic.
                if (method.DeclaringType != typeof(ILogger))
                {
                    Calls.Enqueue($"{method.Name}({string.Join(",", args)})");
                }
                if (method.ReturnType == typeof(Task<VideoConferenceStartCallContract>))
                {
                    // Faults the returned task rather than throwing, so the failure surfaces where
                    // the service awaits it.
                    return StartCallFails
                        ? Task.FromException<VideoConferenceStartCallContract>(new InvalidOperationException("server down"))
                        : Task.FromResult(new VideoConferenceStartCallContract { Token = "token" });
                }
                // Plain Task returns complete at once. A return type the proxy itself implements
                // gets the proxy, which is how CreateSubLogger returns itself. Anything else gets
                // null.
                return method.ReturnType == typeof(Task) ? Task.CompletedTask : method.ReturnType.IsInstanceOfType(this) ? this : null;
            }
        }

        private class FakeEngine : IMobileVideoEngine
        {
            /// <summary>
            /// Completes with "token@conference" on the first Connect, so tests can await and check
            /// what the service connected to.
            /// </summary>
            public readonly TaskCompletionSource<string> Connected = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);

            public event Action CallConnected;
            public event Action ParticipantLeft;
            public event Action LocalMediaConnected;
            public event Action<VideoEngineCallEndReason> CallEnded;
            public event Action<bool> LoggedIn;
            public event Action CallFailure;
            public event Action<string> DebugInfo;

            /// <summary>
            /// Sent with the start-call request, which is why FakeVideo appears in the recorded
            /// call.
            /// </summary>
            public string VideoProviderName => "FakeVideo";

            public void Connect(string token, string currentConfId, string serverAddress, string apiKey, IVideoConnectionSettings settings) => Connected.TrySetResult(token + "@" + currentConfId);

            // The engine confirms a disconnect at once.
            public void Disconnect() => CallEnded?.Invoke(VideoEngineCallEndReason.LocalHungUp);

            public void Login() { }
            public void Logout() { }
            public void SetUserName(string currentUserName) { }
            public string CreateConferenceId() => "new-conf";
            public void Initialize(object context) { }
            public void Uninitialize() { }
            public void ApplicationEnteredForeground() { }
            public void ApplicationEnteredBackground() { }
            public void SetWindows(DorveRex.XForms.IVideoWindow local, DorveRex.XForms.IVideoWindow remote) { }
            public void OrientationChanged(PageOrientation orientation) { }
        }
    }
}
