using DorveRex.Core;
using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// Calendar block of the large planner: the events list, placed in the right column, with the
    /// bulk status change the compact page offers in its toolbar.
    /// </summary>
    public class ProfilePlannerCalendarPageLarge : ContentView
    {
        public ProfilePlannerCalendarPageLarge()
        {
            var cancelAll = new StyledButton { Text = AppResources.CancellAll, HorizontalOptions = LayoutOptions.End };
            cancelAll.SetBinding(Button.CommandProperty, "ShowBulkCancelViewCommand");
            Content = new StackLayout { Children = { cancelAll, new EventsList { VerticalOptions = LayoutOptions.FillAndExpand } } };
        }
    }
}
