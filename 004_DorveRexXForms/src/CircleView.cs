using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// Filled circle in Color, as wide as the view's smaller side.
    /// </summary>
    public class CircleView : BoxView
    {
        /// <summary>
        /// Width and height at once.
        /// </summary>
        public static readonly BindableProperty NormalizedSizeProperty =
            BindableProperty.Create(nameof(NormalizedSize), typeof(double), typeof(CircleView), -1.0,
                propertyChanged: (bindable, oldValue, newValue) => ((CircleView)bindable).WidthRequest = ((CircleView)bindable).HeightRequest = (double)newValue);

        public double NormalizedSize
        {
            get => (double)GetValue(NormalizedSizeProperty);
            set => SetValue(NormalizedSizeProperty, value);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            CornerRadius = new CornerRadius(System.Math.Min(width, height) / 2);
        }
    }
}
