/*
 * Shows one day's weather as an AbsoluteLayout whose children are defined in the XAML half of the
 * class. Three bindable properties drive it: WindDirection rotates the wind arrow image,
 * SymbolCode picks an embedded weather image, and IsResized switches every child between two sets
 * of proportional bounds and font sizes. Each property reaches the view through a static change
 * handler that casts the bindable back to WeatherDay. The constructor loads the arrow image and
 * applies the layout for the current IsResized value, because defaults never raise those handlers.
 */
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DorveRex.Core;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WeatherDay : AbsoluteLayout
    {
        #region BindingProperties

        /// <summary>
        /// Bindable properties call propertyChanged only when the value actually changes, so the
        /// default of 0.0 never reaches OnWindDirectionChanged and the arrow keeps its XAML
        /// rotation until another value is set.
        /// </summary>
        public static BindableProperty WindDirectionProperty =
            BindableProperty.Create(nameof(WindDirection), typeof(double), typeof(WeatherDay), 0.0, BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) => { OnWindDirectionChanged(bindable as WeatherDay, (double)oldValue, (double)newValue); });
        public double WindDirection { get => (double)GetValue(WindDirectionProperty); set => SetValue(WindDirectionProperty, value); }

        /// <summary>
        /// With an empty default and no call at construction, WeatherSymbol has no source until a
        /// non-empty code is bound.
        /// </summary>
        public static BindableProperty SymbolCodeProperty =
            BindableProperty.Create(nameof(SymbolCode), typeof(string), typeof(WeatherDay), string.Empty, BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) => { OnSymbolCodeChanged(bindable as WeatherDay, (string)oldValue, (string)newValue); });
        public string SymbolCode { get => (string)GetValue(SymbolCodeProperty); set => SetValue(SymbolCodeProperty, value); }

        /// <summary>
        /// False selects the compact layout and true the enlarged one; both are applied in full by
        /// UpdateViews.
        /// </summary>
        public static BindableProperty IsResizedProperty =
            BindableProperty.Create(nameof(IsResized), typeof(bool), typeof(WeatherDay), false, BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) => { OnIsResizedChanged(bindable as WeatherDay, (bool)oldValue, (bool)newValue); });
        public bool IsResized { get => (bool)GetValue(IsResizedProperty); set => SetValue(IsResizedProperty, value); }

        #endregion

        public WeatherDay()
        {
            InitializeComponent();

            // The arrow source is queued to the main thread rather than set inline, so it is
            // assigned after the constructor has returned.
            Device.BeginInvokeOnMainThread(() =>
            {
                WindDirectionSymbol.Source = ImageSource.FromResource("DorveRex.XForms.Images.Weather.WindDirectionArrow.png");
            });

            // Needed because the default false never fires OnIsResizedChanged, so without this
            // call the compact bounds and font sizes would not be applied.
            UpdateViews(IsResized);
        }

        static void OnWindDirectionChanged(WeatherDay weatherDay, double oldValue, double newValue)
        {
            // The handler receives the bindable cast with 'as', so anything other than a
            // WeatherDay yields null and is ignored.
            if (weatherDay != null)
            {
                // Rotation is in degrees clockwise, so a value of 90 turns the arrow a quarter
                // turn from its image orientation.
                weatherDay.WindDirectionSymbol.Rotation = newValue;
            }
        }

        static void OnSymbolCodeChanged(WeatherDay weatherDay, string oldValue, string newValue)
        {
            if (weatherDay != null)
            {
                // The symbol code becomes part of an embedded resource name, so a code "X" loads
                // "DorveRex.XForms.Images.Weather.X.png"; each code needs an image embedded under
                // exactly that name.
                weatherDay.WeatherSymbol.Source = ImageSource.FromResource($"DorveRex.XForms.Images.Weather.{newValue}.png");
            }
        }

        static void OnIsResizedChanged(WeatherDay weatherDay, bool oldValue, bool newValue)
        {
            if (weatherDay != null)
            {
                weatherDay.UpdateViews(newValue);
            }
        }

        /// <summary>
        /// With AbsoluteLayoutFlags.All, every Rectangle value is a proportion of the layout: width
        /// and height are fractions of its size, and x or y places the child so that left = x *
        /// (layout width - child width), meaning 0.5 centres and 0 or 1 touches an edge.
        /// </summary>
        void UpdateViews(bool resized)
        {
            if (resized)
            {
                // In this branch only the day label's font size changes; its bounds stay as they
                // were last set.
                DayNameLabel.FontNormalizedSize = 50;

                AbsoluteLayout.SetLayoutFlags(WeatherSymbol, AbsoluteLayoutFlags.All);
                AbsoluteLayout.SetLayoutBounds(WeatherSymbol, new Rectangle(0.5, 0.18, 0.74, 0.24));

                AbsoluteLayout.SetLayoutFlags(TemperaturLabel, AbsoluteLayoutFlags.All);
                // Worked example: x 0.8 with width 0.8 gives left = 0.8 * (W - 0.8W) = 0.16W, so
                // the label spans 0.16W to 0.96W.
                AbsoluteLayout.SetLayoutBounds(TemperaturLabel, new Rectangle(0.8, 0.45, 0.8, 0.18));
                TemperaturLabel.FontNormalizedSize = 100;

                AbsoluteLayout.SetLayoutFlags(WindDirectionSymbol, AbsoluteLayoutFlags.All);
                AbsoluteLayout.SetLayoutBounds(WindDirectionSymbol, new Rectangle(0.5, 0.28, 0.66, 0.66));

                AbsoluteLayout.SetLayoutFlags(WindSpeedLabel, AbsoluteLayoutFlags.All);
                AbsoluteLayout.SetLayoutBounds(WindSpeedLabel, new Rectangle(0.5, 0, 0.5, 0.72));
                WindSpeedLabel.FontNormalizedSize = 40;

                AbsoluteLayout.SetLayoutFlags(WindUnitLabel, AbsoluteLayoutFlags.All);
                AbsoluteLayout.SetLayoutBounds(WindUnitLabel, new Rectangle(0.5, 0.37, 0.5, 0.265));
                WindUnitLabel.FontNormalizedSize = 26;

                AbsoluteLayout.SetLayoutFlags(WindTypeLabel, AbsoluteLayoutFlags.All);
                AbsoluteLayout.SetLayoutBounds(WindTypeLabel, new Rectangle(0.5, 1, 0.96, 0.27));
                WindTypeLabel.FontNormalizedSize = 28;
            }
            else
            {
                // Compact layout: unlike the enlarged branch, the day label's bounds are also set
                // here, as a full-width strip 11% high near the top.
                AbsoluteLayout.SetLayoutFlags(DayNameLabel, AbsoluteLayoutFlags.All);
                AbsoluteLayout.SetLayoutBounds(DayNameLabel, new Rectangle(0, 0.03, 1, 0.11));
                DayNameLabel.FontNormalizedSize = 34;

                AbsoluteLayout.SetLayoutFlags(WeatherSymbol, AbsoluteLayoutFlags.All);
                AbsoluteLayout.SetLayoutBounds(WeatherSymbol, new Rectangle(0.5, 0.12, 0.74, 0.24));

                AbsoluteLayout.SetLayoutFlags(TemperaturLabel, AbsoluteLayoutFlags.All);
                // Here x 0.9 with width 0.8 gives left = 0.9 * 0.2W = 0.18W, shifting the label
                // slightly right of the enlarged position.
                AbsoluteLayout.SetLayoutBounds(TemperaturLabel, new Rectangle(0.9, 0.435, 0.8, 0.14));
                TemperaturLabel.FontNormalizedSize = 80;

                AbsoluteLayout.SetLayoutFlags(WindDirectionSymbol, AbsoluteLayoutFlags.All);
                // The arrow grows to 83% of each dimension and sits at the top, centred
                // horizontally, with the wind labels overlaid on it.
                AbsoluteLayout.SetLayoutBounds(WindDirectionSymbol, new Rectangle(0.5, 0, 0.83, 0.83));

                AbsoluteLayout.SetLayoutFlags(WindSpeedLabel, AbsoluteLayoutFlags.All);
                AbsoluteLayout.SetLayoutBounds(WindSpeedLabel, new Rectangle(0.5, 0, 0.5, 0.67));
                WindSpeedLabel.FontNormalizedSize = 34;

                AbsoluteLayout.SetLayoutFlags(WindUnitLabel, AbsoluteLayoutFlags.All);
                AbsoluteLayout.SetLayoutBounds(WindUnitLabel, new Rectangle(0.5, 0.295, 0.5, 0.27));
                WindUnitLabel.FontNormalizedSize = 22;

                AbsoluteLayout.SetLayoutFlags(WindTypeLabel, AbsoluteLayoutFlags.All);
                AbsoluteLayout.SetLayoutBounds(WindTypeLabel, new Rectangle(0.5, 1, 0.98, 0.27));
                WindTypeLabel.FontNormalizedSize = 24;
            }
        }
    }
}
