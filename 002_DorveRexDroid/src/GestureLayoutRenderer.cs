/*
 * Android renderer for GestureFrameLayout that takes every touch event inside the frame. Each
 * event goes to a pinch-scale detector and a general gesture detector, both reporting to the
 * element's listener. Events that neither detector consumes are passed on to the frame's first
 * child view, so content inside the frame still gets ordinary touches. The one exception is the
 * event that directly follows an in-progress scale.
 */
using Android.Content;
using AndroidX.Core.View;
using Android.Views;
using DorveRex.Droid;
using DorveRex.XForms;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace DorveRex.Droid
{
    public class GestureLayoutRenderer : FrameRenderer
    {
        #region Constructors

        public GestureLayoutRenderer(Context context) : base(context)
        {
        }

        #endregion

        #region Methods

        private GestureDetectorCompat detector;

        private ScaleGestureDetector scaleDetector;

        /// <summary>
        /// Remembers whether a scale was in progress at the previous event. This lets the event
        /// that ends a pinch be held back from the child.
        /// </summary>
        private bool currentSDetectorResult;

        protected override void OnElementChanged(ElementChangedEventArgs<Frame> e)
        {
            base.OnElementChanged(e);

            // Detectors are built once, for the first element. Both listener wrappers get the same
            // client listener from the element.
            if (e.OldElement == null)
            {
                var listenerSD = new CustomScaleGestureListener() {clientListener = ((GestureFrameLayout) this.Element).listener};
                this.scaleDetector = new ScaleGestureDetector(this.Context, listenerSD);

                var listener = new CustomGestureListener() {clientListener = ((GestureFrameLayout) this.Element).listener};
                this.detector = new GestureDetectorCompat(this.Context, listener);
            }
        }

        public override bool OnInterceptTouchEvent(MotionEvent e)
        {
            // Allow touch interception to send the events to OnTouchEvent
            return true;
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            bool tevResult = false;
            bool gtevResult = false;

            this.scaleDetector.OnTouchEvent(e);

            // IsInProgress decides whether a scale is underway, not the detector's return value.
            // While a scale is underway, the general detector never sees the event.
            tevResult = this.scaleDetector.IsInProgress;
            System.Console.WriteLine("Scale detector result: " + tevResult);

            if (!tevResult)
            {
                gtevResult = this.detector.OnTouchEvent(e);
                System.Console.WriteLine("Detector result: " + gtevResult);
            }


            // The event is forwarded only when neither detector took it and the previous event was
            // not part of a scale. This keeps the finger lift that ends a pinch from reaching the
            // child as a touch.
            if (!gtevResult && !tevResult && !currentSDetectorResult)
            {
                // Get the Android view of the frame's content
                var child = this.GetChildAt(0);

                // Dispatch the event to the Android view (and its childs)
                if (child != null)
                    gtevResult = child.DispatchTouchEvent(e);
            }

            currentSDetectorResult = tevResult;

            // Reports the event as handled if either detector used it or the child consumed it.
            return (gtevResult || tevResult);
        }

        #endregion
    }
}
