/*
 * Passes every constructor argument unchanged to SignallingVideoService and additionally keeps the
 * engine typed as IMobileVideoEngine. Callers that need mobile engine members can read it from
 * VideoEngine without casting.
 */
using Cyvimex.Common.Video.Interfaces;
using static DorveRex.Core.Dependentor;
using DorveRex.Core.Interfaces;
using JaltaLin.Contracts;
using BRAMETRO.Threading.Interfaces;
using DorveRex.XForms;
using System;

namespace DorveRex.Core.Utility
{
    public class SignallingMobileVideoService : SignallingVideoService, IMobileVideoService
    {
        public SignallingMobileVideoService(IMobileVideoEngine videoEngine,
            Core.Interfaces.ILogger logger,
            Func<IMediaPlayer> mediaPlayerFactory,
            IRinger ringer,
            Action<Action> executeOnMainThread,
            ITimeProvider timeProvider = null, bool authenticationSupported = false,
            Action<Exception> backgroundErrorHandler = null,
            IApplicationLockerSuppressor lockerSuppressor = null)
            : base(videoEngine, logger, mediaPlayerFactory, ringer, executeOnMainThread, 
                   timeProvider, authenticationSupported, backgroundErrorHandler, lockerSuppressor)
        {
            VideoEngine = videoEngine;
        }

        /// <summary>
        /// Assigned once in the constructor, to the same object given to the base.
        /// </summary>
        public IMobileVideoEngine VideoEngine { get; private set; }
    }
}
