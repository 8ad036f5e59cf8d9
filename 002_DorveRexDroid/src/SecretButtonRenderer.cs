/*
 * Renders SecretButton as a native button that, on TV devices, is fully transparent unless it
 * holds focus. It sets the button's line layout once from WrapWord when the element is first
 * attached.
 */
using Android.Content;
using Android.Views;
using DorveRex.Core;
using DorveRex.Droid;
using DorveRex.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(SecretButton), typeof(SecretButtonRenderer))]

namespace DorveRex.Droid
{
    public class SecretButtonRenderer : ButtonRenderer
    {
        public SecretButtonRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement != null || Element == null)
            {
                return;
            }

            if (Configuration.Current.RunsOnTVDevice)
            {
                this.Control.FocusChange += Control_FocusChange;
            }

            SecretButton secret_button = this.Element as SecretButton;
            if (secret_button != null)
            {
                // Wrapping centers the text over up to 10 lines; otherwise the text stays on one
                // line aligned to the start.
                if (secret_button.WrapWord)
                {
                    this.Control.TextAlignment = global::Android.Views.TextAlignment.Center;
                    this.Control.SetMaxLines(10);
                }
                else
                {
                    this.Control.SetMaxLines(1);
                    this.Control.TextAlignment = global::Android.Views.TextAlignment.TextStart;
                }
            }
        }

        void Control_FocusChange(object sender, global::Android.Views.View.FocusChangeEventArgs e)
        {
            // Opacity is 1 while the button has focus and 0 otherwise, so a TV user sees it only
            // while it is focused.
            this.Element.Opacity = (e.HasFocus ? 1f : 0f);
        }
    }
}
