using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// Attendance list: the attendance menu buttons above the selected records, grouped by
    /// SelectedRecordGroups (each group's Header as its heading); the tapped record becomes
    /// SelectedRecord. All names come from the binding context.
    /// </summary>
    public class InOutPresenceList : ContentView
    {
        public InOutPresenceList()
        {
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
            list.SetBinding(ListView.SelectedItemProperty, "SelectedRecord", BindingMode.TwoWay);

            var grid = new Grid { RowSpacing = 0 };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.Children.Add(new AttendanceMenuButtons(), 0, 0);
            grid.Children.Add(list, 0, 1);
            Content = grid;
        }
    }
}
