/*
 * Callback contract for swipe direction, scale factor and double-tap gestures.
 */
namespace DorveRex.Core
{
    public interface IGestureListener
    {
        void OnSwipe(SwipeGestureDirection direction);
        void OnScale(float scaleFactor);
        void OnDoubleTap();
    }
}
