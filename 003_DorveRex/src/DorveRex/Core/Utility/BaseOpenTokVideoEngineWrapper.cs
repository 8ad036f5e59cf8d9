/*
 * Shared base for platform video-engine wrappers: subclasses implement the abstract session and
 * media operations and report progress through the protected setters, which raise the public
 * events. SessionState raises SessionStateChanged only when the value really changes, and logs
 * whether any listener is attached. Debug values build up in a dictionary, and each change
 * publishes the whole set as one string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorveRex.Core.Interfaces;
using DorveRex.XForms;
using JaltaLin.Contracts;

namespace DorveRex.Core.Utility
{
    /// <summary>
    /// Common part of cross platform functionality for both iOS and Android OpenTok wrappers
    /// </summary>
    public abstract class BaseOpenTokVideoEngineWrapper : IOpenTokMobileVideoEngineWrapper, IOpenTokVideoEngineWrapper
    {
        protected ILogger logger = Logger.Current.CreateSubLogger(EventLogName.OpenTok);

        public abstract void Initialize(object o);
        public abstract void Uninitialize();
        public abstract void ConnectToSession(string token, string currentConfId, string serverAddress, string apiKey, VidyoConnectionSettings settings);
        public abstract void DisconnectFromSession();
        public abstract void DestroySession();
        public abstract void PublishLocalMedia();
        public abstract void UnPublishLocalMedia();
        public abstract void DestroyLocalMediaPublisher();
        public abstract void SubscribeToRemoteMedia(string streamId);
        public abstract void UnSubscribeFromRemoteMedia(string streamId);
        public abstract void DestroyRemoteMediaSubscriber(string streamId);
        public abstract void ApplicationEnteredBackground();
        public abstract void ApplicationEnteredForeground();
        public abstract void OrientationChanged(PageOrientation orientation);
        
        /// <summary>
        /// Starts as Disconnected; subclasses change it only through the protected setter.
        /// </summary>
        OpenTokVideoSessionState currentSessionState = OpenTokVideoSessionState.Disconnected;
        public OpenTokVideoSessionState SessionState
        {
            get => currentSessionState;
            protected set
            {
                if (value != currentSessionState)
                {
                    currentSessionState = value;
                    logger.LogInfo($"OpenTok state changed: {currentSessionState}, inform listener: {SessionStateChanged != null}");
                    SessionStateChanged?.Invoke(currentSessionState);
                }
            }
        }

        public event Action<OpenTokVideoSessionState> SessionStateChanged;
        public event Action<OpenTokLocalMediaState> LocalMediaStateChanged;
        public event Action<string, OpenTokRemoteMediaState> RemoteMediaStateChanged;
        public event Action<string> DebugInfo;


        /// <summary>
        /// Always returns null; this engine has no conference id of its own to offer.
        /// </summary>
        public string CreateConferenceId() => null;
        /// <summary>
        /// Only stores the windows for subclasses; overrides can attach them to native views.
        /// </summary>
        public virtual void SetWindows(IVideoWindow local, IVideoWindow remote)
        {
            LocalWindow = local;
            RemoteWindow = remote;
        }



        protected IVideoWindow LocalWindow { get; private set; }
        protected IVideoWindow RemoteWindow { get; private set; }


        protected void SetLocalMediaState(OpenTokLocalMediaState state)
        {
            // Not stored: the state reaches only the listeners attached when it is raised.
            LocalMediaStateChanged?.Invoke(state);
        }

        protected void SetRemoteMediaState(string streamId, OpenTokRemoteMediaState state)
        {
            RemoteMediaStateChanged?.Invoke(streamId, state);
        }

        /// <summary>
        /// A null value removes the key, and every call republishes all current entries. Example:
        /// setting "fps" to "30" and then "res" to "720p" emits "fps: 30, res: 720p"; setting "fps"
        /// to null then emits "res: 720p".
        /// </summary>
        protected void SetDebugParam(string key, string value)
        {
            if (value != null)
            {
                debugParams[key] = value;
            }
            else
            {
                debugParams.Remove(key);
            }

            DebugInfo?.Invoke(FormatDebugParams(debugParams));
        }

        private string FormatDebugParams(Dictionary<string, string> debugParams)
        {
            // The order of the entries follows the dictionary's enumeration order.
            return string.Join(", ", debugParams.Select(kvp => kvp.Key + ": " + kvp.Value));
        }

        private Dictionary<string, string> debugParams = new Dictionary<string, string>();
    }
}
