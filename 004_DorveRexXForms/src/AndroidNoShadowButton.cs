using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// Button that the Android renderer draws without the default elevation shadow.
    /// </summary>
    public class AndroidNoShadowButton : Button
    {
    }
}
