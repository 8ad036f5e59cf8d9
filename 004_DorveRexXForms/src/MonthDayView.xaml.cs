/*
 * Shows one day of a month view by turning each item of an event collection into its own event
 * cell; replacing EventsSource clears the old cells and builds new ones.
 */
using System.Collections;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MonthDayView : AbsoluteLayout
    {
       
        /// <summary>
        /// Registered with a string name rather than nameof, so a rename must change both places.
        /// </summary>
        public static BindableProperty EventsSourceProperty = BindableProperty.Create("EventsSource", typeof(IEnumerable), typeof(MonthDayView), null, BindingMode.TwoWay, propertyChanged: (bindable, oldvalue, newvalue) => { OnEventsSourceChanged(bindable, (IEnumerable)oldvalue, (IEnumerable)newvalue); });

        public IEnumerable EventsSource
        {
            get
            {
                return (IEnumerable)GetValue(EventsSourceProperty);
            }

            set
            {
                SetValue(EventsSourceProperty, value);
            }
        }


        private static void OnEventsSourceChanged(BindableObject bindable, IEnumerable oldvalue, IEnumerable newvalue)
        {
            var me = bindable as MonthDayView;
          

            // Clearing first means a null source leaves the day empty instead of showing stale
            // cells.
            me.DayEventsView.Children.Clear();

            if (newvalue != null)
            {

               

                // Only replacing the whole collection rebuilds the cells; items added later to the
                // same collection are not picked up, since no change event is watched.
                foreach (var e in newvalue)
                {
                    var ev = new CallendarEventCell()
                    {
                        BindingContext = e
                    };
                    me.DayEventsView.Children.Add(ev);
                    ev.InputTransparent = false;
                }
            }
        }

        public MonthDayView()
        {
            InitializeComponent();
        }
    }
}
