using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// Display profile's photo gallery page.
    /// </summary>
    public class ProfileGalleryPage : NotifyContentPage
    {
        public ProfileGalleryPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            SetDynamicResource(StyleProperty, "DefaultBackgroundColor");
            Content = new GalleryPreview();
        }
    }
}
