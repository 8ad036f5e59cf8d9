/*
 * Adds mobile lifecycle, window and orientation calls to the OpenTok video state manager by
 * forwarding each one to the engine wrapper. The same wrapper is also passed to the base class for
 * call-state handling.
 */
using DorveRex.Core.Interfaces;
using DorveRex.XForms;
using BRAMETRO.Threading.Interfaces;
using System;

namespace DorveRex.Core.Utility
{
    public class OpenTokMobileVideoStateManager : OpenTokVideoStateManager, IMobileVideoEngine
    {
        readonly IOpenTokMobileVideoEngineWrapper videoEngineWrapper;
        /// <summary>
        /// Without a logger, a sub-logger under the VideoCallRoot event name is used; the retry
        /// count defaults to 1.
        /// </summary>
        public OpenTokMobileVideoStateManager(
                IOpenTokMobileVideoEngineWrapper videoEngineWrapper,
                int connectingFailedRetryCount = 1,
                ITimeProvider timeProvider = null,
                Action<Exception> backgroundErrorHandler = null,
                ILogger logger = null)
            : base(videoEngineWrapper, logger ?? Logger.Current.CreateSubLogger(EventLogName.VideoCallRoot), connectingFailedRetryCount, timeProvider, backgroundErrorHandler)
        {
            // The wrapper is kept here as well because the forwarding members below need its
            // mobile-specific interface.
            this.videoEngineWrapper = videoEngineWrapper;
        }

        public void Initialize(object activity) => videoEngineWrapper.Initialize(activity);

        public void Uninitialize() => videoEngineWrapper.Uninitialize();

        public void ApplicationEnteredForeground() => videoEngineWrapper.ApplicationEnteredForeground();

        public void ApplicationEnteredBackground() => videoEngineWrapper.ApplicationEnteredBackground();

        public void SetWindows(IVideoWindow local, IVideoWindow remote) => videoEngineWrapper.SetWindows(local, remote);

        public void OrientationChanged(PageOrientation orientation) => videoEngineWrapper.OrientationChanged(orientation);
    }
}
