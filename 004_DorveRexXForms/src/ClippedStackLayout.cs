using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// Stack layout that clips its children to its bounds by default.
    /// </summary>
    public class ClippedStackLayout : StackLayout
    {
        public ClippedStackLayout()
        {
            IsClippedToBounds = true;
        }
    }
}
