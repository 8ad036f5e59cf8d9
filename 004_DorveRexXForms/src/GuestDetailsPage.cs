/*
 * Builds a form page whose toolbar items and three entries all bind by path to the inherited
 * binding context; the helper methods create the controls with translated text and attach the
 * bindings.
 */
using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// A guest of the profile: name, e-mail and phone, editable while CanEdit; the toolbar saves
    /// (AddCommand) or removes (DeleteCommand) the guest.
    /// </summary>
    public class GuestDetailsPage : ContentPage
    {
        public GuestDetailsPage()
        {
            SetDynamicResource(StyleProperty, "DefaultBackgroundColor");
            this.SetBinding(TitleProperty, "PageTitle");
            ToolbarItems.Add(CreateToolbarItem("Save", "toolbar_save", "AddCommand"));
            ToolbarItems.Add(CreateToolbarItem("Delete", "toolbar_delete", "DeleteCommand"));

            var fields = new StackLayout { Padding = 10, Spacing = 6 };
            fields.Children.Add(CreateEntry("Name", "ProfileName", Keyboard.Text));
            fields.Children.Add(CreateEntry("Email", "Email", Keyboard.Email));
            fields.Children.Add(CreateEntry("PhoneNumber", "PhoneNumber", Keyboard.Telephone));
            Content = new ScrollView { Content = fields };
        }

        private static ToolbarItem CreateToolbarItem(string textKey, string icon, string commandPath)
        {
            // The text key goes through ProfileSetupStepTwoSetPhoto.Translate; the icon string is
            // turned into an image source by file name.
            var item = new ToolbarItem { Text = ProfileSetupStepTwoSetPhoto.Translate(textKey), IconImageSource = icon, Order = ToolbarItemOrder.Primary };
            item.SetBinding(MenuItem.CommandProperty, commandPath);
            return item;
        }

        private static View CreateEntry(string placeholderKey, string path, Keyboard keyboard)
        {
            var entry = new StyledEntry { Placeholder = ProfileSetupStepTwoSetPhoto.Translate(placeholderKey), Keyboard = keyboard };
            entry.SetBinding(Entry.TextProperty, path);
            // Every entry binds IsEnabled to the same CanEdit path, so the three fields lock and
            // unlock together; the toolbar items have no such binding.
            entry.SetBinding(IsEnabledProperty, "CanEdit");
            return entry;
        }
    }
}
