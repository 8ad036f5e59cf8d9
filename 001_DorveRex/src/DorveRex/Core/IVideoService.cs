/*
 * Drives a call's lifecycle on top of the signalling backend. Outgoing calls begin with StartCall;
 * incoming ones begin with IncomingCall and then AcceptCall or a reject method, and each is given
 * the IDBVideoSignallingService to use. Remote signals arrive through VideoAnswered, EndCall,
 * RemoteAuthenticated and FallbackAuthRequested, and local authentication reports back through
 * Authenticated. Results go out through events: connected, ended with an EndCallResult, answered
 * with an ICallDescriptor, started, and requests to authenticate locally or the remote party.
 */
using JaltaLin.Contracts;
using System;
using System.Collections.Generic;
using Cyvimex.Common.Video.Interfaces;

namespace DorveRex.Core
{
    public interface IVideoService
    {
        bool SupportsIncomingCallNotification { get; }
        bool AuthenticationSupported { get; }

        void Login();
        void Logout();

        bool SignedIn { get; }

        void SetUserName(string currentUserName);


        /// <summary>
        /// Classifies an incoming call against the current one: a new call, the same conference
        /// signalled again, or another call already in progress.
        /// </summary>
        IncomingCallResult IncomingCall(IDBVideoSignallingService dbService, IncomingCallParams incomingCallParams);
        void AcceptCall(IDBVideoSignallingService dbService, Guid acceptingUserId);
        void RejectCall();
        void RejectCallNoPermission();
        void StartCall(IDBVideoSignallingService dbService, string userId, string conferenceId = null, Guid? organizationUserId = null);
        void EndCall();
        /// <returns>True if valid call was ended</returns>
        bool EndCall(string conferenceId, string reason = null);
        /// <remarks> (true, true) means that on the other side authentication was rejected (need to end connection)</remarks>
        /// <param name="conferenceId"></param>        
        /// <param name="isAuthenticating"></param>
        /// <param name="remoteVideoProviders"></param>
        /// <returns>Returns true if valid call is ongoing</returns>
        bool VideoAnswered(string conferenceId, bool isAuthenticating = false, IEnumerable<string> remoteVideoProviders = null);        
        void RemoteAuthenticated();
        void FallbackAuthRequested();

        void Authenticated(AuthenticationResult result);

        bool HaveCall();

        void EnterDesktopMode();
        void ExitDesktopMode();

        bool IsAuthorising();

        void RemoteLocallyAuthenticated(bool success);

        event Action CallConnected;
        event Action<EndCallResult> CallEnded;
        event Action<ICallDescriptor> CallAnswered;
        event Action<VideoAuthenticationLevels?> CallStarted;
        /// <summary>
        /// The four arguments have the same shape as AuthenticationRequiredAction: conference id,
        /// call partner, level, and external login data.
        /// </summary>
        event Action<string, string, VideoAuthenticationLevels?, string> AuthenticationRequired;
        event Action<VideoAuthenticationLevels?> AuthenticateRemoteRequired;
        event Action RemoteParticipantStartedAuthenticating;
        /// <summary>
        /// The pause lasts until the returned handle is disposed, so wrap the call in a using
        /// block.
        /// </summary>
        IDisposable PauseProcessing();
    }
}
