/*
 * A Switch subclass whose constructor adds nothing to its base.
 */
using Xamarin.Forms;

namespace DorveRex.XForms
{
    public class StyledSwitch : Switch
    {
        public StyledSwitch()
        {
        }
    }
}
