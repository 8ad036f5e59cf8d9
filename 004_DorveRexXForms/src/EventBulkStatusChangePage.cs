using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// Sets the status of several events at once: the events (Events, each with Title and a
    /// Selected check), Select all, and Done / Not done for the selected ones (DoneCommand,
    /// NotDoneCommand). Cancel runs CancelCommand.
    /// </summary>
    public class EventBulkStatusChangePage : ContentPage
    {
        public EventBulkStatusChangePage()
        {
            SetDynamicResource(StyleProperty, "DefaultBackgroundColor");
            this.SetBinding(TitleProperty, "PageTitle");
            var cancel = new ToolbarItem { Text = ProfileSetupStepTwoSetPhoto.Translate("Cancel"), IconImageSource = "toolbar_cancel", Order = ToolbarItemOrder.Primary };
            cancel.SetBinding(MenuItem.CommandProperty, "CancelCommand");
            ToolbarItems.Add(cancel);

            var selectAll = new CheckBoxView { DefaultText = ProfileSetupStepTwoSetPhoto.Translate("SelectAll") };
            selectAll.SetBinding(CheckBoxView.CheckedProperty, "AllSelected");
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
            events.SetBinding(ListView.ItemsSourceProperty, "Events");

            var done = new StyledButton { Text = ProfileSetupStepTwoSetPhoto.Translate("Done"), HorizontalOptions = LayoutOptions.FillAndExpand };
            done.SetBinding(Button.CommandProperty, "DoneCommand");
            var notDone = new StyledButton { Text = ProfileSetupStepTwoSetPhoto.Translate("NotDone"), HorizontalOptions = LayoutOptions.FillAndExpand };
            notDone.SetBinding(Button.CommandProperty, "NotDoneCommand");

            Content = new StackLayout
            {
                Padding = 6,
                Children = { selectAll, events, new StackLayout { Orientation = StackOrientation.Horizontal, Children = { done, notDone } } }
            };
        }
    }
}
