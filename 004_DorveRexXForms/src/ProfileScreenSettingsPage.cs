using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// Display profile's settings page; the view loader swaps the settings section shown in
    /// ContentView (games, streams ...).
    /// </summary>
    public class ProfileScreenSettingsPage : NotifyContentPage
    {
        public View ContentView
        {
            get => Content;
            set => Content = value;
        }

        public ProfileScreenSettingsPage()
        {
            SetDynamicResource(StyleProperty, "DefaultBackgroundColor");
            this.SetBinding(TitleProperty, "PageTitle");
        }
    }
}
