/*
 * A ViewGroup that hosts a SurfaceView showing the legacy Android Camera preview. Setting Preview
 * caches the supported sizes and requests layout, and OnMeasure then picks the picture and preview
 * sizes for the view. The surface callbacks attach the display, apply sizes and display
 * orientation, start the preview and face detection, and stop them again. TakePicture,
 * StartPreview and Release drive the camera, and results leave through the PictureTaken,
 * FacesDetected and FaceDetectionSupportedChanged events.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using Android.Content;
using Android.Graphics;
using Android.Hardware;
using Android.Runtime;
using Android.Views;
using DorveRex.Core;
using Xamarin.Essentials;
using Camera = Android.Hardware.Camera;

namespace DorveRex.Droid.Views
{
	public sealed class CameraPreview : ViewGroup, ISurfaceHolderCallback, Camera.IFaceDetectionListener, Camera.IPictureCallback
	{
		private SurfaceView surfaceView;
		private ISurfaceHolder holder;
		private Camera.Size previewSize;
		private Camera.Size pictureSize;
		private List<Camera.Size> supportedPreviewSizes;
		private List<Camera.Size> supportedPictureSizes;
		private Camera camera;
		private IWindowManager windowManager;
		/// <summary>
		/// Degrees last passed to SetDisplayOrientation. It is reused to map face rectangles and is
		/// reported with each picture.
		/// </summary>
		private int cameraDisplayoOrientation;
		private bool faceDetectionSupported;
		/// <summary>
		/// Set once by Release. After that, StartPreview and SurfaceDestroyed make no camera calls.
		/// </summary>
		private bool released;

		public CameraFacing CameraType { get; set; }

		public CameraPreview(Context context) : base(context)
		{
			surfaceView = new SurfaceView(context);
			AddView(surfaceView);

			windowManager = Context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>();

			this.IsPreviewing = false;
			holder = surfaceView.Holder;
			holder.AddCallback(this);
		}
 
		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
 			int width = ResolveSize(SuggestedMinimumWidth, widthMeasureSpec);
			int height = ResolveSize(SuggestedMinimumHeight, heightMeasureSpec);
			SetMeasuredDimension(width, height);
                
			// Recomputes sizes on every measure pass. The lists come from the Preview setter, so
			// before a camera is set both sizes are null.
			SetOptimalSize(width, height);
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			// The child SurfaceView always fills this view exactly.
			int msw = MeasureSpec.MakeMeasureSpec(r - l, MeasureSpecMode.Exactly);
			int msh = MeasureSpec.MakeMeasureSpec(b - t, MeasureSpecMode.Exactly);

			surfaceView.Measure(msw, msh);
			surfaceView.Layout(0, 0, r - l, b - t);
		}
 
		public void SurfaceCreated(ISurfaceHolder holder)
		{
			try
			{
				// On tablets or display-only setups, this forces the default orientation while the
				// camera surface exists. SurfaceDestroyed restores landscape.
				if (Dependentor.DeviceDisplay.GlobalInstance.isTablet() || Configuration.Current.DisplayOnly)
					Dependentor.ScreenControl.GlobalInstance.SetDefaultOrientation();
				if (Preview != null) 
				{
					Preview.SetPreviewDisplay(holder);

					// Face detection counts as supported only when the driver reports at least one
					// detectable face. Listeners are told either way.
					faceDetectionSupported = Preview.GetParameters().MaxNumDetectedFaces > 0;
					if (faceDetectionSupported)
					{
						Preview.SetFaceDetectionListener(this);
					}
					FaceDetectionSupportedChanged?.Invoke(faceDetectionSupported);
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine("\t\t\tERROR: ", ex.Message);
			}
		}

		public void SurfaceDestroyed(ISurfaceHolder holder)
		{
			if (Dependentor.DeviceDisplay.GlobalInstance.isTablet() || Configuration.Current.DisplayOnly)
				Dependentor.ScreenControl.GlobalInstance.SetLandscapeOrientation();
			if (Preview != null && !released)
			{
				if (faceDetectionSupported)
				{
					Preview.StopFaceDetection();
				}

				Preview.StopPreview();
				this.IsPreviewing = false;
			}
		}
 
		public void SurfaceChanged(ISurfaceHolder holder, Android.Graphics.Format format, int width, int height)
		{
			if (Preview != null)
			{
				Camera.Parameters parameters = Preview.GetParameters();

				if ((previewSize != null) && (previewSize.Width != previewSize.Height))       // don't stretch picture
				   parameters.SetPreviewSize(previewSize.Width, previewSize.Height);
				if ((pictureSize != null) && (pictureSize.Width != pictureSize.Height))
					parameters.SetPictureSize(pictureSize.Width, pictureSize.Height);
				
				try
				{
				// A rejected parameter set is only logged here, so orientation and preview start
				// below still run.
				camera.SetParameters(parameters);
				}
				catch (Java.Lang.Exception e)
				{
					Trace.WriteLine("SetParameters, exception: " + e.Message);
				}

				this.RequestLayout();
				// Example: with the display turned to Rotation90, the camera display orientation
				// becomes 0.
				switch (windowManager.DefaultDisplay.Rotation)
				{
					case SurfaceOrientation.Rotation0: camera.SetDisplayOrientation(90); cameraDisplayoOrientation = 90; break;
					case SurfaceOrientation.Rotation90: camera.SetDisplayOrientation(0); cameraDisplayoOrientation = 0; break;
					case SurfaceOrientation.Rotation180: camera.SetDisplayOrientation(270); cameraDisplayoOrientation = 270; break;
					case SurfaceOrientation.Rotation270: camera.SetDisplayOrientation(180); cameraDisplayoOrientation = 180; break;
				}

				try
				{
					Preview.SetParameters(parameters);
					// Stopping before starting restarts the preview so the new parameters and
					// orientation take effect.
					Preview.StopPreview();
					Preview.StartPreview();
					this.IsPreviewing = true;
					if (faceDetectionSupported)
					{
						Preview.StartFaceDetection();
					}
				}
				catch (Java.Lang.Exception e)
				{
					Trace.WriteLine("SurfaceChanged, exception: " + e.Message);
				}
			}
		}
		/// <summary>
		/// Releases the camera at most once. Later calls do nothing.
		/// </summary>
		internal void Release()
		{
			if (!released)
			{
				released = true;
				if (this.Preview != null)
					this.Preview.Release();
			}
		}

		#region API
		/// <summary>
		/// Works only while previewing, and IsPreviewing is cleared because capture ends the
		/// preview. A RuntimeException is reported as a CameraPicture carrying only Error.
		/// </summary>
		public void TakePicture()
		{
			if ((Preview != null) && this.IsPreviewing)
			{
				try
				{
					Preview.TakePicture(null, null, this);
					this.IsPreviewing = false;
				}
				catch (Java.Lang.RuntimeException e)
				{
					PictureTaken?.Invoke(new CameraPicture { Error = e.Message});
					Trace.WriteLine("CameraPreview: take picture error: " + e.Message);
				}
			}
		}

		/// <summary>
		/// Starting is skipped if already previewing. IsPreviewing is then set to the requested
		/// value, and nothing happens at all after Release.
		/// </summary>
		public void StartPreview(bool start)
		{
			if (!released)
			{
				if (!start)
				{
					if (faceDetectionSupported)
					{
						this.Preview?.StopFaceDetection();
					}
					this.Preview?.StopPreview();
				}
				else
				{
					if (!this.IsPreviewing)
					{
						this.Preview?.StartPreview();
						if (faceDetectionSupported)
						{
							this.Preview?.StartFaceDetection();
						}
					}
				}
				this.IsPreviewing = start;
			}
		}

		public bool IsPreviewing { get; set; }
		public event Action<CameraPicture> PictureTaken;
		public event Action<IEnumerable<CameraFace>> FacesDetected;
		public event Action<bool> FaceDetectionSupportedChanged;
		#endregion API

		#region Calculation
		private void SetOptimalSize(int w, int h)
		{
			pictureSize = GetMostAccurateSize(supportedPictureSizes, w, h);
			previewSize = GetMostAccurateSize(supportedPreviewSizes, w, h);
		}

		/// <summary>
		/// The first pass keeps sizes within 0.1 of the target aspect ratio and picks the height
		/// nearest h, checking widest first so ties keep the wider size. Example: target 1280x720
		/// with 1920x1080, 1280x720 and 640x480 rejects 640x480 by ratio and picks 1280x720, whose
		/// difference is 0. If no size matches the ratio, the second pass ignores it and scans the
		/// list in ascending sorted order. The list is sorted in place, and a null list returns
		/// null.
		/// </summary>
		private Camera.Size GetMostAccurateSize(List<Camera.Size> sizes, int w, int h)
		{
			if (sizes != null)
			{
				double targetRation = (double)w / h;
				sizes.Sort(new CameraSizeComparer());
				Camera.Size optimalSize = null;
				double minDiff = double.MaxValue;
				int targetHeight = h;
				foreach (var size in sizes.OrderByDescending(s => s.Width))    // check highest resolution first
				{
					if (Java.Lang.Math.Abs(((double)size.Width) / size.Height - targetRation) > 0.1)
						continue;
	
					if (Java.Lang.Math.Abs(size.Height - targetHeight) < minDiff)
					{
						optimalSize = size;
						minDiff = Java.Lang.Math.Abs(size.Height - targetHeight);
					}
				}
	        
				if (optimalSize == null)
				{
					minDiff = double.MaxValue;
					foreach (var size in sizes)
					{
						if (Java.Lang.Math.Abs(size.Height - targetHeight) < minDiff)
						{
							optimalSize = size;
							minDiff = Java.Lang.Math.Abs(size.Height - targetHeight);
						}
					}
				}
				return optimalSize;
			}
			return null;
		}

		/// <summary>
		/// Face rectangles arrive in the camera's -1000..1000 coordinates. Each is mirrored for the
		/// front camera, rotated by the display orientation, scaled by Width/2000 and Height/2000
		/// and moved to the view centre, so (0,0) lands mid-view. CameraType cast to int is used as
		/// the camera id.
		/// </summary>
		public void OnFaceDetection(Camera.Face[] faces, Camera camera)
		{
			if (faces != null)
			{
				List<CameraFace> cameraFaces = new List<CameraFace>();
				foreach (var face in faces)
				{
					Matrix matrix = new Matrix();
					Camera.CameraInfo info = new Camera.CameraInfo();
					Camera.GetCameraInfo((int)CameraType, info);
					bool isCameraFrontFacing = info.Facing == CameraFacing.Front;
					matrix.SetScale(isCameraFrontFacing ? -1 : 1, 1); // front camera mirror effect
					matrix.PostRotate(cameraDisplayoOrientation);
					matrix.PostScale(Width / 2000f, Height / 2000f);
					matrix.PostTranslate(Width / 2f, Height / 2f);
					var mapped = new RectF(face.Rect);
					matrix.MapRect(mapped);
					cameraFaces.Add(new CameraFace { FaceId = face.Id, FaceRectangle = new FaceRectangle { Rectangle = mapped.ToSystemRectangleF() } });
				}

				FacesDetected?.Invoke(cameraFaces);
			}

		}

		#endregion Calculation

		/// <summary>
		/// data is the JPEG callback's image. The size comes from the camera's current picture
		/// parameters and the orientation from the last display rotation.
		/// </summary>
		public void OnPictureTaken(byte[] data, Camera camera)
		{
			this.IsPreviewing = false;
			var param = camera.GetParameters();
			PictureTaken?.Invoke(new CameraPicture 
				{ 
					PictureData = data, 
					Size = new Size { Width = param.PictureSize.Width, Height = param.PictureSize.Height }, 
					Orientation = cameraDisplayoOrientation 
				});
		}

		/// <summary>
		/// A non-null camera caches its supported sizes and requests layout so OnMeasure picks
		/// sizes for it. Setting null keeps the old lists.
		/// </summary>
		public Camera Preview
		{
			get { return camera; }
			set
			{
				camera=value;

				if (camera != null) 
				{
					var parameters = Preview.GetParameters();
					supportedPreviewSizes = parameters.SupportedPreviewSizes.ToList();
					supportedPictureSizes = parameters.SupportedPictureSizes.ToList();
					this.RequestLayout();
				}
			}
		}
		/// <summary>
		/// Orders sizes ascending by height, then by width. Equal height and width compare as 0.
		/// </summary>
		private class CameraSizeComparer : IComparer<Camera.Size>
		{
			public int Compare(Camera.Size x, Camera.Size y)
			{
				if (x.Height == y.Height && x.Width == y.Width)
					return 0;
				else if (x.Height > y.Height || (x.Height == y.Height && x.Width > y.Width))
					return 1;
				else 
					return -1;
			}
		}
	}
}
