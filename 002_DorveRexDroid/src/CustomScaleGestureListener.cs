/*
 * Forwards each pinch step's ScaleFactor to an optional IGestureListener. Because OnScale returns
 * false, the detector keeps accumulating, so each factor is relative to the start of the pinch.
 */
using Android.Views;
using DorveRex.Core;

namespace DorveRex.Droid
{
    public class CustomScaleGestureListener : ScaleGestureDetector.SimpleOnScaleGestureListener
    {
        public IGestureListener clientListener { private get; set; }

        public CustomScaleGestureListener()
        {

        }

        public override bool OnScale(ScaleGestureDetector detector)
        {
            if (clientListener != null)
                clientListener.OnScale(detector.ScaleFactor);
            return false;
        }
    }
}
