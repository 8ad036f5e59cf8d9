using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// Exposes a native handle and a pixel size for video output, and passes sub-view set and unset
    /// calls on to subscribers as events.
    /// </summary>
    public class VideoWindow : View, IVideoWindow
    {
        public nint Handle { get; set; }
        public float Density { get; set; }
        /// <summary>
        /// Converts layout size to device pixels: a width of 200 at Density 2 gives 400, and the
        /// cast drops any fraction.
        /// </summary>
        public uint NativeWidth { get => (uint)(Width * Density); }
        public uint NativeHeight { get => (uint)(Height * Density); }

        public VideoWindow()
        {
            Density = 1;
        }

        #region IVideoWindow impl

        public void SetSubView(object subView)
        {
            SubViewSet?.Invoke(subView);
        }

        public event System.Action<object> SubViewSet;

        public void UnSetSubView()
        {
            SubViewUnSet?.Invoke();
        }
        public event System.Action SubViewUnSet;

        public bool LocalWindow { get; set; }

        #endregion IVideoWindow impl
    }
}
