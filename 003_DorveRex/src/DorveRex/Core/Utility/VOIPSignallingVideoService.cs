/*
 * Connects the signalling video service to a platform VOIP call provider, in both directions. Base
 * call-lifecycle hooks are reported to the provider as status updates or end requests. Provider
 * events for answer, reject, end and calling-out-allowed are turned back into base call control.
 * Incoming notification calls are registered with the provider under the current call's internal
 * id. A successful outgoing call-out finishes in two steps: the descriptor is parked and the
 * provider is asked to start the call, and the base finish runs only when the provider raises
 * CallingOutAllowed. All provider traffic identifies a call by the string form of InternalCallId.
 */
using Cyvimex.Common.Video.Interfaces;
using JaltaLin.Contracts;
using BRAMETRO.Threading.Interfaces;
using static DorveRex.Core.Dependentor;
using DorveRex.Core.Interfaces;
using DorveRex.Core;
using DorveRex.XForms;
using System;
using System.Threading.Tasks;

namespace DorveRex.Core.Utility
{
    public class VOIPSignallingVideoService : SignallingMobileVideoService
    {
        readonly IVOIPProvider voipProvider;
        /// <summary>
        /// Outgoing call waiting for the provider's permission to proceed. Set on successful
        /// call-out and cleared after the base finish in OnCallingOutAllowed.
        /// </summary>
        CallDescriptor startCallDescriptor;

        /// <summary>
        /// Without a logger, a VOIPService sub-logger is created. The global media player factory,
        /// ringer and main-thread dispatcher are supplied, and no time provider or background error
        /// handler is passed.
        /// </summary>
        public VOIPSignallingVideoService(IMobileVideoEngine videoEngine, IVOIPProvider voipProvider, ILogger logger = null, bool authenticationSupported = false, IApplicationLockerSuppressor lockerSuppressor = null)
            : base (videoEngine, 
                   logger ?? Logger.Current.CreateSubLogger(EventLogName.VOIPService), Dependentor.MediaPlayer.Create, 
                   Ringer.GlobalInstance, Platform.GlobalInstance.BeginInvokeOnMainThread, null, authenticationSupported, null, lockerSuppressor)
        {
            this.voipProvider = voipProvider;
            // The provider keeps references to these handlers from construction on, so its events
            // can reach this service at any time.
            voipProvider.CallEndRequested += OnCallEndRequested;
            voipProvider.CallAnswered += OnCallAnswered;
            voipProvider.CallRejected += OnCallRejected;
            voipProvider.CallingOutAllowed += OnCallingOutAllowed;
        }

        public override bool SupportsIncomingCallNotification => true;

        public override IncomingCallResult IncomingCall(IDBVideoSignallingService dbService, IncomingCallParams incomingCallParams)
        {
            // The provider request is made inside the same PauseProcessing scope as the base
            // handling.
            using (PauseProcessing())
            {
                var res = base.IncomingCall(dbService, incomingCallParams);
                if (res == IncomingCallResult.NewIncomingCall 
                    && incomingCallParams.IsNotification)
                {
                    // Writes the current call's id into the params so that later provider
                    // callbacks carry an id matching this call.
                    incomingCallParams.InternalCallId = CurrentCallDescriptor.InternalCallId.ToString();
                    voipProvider.RequestIncomingCall(dbService, incomingCallParams, res == IncomingCallResult.AnotherCallOngoing);
                }
                return res;
            }
        }

        /// <summary>
        /// On success the base finish is deferred: the descriptor is stored until the provider
        /// raises CallingOutAllowed, which finishes it in the base. Failures finish immediately.
        /// </summary>
        protected override void FinishSignallingCallingOut(CallDescriptor callDescriptor, bool success)
        {
            if (success)
            {
                startCallDescriptor = callDescriptor;
                // The provider is asked to start the call and is then told it is connecting; the
                // base finish waits for CallingOutAllowed.
                voipProvider.RequestStartCall(callDescriptor.DBService, callDescriptor.CallWith, callDescriptor.InternalCallId.ToString());
                voipProvider.UpdateCallStatus(callDescriptor.InternalCallId.ToString(), OutgoingCallStatus.Connecting);
            }
            else
            {
                base.FinishSignallingCallingOut(callDescriptor, success);
            }
        }

        protected override void OnStartedCallingOut(CallDescriptor callDescriptor)
        {
            base.OnStartedCallingOut(callDescriptor);
        }

        /// <summary>
        /// Connected is reported only for a successful finish; the base runs either way.
        /// </summary>
        protected override void OnFinishedCallingOut(CallDescriptor callDescriptor, bool successfullyConnected)
        {
            if (successfullyConnected)
            {
                voipProvider.UpdateCallStatus(callDescriptor.InternalCallId.ToString(), OutgoingCallStatus.Connected);
            }

            base.OnFinishedCallingOut(callDescriptor, successfullyConnected);
        }

        /// <summary>
        /// Connected is also reported when connecting starts, before the base handles it.
        /// </summary>
        protected override void OnStartedConnecting(CallDescriptor callDescriptor)
        {
            voipProvider.UpdateCallStatus(callDescriptor.InternalCallId.ToString(), OutgoingCallStatus.Connected);
            base.OnStartedConnecting(callDescriptor);
        }

        /// <summary>
        /// The base rejection is awaited first, and only then is the provider asked to end the
        /// call; the trace lines mark entry, the end request and exit.
        /// </summary>
        protected override async Task OnDisconnectedByRejection(CallDescriptor callDescriptor)
        {
            System.Diagnostics.Trace.WriteLine("VOIPSignallingVideoService: +OnDisconnectedByRejection()");
            await base.OnDisconnectedByRejection(callDescriptor);
            System.Diagnostics.Trace.WriteLine("VOIPSignallingVideoService: OnDisconnectedByRejection: RequestEndCall");
            voipProvider.RequestEndCall(callDescriptor.InternalCallId.ToString());
            System.Diagnostics.Trace.WriteLine("VOIPSignallingVideoService: -OnDisconnectedByRejection()");
        }

        /// <summary>
        /// Disconnects caused by the remote side or by a call outcome report an OutgoingCallStatus
        /// before the base runs. Locally caused ones call RequestEndCall instead.
        /// </summary>
        protected override void OnDisconnectedByRemoteCancel(CallDescriptor callDescriptor)
        {
            voipProvider.UpdateCallStatus(callDescriptor.InternalCallId.ToString(), OutgoingCallStatus.Ended);
            base.OnDisconnectedByRemoteCancel(callDescriptor);
        }

        protected override void OnDisconnectedByRemoteRejection(CallDescriptor callDescriptor)
        {
            voipProvider.UpdateCallStatus(callDescriptor.InternalCallId.ToString(), OutgoingCallStatus.Declined);
            base.OnDisconnectedByRemoteRejection(callDescriptor);
        }

        protected override void OnDisconnectedByRemoteRequest(CallDescriptor callDescriptor)
        {
            voipProvider.UpdateCallStatus(callDescriptor.InternalCallId.ToString(), OutgoingCallStatus.Ended);
            base.OnDisconnectedByRemoteRequest(callDescriptor);
        }

        /// <summary>
        /// The end was started here, so the provider is asked to end the call rather than being
        /// told a status.
        /// </summary>
        protected override void OnDisconnectedByLocalRequest(CallDescriptor callDescriptor)
        {
            voipProvider.RequestEndCall(callDescriptor.InternalCallId.ToString());

            base.OnDisconnectedByLocalRequest(callDescriptor);
        }

        protected override void OnDisconnectedByAnswerElsewhere(CallDescriptor callDescriptor)
        {
            voipProvider.UpdateCallStatus(callDescriptor.InternalCallId.ToString(), OutgoingCallStatus.AnsweredElsewere);
            base.OnDisconnectedByAnswerElsewhere(callDescriptor);
        }

        /// <summary>
        /// An outgoing call that timed out unanswered is shown to the provider as Unanswered.
        /// </summary>
        protected override void OnDisconnectedByCallingOutTimeout(CallDescriptor callDescriptor)
        {
            voipProvider.UpdateCallStatus(callDescriptor.InternalCallId.ToString(), OutgoingCallStatus.Unanswered);
            base.OnDisconnectedByCallingOutTimeout(callDescriptor);
        }

        /// <summary>
        /// Timing out an incoming call is handled locally, so the provider call is ended
        /// explicitly.
        /// </summary>
        protected override void OnDisconnectedByIncomingCallTimeout(CallDescriptor callDescriptor)
        {
            voipProvider.RequestEndCall(callDescriptor.InternalCallId.ToString());
            base.OnDisconnectedByIncomingCallTimeout(callDescriptor);
        }

        protected override void OnDisconnectedByRemoteAuthenticationFailure(CallDescriptor callDescriptor)
        {
            voipProvider.UpdateCallStatus(callDescriptor.InternalCallId.ToString(), OutgoingCallStatus.Ended);
            base.OnDisconnectedByRemoteAuthenticationFailure(callDescriptor);
        }

        protected override void OnDisconnectedByRemoteAuthenticationTimeout(CallDescriptor callDescriptor)
        {
            voipProvider.UpdateCallStatus(callDescriptor.InternalCallId.ToString(), OutgoingCallStatus.Ended);
            base.OnDisconnectedByRemoteAuthenticationTimeout(callDescriptor);
        }

        /// <summary>
        /// Local authentication failures, and their timeout variant below, end the provider call
        /// rather than reporting a status.
        /// </summary>
        protected override void OnDisconnectedByAuthenticationFailed(CallDescriptor callDescriptor)
        {
            voipProvider.RequestEndCall(callDescriptor.InternalCallId.ToString());
            base.OnDisconnectedByAuthenticationFailed(callDescriptor);
        }

        protected override void OnDisconnectedByAuthenticationFailedTimeout(CallDescriptor callDescriptor)
        {
            voipProvider.RequestEndCall(callDescriptor.InternalCallId.ToString());
            base.OnDisconnectedByAuthenticationFailedTimeout(callDescriptor);
        }

        /// <summary>
        /// Provider and auth-image incompatibilities all map to the single Error status.
        /// </summary>
        protected override void OnDisconnectedByProviderNotSupportedByServer(CallDescriptor callDescriptor)
        {
            voipProvider.UpdateCallStatus(callDescriptor.InternalCallId.ToString(), OutgoingCallStatus.Error);
            base.OnDisconnectedByProviderNotSupportedByServer(callDescriptor);
        }

        protected override void OnDisconnectedByProviderUnknownToRemote(CallDescriptor callDescriptor)
        {
            voipProvider.UpdateCallStatus(callDescriptor.InternalCallId.ToString(), OutgoingCallStatus.Error); // ok while not multi caling
            base.OnDisconnectedByProviderUnknownToRemote(callDescriptor);
        }

        protected override void OnDisconnectedByProviderDeprecatedByRemote(CallDescriptor callDescriptor)
        {
            voipProvider.UpdateCallStatus(callDescriptor.InternalCallId.ToString(), OutgoingCallStatus.Error); // ok while not multi caling
            base.OnDisconnectedByProviderDeprecatedByRemote(callDescriptor);
        }

        protected override void OnDisconnectedByProviderNotSupportedLocally(CallDescriptor callDescriptor)
        {
            voipProvider.UpdateCallStatus(callDescriptor.InternalCallId.ToString(), OutgoingCallStatus.Error);
            base.OnDisconnectedByProviderNotSupportedLocally(callDescriptor);
        }

        protected override void OnDisconnectedByRequiredAuthImageIsMissingRemote(CallDescriptor callDescriptor)
        {
            voipProvider.UpdateCallStatus(callDescriptor.InternalCallId.ToString(), OutgoingCallStatus.Error); // ok while not multi caling
            base.OnDisconnectedByRequiredAuthImageIsMissingRemote(callDescriptor);
        }

        protected override void OnDisconnectedByRequiredAuthImageIsMissingLocally(CallDescriptor callDescriptor)
        {
            voipProvider.UpdateCallStatus(callDescriptor.InternalCallId.ToString(), OutgoingCallStatus.Error);
            base.OnDisconnectedByRequiredAuthImageIsMissingLocally(callDescriptor);
        }

        /// <summary>
        /// Ends the provider call for the given id first, then lets the base reject the call for
        /// lack of permission.
        /// </summary>
        public void RejectCallNoPermission(string internalCallId)
        {
            voipProvider.RequestEndCall(internalCallId);
            base.RejectCallNoPermission();
        }

        /// <summary>
        /// Rejections are acted on only when IsInConference reports the id; otherwise they are
        /// ignored.
        /// </summary>
        void OnCallRejected(string internalCallId, Guid toUserId)
        {
            if (IsInConference(internalCallId))
            {
                RejectCall();
            }
        }

        /// <summary>
        /// Accepts for toUserId only when the incoming media permission check passes; otherwise the
        /// provider call is ended and the call is rejected for lack of permission.
        /// </summary>
        void OnCallAnswered(string internalCallId, Guid toUserId)
        {
            if (VideoController.CheckMediaPermissionForIncomingVOIPCall())
            {
                AcceptCall(toUserId);
            }
            else
            {
                System.Diagnostics.Trace.WriteLine("VOIPSignallingVideoService: OnCallAnswered(), reject no local media permission granted.");
                RejectCallNoPermission(internalCallId);
            }
        }

        /// <summary>
        /// The id is not used; EndCall ends the current call.
        /// </summary>
        void OnCallEndRequested(string internalCallId)
        {
            EndCall();
        }

        /// <summary>
        /// Completes the deferred call-out from FinishSignallingCallingOut with the parked
        /// descriptor, then clears it.
        /// </summary>
        private void OnCallingOutAllowed(string internalCallId)
        {
            base.FinishSignallingCallingOut(startCallDescriptor, true);
            startCallDescriptor = null;
        }
    }
}
