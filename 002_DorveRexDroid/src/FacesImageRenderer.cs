/*
 * Android renderer for a FacesImage element that strokes a coloured frame around each face
 * rectangle on top of the image. A change to FaceRectangles invalidates the view, and DispatchDraw
 * scales each rectangle from camera-picture coordinates to the view's width. One stroke Paint is
 * shared by all rectangles, and its colour is set again for each one.
 */
using System.Linq;
using Android.Content;
using Android.Graphics;
using DorveRex.Core;
using DorveRex.Droid;
using DorveRex.XForms;
using Xamarin.Essentials;
using Xamarin.Forms.Platform.Android;
using Rectangle = Xamarin.Forms.Rectangle;

namespace DorveRex.Droid
{
    public class FacesImageRenderer : ImageRenderer
    {
        private Paint paint;

        public FacesImageRenderer(Context context) : base(context)
        {
            this.paint = new Paint { AntiAlias = true, StrokeWidth = FormsParams.FaceRectangleStrokeWidth };

            paint.SetStyle(Paint.Style.Stroke);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Image> e)
        {
            base.OnElementChanged(e);
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == FacesImage.FaceRectanglesProperty.PropertyName)
            {
                Invalidate();
            }
        }

        protected override void DispatchDraw(Android.Graphics.Canvas canvas)
        {
            base.DispatchDraw(canvas);

            var faceRectangles = ((FacesImage)Element).FaceRectangles;
            var cameraPictureSize = ((FacesImage)Element).CameraPictureSize;

            // Nothing is drawn when there are no rectangles or the picture width is 0, which also
            // avoids dividing by zero below.
            if (faceRectangles != null && faceRectangles.Any() && cameraPictureSize.Width > 0)
            {
                // The factor comes from the widths only and is applied to both axes. For example,
                // a 2000-pixel-wide picture in a 500-pixel-wide view gives 0.25, so a rectangle
                // edge at x = 400 is drawn at x = 100.
                var scale = (float)Width / cameraPictureSize.Width;
                var matrix = new Matrix();
                matrix.SetScale(scale, scale);

                foreach (var faceRectangle in faceRectangles)
                {
                    var mappedRect = faceRectangle.Rectangle.ToPlatformRectangleF();

                    matrix.MapRect(mappedRect);

                    // Every rectangle here needs a FrameColor, because .Value is read with no
                    // default.
                    paint.Color = Color.Argb(Color.GetAlphaComponent(faceRectangle.FrameColor.Value),
                                             Color.GetRedComponent(faceRectangle.FrameColor.Value),
                                             Color.GetGreenComponent(faceRectangle.FrameColor.Value),
                                             Color.GetBlueComponent(faceRectangle.FrameColor.Value)
                                            );
                    
                    canvas.DrawRect(mappedRect, paint);
                }
            }
        }
    }
}
