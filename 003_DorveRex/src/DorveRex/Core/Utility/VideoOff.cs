/*
 * Implements IOpenTokMobileVideoEngineWrapper without doing anything: every void method is empty
 * and no event is ever raised. SignedIn and HaveCall always report false and CreateConferenceId
 * returns null. SessionState keeps its default value because nothing sets it. Code given this
 * wrapper never sees a sign-in, an incoming call or a state change, so anything waiting on
 * LoggedIn, CallReceived or SessionStateChanged gets no notification.
 */
using DorveRex.Core.Interfaces;
using System;
using DorveRex.XForms;
using DorveRex.Core;
using JaltaLin.Contracts;

namespace DorveRex.Core.Utility
{
    public class VideoOff : IOpenTokMobileVideoEngineWrapper
    {
        /// <summary>
        /// The events exist to satisfy the interface; nothing in this class invokes them, so
        /// handlers attached here never run.
        /// </summary>
        public event System.EventHandler CallEnded;
        public event System.EventHandler ParticipantJoined;
        public event System.EventHandler ParticipantLeft;
        public event System.EventHandler<string> CallReceived;
        public event System.EventHandler CallFailure;
        public event System.EventHandler CallConnected;
        public event System.EventHandler<bool> LoggedIn;
        public event Action<OpenTokVideoSessionState> SessionStateChanged;

        public event Action<string> DebugInfo;
        public event Action<OpenTokLocalMediaState> LocalMediaStateChanged;
        public event Action<string, OpenTokRemoteMediaState> RemoteMediaStateChanged;

        public void Login()
        {
        }

        public void Logout()
        {
        }

        public void SetUserName(string currentUserName)
        {
        }

        /// <summary>
        /// Always false because Login does nothing.
        /// </summary>
        public bool SignedIn => false;

        /// <summary>
        /// The private setter is never called here, so the value stays the enum default.
        /// </summary>
        public OpenTokVideoSessionState SessionState { get; private set; }

        public void AcceptCall()
        {
        }

        public void RejectCall()
        {
        }

        public void StartCall(string userId)
        {
        }

        public void EndCall()
        {
        }

        /// <summary>
        /// Always false, matching StartCall and AcceptCall doing nothing.
        /// </summary>
        public bool HaveCall()
        {
            return false;
        }

        public void SetWindows(IVideoWindow local, IVideoWindow remote)
        {
        }

        public void Uninitialize()
        {
        }

        public void Initialize(object o)
        {
        }

        public void OrientationChanged(PageOrientation orientation)
        {
        }

        public void ApplicationEnteredForeground()
        {
        }

        public void ApplicationEnteredBackground()
        {
        }

        /// <summary>
        /// Ignores every connection argument; no session is ever opened.
        /// </summary>
        public void ConnectToSession(string token, string currentConfId, string serverAddress, string apiKey, VidyoConnectionSettings settings)
        {
        }

        public void UnSubscribeFromRemoteMedia()
        {
        }

        public void UnPublishLocalMedia()
        {
        }

        public void DisconnectFromSession()
        {
        }

        /// <summary>
        /// Returns null instead of an id, so callers must handle a missing conference id.
        /// </summary>
        public string CreateConferenceId() => null;

        public void PublishLocalMedia()
        {
        }

        public void DestroySession()
        {
        }

        public void DestroyLocalMediaPublisher()
        {
        }

        public void SubscribeToRemoteMedia(string streamId)
        {
        }

        public void UnSubscribeFromRemoteMedia(string streamId)
        {
        }

        public void DestroyRemoteMediaSubscriber(string streamId)
        {
        }
    }
}
