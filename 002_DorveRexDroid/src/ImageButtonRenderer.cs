/*
 * Replaces the Forms image button with a native ImageButton whose pictures are drawable resources
 * named after the element's image file names without extension. When ClickedImageSrc is set, a
 * state list shows the clicked image while pressed and the normal image while enabled. Without it,
 * the normal image is set directly over a selector background. A click forwards to the element's
 * Command, passing CommandParameter when set.
 */
using System;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using System.IO;
using DorveRex.XForms;
using ImageButton = Android.Widget.ImageButton;

namespace DorveRex.Droid
{
    public class ImageButtonRenderer: ViewRenderer<DorveRex.XForms.ImageButton, ImageButton>
    {
        public ImageButtonRenderer (Android.Content.Context context): base(context){
            
        }

        protected override void OnElementChanged (ElementChangedEventArgs<XForms.ImageButton> e)
        {
            base.OnElementChanged(e);
            // The native button is built only on first attach, not on replacement or detach.
            if (e.OldElement != null || Element == null)
            {
                return;
            }

            ImageButton button = new ImageButton(Context);

            if (Element.ClickedImageSrc != null)
            {
                var myStateListDrawable = new Android.Graphics.Drawables.StateListDrawable();

                // A StateListDrawable uses the first matching state, so pressed must come before
                // enabled or a pressed button would show the normal image; for example "back.png"
                // resolves to the resource "back".
                myStateListDrawable.AddState(new int[] { Android.Resource.Attribute.StatePressed },
                                            ResourceManager.GetDrawable(Context, Path.GetFileNameWithoutExtension(Element.ClickedImageSrc.File)));
                myStateListDrawable.AddState(new int[] { Android.Resource.Attribute.StateEnabled },
                                           ResourceManager.GetDrawable(Context, Path.GetFileNameWithoutExtension((((Xamarin.Forms.Button)Element).ImageSource as FileImageSource).File)));

                button.SetImageDrawable(myStateListDrawable);
            }
            else
            {
                // Only this branch sets the selector background; the state-list branch keeps the
                // button's default background.
                button.SetImageResource(ResourceManager.GetDrawableId(Context, Path.GetFileNameWithoutExtension((((Xamarin.Forms.Button)Element).ImageSource as FileImageSource).File)));
                button.SetBackgroundResource(Resource.Drawable.BackButtonSelector);
            }

            // Applied last, so a non-default color replaces the selector background.
            if (Element.BackgroundColor != Xamarin.Forms.Color.Default)
            {
                button.SetBackgroundColor(Element.BackgroundColor.ToAndroid());
            }

            // The handler reads Element at click time, so changes to Command or its parameter
            // after attach still take effect.
            button.Click += (s, ev) => {
                // With a CommandParameter set, Command is checked for null before CanExecute
                // is called.
                if (((Xamarin.Forms.Button)Element).CommandParameter != null)
                {
                    if (((Xamarin.Forms.Button)Element).Command != null && ((Xamarin.Forms.Button)Element).Command.CanExecute(((Xamarin.Forms.Button)Element).CommandParameter))
                    {
                        ((Xamarin.Forms.Button)Element).Command.Execute(((Xamarin.Forms.Button)Element).CommandParameter);
                    }
                }
                else if (((Xamarin.Forms.Button)Element).Command != null && ((Xamarin.Forms.Button)Element).Command.CanExecute(null))
                {
                    ((Xamarin.Forms.Button)Element).Command.Execute(null);
                }
            };

            // Installed only after images, background and click handler are configured.
            SetNativeControl(button);
        }
    }
}
