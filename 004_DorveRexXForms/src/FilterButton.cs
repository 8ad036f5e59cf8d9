/*
 * A Button subclass that adds no members and keeps all base behaviour.
 */
using Xamarin.Forms;

namespace DorveRex.XForms
{
    public class FilterButton : Button
    {
        public FilterButton()
        {
        }
    }
}
