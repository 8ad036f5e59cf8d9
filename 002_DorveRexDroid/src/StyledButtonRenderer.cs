/*
 * Android renderer for StyledButton. It gives buttons without a Style a default background
 * drawable, scales text from FontNormalizedSize and, on TV devices, ties focusability to
 * IsEnabled. It also turns the element's NextFocus*View properties into native focus-navigation
 * ids by finding each target view's native control through its renderer. Text scaling uses a
 * static, lazily computed ratio of the device's landscape pixel size to a 1280x800 reference.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using DorveRex.Core;
using static DorveRex.Core.Dependentor;
using DorveRex.Droid;
using DorveRex.XForms;
using System.ComponentModel;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using static Android.Views.ViewTreeObserver;

namespace DorveRex.Droid
{
    public class StyledButtonRenderer : ButtonRenderer
    {
        /// <summary>
        /// Zero marks the cache as not yet computed. The value is shared by all instances of this
        /// renderer.
        /// </summary>
        private static float _Scale = 0;

        public StyledButtonRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement != null || this.Element == null)
            {
                return;
            }            

            // On TV devices a disabled button is made unfocusable, so focus navigation skips it.
            // Elsewhere focusability is left to the platform.
            if (Configuration.Current.RunsOnTVDevice)
            {
                SetFocusable(Element.IsEnabled);
            }

            // Only buttons without a Forms Style get the default background drawable, so a style's
            // own background is kept.
            if (Element.Style == null)
                Control.SetBackgroundResource(Resource.Drawable.button_dimensions);

            // Sizes at or below zero keep the platform default. Otherwise the size is in raw
            // pixels, for example 16 × Scale 2.0 = 32 px.
            if (((StyledButton)Element).FontNormalizedSize > 0) 
                Control.SetTextSize(ComplexUnitType.Px, (((StyledButton)e.NewElement).FontNormalizedSize) * Scale);
        }


        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Property changes can arrive before the native control exists or after the element is
            // gone, so both are checked before any branch runs.
            if (this.Element == null || this.Control == null)
                return;

            var styledButton = Element as StyledButton;

            if (e.PropertyName == StyledButton.FontNormalizedSizeProperty.PropertyName)
            {
                if (((StyledButton)Element).FontNormalizedSize > 0) Control.SetTextSize(ComplexUnitType.Px, (((StyledButton)Element).FontNormalizedSize) * Scale);
            }
            else if (e.PropertyName == VisualElement.IsEnabledProperty.PropertyName)
            {
                if (Configuration.Current.RunsOnTVDevice)
                {
                    SetFocusable(Element.IsEnabled);
                }
            }
            else if (e.PropertyName == StyledButton.NextFocusRightViewProperty.PropertyName)
            {
                // A null target gives -1, which is Android's View.NO_ID: no explicit focus target.
                // The forward id copies the right id, so forward navigation follows the same path
                // as moving right.
                Control.NextFocusRightId = styledButton.NextFocusRightView != null ? GetNativeViewIdFromView(styledButton.NextFocusRightView) : -1;
                Control.NextFocusForwardId = Control.NextFocusRightId;
            }
            else if (e.PropertyName == StyledButton.NextFocusUpViewProperty.PropertyName)
            {
                Control.NextFocusUpId = styledButton.NextFocusUpView != null ? GetNativeViewIdFromView(styledButton.NextFocusUpView) : -1;
            }
            else if (e.PropertyName == StyledButton.NextFocusDownViewProperty.PropertyName)
            {
                Control.NextFocusDownId = styledButton.NextFocusDownView != null ? GetNativeViewIdFromView(styledButton.NextFocusDownView) : -1;
            }
            else if (e.PropertyName == StyledButton.NextFocusLeftViewProperty.PropertyName)
            {
                Control.NextFocusLeftId = styledButton.NextFocusLeftView != null ? GetNativeViewIdFromView(styledButton.NextFocusLeftView) : -1;
            }
        }

        private void SetFocusable(bool focusable)
        {
            Control.Focusable = focusable;
            Control.FocusableInTouchMode = focusable;
        }

        /// <summary>
        /// Reads a public "Control" property by reflection from the target's renderer view, because
        /// the native id belongs to that inner control rather than the renderer. Returns -1 when
        /// the property is missing or its value is not an Android View.
        /// </summary>
        private int GetNativeViewIdFromView(Xamarin.Forms.View view)
        {
            int viewId = -1;
            var androidView = view.GetRenderer().View;
            PropertyInfo controlProperty = androidView.GetType().GetRuntimeProperty("Control");
            if (controlProperty != null)
            {
                var control = controlProperty.GetValue(androidView) as Android.Views.View;
                if (control != null)
                {
                    viewId = control.Id;
                }
            }
            return viewId;
        }

        /// <summary>
        /// Uses landscape orientation, then takes min(width/1280, height/800). For example,
        /// 2560x1600 gives 2.0 for both ratios, so Scale is 2.0. A zero result becomes 1.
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
                    _Scale = System.Math.Min(widthRatio, heightRatio);

                    if (_Scale == 0) _Scale = 1;
                }
                return _Scale;
            }
        }
    }
}
