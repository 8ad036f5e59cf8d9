/*
 * Builds an equal-width row of buttons in an inner grid from Items and colors them from
 * SelectedIndex and the two colors. Setting Items rebuilds every button and column and then
 * recolors; changing the index or a color only recolors. A click writes the button's index to the
 * two-way SelectedIndex, so the selection flows back to a bound source.
 */
using System.Collections;
using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// A row of buttons, one per item of Items; the button at SelectedIndex is drawn in TintColor
    /// on DefaultColor text, the others the other way round. A tap selects its button.
    /// </summary>
    public class SegmentedButtonView : ContentView
    {
        /// <summary>
        /// Zero column spacing keeps the buttons touching, so the row reads as one control.
        /// </summary>
        private readonly Grid grid = new Grid { ColumnSpacing = 0 };

        public static readonly BindableProperty ItemsProperty =
            BindableProperty.Create(nameof(Items), typeof(IEnumerable), typeof(SegmentedButtonView), null,
                propertyChanged: (bindable, oldValue, newValue) => ((SegmentedButtonView)bindable).BuildButtons());

        public IEnumerable Items
        {
            get => (IEnumerable)GetValue(ItemsProperty);
            set => SetValue(ItemsProperty, value);
        }

        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SegmentedButtonView), 0, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((SegmentedButtonView)bindable).UpdateColors());

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        public static readonly BindableProperty TintColorProperty =
            BindableProperty.Create(nameof(TintColor), typeof(Color), typeof(SegmentedButtonView), Color.Accent,
                propertyChanged: (bindable, oldValue, newValue) => ((SegmentedButtonView)bindable).UpdateColors());

        public Color TintColor
        {
            get => (Color)GetValue(TintColorProperty);
            set => SetValue(TintColorProperty, value);
        }

        public static readonly BindableProperty DefaultColorProperty =
            BindableProperty.Create(nameof(DefaultColor), typeof(Color), typeof(SegmentedButtonView), Color.White,
                propertyChanged: (bindable, oldValue, newValue) => ((SegmentedButtonView)bindable).UpdateColors());

        public Color DefaultColor
        {
            get => (Color)GetValue(DefaultColorProperty);
            set => SetValue(DefaultColorProperty, value);
        }

        public SegmentedButtonView()
        {
            Content = grid;
        }

        private void BuildButtons()
        {
            grid.Children.Clear();
            grid.ColumnDefinitions.Clear();
            if (Items == null)
                return;

            int index = 0;
            foreach (object item in Items)
            {
                // Copying the counter into a fresh local gives each click handler its own index;
                // capturing index itself would make every button report the final count.
                int buttonIndex = index++;
                var button = new Button { Text = item?.ToString(), CornerRadius = 0, BorderColor = TintColor, BorderWidth = 1 };
                button.Clicked += (s, e) => SelectedIndex = buttonIndex;
                // Star widths split the row equally, so three items give each button a third.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.Children.Add(button, buttonIndex, 0);
            }
            // Recoloring after the rebuild applies the current SelectedIndex to the new buttons.
            UpdateColors();
        }

        private void UpdateColors()
        {
            foreach (View child in grid.Children)
            {
                if (child is Button button)
                {
                    // Selection is matched by grid column, which equals the item's position; an
                    // index outside 0 to count-1 leaves every button unselected.
                    bool selected = Grid.GetColumn(button) == SelectedIndex;
                    button.BackgroundColor = selected ? TintColor : DefaultColor;
                    button.TextColor = selected ? DefaultColor : TintColor;
                    // The border is refreshed here too, because BuildButtons sets it only when the
                    // buttons are created and TintColor can change later.
                    button.BorderColor = TintColor;
                }
            }
        }
    }
}
