/*
 * Hides the navigation bar, applies the DefaultBackgroundColor style resource dynamically and uses
 * a Guestbook view as the whole content.
 */
using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// Display profile's guestbook page.
    /// </summary>
    public class ProfileGuestbookPage : NotifyContentPage
    {
        public ProfileGuestbookPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            SetDynamicResource(StyleProperty, "DefaultBackgroundColor");
            Content = new Guestbook();
        }
    }
}
