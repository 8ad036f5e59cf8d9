using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// This is a layout with two columns, the right column will ever contain the UpcomingView
    /// while the left column will contain new views not known at compile time.
    /// </summary>
    public partial class UpcomingPageLarge : NotifyContentPage
    {
        public UpcomingPageLarge()
        {
            InitializeComponent();

            if (Device.RuntimePlatform == Device.iOS)
            {
                Resources = Application.Current.Resources;
            }

            // Position is proportional: x 0.33 places the line between the 0.32-wide content
            // column and the 0.655-wide UpcomingView. Width stays absolute at 3 units; height is
            // 96% of the layout, centred at y 0.5.
            AbsoluteLayout.SetLayoutBounds(VertialSeparator, new Rectangle(0.33, 0.5, 3, 0.96));
            AbsoluteLayout.SetLayoutFlags(VertialSeparator, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.HeightProportional);
        }

        /// <summary>
        /// Registered with BindingMode.OneWayToSource, so bindings on this property push values
        /// from the page out to the source rather than into RightView.
        /// </summary>
        public static BindableProperty RightViewProperty = BindableProperty.Create("RightView", typeof(View), typeof(ProfilesListPageLarge), default(View), BindingMode.OneWayToSource, null, 
            (bindable, oldValue, newValue) => OnRightViewChanged(bindable, (View)oldValue, (View)newValue), null, null, null);

        public View RightView { get 
            { return (View)GetValue(RightViewProperty); }
            set 
            { SetValue(RightViewProperty, value); }
        }

        static void OnRightViewChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            // A null or non-View value leaves the current content in place.
            if (newvalue is View && bindable is UpcomingPageLarge page)
            {
                page.RightColumnView.Content = null;
                page.RightColumnView.Content = (View)newvalue;
            }
        }
    }
}
