/*
 * Android renderer for StyledTimePicker. It replaces the platform picker with a plain EditText
 * showing the formatted time and opens an Android TimePickerDialog when the field is tapped or
 * gains focus. The renderer itself is the dialog's time-set listener: a chosen time is written
 * back to the element's Time property and the text is refreshed, formatted as 12- or 24-hour time
 * according to Is24HFormat. Focus is cleared after a choice or a cancel so the next focus gain can
 * reopen the dialog. The dialog is dismissed when the view leaves the window.
 */
using DorveRex.Core;
using static DorveRex.Core.Dependentor;
using DorveRex.Droid;
using DorveRex.XForms;
using System;
using System.ComponentModel;
using Xamarin.Forms.Platform.Android;
using XTimePicker = Xamarin.Forms.TimePicker;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms;
using Android.Widget;

namespace DorveRex.Droid
{
    public class StyledTimePickerRenderer : ViewRenderer<XTimePicker, EditText>, Android.App.TimePickerDialog.IOnTimeSetListener
    {
        #region Methods

        public StyledTimePickerRenderer(Android.Content.Context context) : base(context) { }

        #endregion

        /// <summary>
        /// Created on the first show and reused afterwards, so its starting hour, minute and clock
        /// format are those of the element at that first show.
        /// </summary>
        private Android.App.TimePickerDialog dialog;

        private static float _Scale = 0;

        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<XTimePicker> e)
        {
            base.OnElementChanged(e);

            var entry = (StyledTimePicker)this.Element;

            // The renderer supplies its own EditText in place of the platform time-picker widget.
            SetNativeControl(new EditText(Context));

            if (this.Control != null && entry != null)
            {
                this.Control.Click += Control_Click;
                this.Control.Text = GetFormattedTime(this.Element.Time, entry.Is24HFormat);
                // A null KeyListener stops keyboard editing, so the text changes only through the
                // dialog or the Time property.
                this.Control.KeyListener = null;
                this.Control.FocusChange += Control_FocusChange;

                SetTextColor(entry);
                SetFontFormalizedSize(entry);

                if (entry.IsInBackgroundColor) Control.SetBackgroundResource(Resource.Drawable.background_style);
            }
        }
        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();

            // A dialog that is still showing is dismissed on detach, so it does not stay on screen
            // after its view is gone.
            if (dialog != null && dialog.IsShowing)
            {
                dialog.Dismiss();
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            var styledTimePicker = (StyledTimePicker)this.Element;
            if (e.PropertyName == XTimePicker.TextColorProperty.PropertyName)
            {
                SetTextColor(styledTimePicker);
            }
            else if (e.PropertyName == XTimePicker.TimeProperty.PropertyName)
            {
                // Time changes made elsewhere refresh the text. A dialog that already exists keeps
                // its own hour and minute.
                Control.Text = GetFormattedTime(styledTimePicker.Time, styledTimePicker.Is24HFormat);
            }
            else if (e.PropertyName == StyledTimePicker.FontNormalizedSizeProperty.PropertyName)
            {
                this.SetFontFormalizedSize(styledTimePicker);
            }
        }

        private void SetTextColor(StyledTimePicker picker)
        {
            Control.SetTextColor(picker.TextColor.ToAndroid());
        }

        private void Control_FocusChange(object sender, Android.Views.View.FocusChangeEventArgs e)
        {
            // Opening on focus gain as well as on click means the dialog appears whichever way the
            // field becomes active.
            if (e.HasFocus) ShowTimePicker();
        }

        private void Control_Click(object sender, System.EventArgs e)
        {
            ShowTimePicker();
        }

        private void ShowTimePicker()
        {
            if (dialog == null)
            {
                dialog = new Android.App.TimePickerDialog(Context, this, Element.Time.Hours, Element.Time.Minutes, ((StyledTimePicker)Element).Is24HFormat);

                dialog.SetCancelable(true);
                dialog.SetCanceledOnTouchOutside(true);
                // Cancelling clears focus, so a later focus gain fires Control_FocusChange again
                // and reopens the dialog.
                dialog.CancelEvent += delegate { this.ClearFocus(); };
            }
            // Calling Show on an existing dialog redisplays it with whatever time it last held.
            dialog.Show();
        }

        /// <summary>
        /// Seconds are always zero, so hour 14 and minute 5 give 14:05:00. SetValue raises the Time
        /// property change, which also reformats the text in OnElementPropertyChanged.
        /// </summary>
        public void OnTimeSet(Android.Widget.TimePicker view, int hourOfDay, int minute)
        {
            var time = new TimeSpan(hourOfDay, minute, 0);
            Element.SetValue(XTimePicker.TimeProperty, time);
            Control.Text = GetFormattedTime(time, ((StyledTimePicker)Element).Is24HFormat);
            this.ClearFocus();
        }

        /// <summary>
        /// Adds the span's hours and minutes to today's date so DateTime format strings from
        /// DateTimeFormatter can be used. Days and seconds are dropped, so 1.02:30:45 is formatted
        /// from 2 hours and 30 minutes only.
        /// </summary>
        private static string GetFormattedTime(TimeSpan time, bool is24hFormat)
        {
            var dateTime = DateTime.Today.AddHours(time.Hours).AddMinutes(time.Minutes);
            return is24hFormat ?
                dateTime.ToString(DateTimeFormatter.Get24hTime) :
                dateTime.ToString(DateTimeFormatter.Get12hTimeAMPMWithSpace);
        }

        void SetFontFormalizedSize(StyledTimePicker entry)
        {
            // Positive sizes only, in raw pixels, for example 20 × 1.35 = 27 px.
            if (entry.FontNormalizedSize > 0) Control.SetTextSize(Android.Util.ComplexUnitType.Px, (entry.FontNormalizedSize) * Scale);
        }
        /// <summary>
        /// Treats the longer pixel side as width and takes min(width/1280, height/800). For
        /// example, 2048x1536 gives 1.6 and 1.92, so 1.6. Zero becomes 1.
        /// </summary>
        private static float Scale
        {
            get
            {
                if (_Scale == 0)
                {
                    double absWidth = DeviceDisplay.GlobalInstance.GetPixelWidth();
                    double absHeight = DeviceDisplay.GlobalInstance.GetPixelHeight();

                    if (absWidth < absHeight)
                    {
                        absHeight = DeviceDisplay.GlobalInstance.GetPixelWidth();
                        absWidth = DeviceDisplay.GlobalInstance.GetPixelHeight();
                    }

                    int w_Reference = 1280; int h_Reference = 800;

                    float widthRatio = (float)absWidth / w_Reference;
                    float heightRatio = (float)absHeight / h_Reference;
                    _Scale = Math.Min(widthRatio, heightRatio);

                    if (_Scale == 0) _Scale = 1;
                }
                return _Scale;
            }
        }
    }
}
