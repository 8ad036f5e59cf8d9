using Xamarin.Forms;
using MR.Gestures;

namespace DorveRex.XForms
{
    // Code-behind for the Modules control
    public partial class Modules : Xamarin.Forms.ScrollView
    {
        // Handle opacity change for touch down
        public void TouchDown(object sender, DownUpEventArgs touch)
        {
            // Set the icon and text opacity while touched
            QuickAddImage.Opacity = 0.8;
            // TestLabel overlays the header rows but is input-transparent, so touches reach the
            // quick-add stack beneath it.
            TestLabel.Opacity = 0.8;
        }

        // Handle opacity change for touch release
        public void TouchUp(object sender, DownUpEventArgs touch)
        {
            // Restore the icon and text opacity when released
            QuickAddImage.Opacity = 1.0;
            // Restores exactly what TouchDown dimmed; without this, both stay at 0.8 after
            // release.
            TestLabel.Opacity = 1.0;
        }
    }
}
