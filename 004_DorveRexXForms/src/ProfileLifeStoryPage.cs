/*
 * Hides the navigation bar, applies the DefaultBackgroundColor style resource dynamically and uses
 * a LifeStoryView as the whole content.
 */
using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// Display profile's life story page.
    /// </summary>
    public class ProfileLifeStoryPage : NotifyContentPage
    {
        public ProfileLifeStoryPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            SetDynamicResource(StyleProperty, "DefaultBackgroundColor");
            Content = new LifeStoryView();
        }
    }
}
