/*
 * Draws an analog clock from a face image and hour, minute and second hand images. Setting
 * CurrentTime calls the static change handler, which rotates each hand from the time of day and
 * ignores the date. NightMode picks one of two image sets when the action queued by the
 * constructor runs.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorveRex.XForms;
using DorveRex.Core;

namespace DorveRex.XForms
{
    public partial class AnalogClock : AbsoluteLayout
    {
        /// <summary>
        /// The default DateTime.Now is taken once when the type initialises, and the callback fires
        /// only when a new value differs from the old one.
        /// </summary>
        public static BindableProperty CurrentTimeProperty = BindableProperty.Create("CurrentTime",
            typeof(DateTime),
            typeof(AnalogClock),
            DateTime.Now,
            BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                OnCurrentTimeChanged(bindable, (DateTime)oldValue, (DateTime)newValue);

            });

        public DateTime CurrentTime
        {
            get { return (DateTime)GetValue(CurrentTimeProperty); }
            set { SetValue(CurrentTimeProperty, value); }
        }

        public static BindableProperty NightModeProperty = BindableProperty.Create("NightMode",
            typeof(bool),
            typeof(ClockView),
            false,
            BindingMode.OneWay);
        public bool NightMode
        {
            get { return (bool)GetValue(NightModeProperty); }
            set { SetValue(NightModeProperty, value); }
        }

        public AnalogClock()
        {
            InitializeComponent();
            // Queued to the main thread, so NightMode is read when this action runs rather than
            // during construction; nothing reapplies the images if NightMode changes later.
            Device.BeginInvokeOnMainThread(() =>
            {
               
                if (NightMode)
                {
                    ClockMinute.Source = ImageSource.FromResource("DorveRex.XForms.Images.ClockMinuteNight.png");
                    ClockSecond.Source = ImageSource.FromResource("DorveRex.XForms.Images.ClockSecondNight.png");
                    ClockHour.Source = ImageSource.FromResource("DorveRex.XForms.Images.ClockHourNight.png");
                    Clock.Source = ImageSource.FromResource("DorveRex.XForms.Images.clockNight.png");
                }
                else
                {
                    ClockMinute.Source = ImageSource.FromResource("DorveRex.XForms.Images.ClockMinute.png");
                    ClockSecond.Source = ImageSource.FromResource("DorveRex.XForms.Images.ClockSecond.png");
                    ClockHour.Source = ImageSource.FromResource("DorveRex.XForms.Images.ClockHour.png");
                    Clock.Source = ImageSource.FromResource("DorveRex.XForms.Images.clock.png");
                }
            });
        }



        private static void OnCurrentTimeChanged(BindableObject bindable, DateTime oldValue, DateTime newValue)
        {
            var clockView = bindable as AnalogClock;
            if (clockView != null)
            {

                var ts = newValue.TimeOfDay;
                // Hour hand turns 30 degrees per fractional hour: 15:30 gives 15.5 hours, which is
                // 465 degrees, the same position as 105.
                clockView.ClockHour.Rotation = ((360 * ts.TotalHours) / 12);
                clockView.ClockMinute.Rotation = (360 * ts.TotalMinutes) / 60;
                // Uses whole Seconds, so the hand steps 6 degrees a second; 45 seconds gives 270.
                clockView.ClockSecond.Rotation = (360 * ts.Seconds) / 60;

            }
        }
    }
}
