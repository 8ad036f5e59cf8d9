/*
 * Adds TV remote support to the shared ModuleButton image. On a TV device, it makes the image
 * focusable only while the element is enabled, gives it a focus background, optionally scales it
 * on focus, and runs the element's TappedCommand on click. On other devices, the base image
 * renderer is used unchanged.
 */
using System.ComponentModel;
using Android.Content;
using Android.Views;
using DorveRex.Core;
using DorveRex.Droid;
using DorveRex.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(ModuleButton), typeof(ModuleButtonRenderer))]

namespace DorveRex.Droid
{
    public class ModuleButtonRenderer : ImageRenderer
    {
        public ModuleButtonRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Image> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement != null || Element == null)
            {
                return;
            }

            // Focus and click wiring is set up once, when the element is first attached.
            if (Configuration.Current.RunsOnTVDevice)
            {
                this.Control.FocusChange += Control_FocusChange;
                SetFocusable( Element.IsEnabled );

                Control.SetBackgroundResource(Resource.Drawable.ButtonFocusEffect);

                this.Control.Click += Control_Click;
            }
        }

        void Control_FocusChange(object sender, global::Android.Views.View.FocusChangeEventArgs e)
        {
            if (((ModuleButton)this.Element).ScaleOnFocus)
            {
                var anim = global::Android.Views.Animations.AnimationUtils.LoadAnimation(Context, e.HasFocus? Resource.Animation.scale_up : Resource.Animation.scale_down);
                Control.StartAnimation(anim);
                // FillAfter keeps the image at its scaled-up or scaled-down size after the
                // animation ends.
                anim.FillAfter = true;
            }
        }

        protected override void OnElementPropertyChanged(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (Configuration.Current.RunsOnTVDevice)
            {
                if (e.PropertyName == VisualElement.IsEnabledProperty.PropertyName)
                {
                    SetFocusable(Element.IsEnabled);
                }
            }
        }

        void Control_Click(object sender, System.EventArgs e)
        {
            var module_btn = this.Element as ModuleButton;

            if (module_btn != null)
            {
                // The command runs with a null parameter, and only when it exists and reports that
                // it can run.
                if (module_btn.TappedCommand != null && module_btn.TappedCommand.CanExecute(null))
                {
                    module_btn.TappedCommand.Execute(null);
                }
            }
        }

        void SetFocusable(bool focusable)
        {
            Control.Focusable = focusable;
            // Both flags follow IsEnabled, so a disabled button can be reached neither by remote
            // nor in touch mode.
            Control.FocusableInTouchMode = focusable;
        }

    }
}
