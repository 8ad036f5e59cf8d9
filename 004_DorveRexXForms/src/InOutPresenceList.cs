/*
 * Builds a four-row grid: the unit picker, the attendance menu, a row of action buttons and the
 * grouped record list, which takes the remaining height. Everything binds by path to the inherited
 * binding context, so the view keeps no state of its own. Selections flow back through two-way
 * bindings on the picker and the list, and the menu and buttons only forward commands.
 */
using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// Attendance list: the unit picker and the attendance menu buttons (each tab's command and
    /// selected state) above the selected records, grouped by SelectedRecordGroups (each group's
    /// Header as its heading); the tapped record becomes SelectedRecord, and the buttons the tab
    /// shows for it act on it. All names come from the binding context.
    /// </summary>
    public class InOutPresenceList : ContentView
    {
        public InOutPresenceList()
        {
            // Grouping is on, so SelectedRecordGroups must be a collection of groups, each itself
            // enumerable over records and exposing Header.
            var list = new StyledListView
            {
                IsGroupingEnabled = true,
                HasUnevenRows = true,
                GroupDisplayBinding = new Binding("Header"),
                ItemTemplate = new DataTemplate(() =>
                {
                    var name = new StyledLabel { VerticalTextAlignment = TextAlignment.Center };
                    name.SetBinding(Label.TextProperty, "Name");
                    var lastSeen = new StyledLabel { FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)) };
                    lastSeen.SetBinding(Label.TextProperty, "LastSeen");
                    lastSeen.SetBinding(IsVisibleProperty, "LastSeenVisible");
                    return new ViewCell { View = new StackLayout { Padding = new Thickness(8, 4), Children = { name, lastSeen } } };
                })
            };
            list.SetBinding(ListView.ItemsSourceProperty, "SelectedRecordGroups");
            // Two-way, so a tapped record is written to SelectedRecord and a SelectedRecord set by
            // the context highlights that row.
            list.SetBinding(ListView.SelectedItemProperty, "SelectedRecord", BindingMode.TwoWay);

            var units = new Picker { ItemDisplayBinding = new Binding("Name") };
            units.SetBinding(Picker.ItemsSourceProperty, "UnitsVM.Units");
            // The picker reads Units and writes the chosen unit back to SelectedUnit through the
            // UnitsVM path; its Title shows SelectedUnitName.
            units.SetBinding(Picker.SelectedItemProperty, "UnitsVM.SelectedUnit", BindingMode.TwoWay);
            units.SetBinding(Picker.TitleProperty, "UnitsVM.SelectedUnitName");

            var menu = new AttendanceMenuButtons();
            // Each tab has a command and a selected flag bound separately; MenuButtonsEnabled
            // turns the whole menu on or off.
            menu.SetBinding(IsEnabledProperty, "MenuButtonsEnabled");
            menu.SetBinding(AttendanceMenuButtons.ArrivingButtonSelectedCommandProperty, "ArrivingSelectedCommand");
            menu.SetBinding(AttendanceMenuButtons.ArrivedButtonSelectedCommandProperty, "ArrivedSelectedCommand");
            menu.SetBinding(AttendanceMenuButtons.NotComingButtonSelectedCommandProperty, "NotComingSelectedCommand");
            menu.SetBinding(AttendanceMenuButtons.LeavingButtonSelectedCommandProperty, "LeavingSelectedCommand");
            menu.SetBinding(AttendanceMenuButtons.LeftButtonSelectedCommandProperty, "LeftSelectedCommand");
            menu.SetBinding(AttendanceMenuButtons.ArrivingButtonSelectedProperty, "ArrivingMenuButtonSelected");
            menu.SetBinding(AttendanceMenuButtons.ArrivedButtonSelectedProperty, "ArrivedMenuButtonSelected");
            menu.SetBinding(AttendanceMenuButtons.NotComingButtonSelectedProperty, "NotComingMenuButtonSelected");
            menu.SetBinding(AttendanceMenuButtons.LeavingButtonSelectedProperty, "LeavingMenuButtonSelected");
            menu.SetBinding(AttendanceMenuButtons.LeftButtonSelectedProperty, "LeftMenuButtonSelected");

            var buttons = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(8, 4) };
            // The row has its own visibility on top of each button's, so ButtonsVisible false
            // hides them all whatever their own flags say.
            buttons.SetBinding(IsVisibleProperty, "ButtonsVisible");
            // Each tuple is a translation key for the caption, the command path and the visibility
            // path; for example ("Undo", "UndoCommand", "UndoButtonVisible") makes a button that
            // is shown by UndoButtonVisible and runs UndoCommand.
            foreach (var (text, command, visible) in new[] { ("Arrived", "ArriveCommand", "ArriveButtonVisible"), ("NotComing", "NotComeCommand", "NotComingButtonVisible"),
                ("Departed", "LeaveCommand", "LeaveButtonVisible"), ("Undo", "UndoCommand", "UndoButtonVisible"), ("Details", "ShowDetailsCommand", "CanShowDetails") })
            {
                var button = new StyledButton { Text = (string)new UsingResxLocalization.TranslateExtension { Text = text }.ProvideValue(null) };
                button.SetBinding(Button.CommandProperty, command);
                button.SetBinding(IsVisibleProperty, visible);
                buttons.Children.Add(button);
            }

            var grid = new Grid { RowSpacing = 0 };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // Only the last row is Star, so the list gets the height left after the three Auto
            // rows.
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.Children.Add(units, 0, 0);
            grid.Children.Add(menu, 0, 1);
            grid.Children.Add(buttons, 0, 2);
            grid.Children.Add(list, 0, 3);
            Content = grid;
        }
    }
}
