/*
 * Builds the week view in code from bindings on the inherited binding context. A horizontal row
 * holds three translated buttons bound to PrevWeekCmd, BackTodayCmd and NextWeekCmd, and the row
 * is hidden while NavigationEnabled is false. Below it, a WeeklyGrid takes the remaining height.
 */
using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// Display profile's week: previous/today/next week buttons above the scrollable week grid.
    /// </summary>
    public class WeeklyViewScrollable : StackLayout
    {
        public WeeklyViewScrollable()
        {
            BackgroundColor = FormsParams.ProfileScreenPrimaryBackgroundColor;
            Spacing = 0;

            var buttons = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = 2 };
            buttons.SetBinding(IsVisibleProperty, "NavigationEnabled");
            buttons.Children.Add(CreateButton("Previous", "PrevWeekCmd"));
            buttons.Children.Add(CreateButton("Today", "BackTodayCmd"));
            buttons.Children.Add(CreateButton("Next", "NextWeekCmd"));
            Children.Add(buttons);

            // The grid's events, day labels, current date and hour marker all come from the same
            // binding context, so the view model must expose CalendarEvents, WeekDayLabels,
            // CurrentDate and TimeMarkerVisible.
            var grid = new WeeklyGrid { VerticalOptions = LayoutOptions.FillAndExpand };
            grid.SetBinding(WeeklyGrid.EventsSourceProperty, "CalendarEvents");
            grid.SetBinding(WeeklyGrid.WeekDayLabelSourceProperty, "WeekDayLabels");
            grid.SetBinding(WeeklyGrid.CurrentDateProperty, "CurrentDate");
            grid.SetBinding(WeeklyGrid.CurrentHourMarkerVisibleProperty, "TimeMarkerVisible");
            Children.Add(grid);
        }

        /// <summary>
        /// The text is translated once, when the button is built, so it does not follow a later
        /// culture change. Only the command comes by binding.
        /// </summary>
        private static ProfileScreenButton CreateButton(string textKey, string commandPath)
        {
            var button = new ProfileScreenButton { Text = (string)new UsingResxLocalization.TranslateExtension { Text = textKey }.ProvideValue(null) };
            button.SetBinding(Button.CommandProperty, commandPath);
            return button;
        }
    }
}
