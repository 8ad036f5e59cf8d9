/*
 * A SearchBar subclass that adds nothing to its base.
 */
using Xamarin.Forms;

namespace DorveRex.XForms
{
    public class StyledSearchBar : SearchBar
    {
        public StyledSearchBar() : base()
        {
        }
    }
}
