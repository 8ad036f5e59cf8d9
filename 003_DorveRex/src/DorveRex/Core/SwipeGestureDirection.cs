/*
 * Horizontal swipe directions only, with Left at zero.
 */
namespace DorveRex.Core
{
    public enum SwipeGestureDirection
    {
        Left,
        Right
    }
}
