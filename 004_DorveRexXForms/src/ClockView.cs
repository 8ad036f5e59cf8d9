/*
 * Shows the time in the form ClockType chooses by swapping Content between one analog clock and
 * one label, both created once and reused. A change of ClockType or Hours calls UpdateClock, which
 * pushes Hours into the chosen control. When the view gets a parent, a one-second timer starts and
 * sets Hours to now. The timer stops itself on the first tick after the view has lost its parent.
 */
using System;
using JaltaLin.Contracts;
using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// Clock of the profile screen: the analog clock, a digital clock (with or without seconds) or
    /// nothing, as ClockType says. While it is on a page it moves Hours on every second.
    /// </summary>
    public class ClockView : ContentView
    {
        private readonly AnalogClock analogClock = new AnalogClock();
        private readonly StyledLabel digitalClock = new StyledLabel
        {
            HorizontalTextAlignment = TextAlignment.Center,
            VerticalTextAlignment = TextAlignment.Center,
            TextColor = FormsParams.ProfileScreenPrimaryTextColor
        };
        /// <summary>
        /// This flag blocks a second timer when the parent is set again while one is still running.
        /// </summary>
        private bool ticking;

        public static readonly BindableProperty ClockTypeProperty =
            BindableProperty.Create(nameof(ClockType), typeof(ProfileViewContract.Clock), typeof(ClockView), ProfileViewContract.Clock.Analog,
                propertyChanged: (bindable, oldValue, newValue) => ((ClockView)bindable).UpdateClock());

        public ProfileViewContract.Clock ClockType
        {
            get => (ProfileViewContract.Clock)GetValue(ClockTypeProperty);
            set => SetValue(ClockTypeProperty, value);
        }

        public static readonly BindableProperty DigitalClockFontSizeProperty =
            BindableProperty.Create(nameof(DigitalClockFontSize), typeof(float), typeof(ClockView), 0f,
                propertyChanged: (bindable, oldValue, newValue) => ((ClockView)bindable).digitalClock.FontNormalizedSize = (float)newValue);

        public float DigitalClockFontSize
        {
            get => (float)GetValue(DigitalClockFontSizeProperty);
            set => SetValue(DigitalClockFontSizeProperty, value);
        }

        public static readonly BindableProperty NightModeProperty =
            BindableProperty.Create(nameof(NightMode), typeof(bool), typeof(ClockView), false,
                propertyChanged: (bindable, oldValue, newValue) => ((ClockView)bindable).analogClock.NightMode = (bool)newValue);

        public bool NightMode
        {
            get => (bool)GetValue(NightModeProperty);
            set => SetValue(NightModeProperty, value);
        }

        /// <summary>
        /// The default DateTime.Now is read once, when the property is created. A new view shows
        /// that time until the timer or a binding sets Hours.
        /// </summary>
        public static readonly BindableProperty HoursProperty =
            BindableProperty.Create(nameof(Hours), typeof(DateTime), typeof(ClockView), DateTime.Now,
                propertyChanged: (bindable, oldValue, newValue) => ((ClockView)bindable).UpdateClock());

        public DateTime Hours
        {
            get => (DateTime)GetValue(HoursProperty);
            set => SetValue(HoursProperty, value);
        }

        public ClockView()
        {
            // Fills Content at once with the default Analog type and the default Hours, before any
            // binding or tick.
            UpdateClock();
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (Parent != null && !ticking)
            {
                ticking = true;
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    Hours = DateTime.Now;
                    // Returning false ends the timer, and clearing ticking lets a later
                    // OnParentSet start a new one. If the view is reparented within a second, the
                    // old timer keeps running and no new one starts.
                    ticking = Parent != null;
                    return ticking;
                });
            }
        }

        private void UpdateClock()
        {
            switch (ClockType)
            {
                case ProfileViewContract.Clock.Analog:
                    analogClock.CurrentTime = Hours;
                    Content = analogClock;
                    break;
                case ProfileViewContract.Clock.Digital:
                case ProfileViewContract.Clock.DigitalWithSeconds:
                    // "t" is the culture's short time and "T" the long time with seconds, for
                    // example 14:05 and 14:05:09 in a 24-hour culture.
                    digitalClock.Text = Hours.ToString(ClockType == ProfileViewContract.Clock.Digital ? "t" : "T");
                    Content = digitalClock;
                    break;
                default:
                    // Any other ClockType clears Content, so no clock is shown.
                    Content = null;
                    break;
            }
        }
    }
}
