/*
 * Extends the styled button renderer with a selected/unselected look for ToggleStyledButton. On
 * first attach, it truncates long text at the end, picks a background drawable from Selected and
 * applies uniform padding. Afterwards, it swaps that drawable whenever Selected changes.
 */
using System.ComponentModel;
using Android.Content;
using Android.Text;
using Android.Views;
using DorveRex.Droid;
using DorveRex.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(ToggleStyledButton), typeof(ToggleStyledButtonRenderer))]

namespace DorveRex.Droid
{
    public class ToggleStyledButtonRenderer : StyledButtonRenderer
    {
        public ToggleStyledButtonRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement != null || Element == null)
            {
                return;
            }

            if (Control != null)
            {
                // For Toggle, style supported side : TruncateAt.Start, TruncateAt.Middle, TruncateAt.End and MarqueeForever
                Control.Ellipsize = TextUtils.TruncateAt.End;

                // The background is set before the padding, because a background drawable can
                // bring its own padding; setting padding afterwards keeps the FormsParams value on
                // all four sides.
                RefreshBackgroundDrawables(((ToggleStyledButton)this.Element).Selected);
                Control.SetPadding(FormsParams.ButtonPadding, FormsParams.ButtonPadding, FormsParams.ButtonPadding, FormsParams.ButtonPadding);
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == ToggleStyledButton.SelectedProperty.PropertyName)
            {
                // Only Selected changes trigger a new background; every other property is left to
                // the base renderer.
                RefreshBackgroundDrawables(((ToggleStyledButton)this.Element).Selected);
            }
        }

        private void RefreshBackgroundDrawables(bool selected)
        {
            if (selected)
            {
                Control.SetBackgroundResource(Resource.Drawable.ToggleSelectedEffect);
            }
            else
            {
                Control.SetBackgroundResource(Resource.Drawable.ToggleUnSelectedEffect);
            }
        }
    }
}
