/*
 * Shows a list of missed events inside a grid and resizes the grid's rows to fit how many there
 * are. Setting MissedEventsSource, usually by binding, runs a static callback that fills the list
 * and sets the row heights. A null or empty source hides the list and gives the last row all the
 * height. Item taps look up an EventClickedCommand by name on the binding context, pass it the
 * tapped item, and then clear the selection. The view also exposes a bindable list of toolbar
 * items.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Reflection;
using UsingResxLocalization;
using System.Linq;
using Xamarin.Essentials;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpcomingView : ContentView
    {
        public UpcomingView()
        {
            // Creates the list before InitializeComponent, so ToolbarItems is never null while the
            // XAML loads or afterwards.
            ToolbarItems = new System.Collections.Generic.List<Xamarin.Forms.ToolbarItem>();

            InitializeComponent();

            // The subscription has to come after InitializeComponent, because MissedEventsList is
            // created there.
            MissedEventsList.PropertyChanged += MissedEventsList_PropertyChanged;
        }

        public static BindableProperty ToolbarItemsProperty = BindableProperty.Create("ToolbarItems", typeof(System.Collections.Generic.IList<Xamarin.Forms.ToolbarItem>), typeof(UpcomingView), null);
        public System.Collections.Generic.IList<Xamarin.Forms.ToolbarItem> ToolbarItems
        {
            get { return (System.Collections.Generic.IList<Xamarin.Forms.ToolbarItem>)GetValue(ToolbarItemsProperty); }
            set { SetValue(ToolbarItemsProperty, value); }
        }

        public static readonly BindableProperty MissedEventsSourceProperty =
                    BindableProperty.Create(
                    propertyName: "MissedEventsSource",
                    returnType: typeof(System.Collections.Generic.IEnumerable<object>),
                    declaringType: typeof(UpcomingView),
                    defaultValue: default(System.Collections.Generic.IEnumerable<object>),
                    propertyChanged: (bindable, oldValue, newValue) => MissedEventsSourceChanged(bindable, (System.Collections.Generic.IEnumerable<object>)oldValue, (System.Collections.Generic.IEnumerable<object>)newValue));

        private static void MissedEventsSourceChanged(BindableObject bindable, System.Collections.Generic.IEnumerable<object> oldValue, System.Collections.Generic.IEnumerable<object> newValue)
        {
            // The callback is static, so it gets the owning view as a BindableObject; the cast
            // skips any other type.
            UpcomingView view = bindable as UpcomingView;
            if (view != null)
            {
                view.MissedEventsList.ItemsSource = newValue;

                if (newValue != null && newValue.Any())
                {
                    var count = newValue.Count();
                    view.MissedEventsList.IsVisible = true;

                    // The star weights are relative. One item gives 7/10/7/76, two items give
                    // 7/20/7/66, and three or more give 7/28/7/56, so the missed-events row grows
                    // while the last row shrinks.
                    view.EventListsGrid.RowDefinitions[0].Height = new GridLength(7, GridUnitType.Star);

                    view.EventListsGrid.RowDefinitions[1].Height =
                        count <= 1 ? new GridLength(10, GridUnitType.Star) :
                        count == 2 ? new GridLength(20, GridUnitType.Star) :
                        new GridLength(28, GridUnitType.Star);

                    view.EventListsGrid.RowDefinitions[2].Height = new GridLength(7, GridUnitType.Star);

                    view.EventListsGrid.RowDefinitions.Last().Height =
                        count <= 1 ? new GridLength(76, GridUnitType.Star) :
                        count == 2 ? new GridLength(66, GridUnitType.Star) :
                        new GridLength(56, GridUnitType.Star);
                }
                else
                {
                    // With nothing to show, the first three rows collapse to zero and the last row
                    // takes all the space.
                    view.MissedEventsList.IsVisible = false;
                    view.EventListsGrid.RowDefinitions[0].Height = 0;
                    view.EventListsGrid.RowDefinitions[1].Height = 0;
                    view.EventListsGrid.RowDefinitions[2].Height = 0;
                    view.EventListsGrid.RowDefinitions.Last().Height = GridLength.Star;
                }
            }
        }

        public System.Collections.Generic.IEnumerable<object> MissedEventsSource
        {
            get { return (System.Collections.Generic.IEnumerable<object>)GetValue(MissedEventsSourceProperty); }
            set { SetValue(MissedEventsSourceProperty, value); }
        }

        void MissedEventsList_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == ItemsView<Cell>.ItemsSourceProperty.PropertyName)
            {
                if (MissedEventsList.ScrollToItem != null)
                {
                }
            }
        }

        public void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (BindingContext != null)
            {
                // The property is found by name at runtime, so any binding context with an
                // EventClickedCommand property works. If it has none, the tap runs nothing.
                var prop = RuntimeReflectionExtensions.GetRuntimeProperty(BindingContext.GetType(), "EventClickedCommand");

                if (prop != null)
                {
                    System.Windows.Input.ICommand command = (System.Windows.Input.ICommand)prop.GetValue(BindingContext);

                    // The tapped item is both the CanExecute argument and the Execute parameter.
                    if (command != null && command.CanExecute(e.Item))
                    {
                        command.Execute(e.Item);
                    }
                }
            }

            // Clearing the selection stops the tapped row from staying highlighted.
            ListView listView = sender as ListView;
            if (listView != null) listView.SelectedItem = null;
        }
    }
}
