/*
 * Builds the bulk cancel page in code and binds every control by name to the BindingContext. The
 * names are PageTitle, CancelCommand, SelectAllCommand, DeselectAllCommand, Events and
 * SaveCommand. Each list row is a CheckBoxView bound to an item's Selected and Title. Rows show
 * later changes to Selected only when the items raise property-change notifications.
 */
using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// Cancels several events at once: the events (Events, each with Title and a Selected check),
    /// Select all / Deselect all (SelectAllCommand, DeselectAllCommand), and Cancel all for the
    /// selected ones (SaveCommand). Cancel runs CancelCommand.
    /// </summary>
    public class EventBulkStatusChangePage : ContentPage
    {
        public EventBulkStatusChangePage()
        {
            // Applies the style resource named DefaultBackgroundColor to the page as a dynamic
            // resource, so the page follows it if the resource is replaced.
            SetDynamicResource(StyleProperty, "DefaultBackgroundColor");
            this.SetBinding(TitleProperty, "PageTitle");
            // Labels are looked up by key through ProfileSetupStepTwoSetPhoto.Translate once,
            // while the page is built, so they do not follow a later language change.
            var cancel = new ToolbarItem { Text = ProfileSetupStepTwoSetPhoto.Translate("Cancel"), IconImageSource = "toolbar_cancel", Order = ToolbarItemOrder.Primary };
            cancel.SetBinding(MenuItem.CommandProperty, "CancelCommand");
            ToolbarItems.Add(cancel);

            var selectAll = new StyledButton { Text = ProfileSetupStepTwoSetPhoto.Translate("SelectAll"), HorizontalOptions = LayoutOptions.FillAndExpand };
            selectAll.SetBinding(Button.CommandProperty, "SelectAllCommand");
            var deselectAll = new StyledButton { Text = ProfileSetupStepTwoSetPhoto.Translate("DeselectAll"), HorizontalOptions = LayoutOptions.FillAndExpand };
            deselectAll.SetBinding(Button.CommandProperty, "DeselectAllCommand");
            var events = new StyledListView
            {
                ItemTemplate = new DataTemplate(() =>
                {
                    var check = new CheckBoxView();
                    check.SetBinding(CheckBoxView.CheckedProperty, "Selected");
                    check.SetBinding(CheckBoxView.DefaultTextProperty, "Title");
                    return new ViewCell { View = new ContentView { Padding = new Thickness(6, 2), Content = check } };
                })
            };
            // The list shows whatever collection Events holds in the BindingContext.
            events.SetBinding(ListView.ItemsSourceProperty, "Events");

            var cancelAll = new StyledButton { Text = ProfileSetupStepTwoSetPhoto.Translate("CancellAll") };
            // The Cancel all button runs SaveCommand. CancelCommand belongs to the toolbar item
            // only.
            cancelAll.SetBinding(Button.CommandProperty, "SaveCommand");

            // From top to bottom: the two select buttons side by side, then the list, then Cancel
            // all.
            Content = new StackLayout
            {
                Padding = 6,
                Children = { new StackLayout { Orientation = StackOrientation.Horizontal, Children = { selectAll, deselectAll } }, events, cancelAll }
            };
        }
    }
}
