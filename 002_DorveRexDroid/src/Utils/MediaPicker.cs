using System;
using Android.Content;
using Android.Graphics;
using DorveRex.Core;

namespace DorveRex.Droid.Utils
{
	/// <summary>
	/// Takes a photo or picks a gallery image through MediaPickerActivity, and hands the image on,
	/// scaled to the asked size (square when asked), as a JPEG stream.
	/// </summary>
	public class MediaPicker : IMediaPicker
	{
		readonly Context context;
		int imageSize;
		bool square;
		string photoPath;

		public MediaPicker(Context context)
		{
			this.context = context;
		}

		public EventHandler<MediaPickerArgs> MediaSelected { get; set; }
		public EventHandler MediaSelectionCancelled { get; set; }

		/// <summary>
		/// True when an installed app can open images for picking.
		/// </summary>
		public bool IsGalleryAppAvailable(bool lockedDesktopView = false)
		{
			var intent = new Intent("android.intent.action.OPEN_DOCUMENT").SetType("image/*").AddCategory(Intent.CategoryOpenable);
			return context.PackageManager.QueryIntentActivities(intent, Android.Content.PM.PackageInfoFlags.MatchDefaultOnly).Count > 0;
		}

		/// <summary>
		/// The camera app chooses the camera itself, so defaultRearCamera is not passed on.
		/// </summary>
		public void TakePhotoAsync(string fileName, int imageSize, bool square = true, bool defaultRearCamera = true)
		{
			photoPath = Dependentor.FileSystem.GlobalInstance.CreateExternalImageFilePath(FileStorage.TMP_PATH, fileName);
			Start(MediaPickerActivity.TAKE_PHOTO_REQ_ID, imageSize, square);
		}

		public void SelectGalleryImageAsync(int imageSize, bool square = true)
		{
			photoPath = null;
			Start(MediaPickerActivity.SELECT_IMG_REQ_ID, imageSize, square);
		}

		void Start(int requestId, int imageSize, bool square)
		{
			this.imageSize = imageSize;
			this.square = square;
			MediaPickerActivity.MediaSelected = OnMediaSelected;
			MediaPickerActivity.MediaSelectionCanceled = (s, e) => MediaSelectionCancelled?.Invoke(this, e);

			if (Dependentor.ScreenControl.GlobalInstanceIfExists is ScreenControl_Android screenControl)
			{
				screenControl.IsMediaPickerActive = true;
			}

			var intent = new Intent(context, typeof(MediaPickerActivity));
			intent.PutExtra(MediaPickerActivity.REQID_BUNDLE_KEY, requestId);
			if (photoPath != null)
			{
				intent.PutExtra(MediaPickerActivity.PHOTO_PATH_BUNDLE_KEY, photoPath);
			}
			intent.SetFlags(ActivityFlags.NewTask);
			context.StartActivity(intent);
		}

		/// <summary>
		/// A photo comes as the file the camera wrote, a gallery image as a stream; either is
		/// scaled here. Errors are passed on as they came.
		/// </summary>
		async void OnMediaSelected(object sender, MediaPickerArgs args)
		{
			if (string.IsNullOrEmpty(args.Error))
			{
				Bitmap bitmap = null;
				try
				{
					if (args.MediaStream != null)
					{
						bitmap = square ? await ImageUtils.GetSquareThumbnailBitmap(args.MediaStream, imageSize, 0) : await ImageUtils.LoadAndResizeBitmap(args.MediaStream, imageSize, imageSize, 0, true);
						// A picture that needs neither scaling nor turning comes back as null: it is taken as it is.
						if (bitmap == null && !square)
						{
							args.MediaStream.Position = 0;
							bitmap = BitmapFactory.DecodeStream(args.MediaStream, new Rect(), null);
						}
						args.MediaStream.Dispose();
					}
					else if (photoPath != null)
					{
						bitmap = square ? await ImageUtils.GetSquareThumbnailBitmap(photoPath, imageSize, 0) : await ImageUtils.LoadAndResizeBitmap(photoPath, imageSize, imageSize, 0);
					}

					args = bitmap != null
						? new MediaPickerArgs { RequestID = args.RequestID, MediaPath = photoPath, MediaStream = await ImageUtils.ConvertBitmapToStream(bitmap) }
						: new MediaPickerArgs { RequestID = args.RequestID, Error = AppResources.ImageFileNotFound };
				}
				finally
				{
					bitmap?.Dispose();
				}
			}
			MediaSelected?.Invoke(this, args);
		}
	}
}
