/*
 * Android renderer for BindablePicker. It centers the picker's text, can swap in a styled
 * background drawable, shows the element's PlaceHolder as the initial text and sizes the text from
 * FontNormalizedSize. The text size is multiplied by a cached ratio between the device's landscape
 * pixel size and a 1280x800 reference. Later property changes either resize the text or simulate a
 * tap that opens the picker.
 */
using Android.Graphics;
using static DorveRex.Core.Dependentor;
using DorveRex.Droid;
using DorveRex.XForms;
using System;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace DorveRex.Droid
{
    public class BindablePickerRenderer : PickerRenderer
    {
        #region Methods
        public BindablePickerRenderer(Android.Content.Context context) : base(context)
        {
        }

        /// <summary>
        /// Zero means the scale has not been computed yet. The field is static, so every instance
        /// of this renderer shares one value.
        /// </summary>
        private static float _Scale = 0;

        #endregion

        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);

            // Setup runs only for a renderer's first element. A renderer that is replacing an
            // element, or losing its element, skips it.
            if (e.OldElement != null || this.Element == null)
            {
                return;
            }

            var styledpicker = (BindablePicker)Element;
            this.Control.Gravity = Android.Views.GravityFlags.Center;
            this.Control.TextAlignment = Android.Views.TextAlignment.Center;

            if (styledpicker.IsInBackgroundColor) Control.SetBackgroundResource(Resource.Drawable.background_style);


            if (styledpicker != null && !String.IsNullOrEmpty(styledpicker.PlaceHolder))
            {
                // The placeholder is written straight into the native control's text, so it shows
                // until the control's text is replaced.
                this.Control.Text = styledpicker.PlaceHolder;
            }

            this.SetFontFormalizedSize(styledpicker);
        }
        protected override void OnDetachedFromWindow()
        {
            Element.Unfocus();
            base.OnDetachedFromWindow();
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            var bindablePicker = (BindablePicker)Element;

            if (e.PropertyName == BindablePicker.FontNormalizedSizeProperty.PropertyName)
            {
                this.SetFontFormalizedSize(bindablePicker);
            }
            else if (e.PropertyName == BindablePicker.ToggleFocusProperty.PropertyName)
            {
                // Only the change notification is checked, not the new value, so any change to
                // ToggleFocus opens the picker by simulating a tap on the native control.
                Control.CallOnClick();
            }
        }

        void SetFontFormalizedSize(BindablePicker entry)
        {
            // Zero or negative sizes leave the platform text size alone. Positive sizes are set in
            // raw pixels, for example 20 × Scale 1.35 = 27 px, and the text is kept to one line.
            if (entry.FontNormalizedSize > 0)
            {
                Control.SetTextSize(Android.Util.ComplexUnitType.Px, (entry.FontNormalizedSize) * Scale);
                Control.SetSingleLine(true);
            }
        }
        /// <summary>
        /// Computed on first use. The pixel dimensions are swapped so width is the longer side,
        /// then the smaller of width/1280 and height/800 is taken. For example, 1080x1920 becomes
        /// 1920x1080, the ratios are 1.5 and 1.35, and Scale is 1.35.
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

                    // A zero result, from a display reporting zero pixels, falls back to 1. Text
                    // is then never sized to zero, and the value is not recomputed on every
                    // access.
                    if (_Scale == 0) _Scale = 1;
                }
                return _Scale;
            }
        }
    }
}
