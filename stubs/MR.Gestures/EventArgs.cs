// Stand-in for MR.Gestures: the event arguments of touches and taps.
using System;
using System.Linq;
using Xamarin.Forms;

namespace MR.Gestures
{
    public class BaseGestureEventArgs : EventArgs
    {
        /// <summary>
        /// Touch points relative to the view.
        /// </summary>
        public Point[] Touches { get; set; } = new Point[0];
        public int NumberOfTouches => Touches.Length;
        public Point Center => Touches.Length == 0 ? Point.Zero : new Point(Touches.Average(t => t.X), Touches.Average(t => t.Y));
        public bool Cancelled { get; set; }
        public bool Handled { get; set; }
    }

    public class DownUpEventArgs : BaseGestureEventArgs
    {
    }

    public class TapEventArgs : BaseGestureEventArgs
    {
        public int NumberOfTaps { get; set; } = 1;
    }
}
