/*
 * Extends the video engine contract with mobile hooks for setup, teardown, app foreground and
 * background, video windows and orientation.
 */
namespace DorveRex.Core
{
    public interface IMobileVideoEngine : IVideoEngine
    {
        void Initialize(object o);
        void Uninitialize();
        void ApplicationEnteredForeground();
        void ApplicationEnteredBackground();
        void SetWindows(DorveRex.XForms.IVideoWindow local, DorveRex.XForms.IVideoWindow remote);
        void OrientationChanged(PageOrientation orientation);
    }
}
