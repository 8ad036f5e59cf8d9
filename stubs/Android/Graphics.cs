// Stand-in for the Android host (Mono.Android Android.Graphics, Android.Media image helpers):
// bitmaps are decoded, cut, scaled, turned and encoded by SkiaSharp, and a Canvas made on a bitmap
// draws into it. Canvases that a view would get from the screen never come here: nothing is drawn.
using System;
using System.IO;
using System.Threading.Tasks;
using SkiaSharp;

namespace Android.Graphics
{
	public struct Color
	{
		readonly int argb;
		public Color(int argb) { this.argb = argb; }
		public Color(int r, int g, int b) : this(255 << 24 | (r & 255) << 16 | (g & 255) << 8 | (b & 255)) { }
		public Color(int r, int g, int b, int a) : this((a & 255) << 24 | (r & 255) << 16 | (g & 255) << 8 | (b & 255)) { }

		public int ToArgb() => argb;
		public static implicit operator int(Color color) => color.argb;

		public static Color Argb(int alpha, int red, int green, int blue) => new Color(red, green, blue, alpha);
		public static int GetAlphaComponent(int color) => (color >> 24) & 255;
		public static int GetRedComponent(int color) => (color >> 16) & 255;
		public static int GetGreenComponent(int color) => (color >> 8) & 255;
		public static int GetBlueComponent(int color) => color & 255;

		public static Color DarkGreen => new Color(0, 100, 0);
		public static Color DarkRed => new Color(139, 0, 0);

		internal SKColor ToSK() => (SKColor)(uint)argb;
	}

	public enum Format { Unknown = 0, Rgba8888 = 1 }
	public enum TypefaceStyle { Normal = 0, Bold = 1 }

	public class Typeface : Java.Lang.Object
	{
		public static Typeface Default { get; } = new Typeface();
		public static Typeface DefaultBold { get; } = new Typeface();
	}

	public class Rect : Java.Lang.Object
	{
		public int Left, Top, Right, Bottom;
		public Rect() { }
		public Rect(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
		internal SKRectI ToSK() => new SKRectI(Left, Top, Right, Bottom);
	}

	public class RectF : Java.Lang.Object
	{
		public float Left, Top, Right, Bottom;
		public RectF() { }
		public RectF(float left, float top, float right, float bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
		public RectF(Rect r) : this(r.Left, r.Top, r.Right, r.Bottom) { }
		internal SKRect ToSK() => new SKRect(Left, Top, Right, Bottom);
	}

	public class Matrix : Java.Lang.Object
	{
		internal SKMatrix M = SKMatrix.Identity;

		public void SetScale(float sx, float sy) => M = SKMatrix.CreateScale(sx, sy);
		public bool PreRotate(float degrees) { M = M.PreConcat(SKMatrix.CreateRotationDegrees(degrees)); return true; }
		public bool PostRotate(float degrees) { M = M.PostConcat(SKMatrix.CreateRotationDegrees(degrees)); return true; }
		public bool PostScale(float sx, float sy) { M = M.PostConcat(SKMatrix.CreateScale(sx, sy)); return true; }
		public bool PostTranslate(float dx, float dy) { M = M.PostConcat(SKMatrix.CreateTranslation(dx, dy)); return true; }

		/// <summary>Maps the rectangle in place to the bounds of its transformed corners.</summary>
		public bool MapRect(RectF rect)
		{
			var r = M.MapRect(rect.ToSK());
			rect.Left = r.Left; rect.Top = r.Top; rect.Right = r.Right; rect.Bottom = r.Bottom;
			return M.SkewX == 0 && M.SkewY == 0 || M.ScaleX == 0 && M.ScaleY == 0;
		}
	}

	public class Bitmap : Java.Lang.Object
	{
		internal readonly SKBitmap SK;
		internal Bitmap(SKBitmap bitmap) { SK = bitmap; }

		public int Width => SK.Width;
		public int Height => SK.Height;

		public enum CompressFormat { Jpeg = 0, Png = 1, Webp = 2 }
		public enum Config { Argb8888 = 5 }

		public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(new SKBitmap(new SKImageInfo(width, height, SKColorType.Rgba8888, SKAlphaType.Premul)));

		/// <summary>The part of source at x, y, width by height, transformed by m.</summary>
		public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
		{
			// No check is made that x, y, width and height lie inside the source or that width and
			// height are above zero, and a new bitmap is always made. Android throws
			// IllegalArgumentException for such values, and may hand back the source itself when
			// the whole of an immutable bitmap is asked for with no transform.
			var matrix = m?.M ?? SKMatrix.Identity;
			var bounds = matrix.MapRect(new SKRect(0, 0, width, height));
			var result = new SKBitmap(new SKImageInfo((int)Math.Round(bounds.Width), (int)Math.Round(bounds.Height), SKColorType.Rgba8888, SKAlphaType.Premul));
			using (var canvas = new SKCanvas(result))
			{
				canvas.Translate(-bounds.Left, -bounds.Top);
				canvas.Concat(in matrix);
				canvas.DrawBitmap(source.SK, new SKRect(x, y, x + width, y + height), new SKRect(0, 0, width, height), filter ? new SKSamplingOptions(SKFilterMode.Linear) : SKSamplingOptions.Default, null);
			}
			return new Bitmap(result);
		}

		public Task<bool> CompressAsync(CompressFormat format, int quality, Stream stream) => Task.Run(() =>
			SK.Encode(stream, format == CompressFormat.Png ? SKEncodedImageFormat.Png : format == CompressFormat.Webp ? SKEncodedImageFormat.Webp : SKEncodedImageFormat.Jpeg, quality));

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				SK.Dispose();
		}

		/// <summary>Scales down by Android's sample size: 2 gives half the width and height.</summary>
		internal static Bitmap Sampled(SKBitmap bitmap, int inSampleSize)
		{
			if (bitmap == null)
				return null;
			if (inSampleSize <= 1)
				return new Bitmap(bitmap);
			// Width and height are divided by the sample size as given, so 3 turns 300 by 300 into
			// 100 by 100. Android rounds the sample size down to a power of two, so 3 acts as 2
			// there and gives 150 by 150.
			using (bitmap)
				return new Bitmap(bitmap.Resize(new SKSizeI(Math.Max(1, bitmap.Width / inSampleSize), Math.Max(1, bitmap.Height / inSampleSize)), new SKSamplingOptions(SKFilterMode.Linear)));
		}
	}

	public static class BitmapFactory
	{
		public class Options : Java.Lang.Object
		{
			public bool InJustDecodeBounds { get; set; }
			public int InSampleSize { get; set; }
			public int OutWidth { get; set; }
			public int OutHeight { get; set; }
		}

		/// <summary>With InJustDecodeBounds only the size is read (into OutWidth, OutHeight) and null comes back.
		/// As on Android, the stream is left open for the caller.</summary>
		public static Bitmap DecodeStream(Stream input, Rect outPadding, Options opts)
		{
			// outPadding is ignored here. Android fills it with the image's nine-patch padding, or
			// with -1 on each side when there is none.
			var stream = new SKManagedStream(input, false);
			if (opts != null && opts.InJustDecodeBounds)
			{
				var info = SKBitmap.DecodeBounds(stream);
				opts.OutWidth = info.Width;
				opts.OutHeight = info.Height;
				return null;
			}
			var bitmap = Bitmap.Sampled(SKBitmap.Decode(stream), opts?.InSampleSize ?? 1);
			if (opts != null && bitmap != null)
			{
				opts.OutWidth = bitmap.Width;
				opts.OutHeight = bitmap.Height;
			}
			return bitmap;
		}

		public static Task<Bitmap> DecodeStreamAsync(Stream input) => Task.Run(() => DecodeStream(input, null, null));

		public static Bitmap DecodeFile(string pathName, Options opts)
		{
			using (var stream = File.OpenRead(pathName))
				return DecodeStream(stream, null, opts);
		}

		/// <summary>Decodes the image file that the drawable id names in the app's resources.</summary>
		public static Bitmap DecodeResource(Content.Res.Resources res, int id)
		{
			var file = res.FindFile("Drawable", id);
			return file == null ? null : DecodeFile(file, null);
		}
	}

	public class BitmapRegionDecoder : Java.Lang.Object
	{
		readonly SKBitmap whole;
		BitmapRegionDecoder(SKBitmap whole) { this.whole = whole; }

		/// <summary>
		/// The whole image is decoded at once and its pixels are kept, and isShareable is ignored.
		/// Android's decoder decodes each region asked for from the encoded image.
		/// </summary>
		public static BitmapRegionDecoder NewInstance(Stream stream) => new BitmapRegionDecoder(SKBitmap.Decode(stream) ?? throw new Java.IO.IOException("Image format not supported"));
		public static BitmapRegionDecoder NewInstance(Stream stream, bool isShareable) => NewInstance(stream);

		public Bitmap DecodeRegion(Rect rect, BitmapFactory.Options options)
		{
			var region = SKRectI.Intersect(rect.ToSK(), new SKRectI(0, 0, whole.Width, whole.Height));
			var part = new SKBitmap();
			if (region.IsEmpty || !whole.ExtractSubset(part, region))
				throw new ArgumentException("rectangle is outside the image");
			return Bitmap.Sampled(part.Copy(), options?.InSampleSize ?? 1);
		}
	}

	public class Paint : Java.Lang.Object
	{
		internal readonly SKPaint SK = new SKPaint();

		public enum Style { Fill = 0, Stroke = 1, FillAndStroke = 2 }

		public bool AntiAlias { get => SK.IsAntialias; set => SK.IsAntialias = value; }
		public float StrokeWidth { get => SK.StrokeWidth; set => SK.StrokeWidth = value; }
		public Color Color { get => new Color((int)(uint)SK.Color); set => SK.Color = value.ToSK(); }
		public void SetStyle(Style style) => SK.Style = style == Style.Stroke ? SKPaintStyle.Stroke : style == Style.Fill ? SKPaintStyle.Fill : SKPaintStyle.StrokeAndFill;
		public Xfermode SetXfermode(Xfermode xfermode)
		{
			SK.BlendMode = xfermode is PorterDuffXfermode p ? p.BlendMode : SKBlendMode.SrcOver;
			return xfermode;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				SK.Dispose();
		}
	}

	public class Xfermode : Java.Lang.Object { }

	public static class PorterDuff
	{
		public enum Mode { Clear = 0, Src = 1, SrcIn = 5 }
	}

	public class PorterDuffXfermode : Xfermode
	{
		internal readonly SKBlendMode BlendMode;
		public PorterDuffXfermode(PorterDuff.Mode mode) { BlendMode = mode == PorterDuff.Mode.SrcIn ? SKBlendMode.SrcIn : mode == PorterDuff.Mode.Src ? SKBlendMode.Src : SKBlendMode.Clear; }
	}

	public class Path : Java.Lang.Object
	{
		internal readonly SKPath SK = new SKPath();

		public enum Direction { Cw = 0, Ccw = 1 }

		public void AddCircle(float x, float y, float radius, Direction dir) => SK.AddCircle(x, y, radius, dir == Direction.Cw ? SKPathDirection.Clockwise : SKPathDirection.CounterClockwise);
		public void AddRoundRect(RectF rect, float rx, float ry, Direction dir) => SK.AddRoundRect(rect.ToSK(), rx, ry, dir == Direction.Cw ? SKPathDirection.Clockwise : SKPathDirection.CounterClockwise);

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				SK.Dispose();
		}
	}

	/// <summary>Draws into the bitmap it was made on.</summary>
	public class Canvas : Java.Lang.Object
	{
		readonly SKCanvas sk;
		public Canvas(Bitmap bitmap) { sk = new SKCanvas(bitmap.SK); }

		public int Save() => sk.Save();
		public void Restore() => sk.Restore();
		public bool ClipPath(Path path) { sk.ClipPath(path.SK, SKClipOperation.Intersect, true); return !sk.IsClipEmpty; }
		public void DrawARGB(int a, int r, int g, int b) => sk.DrawColor(new SKColor((byte)r, (byte)g, (byte)b, (byte)a), SKBlendMode.SrcOver);
		public void DrawCircle(float cx, float cy, float radius, Paint paint) => sk.DrawCircle(cx, cy, radius, paint.SK);
		public void DrawOval(RectF oval, Paint paint) => sk.DrawOval(oval.ToSK(), paint.SK);
		public void DrawRect(RectF rect, Paint paint) => sk.DrawRect(rect.ToSK(), paint.SK);
		public void DrawPath(Path path, Paint paint) => sk.DrawPath(path.SK, paint.SK);
		public void DrawBitmap(Bitmap bitmap, Rect src, Rect dst, Paint paint) =>
			sk.DrawBitmap(bitmap.SK, (src ?? new Rect(0, 0, bitmap.Width, bitmap.Height)).ToSK(), dst.ToSK(), new SKSamplingOptions(SKFilterMode.Linear), paint?.SK);

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				sk.Dispose();
		}
	}
}

namespace Android.Graphics.Drawables
{
	public class Drawable : Java.Lang.Object
	{
		internal Drawable(string file) { File = file; }
		/// <summary>The image file in the app's resources that the drawable is made from.</summary>
		public string File { get; }
	}

	public class StateListDrawable : Drawable
	{
		public StateListDrawable() : base(null) { }
		/// <summary>
		/// The state set and drawable are dropped, so nothing is drawn for any state. Android keeps
		/// each pair and draws the drawable whose state set matches.
		/// </summary>
		public void AddState(int[] stateSet, Drawable drawable) { }
	}
}

namespace Android.Media
{
	public enum Orientation { Undefined = 0, Normal = 1, Rotate180 = 3, Rotate90 = 6, Rotate270 = 8 }

	/// <summary>Reads the EXIF orientation of a JPEG (other tags are not read).</summary>
	public class ExifInterface : Java.Lang.Object
	{
		public const string TagOrientation = "Orientation";
		readonly int orientation;

		public ExifInterface(string filename)
		{
			using (var stream = File.OpenRead(filename))
				orientation = Read(stream);
		}

		public ExifInterface(System.IO.Stream inputStream) { orientation = Read(inputStream); }

		static int Read(System.IO.Stream stream)
		{
			using (var codec = SKCodec.Create(new SKManagedStream(stream, false)))
				return codec == null ? 0 : (int)codec.EncodedOrigin;
		}

		public int GetAttributeInt(string tag, int defaultValue) => tag == TagOrientation && orientation > 0 ? orientation : defaultValue;
	}

	public static class ThumbnailUtils
	{
		/// <summary>Scales the source to cover width by height and cuts the middle out.</summary>
		public static Task<Android.Graphics.Bitmap> ExtractThumbnailAsync(Android.Graphics.Bitmap source, int width, int height) => Task.Run(() =>
		{
			var scale = Math.Max((float)width / source.Width, (float)height / source.Height);
			float w = width / scale, h = height / scale;
			var result = new SKBitmap(new SKImageInfo(width, height, SKColorType.Rgba8888, SKAlphaType.Premul));
			using (var canvas = new SKCanvas(result))
			{
				var src = SKRect.Create((source.Width - w) / 2, (source.Height - h) / 2, w, h);
				canvas.DrawBitmap(source.SK, src, new SKRect(0, 0, width, height), new SKSamplingOptions(SKFilterMode.Linear), null);
			}
			return new Android.Graphics.Bitmap(result);
		});
	}
}
