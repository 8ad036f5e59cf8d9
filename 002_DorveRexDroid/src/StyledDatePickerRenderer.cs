/*
 * Android renderer for StyledDatePicker. When an element is attached, it can apply the styled
 * background drawable and sets a pixel text size from FontNormalizedSize times a cached screen
 * scale. It also removes focus from the element when the view leaves the window. The text size is
 * applied only when an element is attached.
 */
namespace DorveRex.Droid
{
    using System;
    using Android.Content.Res;
    using Android.Runtime;
    using Android.Util;
    using DorveRex.Core;
    using DorveRex.XForms;
    using Xamarin.Forms;
    using Xamarin.Forms.Platform.Android;
    using static DorveRex.Core.Dependentor;

    public class StyledDatePickerRenderer : DatePickerRenderer
    {
        /// <summary>
        /// Static cache for the scale, where zero means not yet computed. It is shared by all
        /// instances of this renderer.
        /// </summary>
        private static float _Scale = 0;

        public StyledDatePickerRenderer(Android.Content.Context context) : base(context)
        {
        }
        protected override void OnElementChanged(ElementChangedEventArgs<DatePicker> e)
        {
            base.OnElementChanged(e);

            StyledDatePicker styledDatePicker = (StyledDatePicker)this.Element;

            // Runs for every element change, including a replacement element, but only when both
            // the native control and the StyledDatePicker exist.
            if (Control != null && styledDatePicker != null)
            {
                if (styledDatePicker.IsInBackgroundColor) Control.SetBackgroundResource(Resource.Drawable.background_style);
                this.SetFontFormalizedSize(styledDatePicker);
            }
        }
        protected override void OnDetachedFromWindow()
        {
            // Unfocusing happens before the base detach. The null-conditional covers a renderer
            // whose element has already been cleared.
            Element?.Unfocus();
            base.OnDetachedFromWindow();
        }


        void SetFontFormalizedSize(StyledDatePicker entry)
        {
            // Sizes above zero become raw pixels, for example 18 × 1.5 = 27 px. Other sizes leave
            // the text size unchanged.
            if (entry.FontNormalizedSize > 0) Control.SetTextSize(ComplexUnitType.Px, (entry.FontNormalizedSize) * Scale);
        }
        /// <summary>
        /// The longer pixel side is treated as width, then the smaller of width/1280 and height/800
        /// is used. For example, 1920x1200 gives 1.5 for both ratios. Zero falls back to 1.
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
