/*
 * Abstracts one video provider. Connect joins a conference with a token, server address, API key
 * and settings. Progress comes back only through events: connected, participant left, local media
 * ready, ended with a VideoEngineCallEndReason, login result, failure, and debug text. The
 * provider name and a generator for new conference ids support signalling.
 */
using JaltaLin.Contracts;
using System;

namespace DorveRex.Core
{
    public enum VideoEngineCallEndReason
    {
        ConnectingFailed,
        RemoteHungUp,
        LocalHungUp,
        MediaAccessDenied,
    }

    public interface IVideoEngine
    {

        event Action CallConnected;
        event Action ParticipantLeft;
        event Action LocalMediaConnected;
        event Action<VideoEngineCallEndReason> CallEnded;
        event Action<bool> LoggedIn;
        event Action CallFailure;

        void Connect(string token, string currentConfId, string serverAddress, string apiKey, IVideoConnectionSettings settings);
        void Disconnect();
        void Login();
        void Logout();
        void SetUserName(string currentUserName);

        string VideoProviderName { get; }
        string CreateConferenceId();

        event Action<string> DebugInfo;
    }
}
