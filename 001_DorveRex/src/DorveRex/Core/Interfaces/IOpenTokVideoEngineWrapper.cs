/*
 * Wraps an OpenTok session as three layers of state, each with its own event: the session itself
 * (connect, disconnect, destroy, timeout, media failures), the local publisher, and remote
 * subscribers identified by a string. Commands mirror the layers: connect, disconnect or destroy
 * the session; publish, unpublish or destroy the local publisher; subscribe, unsubscribe or
 * destroy per stream id.
 */
using System;
using JaltaLin.Contracts;

namespace DorveRex.Core.Interfaces
{
    public enum OpenTokVideoSessionState
    {
        Error,

        Connected,
        Disconnected,
        Destroyed,
        Desired,

        LocalMediaStateChanged,
        RemoteMediaStateChanged,

        LocalMediaFailed,
        MediaAccessDenied,
        RemoteMediaFailed,

        Timeout
    }

    public enum OpenTokLocalMediaState
    {
        Published,
        UnPublished,
        PublishingFailed,
        MediaAccessDenied,
    }

    public enum OpenTokRemoteMediaState
    {
        Subscribed,
        UnSubscribed,
        StreamPublished,
        StreamDropped,
        SubscribingFailed,
    }

    public interface IOpenTokVideoEngineWrapper
    {
        /// <summary>
        /// Lets a caller read the current session state directly instead of waiting for
        /// SessionStateChanged to fire.
        /// </summary>
        OpenTokVideoSessionState SessionState { get; }

        event Action<OpenTokVideoSessionState> SessionStateChanged;
        event Action<OpenTokLocalMediaState> LocalMediaStateChanged;
        event Action<string, OpenTokRemoteMediaState> RemoteMediaStateChanged;

        void ConnectToSession(string token, string currentConfId, string serverAddress, string apiKey, VidyoConnectionSettings settings);

        void DisconnectFromSession();
        void DestroySession();

        void PublishLocalMedia();

        void UnPublishLocalMedia();
        void DestroyLocalMediaPublisher();

        void SubscribeToRemoteMedia(string streamId);
        void UnSubscribeFromRemoteMedia(string streamId);
        void DestroyRemoteMediaSubscriber(string streamId);

        string CreateConferenceId();

        event Action<string> DebugInfo;
    }
}
