/*
 * A compiled XAML layout that shows a weather image and a wind arrow, driven by two bindable
 * properties. Each property's change callback finds the view and updates one named child image:
 * the direction sets the arrow's rotation, and the code swaps in an embedded weather image. The
 * arrow's own image is queued to load on the main thread after the children are built.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class WeatherTodayView : AbsoluteLayout
	{
		/// <summary>
		/// Defaults to 0, which leaves the arrow unrotated until a different value arrives.
		/// </summary>
		public static BindableProperty WindDirectionProperty = BindableProperty.Create(nameof(WindDirection), typeof(double), typeof(WeatherTodayView), default(double), defaultBindingMode: BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) => OnWindDirectionChanged(bindable, (double)oldValue, (double)newValue));
		
		private static void OnWindDirectionChanged(BindableObject bindable, double oldValue, double newValue)
		{
			// The callback is static, so the instance is recovered by a type test; the value
			// becomes Rotation in degrees clockwise, so 90 turns the arrow a quarter turn.
			if (bindable is WeatherTodayView view)
                view.WindDirectionSymbol.Rotation = newValue;
		}
		
		public double WindDirection
		{
			get => (double)GetValue(WindDirectionProperty);
			set => SetValue(WindDirectionProperty, value);
		}
		
		/// <summary>
		/// With an empty default, no weather image is set until a code is assigned.
		/// </summary>
		public static BindableProperty SymbolCodeProperty = BindableProperty.Create(nameof(SymbolCode), typeof(string), typeof(WeatherTodayView), string.Empty, defaultBindingMode: BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) => OnSymbolCodeChanged(bindable, (string)oldValue, (string)newValue));
		
		/// <summary>
		/// Builds an embedded resource name from the code, so a code of "X" loads
		/// "DorveRex.XForms.Images.Weather.X.png"; each code needs a matching embedded image.
		/// </summary>
		private static void OnSymbolCodeChanged(BindableObject bindable, string oldValue, string newValue)
		{
			if (bindable is WeatherTodayView view)
                view.WeatherSymbol.Source = ImageSource.FromResource("DorveRex.XForms.Images.Weather." + newValue + ".png");
		}

		public string SymbolCode
		{
			get => (string)GetValue(SymbolCodeProperty);
			set => SetValue(SymbolCodeProperty, value);
		}
		
		public WeatherTodayView()
		{
			// Must run first: it creates the WindDirectionSymbol and WeatherSymbol children that
			// the callbacks and the arrow load use.
			InitializeComponent();

            // Queued on the main thread, so the arrow source is set after the constructor returns.
            Device.BeginInvokeOnMainThread(() => {
                WindDirectionSymbol.Source = ImageSource.FromResource("DorveRex.XForms.Images.Weather.WindDirectionArrow.png");
            });
		}
	}
}
