/*
 * An AbsoluteLayout that arranges its child day views (DayZero to DayFive, declared in the XAML)
 * according to the integer NumberOfDays. Setting the property runs the change callback, which
 * passes non-negative values to UpdateViews. UpdateViews resets all six backgrounds to
 * Color.Default. For values 1 to 5 it then gives a chosen subset of children proportional bounds,
 * widens one of them to a quarter of the layout, and paints that one with a color from
 * FormsParams. Any other non-negative value only clears the backgrounds.
 */
using Xamarin.Forms;

namespace DorveRex.XForms
{
    public partial class WeatherDaysView : AbsoluteLayout
    {
        /// <summary>
        /// The default of -1 is rejected by the callback, so no layout is applied until a
        /// non-negative value is set. The callback fires only when the stored value actually
        /// changes, so setting the same number again does not rerun UpdateViews.
        /// </summary>
        public static BindableProperty NumberOfDaysProperty =
            BindableProperty.Create(nameof(NumberOfDays), typeof(int), typeof(WeatherDaysView), -1, BindingMode.OneWay,
                                    null,
                                    (bindable, oldValue, newValue) =>
                                    {
                                        // The values arrive boxed as object and are unboxed to
                                        // int, which is safe because the property type is int.
                                        OnNumberOfDaysChanged(bindable, (int)oldValue, (int)newValue);
                                    });
        /// <summary>
        /// This is a CLR wrapper over the bindable property, so code and bindings go through the
        /// same change callback.
        /// </summary>
        public int NumberOfDays
        {
            get
            {
                return (int)GetValue(NumberOfDaysProperty);
            }
            set
            {
                SetValue(NumberOfDaysProperty, value);
            }
        }

        public WeatherDaysView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Static because BindableProperty callbacks receive the owning object rather than running
        /// on an instance.
        /// </summary>
        static void OnNumberOfDaysChanged(BindableObject bindable, int oldValue, int newValue)
        {
            var view = bindable as WeatherDaysView;
            if (view is null)
                return;

            // Negative values, including the -1 default, leave the current layout and colors
            // untouched.
            if (newValue < 0)
                return;

            view.UpdateViews(newValue);
        }

        void UpdateViews(int dayNumber)
        {
            // This repeats the callback's guard so that a direct call with a negative number also
            // does nothing.
            if (dayNumber < 0)
                return;

            #region Reset Back
            // Every background is cleared before a case runs. Without this, a highlight from an
            // earlier value would stay on a child that the new case does not touch.
            DayZero.BackgroundColor = Color.Default;
            DayOne.BackgroundColor = Color.Default;
            DayTwo.BackgroundColor = Color.Default;
            DayThree.BackgroundColor = Color.Default;
            DayFour.BackgroundColor = Color.Default;
            DayFive.BackgroundColor = Color.Default;
            #endregion

            // Each case sets bounds only on the children it lists. Unlisted children keep whatever
            // bounds and IsResized values they already had, from the XAML or from an earlier case.
            switch (dayNumber)
            {
                case 1:
                    #region Day One - 4
                    AbsoluteLayout.SetLayoutFlags(DayOne, AbsoluteLayoutFlags.All);
                    // With AbsoluteLayoutFlags.All, every number is a proportion of the layout.
                    // The child's left edge is x times (layout width minus child width). For
                    // example, in a 400-wide layout this child is 0.25 × 400 = 100 wide, and its
                    // left edge is 0.15 × (400 − 100) = 45. A height of 0.98 with y at 0 pins it
                    // to the top.
                    AbsoluteLayout.SetLayoutBounds(DayOne, new Rectangle(0.15, 0, 0.25, 0.98));
                    DayOne.IsResized = true;

                    AbsoluteLayout.SetLayoutFlags(DayFour, AbsoluteLayoutFlags.All);
                    AbsoluteLayout.SetLayoutBounds(DayFour, new Rectangle(0.78, 0, 0.16, 0.98));
                    DayFour.IsResized = false;

                    DayOne.BackgroundColor = FormsParams.ProfileScreenWeatherTodayBackgroundColor;
                    #endregion
                    break;
                // This is the same as case 1, except that DayThree is also positioned between
                // DayOne and DayFour.
                case 2:
                    #region Day One - 3
                    AbsoluteLayout.SetLayoutFlags(DayOne, AbsoluteLayoutFlags.All);
                    AbsoluteLayout.SetLayoutBounds(DayOne, new Rectangle(0.15, 0, 0.25, 0.98));
                    DayOne.IsResized = true;

                    AbsoluteLayout.SetLayoutFlags(DayThree, AbsoluteLayoutFlags.All);
                    AbsoluteLayout.SetLayoutBounds(DayThree, new Rectangle(0.58, 0, 0.16, 0.98));
                    DayThree.IsResized = false;

                    AbsoluteLayout.SetLayoutFlags(DayFour, AbsoluteLayoutFlags.All);
                    AbsoluteLayout.SetLayoutBounds(DayFour, new Rectangle(0.78, 0, 0.16, 0.98));
                    DayFour.IsResized = false;

                    DayOne.BackgroundColor = FormsParams.ProfileScreenWeatherTodayBackgroundColor;
                    #endregion
                    break;
                // The widened DayOne moves left to 0.09 to make room for DayFive, placed at the
                // far right at 0.97.
                case 3:
                    #region Day One - 5
                    AbsoluteLayout.SetLayoutFlags(DayOne, AbsoluteLayoutFlags.All);
                    AbsoluteLayout.SetLayoutBounds(DayOne, new Rectangle(0.09, 0, 0.25, 0.98));
                    DayOne.IsResized = true;

                    AbsoluteLayout.SetLayoutFlags(DayThree, AbsoluteLayoutFlags.All);
                    AbsoluteLayout.SetLayoutBounds(DayThree, new Rectangle(0.57, 0, 0.16, 0.98));
                    DayThree.IsResized = false;

                    AbsoluteLayout.SetLayoutFlags(DayFour, AbsoluteLayoutFlags.All);
                    AbsoluteLayout.SetLayoutBounds(DayFour, new Rectangle(0.77, 0, 0.16, 0.98));
                    DayFour.IsResized = false;

                    AbsoluteLayout.SetLayoutFlags(DayFive, AbsoluteLayoutFlags.All);
                    AbsoluteLayout.SetLayoutBounds(DayFive, new Rectangle(0.97, 0, 0.16, 0.98));
                    DayFive.IsResized = false;

                    DayOne.BackgroundColor = FormsParams.ProfileScreenWeatherTodayBackgroundColor;
                    #endregion
                    break;
                // The highlighted and widened child switches from DayOne to DayZero, and DayOne's
                // placement is left unchanged.
                case 4:
                    #region Day Zero - 5
                    AbsoluteLayout.SetLayoutFlags(DayZero, AbsoluteLayoutFlags.All);
                    AbsoluteLayout.SetLayoutBounds(DayZero, new Rectangle(0.045, 0, 0.25, 0.98));
                    DayZero.IsResized = true;

                    AbsoluteLayout.SetLayoutFlags(DayTwo, AbsoluteLayoutFlags.All);
                    AbsoluteLayout.SetLayoutBounds(DayTwo, new Rectangle(0.4, 0, 0.16, 0.98));
                    DayTwo.IsResized = false;

                    AbsoluteLayout.SetLayoutFlags(DayThree, AbsoluteLayoutFlags.All);
                    AbsoluteLayout.SetLayoutBounds(DayThree, new Rectangle(0.59, 0, 0.16, 0.98));
                    DayThree.IsResized = false;

                    AbsoluteLayout.SetLayoutFlags(DayFour, AbsoluteLayoutFlags.All);
                    AbsoluteLayout.SetLayoutBounds(DayFour, new Rectangle(0.79, 0, 0.16, 0.98));
                    DayFour.IsResized = false;

                    AbsoluteLayout.SetLayoutFlags(DayFive, AbsoluteLayoutFlags.All);
                    AbsoluteLayout.SetLayoutBounds(DayFive, new Rectangle(0.98, 0, 0.16, 0.98));
                    DayFive.IsResized = false;

                    DayZero.BackgroundColor = FormsParams.ProfileScreenWeatherTodayBackgroundColor;
                    #endregion
                    break;
                // None of the children is widened. All six use a width of 0.16, and DayZero to
                // DayFive run from 0.02 to 0.99.
                case 5:
                    #region Day Zero - 5
                    AbsoluteLayout.SetLayoutFlags(DayZero, AbsoluteLayoutFlags.All);
                    // Only DayZero and DayOne get IsResized reset here. DayTwo to DayFive keep
                    // their existing IsResized values.
                    AbsoluteLayout.SetLayoutBounds(DayZero, new Rectangle(0.02, 0, 0.16, 0.98));
                    DayZero.IsResized = false;

                    AbsoluteLayout.SetLayoutFlags(DayOne, AbsoluteLayoutFlags.All);
                    AbsoluteLayout.SetLayoutBounds(DayOne, new Rectangle(0.21, 0, 0.16, 0.98));
                    DayOne.IsResized = false;

                    AbsoluteLayout.SetLayoutFlags(DayTwo, AbsoluteLayoutFlags.All);
                    AbsoluteLayout.SetLayoutBounds(DayTwo, new Rectangle(0.42, 0, 0.16, 0.98));

                    AbsoluteLayout.SetLayoutFlags(DayThree, AbsoluteLayoutFlags.All);
                    AbsoluteLayout.SetLayoutBounds(DayThree, new Rectangle(0.6, 0, 0.16, 0.98));

                    AbsoluteLayout.SetLayoutFlags(DayFour, AbsoluteLayoutFlags.All);
                    AbsoluteLayout.SetLayoutBounds(DayFour, new Rectangle(0.79, 0, 0.16, 0.98));

                    AbsoluteLayout.SetLayoutFlags(DayFive, AbsoluteLayoutFlags.All);
                    AbsoluteLayout.SetLayoutBounds(DayFive, new Rectangle(0.99, 0, 0.16, 0.98));

                    // DayZero is still highlighted, even though it is no longer wider than the
                    // others.
                    DayZero.BackgroundColor = FormsParams.ProfileScreenWeatherTodayBackgroundColor;
                    #endregion
                    break;
            }
        }
    }
}
