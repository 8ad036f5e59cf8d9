/*
 * Extends the Forms date picker with two stored bindable values, and reacts to two property
 * changes: toggling IsEnabled dims the control, and a new date triggers a fresh measure.
 */
using Xamarin.Forms;

namespace DorveRex.XForms {
    public class StyledDatePicker : DatePicker {
        public StyledDatePicker() : base() {
        }

        public static readonly BindableProperty IsInBackgroundColorProperty =
            BindableProperty.Create(nameof(IsInBackgroundColor), typeof(bool), typeof(StyledDatePicker), false);

        public bool IsInBackgroundColor {
            get { return (bool)GetValue(IsInBackgroundColorProperty); }
            set { SetValue(IsInBackgroundColorProperty, value); }
        }

        public static readonly BindableProperty FontNormalizedSizeProperty =
            BindableProperty.Create(nameof(FontNormalizedSize), typeof(float), typeof(StyledTimePicker), 0.0f);

        public float FontNormalizedSize {
            get { return (float)GetValue(FontNormalizedSizeProperty); }
            set { SetValue(FontNormalizedSizeProperty, value); }
        }


        protected override void OnPropertyChanged(string property) {
            base.OnPropertyChanged(property);

            // Runs only when the flag changes, so opacity tracks it: enabled gives full 1.0,
            // disabled gives 0.6.
            if (property == IsEnabledProperty.PropertyName) {
                Opacity = IsEnabled ? 1.0 : 0.6;
            }
            else if (property == DatePicker.DateProperty.PropertyName) {
                // A different date can change the width of the shown text, so layout is asked to
                // measure again.
                InvalidateMeasure();
            }
        }
    }
}
