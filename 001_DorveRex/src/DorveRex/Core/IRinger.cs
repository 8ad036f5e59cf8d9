/*
 * Starts and stops the ringer; an optional flag tells it whether the desktop view is active.
 */
namespace DorveRex.Core
{
    public interface IRinger
    {
        void StartRinger(bool? inDesktopView = null);

        void StopRinger();
    }
}
