/*
 * Requests incoming, outgoing and ended calls, updates outgoing call status, and reports call
 * outcomes through four events that each pass a string first.
 */
using System;
using Cyvimex.Common.Video.Interfaces;
using JaltaLin.Contracts;

namespace DorveRex.Core.Interfaces
{
    public interface IVOIPProvider
    {
        void RequestIncomingCall(IDBVideoSignallingService dbService, IncomingCallParams incomingCallParams, bool callOngoing = false);
        void RequestStartCall(IDBVideoSignallingService dbService, string receipientId, string callId);

        void RequestEndCall(string conferenceId);
        void UpdateCallStatus(string callId, OutgoingCallStatus status);
        event Action<string> CallEndRequested;
        /// <summary>
        /// The answered and rejected events also carry a Guid besides the string.
        /// </summary>
        event Action<string, Guid> CallAnswered;
        event Action<string, Guid> CallRejected;
        event Action<string> CallingOutAllowed;

    }
}
