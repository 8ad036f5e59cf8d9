/*
 * Sets a StyledLabel's native text size in raw pixels, scaled by how the screen compares to a
 * 1280x800 reference. This makes a normalized font size take the same share of the screen across
 * resolutions. The size is applied on attach and whenever the normalized size, the text or the
 * auto-size minimum property changes. A FontNormalizedSize of zero or less leaves the label's
 * usual Forms sizing in place. The scale is computed once, on first use, and kept in a static
 * field shared by all instances.
 */
using System;
using System.ComponentModel;
using Android.Content;
using Xamarin.Forms.Platform.Android;
using DorveRex.XForms;
using Xamarin.Forms;

namespace DorveRex.Droid
{
    public class StyledLabelRenderer : LabelRenderer
    {
        /// <summary>
        /// Zero means not yet computed; once set it stays for the life of the process and is not
        /// recomputed.
        /// </summary>
        private static float _Scale;

        public StyledLabelRenderer(Context context)
            : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement != null || Element == null)
            {
                return;
            }

            if (Control != null)
            {
                // The cast requires Element to be a StyledLabel.
                this.SetFontFormalizedSize((StyledLabel)Element);
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (Element == null || Control == null)
            {
                return;
            }

            if (e.PropertyName == (StyledLabel.FontNormalizedSizeProperty.PropertyName))
            {
                this.SetFontFormalizedSize((StyledLabel)Element);
            }
            else if (e.PropertyName == (StyledLabel.TextProperty.PropertyName))
            {
                // Text changes apply the size again as well, so the pixel size is restored after
                // new text is set.
                this.SetFontFormalizedSize((StyledLabel)Element);
            }
            else if (e.PropertyName == (StyledLabel.AutoSizeMinimuFontFormalizedSizeProperty.PropertyName))
            {
                this.SetFontFormalizedSize((StyledLabel)Element);
            }
        }

        private void SetFontFormalizedSize(StyledLabel label)
        {
            // Workaround for ZOOM, which change the display resolution / density
            if (label.FontNormalizedSize > 0)
            {
                // Example: size 20 with a scale of 1.5 gives 30 px.
                float real = label.FontNormalizedSize * Scale;

                // Px bypasses Android's sp scaling, so density and the system font scale do not
                // change the result beyond Scale.
                Control.SetTextSize(Android.Util.ComplexUnitType.Px, real);
            }
        }

        private static float Scale
        {
            get {
                if (_Scale == 0)
                {
                    var caclculatedWidth = Core.Dependentor.DeviceDisplay.GlobalInstance.GetPixelWidth();
                    var caclculatedHeight = Core.Dependentor.DeviceDisplay.GlobalInstance.GetPixelHeight();
                    
                    // Make sure that width is larger than height.
                    // Due to rotation it may be that AutoSizeFontLabel is constructed
                    // when device is in landscape mode.
                    if (caclculatedWidth < caclculatedHeight)
                    {
                        // The two values are read again in swapped order so width always holds the
                        // longer side; an 800x1280 portrait reading becomes 1280x800.
                        caclculatedHeight = Core.Dependentor.DeviceDisplay.GlobalInstance.GetPixelWidth();
                        caclculatedWidth = Core.Dependentor.DeviceDisplay.GlobalInstance.GetPixelHeight();
                    }

                    int deviceConstantWidth = 1280;
                    int deviceConstantHeight = 800;

                    // Example 1920x1080: 1920/1280 = 1.5 and 1080/800 = 1.35, so the min gives
                    // 1.35 and text fits the tighter dimension.
                    float widthScale = (float)caclculatedWidth / deviceConstantWidth;
                    float heightScale = (float)caclculatedHeight / deviceConstantHeight;
                    
                    _Scale = Math.Min(widthScale, heightScale);

                    // A display reporting zero pixels would give zero-size text; 1 is used and
                    // cached instead.
                    if (_Scale == 0)
                    {
                        _Scale = 1;
                    }
                }

                return _Scale;
            }
        }
    }
}
