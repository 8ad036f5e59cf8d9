/*
 * Renders the shared CheckBoxView as a native Android check box and keeps the two in sync both
 * ways. When an element is first attached, the renderer builds the native control, hooks its
 * checked event, and then applies checked state, text, color, boldness and size from the element.
 * Later property changes on the element are routed to the same setters, one property at a time.
 * Native taps flow back by writing the element's Checked property, and font size is multiplied by
 * a screen scale factor computed once and cached for all instances.
 */
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Widget;
using static DorveRex.Core.Dependentor;
using DorveRex.Droid;
using DorveRex.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Xamarin.Forms.Color;
using CheckBox = Android.Widget.CheckBox;

[assembly: ExportRenderer(typeof(CheckBoxView), typeof(CheckBoxRenderer))]

namespace DorveRex.Droid
{
    public class CheckBoxRenderer : ViewRenderer<CheckBoxView, CheckBox>
    {
        public CheckBoxRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// Cached screen scale shared by every instance; zero means it has not been computed yet
        /// (see Scale).
        /// </summary>
        private static float _Scale = 0;

        protected override void OnElementChanged(ElementChangedEventArgs<CheckBoxView> e)
        {
            base.OnElementChanged(e);

            // Only the first attach builds a control; when an old element is swapped out, or on
            // detach, the existing native control is left as is.
            if (e.OldElement != null || Element == null)
            {
                return;
            }

            CheckBox check_box = new CheckBox(Context);

            if (Element.BorderColor != Color.Default)
            {
                global::Android.Graphics.Color border_color = Element.BorderColor.ToAndroid();

                // Pairs each listed state with a color: the border color for activated, enabled
                // and pressed, and the app accent color for checked.
                int[][] state_list = new int[][] { new int[] { Android.Resource.Attribute.StateActivated }, new int[] { Android.Resource.Attribute.StateEnabled }, new int[] { Android.Resource.Attribute.StateChecked }, new int[] { Android.Resource.Attribute.StatePressed } };
                int[] color_list = new int[] { border_color, border_color, FormsParams.AppAccentColor.ToAndroid(), border_color };

                check_box.ButtonTintList = new ColorStateList(state_list, color_list);
            }

            check_box.CheckedChange += NativeCheckbox_CheckedChange;

            // The control must be set before the setters below, since each of them does nothing
            // while Control is null.
            SetNativeControl(check_box);

            SetCheckedState( Element.Checked );

            SetText(Element.DefaultText);
            SetTextColor(Element.TextColor);
            SetBold(Element.IsBold);

            SetFontFormalizedSize(Element);

        }

        void NativeCheckbox_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            // Pushes a native toggle into the element; the resulting Checked property change comes
            // back through OnElementPropertyChanged and writes the same value to the control.
            Element.Checked = e.IsChecked;
        }

        protected override void OnElementPropertyChanged(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == CheckBoxView.CheckedProperty.PropertyName)
            {
                SetCheckedState(Element.Checked);
            }
            else if (e.PropertyName == CheckBoxView.DefaultTextProperty.PropertyName)
            {
                SetText(Element.DefaultText);
            }
            else if (e.PropertyName == CheckBoxView.TextColorProperty.PropertyName)
            {
                SetTextColor(Element.TextColor);
            }
            else if (e.PropertyName == CheckBoxView.IsBoldProperty.PropertyName)
            {
                SetBold(Element.IsBold);
            }
            else if (e.PropertyName == CheckBoxView.FontNormalizedSizeProperty.PropertyName)
            {
                SetFontFormalizedSize(Element);
            }

        }

        private void SetCheckedState(bool selected)
        {
            if (Control != null)
            {
                // Text is reapplied from DefaultText every time the checked state is set.
                SetText(Element.DefaultText);
                Control.Checked = selected;
            }
        }

        private void SetText(string text)
        {
            if (Control != null)
            {
                Control.Text = text;
            }
        }

        private void SetTextColor(Color color)
        {
            if (Control != null)
            {
                Control.SetTextColor(color.ToAndroid());
            }
        }

        private void SetBold(bool bold)
        {
            if (Control != null)
            {
                if (bold)
                {
                    Control.SetTypeface(Android.Graphics.Typeface.DefaultBold, TypefaceStyle.Bold);
                }
                else
                {
                    Control.SetTypeface(Android.Graphics.Typeface.Default, TypefaceStyle.Normal);
                }
            }
        }

        private void SetFontFormalizedSize(CheckBoxView entry)
        {
            // Zero or negative sizes keep the control's default text size. Example: a size of 20
            // with a scale of 1.35 gives 27 pixels.
            if (entry.FontNormalizedSize > 0)
            {
                Control.SetTextSize(Android.Util.ComplexUnitType.Px, entry.FontNormalizedSize * Scale);
            }
        }

        /// <summary>
        /// Ratio of the screen to a 1280 by 800 reference, computed on first use from the device's
        /// pixel size. After the swap, the width holds the longer side, so the result does not
        /// depend on orientation. Example: a 1920 by 1080 screen gives 1920/1280 = 1.5 and 1080/800
        /// = 1.35, and the smaller value, 1.35, is kept.
        /// </summary>
        private static float Scale
        {
            get
            {
                if (_Scale == 0)
                {
                    double screen_width = DeviceDisplay.GlobalInstance.GetPixelWidth();
                    double screen_height = DeviceDisplay.GlobalInstance.GetPixelHeight();
                    if (screen_width < screen_height)
                    {
                        // LandScape to portrait
                        screen_height = DeviceDisplay.GlobalInstance.GetPixelWidth();
                        screen_width = DeviceDisplay.GlobalInstance.GetPixelHeight();
                    }

                    int scalated = 1280;
                    int portrate = 800;

                    float scale_lanscape = (float)screen_width / (float)scalated;
                    float scale_portrait = (float)screen_height / (float)portrate;

                    // Choose the minimal
                    _Scale = Math.Min(scale_lanscape, scale_portrait);
                    // A zero pixel size would leave the scale at zero, making every text size zero
                    // and forcing a recompute on each read; falling back to 1 leaves sizes
                    // unscaled and keeps the value cached.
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
