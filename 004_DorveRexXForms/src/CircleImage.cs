/*
 * Image view that resolves its picture from one of two bindable sources and clips itself on each
 * layout pass. A change to ImgSource or EmbeddedSource runs OnSourceChanged. That method tries
 * ImgSource through ToImageSource first and falls back to the embedded resource only when the
 * result is null. OnSizeAllocated rebuilds Clip from the allocated size as a circle, or as a
 * rounded rectangle when CornerRadius is above zero. The shape follows every resize, and a new
 * CornerRadius takes effect on the next layout pass.
 */
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;

namespace DorveRex.XForms
{
    /// <summary>
    /// Image clipped to a circle. ImgSource takes an ImageSource, image bytes, or a file path or
    /// address; EmbeddedSource names an image embedded in this assembly and is used while
    /// ImgSource is empty.
    /// </summary>
    public class CircleImage : Image
    {
        public static readonly BindableProperty ImgSourceProperty =
            BindableProperty.Create(nameof(ImgSource), typeof(object), typeof(CircleImage), null, propertyChanged: OnSourceChanged);

        public object ImgSource
        {
            get => GetValue(ImgSourceProperty);
            set => SetValue(ImgSourceProperty, value);
        }

        public static readonly BindableProperty EmbeddedSourceProperty =
            BindableProperty.Create(nameof(EmbeddedSource), typeof(string), typeof(CircleImage), null, propertyChanged: OnSourceChanged);

        public string EmbeddedSource
        {
            get => (string)GetValue(EmbeddedSourceProperty);
            set => SetValue(EmbeddedSourceProperty, value);
        }

        public static readonly BindableProperty StrokeColorProperty =
            BindableProperty.Create(nameof(StrokeColor), typeof(Color), typeof(CircleImage), Color.Transparent);

        public Color StrokeColor
        {
            get => (Color)GetValue(StrokeColorProperty);
            set => SetValue(StrokeColorProperty, value);
        }

        /// <summary>
        /// Width and height at once.
        /// </summary>
        public static readonly BindableProperty NormalizedSizeProperty =
            BindableProperty.Create(nameof(NormalizedSize), typeof(double), typeof(CircleImage), -1.0,
                propertyChanged: (bindable, oldValue, newValue) => ((CircleImage)bindable).WidthRequest = ((CircleImage)bindable).HeightRequest = (double)newValue);

        /// <summary>
        /// Setting 48 sets both WidthRequest and HeightRequest to 48. The default of -1 is never
        /// applied, because the callback fires only on a change.
        /// </summary>
        public double NormalizedSize
        {
            get => (double)GetValue(NormalizedSizeProperty);
            set => SetValue(NormalizedSizeProperty, value);
        }

        /// <summary>
        /// Zero keeps the circle; above zero the image is clipped to a rectangle with corners of
        /// this radius.
        /// </summary>
        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(float), typeof(CircleImage), 0.0f);

        public float CornerRadius
        {
            get => (float)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public CircleImage()
        {
            // AspectFill covers the whole bounds before clipping, so the circle has no empty bands
            // and a wide photo is cropped at the sides.
            Aspect = Aspect.AspectFill;
        }

        private static void OnSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var image = (CircleImage)bindable;
            // Both sources are read again whichever one changed, so ImgSource wins while it
            // converts to a source. The embedded image is loaded from this assembly, and an empty
            // EmbeddedSource leaves Source null.
            image.Source = ToImageSource(image.ImgSource)
                ?? (string.IsNullOrEmpty(image.EmbeddedSource) ? null : ImageSource.FromResource(image.EmbeddedSource, typeof(CircleImage).Assembly));
        }

        internal static ImageSource ToImageSource(object value)
        {
            switch (value)
            {
                case ImageSource source:
                    return source;
                // An empty array or string falls through to default and returns null, which lets
                // the embedded image show.
                case byte[] bytes when bytes.Length > 0:
                    // The factory opens a new stream over the same array each time the source is
                    // loaded.
                    return ImageSource.FromStream(() => new MemoryStream(bytes));
                case string path when !string.IsNullOrEmpty(path):
                    // The string goes through ImageSourceConverter, which makes a URI source for
                    // an absolute address and a file source otherwise.
                    return (ImageSource)new ImageSourceConverter().ConvertFromInvariantString(path);
                default:
                    return null;
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            if (CornerRadius > 0)
            {
                // Rounded corners replace the circle whenever CornerRadius is above zero.
                Clip = new RoundRectangleGeometry(new CornerRadius(CornerRadius), new Xamarin.Forms.Rectangle(0, 0, width, height));
                return;
            }
            // The circle is centred, with a radius of half the smaller side. For example, 100 by
            // 60 gives radius 30 at the point (50, 30).
            double radius = System.Math.Min(width, height) / 2;
            Clip = new EllipseGeometry(new Point(width / 2, height / 2), radius, radius);
        }
    }
}
