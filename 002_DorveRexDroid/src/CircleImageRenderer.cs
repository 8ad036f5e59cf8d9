/*
 * Draws an image clipped to a circle or a rounded rectangle and outlines it in the element's
 * stroke color. DrawChild picks the shape from CornerRadius: zero gives a circle, any other value
 * a rounded rectangle with that radius. The drawing size is NormalizedSize when positive, else the
 * renderer's own width and height. Any exception while drawing falls back to the plain base
 * drawing, with no clip and no outline.
 */
using System;
using Android.Graphics;
using Android.Widget;
using DorveRex.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Math = System.Math;

namespace DorveRex.Droid
{
	public class CircleImageRenderer : ImageRenderer
	{
	    public CircleImageRenderer(Android.Content.Context context) : base(context)
	    {
	    }

	    protected override void OnElementChanged(ElementChangedEventArgs<Image> e)
		{
			base.OnElementChanged(e);
		}

		/// <summary>
		/// The clip is set before base.DrawChild so child pixels outside the shape are discarded;
		/// Save/Restore removes the clip again so the outline is drawn unclipped.
		/// </summary>
		protected override bool DrawChild(Canvas canvas, Android.Views.View child, long drawingTime)
		{
			try
			{
				bool result = true;
				const int strokeThickness = 6;

				var path = new Path();
				var paint = new Paint();
				
                // The cast assumes Element is a CircleImage; if it is not, the exception is caught
                // and the image is drawn unshaped.
                var cornerRadius = ((CircleImage)Element).CornerRadius;

				CircleImage circleImage = Element as CircleImage;
				// Example: NormalizedSize 0 on a 200x100 renderer gives width 200 and height 100.
				float width = (float)( (circleImage.NormalizedSize > 0 ) ? circleImage.NormalizedSize : this.Width );
				float height = (float)( (circleImage.NormalizedSize > 0 ) ? circleImage.NormalizedSize : this.Height );
				
				if (cornerRadius == 0)
                {
                    // Example with 200x100: min is 100, halved to 50, minus 3 (6/2 in integer
                    // division) gives 47, centred at (100, 50), so the circle sits inside the
                    // bounds.
                    float radius = Math.Min(width, height) / 2;
                    radius -= (strokeThickness / 2);

                    path.AddCircle(width / 2, height / 2, radius, Path.Direction.Ccw);
					canvas.Save();
                    canvas.ClipPath(path);

				    result = base.DrawChild(canvas, child, drawingTime);

				    canvas.Restore();
                    path = new Path();
					path.AddCircle(width / 2, height / 2, radius, Path.Direction.Ccw);

					paint.AntiAlias = true;
					// The outline is 2 px wide, thinner than the 6 px inset, so the whole stroke
					// stays within the view.
					paint.StrokeWidth = 2F;
					paint.SetStyle(Paint.Style.Stroke);
                    paint.Color = ((CircleImage)Element).StrokeColor.ToAndroid();

                    canvas.DrawPath(path, paint);
				}
                else
                {
                    path.AddRoundRect(new RectF(0, 0, width, height), cornerRadius, cornerRadius, Path.Direction.Ccw);
                    canvas.Save();
                    canvas.ClipPath(path);

                    result = base.DrawChild(canvas, child, drawingTime);

                    canvas.Restore();
                    path = new Path();
                    path.AddRoundRect(new RectF(0, 0, width, height), cornerRadius, cornerRadius, Path.Direction.Ccw);

                    paint.AntiAlias = true;
                    // The stroke is centred on the path, so half of it lies outside the rectangle
                    // edge; a radius of 20 gives a 10 px stroke.
                    paint.StrokeWidth = cornerRadius/2;
                    paint.SetStyle(Paint.Style.Stroke);
                    paint.Color = ((CircleImage)Element).StrokeColor.ToAndroid();

                    canvas.DrawPath(path, paint);
                }

				// Native Paint and Path are created on every draw and released here.
				paint.Dispose();
				path.Dispose();

				return result;
			}
			catch (Exception)
			{
			}

			// Reached only after an exception in the shaped drawing above.
			return base.DrawChild(canvas, child, drawingTime);
		}
	}
}
