/*
 * Extends TimePicker with stored background and font-size settings, a time format chosen once at
 * construction from the global 24-hour setting, and a greyed, 60% opaque display while disabled.
 */
using static DorveRex.Core.Dependentor;
using Xamarin.Forms;

namespace DorveRex.XForms
{
    public class StyledTimePicker : TimePicker
    {
        public static readonly BindableProperty IsInBackgroundColorProperty =
            BindableProperty.Create(nameof(IsInBackgroundColor), typeof(bool), typeof(StyledTimePicker), false);

        public bool IsInBackgroundColor
        {
            get => (bool)GetValue(IsInBackgroundColorProperty);
            set => SetValue(IsInBackgroundColorProperty, value);
        }

        public static readonly BindableProperty FontNormalizedSizeProperty =
            BindableProperty.Create(nameof(FontNormalizedSize), typeof(float), typeof(StyledTimePicker), (float)0);

        public float FontNormalizedSize
        {
            get => (float)GetValue(FontNormalizedSizeProperty);
            set => SetValue(FontNormalizedSizeProperty, value);
        }

        /// <summary>
        /// Set only in the constructor, so a later change to the device setting does not affect an
        /// existing picker.
        /// </summary>
        public bool Is24HFormat { get; private set; }

        /// <summary>
        /// Holds the TextColor in effect when the picker was last disabled; any TextColor assigned
        /// while disabled is replaced by this on re-enable.
        /// </summary>
        private Color _enabledTextColor = Color.Default;

        public StyledTimePicker() : base()
        {
            Is24HFormat = DateTimeSettings.GlobalInstance.Is24HTimeFormat();
            // The 12-hour format carries an AM/PM marker, so 14:30 shows as 02:30 PM.
            Format = Is24HFormat ? "HH:mm" : "hh:mm tt";
        }

        protected override void OnPropertyChanged(string property)
        {
            // IsEnabled defaults to true and change notifications follow real changes, so the
            // first change is a disable, which saves the colour before any re-enable restores it.
            base.OnPropertyChanged(property);

            if (property == IsEnabledProperty.PropertyName)
            {
                Opacity = IsEnabled ? 1 : 0.6;
                // TextColor turns grey when disabled and the earlier colour is restored on
                // re-enable.
                if (!IsEnabled)
                {
                    _enabledTextColor = TextColor;
                    TextColor = Color.FromHex("#acacac");
                }
                else
                {
                    TextColor = _enabledTextColor;
                }
            }
        }
    }
}
