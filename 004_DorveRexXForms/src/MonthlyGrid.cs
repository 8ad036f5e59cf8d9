using System.Collections;
using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// Month grid: one MonthDayView per item of EventsSource, bound to that item, placed row by row
    /// in the grid's columns (a week a row).
    /// </summary>
    public class MonthlyGrid : Grid
    {
        public static readonly BindableProperty EventsSourceProperty =
            BindableProperty.Create(nameof(EventsSource), typeof(IEnumerable), typeof(MonthlyGrid), null,
                propertyChanged: (bindable, oldValue, newValue) => ((MonthlyGrid)bindable).FillDays());

        public IEnumerable EventsSource
        {
            get => (IEnumerable)GetValue(EventsSourceProperty);
            set => SetValue(EventsSourceProperty, value);
        }

        private void FillDays()
        {
            Children.Clear();
            if (EventsSource == null)
                return;

            int columns = ColumnDefinitions.Count > 0 ? ColumnDefinitions.Count : 7;
            int index = 0;
            foreach (object day in EventsSource)
            {
                Children.Add(new MonthDayView { BindingContext = day }, index % columns, index / columns);
                index++;
            }
        }
    }
}
