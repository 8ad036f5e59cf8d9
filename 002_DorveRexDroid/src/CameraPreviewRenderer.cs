/*
 * Xamarin.Forms renderer that shows a live camera preview for a CustomCameraPreview element, using
 * a native CameraPreview control built on the legacy Android.Hardware.Camera API. When an element
 * is attached, it opens the front or back camera and wires events in both directions.
 * Picture-taken and face-detection events go from the control to the element, while take-picture
 * and enable-preview requests go from the element to the control. When the element's Faces
 * property changes, the view is invalidated, and DispatchDraw strokes a rectangle for each face on
 * top of the preview. The stroke paints are cached by their ARGB colour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using DorveRex.Core;
using DorveRex.Droid;
using DorveRex.Droid.Views;
using DorveRex.XForms;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;
using Paint = Android.Graphics.Paint;

namespace DorveRex.Droid
{
    public class CameraPreviewRenderer : ViewRenderer<CustomCameraPreview, CameraPreview>
    {
        private CameraPreview nativeCameraPreview;
        /// <summary>
        /// Paints are keyed by ARGB colour value. Entries are only ever added, so the cache holds
        /// one paint for each distinct frame colour drawn.
        /// </summary>
        private readonly Dictionary<int, Paint> paints = new Dictionary<int, Paint>();
        
        public CameraPreviewRenderer(Context context) : base(context)
        {
            
        }

        protected override void OnElementChanged(ElementChangedEventArgs<CustomCameraPreview> e)
        {
            base.OnElementChanged(e);

            // The field still holds the control that was created for the old element, so its
            // handlers are removed before the field is replaced further down.
            if (e.OldElement != null)
            {
                this.nativeCameraPreview.PictureTaken -= e.OldElement.OnCameraPictureTaken;
                e.OldElement.TakePictureClicked -= OnTakePictureClicked;
                this.nativeCameraPreview.FaceDetectionSupportedChanged -= this.OnFaceDetectionSupportedChanged;
                this.nativeCameraPreview.FacesDetected -= this.OnFacesDetected;
                e.OldElement.EnableCameraPreview -= this.OnStartPreview;
            }

            if (e.NewElement != null)
            {
                // A native control is made for each element; the camera opened for the previous
                // element is released with its control before a new one is opened.
                this.Control?.Release();
                this.nativeCameraPreview = new CameraPreview(this.Context);
                this.SetNativeControl(nativeCameraPreview);

                int numberOfCameras = 0; 

                try
                {
                    numberOfCameras = Android.Hardware.Camera.NumberOfCameras;

                    // The front camera is opened by casting the element's CameraOptions value to a
                    // camera id, and only when the device has more than one camera. In every other
                    // case the parameterless Open() is used, which picks the first back-facing
                    // camera.
                    if (e.NewElement.Camera == Core.CameraOptions.Front && numberOfCameras > 1)
                    {
                        Control.Preview = Android.Hardware.Camera.Open((int)e.NewElement.Camera);
                        Control.CameraType = Android.Hardware.CameraFacing.Front;
                    }
                    else
                    {
                        Control.Preview = Android.Hardware.Camera.Open();
                        Control.CameraType = Android.Hardware.CameraFacing.Back;
                    }

                    // Handlers are attached only after Open succeeds. If it throws, the catch
                    // block just logs, and the element receives no picture, face or preview
                    // events.
                    this.nativeCameraPreview.PictureTaken += e.NewElement.OnCameraPictureTaken;
                    e.NewElement.TakePictureClicked += OnTakePictureClicked;
                    this.nativeCameraPreview.FaceDetectionSupportedChanged += this.OnFaceDetectionSupportedChanged;
                    this.nativeCameraPreview.FacesDetected += this.OnFacesDetected;
                    e.NewElement.EnableCameraPreview += this.OnStartPreview;
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine($"Failed to opean camera: {e.NewElement.Camera}, noCameras: {numberOfCameras} error: {ex.Message}");
                }
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Invalidate schedules a redraw, so DispatchDraw runs again and draws the new faces.
            if (e.PropertyName == CustomCameraPreview.FacesProperty.PropertyName)
            {
                Invalidate();
            }
        }

        private void OnStartPreview(bool enable)
        {
            Control.StartPreview(enable);
        }

        private void OnFacesDetected(IEnumerable<CameraFace> faces)
        {
            Element.OnFacesDetected(faces);
        }

        private void OnFaceDetectionSupportedChanged(bool supported)
        {
            Element.IsFaceDetectionSupported = supported;
        }

        private void OnTakePictureClicked()
        {
            var control = Control;
            control?.TakePicture();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Control.Release();
            }

            base.Dispose(disposing);
        }

        protected override void DispatchDraw(Android.Graphics.Canvas canvas)
        {
            // The base preview is drawn first, so the face rectangles appear on top of it.
            base.DispatchDraw(canvas);

            // A missing element or a null Faces list draws no rectangles.
            var faces = Element != null && Element.Faces != null ?
                    Element.Faces.ToList() :
                    new List<CameraFace>();

            foreach (var face in faces)
            {
                Paint paint;

                // The first branch runs when the face has its own colour or the default-colour
                // paint is already cached; it reuses the cached paint or creates and caches one.
                // The else branch runs only for a colourless face before the default paint exists.
                // For example, with two colourless faces, the first one creates and caches the
                // default paint here, and the second finds it in the first branch.
                if (face.FaceRectangle.FrameColor.HasValue || paints.ContainsKey(FormsParams.DefaultFaceRectangleColor.ToAndroid().ToArgb()))
                {
                    if (!paints.TryGetValue(face.FaceRectangle.FrameColor ?? FormsParams.DefaultFaceRectangleColor.ToAndroid().ToArgb(), out paint))
                    {
                        paint = new Paint { AntiAlias = true, StrokeWidth = FormsParams.FaceRectangleStrokeWidth };

                        paint.Color = face.FaceRectangle.FrameColor.HasValue ? Color.Argb(Color.GetAlphaComponent(face.FaceRectangle.FrameColor.Value), 
                                                                  Color.GetRedComponent(face.FaceRectangle.FrameColor.Value),
                                                                  Color.GetGreenComponent(face.FaceRectangle.FrameColor.Value),
                                                                  Color.GetBlueComponent(face.FaceRectangle.FrameColor.Value)
                                                                  )
                                                      :
                                                      FormsParams.DefaultFaceRectangleColor.ToAndroid();

                        paint.SetStyle(Paint.Style.Stroke);

                        // The key is taken from paint.Color. Because the colour components are
                        // copied unchanged, it equals the FrameColor or default ARGB value used
                        // for the lookup above.
                        paints.Add(paint.Color.ToArgb(), paint);
                    }
                }
                else
                {
                    paint = new Paint { AntiAlias = true, StrokeWidth = FormsParams.FaceRectangleStrokeWidth };

                    paint.Color = face.FaceRectangle.FrameColor.HasValue ? Color.Argb(Color.GetAlphaComponent(face.FaceRectangle.FrameColor.Value), 
                                                                                      Color.GetRedComponent(face.FaceRectangle.FrameColor.Value),
                                                                                      Color.GetGreenComponent(face.FaceRectangle.FrameColor.Value),
                                                                                      Color.GetBlueComponent(face.FaceRectangle.FrameColor.Value)
                                                                                     )
                                                                                   :
                                                                                   FormsParams.DefaultFaceRectangleColor.ToAndroid();

                    paint.SetStyle(Paint.Style.Stroke);

                    paints.Add(paint.Color.ToArgb(), paint);
                }

                // Face coordinates are drawn as they are, with no scaling to the view's size.
                canvas.DrawRect(new Android.Graphics.RectF()
                {
                    Left = face.FaceRectangle.Rectangle.Left,
                    Top = face.FaceRectangle.Rectangle.Top,
                    Right = face.FaceRectangle.Rectangle.Right,
                    Bottom = face.FaceRectangle.Rectangle.Bottom,
                }, paint
                );
            }
        }
    }
}
