/*
 * Displays a weather symbol image next to or above a temperature label, using this FlexLayout as a
 * row or a column. Each bindable property with a change callback casts the bindable back to
 * WeatherInfo and updates the child views. SetLayoutOrientation is the shared routine that lays
 * out the container and its two children. The constructor calls it after InitializeComponent,
 * which creates WeatherSymbol and TemperaturLabel. The call is needed because the callbacks only
 * run when a value changes, so the default orientation would otherwise never be applied.
 */
using Xamarin.Forms;

namespace DorveRex.XForms
{
    public partial class WeatherInfo : FlexLayout
    {
        /// <summary>
        /// True, the default, gives a row with the symbol beside the temperature; false gives a
        /// column.
        /// </summary>
        public static BindableProperty HorizontalOrientationProperty = BindableProperty.Create(nameof(HorizontalOrientation), typeof(bool), typeof(WeatherInfo), true, propertyChanged: (bindable, oldValue, newValue) => OnHorizontalOrientationChanged(bindable, (bool)oldValue, (bool)newValue));

        public static readonly BindableProperty TemperatureFontSizeProperty = BindableProperty.Create("TemperatureFontSize", typeof(float), typeof(WeatherInfo), 40f, propertyChanged: (bindable, oldValue, newValue) => OnTemperatureFontSizeChanged(bindable, (float)oldValue, (float)newValue));

        public static BindableProperty SymbolCodeProperty = BindableProperty.Create(nameof(SymbolCode), typeof(string), typeof(WeatherInfo), string.Empty, propertyChanged: (bindable, oldValue, newValue) => OnSymbolCodeChanged(bindable, (string)oldValue, (string)newValue));

        public static BindableProperty CenterFontHorizontalyProperty = BindableProperty.Create(nameof(CenterFontHorizontaly), typeof(bool), typeof(WeatherInfo), false, propertyChanged: (bindable, oldValue, newValue) => OnCenterFontHorizontalyChanged(bindable, (bool)oldValue, (bool)newValue));

        /// <summary>
        /// Has no change callback, so a new value only shows at the next call to
        /// SetLayoutOrientation: at construction, or on a change of orientation or font size.
        /// </summary>
        public static BindableProperty LargerLayoutProperty = BindableProperty.Create(nameof(LargerLayout), typeof(bool), typeof(WeatherInfo), false);

        public bool LargerLayout
        {
            get { return (bool)GetValue(LargerLayoutProperty); }
            set { SetValue(LargerLayoutProperty, value); }
        }

        public string SymbolCode
        {
            get { return (string)GetValue(SymbolCodeProperty); }
            set { SetValue(SymbolCodeProperty, value); }
        }

        public float TemperatureFontSize
        {
            get { return (float)GetValue(TemperatureFontSizeProperty); }
            set { SetValue(TemperatureFontSizeProperty, value); }
        }

        public bool HorizontalOrientation
        {
            get { return (bool)GetValue(HorizontalOrientationProperty); }
            set { SetValue(HorizontalOrientationProperty, value); }
        }

        public bool CenterFontHorizontaly
        {
            get { return (bool)GetValue(CenterFontHorizontalyProperty); }
            set { SetValue(CenterFontHorizontalyProperty, value); }
        }

        public WeatherInfo()
        {
            InitializeComponent();

            SetLayoutOrientation(HorizontalOrientation);
        }

        private static void OnHorizontalOrientationChanged(BindableObject bindable, bool oldValue, bool newValue)
        {
            var weatherInfo = bindable as WeatherInfo;
            if (weatherInfo != null)
            {
                weatherInfo.SetLayoutOrientation(newValue);
            }
        }

        private static void OnSymbolCodeChanged(BindableObject bindable, string oldValue, string newValue)
        {
            var weatherInfo = bindable as WeatherInfo;
            if (weatherInfo != null)
            {
                // The icon is loaded as an embedded resource named from the namespace and the
                // code. For example, code "x" loads "DorveRex.XForms.Images.Weather.x.png", so each
                // symbol image must be embedded under that name.
                weatherInfo.WeatherSymbol.Source = ImageSource.FromResource($"{typeof(WeatherInfo).Namespace}.Images.Weather.{newValue}.png");
            }
        }

        private static void OnTemperatureFontSizeChanged(BindableObject bindable, float oldValue, float newValue)
        {
            var weatherInfo = bindable as WeatherInfo;
            // Negative sizes are ignored, so the label keeps its previous size. Orientation is
            // then reapplied so the layout matches the new text size.
            if (weatherInfo != null && newValue >= 0.0f)
            {
                weatherInfo.TemperaturLabel.FontNormalizedSize = newValue;
                weatherInfo.SetLayoutOrientation(weatherInfo.HorizontalOrientation);
            }
        }

        private static void OnCenterFontHorizontalyChanged(BindableObject bindable, bool oldValue, bool newValue)
        {
            var weatherInfo = bindable as WeatherInfo;
            if (weatherInfo != null)
            {
                // Sets the alignment in either orientation. In a column, SetLayoutOrientation
                // centres the text, but a later change here overrides that, and the most recent of
                // the two calls decides.
                weatherInfo.TemperaturLabel.HorizontalTextAlignment = newValue ? TextAlignment.Center : TextAlignment.Start;
            }
        }

        private void SetLayoutOrientation(bool horizontal)
        {
            // Reapplies the stored font size on every layout pass, including the first one from
            // the constructor.
            TemperaturLabel.FontNormalizedSize = TemperatureFontSize;
            
            if (horizontal)
            {
                Direction = FlexDirection.Row;
                AlignItems = FlexAlignItems.Center;
                JustifyContent = FlexJustify.Center;
                Wrap = FlexWrap.NoWrap;
                FlexLayout.SetAlignSelf(WeatherSymbol, FlexAlignSelf.Stretch);
                FlexLayout.SetAlignSelf(TemperaturLabel, FlexAlignSelf.Stretch);
                // Relative bases are fractions of the row width. With LargerLayout the symbol
                // takes 0.56 and the label 0.38, leaving 0.06 free. Without it they take 0.42 and
                // 0.33, leaving 0.25, which JustifyContent Center splits evenly on both sides.
                FlexLayout.SetBasis(WeatherSymbol, new FlexBasis(LargerLayout ? 0.56f : 0.42f, true));
                FlexLayout.SetBasis(TemperaturLabel, new FlexBasis(LargerLayout ? 0.38f : 0.33f, true));
                // A shrink of zero keeps the label at its full basis when the row is too narrow,
                // so any shrinking falls on the symbol and the temperature text is not squeezed.
                FlexLayout.SetShrink(TemperaturLabel, 0.0f);
                TemperaturLabel.VerticalTextAlignment = TextAlignment.Center;
                TemperaturLabel.HorizontalTextAlignment = CenterFontHorizontaly ? TextAlignment.Center : TextAlignment.Start;
            }
            else
            {
                Direction = FlexDirection.Column;
                AlignItems = FlexAlignItems.Center;
                JustifyContent = FlexJustify.Center;
                Wrap = FlexWrap.NoWrap;
                // In a column, the text sits at the bottom of the label, toward the symbol below
                // it.
                TemperaturLabel.VerticalTextAlignment = TextAlignment.End;
                TemperaturLabel.HorizontalTextAlignment = TextAlignment.Center;
            }
        }
    }
}
