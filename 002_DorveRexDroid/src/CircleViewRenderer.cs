/*
 * Draws a CircleView as a filled circle painted straight onto the renderer's canvas, behind an
 * empty native view. OnElementChanged creates that placeholder view, and property changes to color
 * or normalized size invalidate the renderer so DrawChild paints again.
 */
using System;
using System.ComponentModel;
using Android.Graphics;
using Android.Content;
using Java.Lang;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using DorveRex.XForms;
using Math = System.Math;

namespace DorveRex.Droid
{
    public class CircleViewRenderer : ViewRenderer<DorveRex.XForms.CircleView, Android.Views.View>
    {
        public CircleViewRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<CircleView> e)
        {
            base.OnElementChanged(e);

            // Skips replacement or detach, so the native view is created only when an element is
            // first attached.
            if (e.OldElement != null || Element == null)
            {
                return;
            }

            Android.Views.View circle = new Android.Views.View(Context);
            SetNativeControl(circle);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == CircleView.ColorProperty.PropertyName)
            {
                this.Invalidate();
            }
            else if (e.PropertyName == CircleView.NormalizedSizeProperty.PropertyName)
            {
                this.Invalidate();
            }
        }

        protected override bool DrawChild(Canvas canvas, Android.Views.View child, long drawingTime)
        {
            Paint paint = new Paint();
            paint.AntiAlias = true;
            paint.Color = this.Element.Color.ToAndroid();

            // The diameter is NormalizedSize when positive, else the smaller side, so the shape
            // stays round; a 300x200 renderer gives a 200 circle anchored at the top-left corner.
            float width = (float)((Element.NormalizedSize > 0) ? Element.NormalizedSize : Math.Min(this.Width, this.Height));

            // Painted before base.DrawChild, so the child view draws on top of the circle.
            canvas.DrawOval(new Android.Graphics.RectF(0, 0, width, width), paint);

            paint.Dispose();

            return base.DrawChild(canvas, child, drawingTime);
        }
    }
}
