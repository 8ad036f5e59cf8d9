/*
 * Turns Android gesture callbacks into calls on an optional IGestureListener, passing double taps
 * through and reporting horizontal flings as left or right swipes. Both handlers return true
 * whether or not a listener is set.
 */
using System;
using Android.Views;
using DorveRex.Core;

namespace DorveRex.Droid
{
    public class CustomGestureListener : GestureDetector.SimpleOnGestureListener
    {
        public IGestureListener clientListener { private get; set; }

        public CustomGestureListener()
        {

        }

        public override bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
        {
            if (clientListener != null)
            {
                // Only horizontal travel counts: a fling from x=100 to x=300 (200 px) swipes,
                // while 120 px does not.
                if (Math.Abs(e1.GetX() - e2.GetX()) > 150)
                {
                    clientListener.OnSwipe(velocityX > 0 ? SwipeGestureDirection.Right : SwipeGestureDirection.Left);
                }                
            }
            return true;
        }

        public override bool OnDoubleTapEvent(MotionEvent e)
        {
            if (clientListener != null)
            {
                clientListener.OnDoubleTap();
            }
            return true;
        }
    }
}
