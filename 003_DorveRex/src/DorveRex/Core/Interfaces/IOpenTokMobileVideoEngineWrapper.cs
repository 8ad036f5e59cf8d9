/*
 * Adds the same six mobile members that IMobileVideoEngine declares, with identical signatures, on
 * top of the base wrapper contract.
 */
using DorveRex.XForms;

namespace DorveRex.Core.Interfaces
{
    public interface IOpenTokMobileVideoEngineWrapper : IOpenTokVideoEngineWrapper
    {
        /// <summary>
        /// The argument is untyped, so each implementation defines what it expects.
        /// </summary>
        void Initialize(object o);
        void Uninitialize();
        void ApplicationEnteredForeground();
        void ApplicationEnteredBackground();
        /// <summary>
        /// Uses IVideoWindow from DorveRex.XForms, imported above.
        /// </summary>
        void SetWindows(IVideoWindow local, IVideoWindow remote);
        void OrientationChanged(PageOrientation orientation);
    }
}
