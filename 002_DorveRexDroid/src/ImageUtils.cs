/*
 * Android implementation of the core image interface: it decodes image streams and files into
 * bitmaps, shrinks them by power-of-two sampling and can rotate them by their EXIF orientation,
 * then re-encodes the results as JPEG memory streams. The public async methods run the decoding
 * helpers on a thread-pool task and pass the bitmap to ConvertBitmapToStream. When the helper
 * yields null, they return the caller's stream instead. The stream helpers reset Position to 0
 * before every read, so the streams passed in must be seekable. The class also wraps the
 * Xamarin.Forms ImageSource factories and draws circle-masked bitmaps.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Xamarin.Forms.Platform.Android;
using DorveRex.Core;
using ExifLib;
using Stream = System.IO.Stream;

namespace DorveRex.Droid
{
	public class ImageUtils : IImageUtility
	{
		/// <summary>
		/// Set only by the Context constructor and read only by NativeImageResourceAsStream to
		/// reach the app's Resources.
		/// </summary>
		Context context;

		private ImageUtils()
		{
		}

		public ImageUtils(Context context)
		{
			this.context = context;
		}

		/// <summary>
		/// Crops the rectangle (x, y, width, height) at reduced resolution and returns it as JPEG.
		/// If decoding fails, the helper gives null and the original imageStream is returned.
		/// </summary>
		public async Task<Stream> GetImageFragment(Stream imageStream, int x, int y, int width, int height, int destWidth)
		{
			Stream outStream = null;
			using (var bitmap = await LoadBitmapAndGetFragment(imageStream, x, y, width, height, destWidth))
			{
				outStream = bitmap != null ? await ConvertBitmapToStream(bitmap) : imageStream;
			}
			return outStream;
		}

		private static Task<Bitmap> LoadBitmapAndGetFragment(Stream inputStream, int x, int y, int width, int height, int destWidth)
		{
			return Task.Run<Bitmap>(() =>
			{
				Bitmap bitmap = null;
				// Any exception from sampling or region decoding is swallowed below. The bitmap
				// stays null, which makes GetImageFragment fall back to the input stream.
				try
				{
					inputStream.Position = 0;
					// Example: width 4000, destWidth 500. halfWidth goes 2000 to 1000 to 500 and
					// stops, since 500 is not above 500. That gives inSampleSize 4 and a decoded
					// width of 1000.
					int inSampleSize = 1;
					int halfWidth = width / 2;

					while (halfWidth > destWidth)
					{
						inSampleSize *= 2;
						halfWidth /= 2;
					}

					BitmapFactory.Options options = new BitmapFactory.Options
					{
						InSampleSize = inSampleSize
					};

					// Both branches decode the same rectangle. The Rect right and bottom are
					// x+width and y+height, and only the NewInstance overload differs by API
					// level.
					if ((int)Android.OS.Build.VERSION.SdkInt >= 31)
						bitmap = BitmapRegionDecoder.NewInstance(inputStream).DecodeRegion(new Rect(x, y, x + width, y + height), options);
					else
						bitmap = BitmapRegionDecoder.NewInstance(inputStream, true).DecodeRegion(new Rect(x, y, x + width, y + height), options);
				}
				catch (System.Exception ex)
				{
					string s = ex.Message;
				}
				return bitmap;
			});
		}

		/// <summary>
		/// Reads only the header (InJustDecodeBounds), so no pixels are allocated. A null stream or
		/// a thrown exception gives a 0 x 0 size.
		/// </summary>
		public Task<Size> GetImageSize(Stream imageStream)
		{
			return Task.Run<Size>(() =>
			{
				Size imageSize = new Size { Width = 0, Height = 0 };
				if (imageStream != null)
				{
					imageStream.Position = 0;
					BitmapFactory.Options options = new BitmapFactory.Options { InJustDecodeBounds = true };
					try
					{
						var bounds = new Rect();
						BitmapFactory.DecodeStream(imageStream, bounds, options);
						imageSize.Width = (int)options.OutWidth;
						imageSize.Height = (int)options.OutHeight;
					}
					catch (Exception)
					{
						return imageSize;
					}
				}
				return imageSize;
			});
		}
		
		/// <summary>
		/// Decodes the bounds first, then picks a power-of-two sample size so the result fits
		/// within width, height and maxSize. It then always passes the bitmap through CreateBitmap,
		/// using the EXIF rotation or an identity matrix. If the bounds read throws, it returns
		/// null.
		/// </summary>
		internal static Task<Bitmap> LoadAndResizeBitmap(string fileName, int width, int height, int maxSize)
		{
			return Task.Run<Bitmap>(() =>
			{
				Bitmap bitmap = null;
				// Load dimensions first
				var options = new BitmapFactory.Options { InJustDecodeBounds = true };
				try
				{
					BitmapFactory.DecodeFile(fileName, options);
				}
				catch (Exception)
				{
					return bitmap;
				}

				// A maxSize of zero or less falls back to the larger requested dimension.
				maxSize = maxSize > 0 ? maxSize : Math.Max(width, height);
				int inSampleSize = 1;

				if (options.OutHeight > height || options.OutWidth > width || options.OutHeight > maxSize || options.OutWidth > maxSize)
				{
					int halfHeight = options.OutHeight;
					int halfWidth = options.OutWidth;
					// Unlike the fragment loop, this one starts from the full dimensions. Example:
					// 3000x2000 into 500/500/500 gives 1500x1000 at 2, 750x500 at 4 and 375x250 at
					// 8. The result is inSampleSize 8.
					while (halfHeight > height || halfWidth > width || halfWidth > maxSize || halfHeight > maxSize)
					{
						inSampleSize *= 2;
						halfHeight /= 2;
						halfWidth /= 2;
					}
				}

				// Now decode bitmap with size
				options.InSampleSize = inSampleSize;
				options.InJustDecodeBounds = false;
				// Decode bitmap with inSampleSize set
				bitmap = BitmapFactory.DecodeFile(fileName, options);
				// get the rotated image
				using (Matrix m = GetRotatedMatrix(new ExifInterface(fileName)))
				{
					bitmap = Bitmap.CreateBitmap(bitmap, 0, 0, bitmap.Width, bitmap.Height, m ?? new Matrix(), false);
				}

				return bitmap;
			});
		}

		/// <summary>
		/// Maps the Android EXIF orientation tag to a rotation of 180, 90 or 270 degrees. Any other
		/// value, including undefined and the mirrored orientations, returns null.
		/// </summary>
		static Matrix GetRotatedMatrix(ExifInterface exif)
		{
			Matrix rotatedMatrix = null;
			var orientation = ((Orientation)exif.GetAttributeInt(ExifInterface.TagOrientation, (int)Orientation.Undefined));

			switch (orientation)
			{
				case Orientation.Rotate180:
					rotatedMatrix = new Matrix();
					rotatedMatrix.PreRotate(180);
					break;
				case Orientation.Rotate90:
					rotatedMatrix = new Matrix();
					rotatedMatrix.PreRotate(90);
					break;
				case Orientation.Rotate270:
					rotatedMatrix = new Matrix();
					rotatedMatrix.PreRotate(270);
					break;
			}
			return rotatedMatrix;
		}

		/// <summary>
		/// Same mapping as the ExifInterface overload, but read through ExifLib from the raw JPEG.
		/// The standard EXIF values 3, 6 and 8 are the rotated orientations. Any read failure
		/// yields null, meaning no rotation.
		/// </summary>
		static Matrix GetRotatedMatrix(Stream stream)
		{
			Matrix rotatedMatrix = null;
			try
			{
				JpegInfo info = ExifReader.ReadJpeg(stream);
				if (info != null)
				{
					switch ((int)info.Orientation)
					{
						case 3:
							rotatedMatrix = new Matrix();
							rotatedMatrix.PreRotate(180);
							break;
						case 6:
							rotatedMatrix = new Matrix();
							rotatedMatrix.PreRotate(90);
							break;
						case 8:
							rotatedMatrix = new Matrix();
							rotatedMatrix.PreRotate(270);
							break;

					}
				}
			}
			catch (Exception)
			{

			}
			return rotatedMatrix;
		}

		/// <summary>
		/// The box is width x height with maxSize set to the larger side. Because the loader skips
		/// decoding for images that already fit and need no rotation, those come back as the
		/// original inputStream.
		/// </summary>
		public async Task<Stream> ResizeImageAsStream(Stream inputStream, int width, int height, bool rotateIfNeeded = false)
		{
			Stream outStream = null;
			using (var bitmap = await LoadAndResizeBitmap(inputStream, width, height, Math.Max(width, height), rotateIfNeeded))
			{
				outStream = bitmap != null ? await ConvertBitmapToStream(bitmap) : inputStream;
			}
			return outStream;
		}

		/* given an input stream - resize it */
		internal static Task<Bitmap> LoadAndResizeBitmap(Stream inputStream, int width, int height, int maxSize, bool rotateIfNeeded = false)
		{
			// The sample size is chosen as in the file overload. This overload decodes pixels only
			// when shrinking or rotating is needed; otherwise it returns null so callers can reuse
			// the source data.
			return Task.Run<Bitmap>(() =>
			{
				Bitmap bitmap = null;
				// Load dimensions first
				var options = new BitmapFactory.Options { InJustDecodeBounds = true };
				try
				{
					inputStream.Position = 0;
					BitmapFactory.DecodeStream(inputStream, new Rect(), options);
				}
				catch (Exception)
				{
					return bitmap;
				}

				maxSize = maxSize > 0 ? maxSize : Math.Max(width, height);
				int inSampleSize = 1;
				if (options.OutHeight > height || options.OutWidth > width || options.OutHeight > maxSize || options.OutWidth > maxSize)
				{
					int halfHeight = options.OutHeight;
					int halfWidth = options.OutWidth;
					while (halfHeight > height || halfWidth > width || halfWidth > maxSize || halfHeight > maxSize)
					{
						inSampleSize *= 2;
						halfHeight /= 2;
						halfWidth /= 2;
					}
				}

				// get all EXIF rotation info to avoid cached stream positions failures
				inputStream.Position = 0;
				// Rotation is read only on request. API 24 and up can build ExifInterface from a
				// stream, and older levels use the ExifLib reader. Both read from position 0,
				// which the line above restores after the bounds pass.
				Matrix rotatedMatrix = rotateIfNeeded ? ((int)Android.OS.Build.VERSION.SdkInt >= 24 ? GetRotatedMatrix(new ExifInterface(inputStream)) : GetRotatedMatrix(inputStream)) : null;

				// Now decode bitmap with size
				if (inSampleSize > 1 || rotatedMatrix != null)
				{
					inputStream.Position = 0;
					options.InSampleSize = inSampleSize <= 1 ? 1 : inSampleSize;
					options.InJustDecodeBounds = false;
					bitmap = BitmapFactory.DecodeStream(inputStream, new Rect(), options);

					if (rotatedMatrix != null)
					{
						bitmap = Bitmap.CreateBitmap(bitmap, 0, 0, bitmap.Width, bitmap.Height, rotatedMatrix, false);
						// The matrix is disposed here because it is created per call and not
						// needed after CreateBitmap.
						rotatedMatrix.Dispose();
					}
				}
				return bitmap;
			});
		}

		/// <summary>
		/// Loads a bitmap that fits size x size (capped by maxSize), then cuts a centred size x
		/// size thumbnail from it. The intermediate bitmap is always disposed, and any exception
		/// gives a null thumbnail.
		/// </summary>
		public static async Task<Bitmap> GetSquareThumbnailBitmap(String file, int size, int maxSize)
		{
			Bitmap thumbnail = null;
			Bitmap bitmap = null;
			try
			{
				// Cannot store bitmap after getting thumbnail: need to ensure retrieval of all rotated bitmap has been extracted: much cheaper 
				bitmap = await LoadAndResizeBitmap(file, size, size, maxSize);
				if (bitmap != null)
					thumbnail = await ThumbnailUtils.ExtractThumbnailAsync(bitmap, size, size);
			}
			catch (Exception)
			{
				// do nothing
			}
			finally
			{
				if (bitmap != null)
				{
					bitmap.Dispose();	
					bitmap = null;
				}
			}
			return thumbnail;
		}

		/// <summary>
		/// Stream variant that asks the loader to apply EXIF rotation. Disposal and failure
		/// behaviour match the file overload.
		/// </summary>
		public static async Task<Bitmap> GetSquareThumbnailBitmap(Stream inputStream, int size, int maxSize)
		{
			Bitmap thumbnail = null;
			Bitmap bitmap = null;
			try
			{
				// Cannot store bitmap after getting thumbnail: need to ensure retrieval of all rotated bitmap has been extracted: much cheaper 
				bitmap = await LoadAndResizeBitmap(inputStream, size, size, maxSize, true);
				if (bitmap == null)
				{
					// Images already within size and unrotated are not decoded by the loader
					inputStream.Position = 0;
					bitmap = await BitmapFactory.DecodeStreamAsync(inputStream);
				}
				if (bitmap != null)
					thumbnail = await ThumbnailUtils.ExtractThumbnailAsync(bitmap, size, size);
			}
			catch (Exception)
			{
				// do nothing
			}
			finally
			{
				if (bitmap != null)
				{
					bitmap.Dispose();	
					bitmap = null;
				}
			}
			return thumbnail;
		}

		/// <summary>
		/// The caller owns the returned MemoryStream. It is rewound to 0 so readers start at the
		/// first JPEG byte.
		/// </summary>
		public static async Task<Stream> ConvertBitmapToStream(Bitmap bitmap, int quality = 65)
		{
			var outStream = new MemoryStream();
			await bitmap.CompressAsync(Bitmap.CompressFormat.Jpeg, quality, outStream);
			outStream.Position = 0;
			return outStream;
		}

		public object ImageSourceFromStream(Func<Stream> stream)
		{
			return Xamarin.Forms.ImageSource.FromStream(stream);
		}

		public object ImageSourceFromResourceFile(string file)
		{
			return Xamarin.Forms.ImageSource.FromFile(file);
		}

		public object ImageSourceFromResource(string resource)
		{
			// Resource names are resolved under the DorveRex.XForms.Images namespace prefix.
			return Xamarin.Forms.ImageSource.FromResource("DorveRex.XForms.Images." + resource);
		}

		/// <summary>
		/// Resolves the drawable id by name through the Forms ResourceManager, decodes it and
		/// re-encodes it as JPEG. Any failure returns null, and the decoded bitmap is disposed
		/// either way.
		/// </summary>
		public async Task<Stream> NativeImageResourceAsStream(string resName)
		{
			Stream outStream = null;
			Bitmap bitmap = null;
			try
			{
				bitmap = BitmapFactory.DecodeResource(context.Resources, global::Xamarin.Forms.Platform.Android.ResourceManager.GetDrawableId(context, resName));
				if (bitmap != null)
				{
					outStream = await ConvertBitmapToStream(bitmap);
				}
			}
			catch (System.Exception ex)
			{
				string s = ex.Message;
			}
			finally
			{
				if (bitmap != null)
				{
					bitmap.Dispose();
					bitmap = null;
				}
			}

			return outStream;
		}

		/// <summary>
		/// Draws an opaque circle, then paints the source with SrcIn, so source pixels survive only
		/// where the circle is. A null input gives null.
		/// </summary>
		public static Bitmap GetRoundedBitmap(Bitmap bitmap, bool rectangle = true)
		{
			Bitmap output = null;
			if (bitmap != null)
			{
				// With rectangle true, the output is a square whose side is the shorter source
				// side. Example: 400x300 gives 300x300 with radius 150 at (150,150), taken from
				// the source's top-left 300x300 region. With rectangle false, the canvas is the
				// full width x height and the radius is half the width.
				var dim = rectangle ? Math.Min(bitmap.Width, bitmap.Height) : bitmap.Width;
				var height = rectangle ? dim : bitmap.Height;
				output = Bitmap.CreateBitmap(dim, height, Bitmap.Config.Argb8888);
				var canvas = new Canvas(output);
				var paint = new Paint();
				var src = new Rect(0, 0, dim, height);

				paint.AntiAlias = true;
				canvas.DrawARGB(0, 0, 0, 0);
				// SrcIn keeps the source colour and takes only the circle's alpha, so this colour
				// does not appear in the output.
				paint.Color = new Color(66, 66, 66);
				canvas.DrawCircle(dim / 2, height / 2, dim / 2, paint);
				paint.SetXfermode(new PorterDuffXfermode(PorterDuff.Mode.SrcIn));
				canvas.DrawBitmap(bitmap, src, src, paint);
			}
			return output;
		}
	}
}
