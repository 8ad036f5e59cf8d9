/*
 * Turns pinch, one-finger pan and double-tap gestures on the hosted Content into scale and
 * translation transforms, and reports the outcomes through bindable ICommands. During a pinch the
 * accepted scale lives in currentScale and the committed translation in xOffset and yOffset. When
 * the pinch completes, the zoom-in or zoom-out command receives a Core.GesturesParams snapshot.
 * Pans move the content freely and, on release, can fire a directional command once the content
 * has been dragged past an edge margin. The zoomGestureRunning flag, set when a pinch starts,
 * makes pan and double-tap handling do nothing while it is true. ResetTransformations returns the
 * fields and Content to identity after every completed in-range pinch and after each executed
 * command.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    public class PinchZoomContainer : ContentView
    {
        public static readonly BindableProperty ZoomInCommandProperty =
            BindableProperty.Create("ZoomInCommand", typeof(ICommand), typeof(PinchZoomContainer));

        public static readonly BindableProperty ZoomOutCommandProperty =
            BindableProperty.Create("ZoomOutCommand", typeof(ICommand), typeof(PinchZoomContainer));

        public static readonly BindableProperty RightCommandProperty =
            BindableProperty.Create("RightCommand", typeof(ICommand), typeof(PinchZoomContainer));

        public static readonly BindableProperty LeftCommandProperty =
            BindableProperty.Create("LeftCommand", typeof(ICommand), typeof(PinchZoomContainer));

        public static readonly BindableProperty DownCommandProperty =
            BindableProperty.Create("DownCommand", typeof(ICommand), typeof(PinchZoomContainer));

        public static readonly BindableProperty UpCommandProperty =
            BindableProperty.Create("UpCommand", typeof(ICommand), typeof(PinchZoomContainer));

        /// <summary>
        /// Upper bound on the pinch scale, defaulting to 4.0. The lower bound is the fixed minScale
        /// constant.
        /// </summary>
        public static readonly BindableProperty MaxZoomProperty =
            BindableProperty.Create("MaxZoom", typeof(double), typeof(PinchZoomContainer), 4.0);

        public static readonly BindableProperty DoubleTapCommandProperty =
            BindableProperty.Create("DoubleTapCommand", typeof(ICommand), typeof(PinchZoomContainer));

        private const double minScale = 0.2;
        /// <summary>
        /// Distance beyond an edge that a released pan must reach before a directional command
        /// fires.
        /// </summary>
        private const double edgeMargin = 100.0;

        /// <summary>
        /// Content.Scale captured when a pinch starts. It is the base for the anchor compensation
        /// and for the translation delta on each update.
        /// </summary>
        private double startScale = 1;
        /// <summary>
        /// Candidate scale from the latest pinch update. It is kept even when rejected as out of
        /// range, and it is read again at completion to decide whether to snap to 1.
        /// </summary>
        private double tmpScale = 1;
        /// <summary>
        /// Last scale that passed the range check and was applied to Content.
        /// </summary>
        private double currentScale = 1;
           
        /// <summary>
        /// Translation committed at the end of a pan or pinch. Pan updates add their running totals
        /// on top of it.
        /// </summary>
        private double xOffset = 0;
        private double yOffset = 0;

        /// <summary>
        /// Direction of the last accepted pinch update. It picks ZoomInCommand or ZoomOutCommand
        /// when the pinch completes.
        /// </summary>
        private bool zoomingIn = false;
        private bool zoomGestureRunning = false;

        public ICommand ZoomInCommand
        {
            get { return (ICommand)GetValue(ZoomInCommandProperty); }
            set { SetValue(ZoomInCommandProperty, value); }
        }

        public ICommand ZoomOutCommand
        {
            get { return (ICommand)GetValue(ZoomOutCommandProperty); }
            set { SetValue(ZoomOutCommandProperty, value); }
        }

        public ICommand RightCommand
        {
            get { return (ICommand)GetValue(RightCommandProperty); }
            set { SetValue(RightCommandProperty, value); }
        }

        public ICommand LeftCommand
        {
            get { return (ICommand)GetValue(LeftCommandProperty); }
            set { SetValue(LeftCommandProperty, value); }
        }

        public ICommand DownCommand
        {
            get { return (ICommand)GetValue(DownCommandProperty); }
            set { SetValue(DownCommandProperty, value); }
        }

        public ICommand UpCommand
        {
            get { return (ICommand)GetValue(UpCommandProperty); }
            set { SetValue(UpCommandProperty, value); }
        }

        public double MaxZoom
        {
            get { return (double)GetValue(MaxZoomProperty); }
            set { SetValue(MaxZoomProperty, value); }
        }

        public ICommand DoubleTapCommand
        {
            get { return (ICommand)GetValue(DoubleTapCommandProperty); }
            set { SetValue(DoubleTapCommandProperty, value); }
        }

        /// <summary>
        /// Recognizers are attached to the container itself, and every handler reads Content.
        /// Content must therefore be set before any gesture arrives.
        /// </summary>
        public PinchZoomContainer()
        {
            var pinchGesture = new PinchGestureRecognizer();
            pinchGesture.PinchUpdated += OnPinchUpdated;

            var panGesture = new PanGestureRecognizer();
            panGesture.PanUpdated += OnPanUpdated;
            // Limiting the pan to one finger leaves two-finger motion to the pinch recognizer.
            panGesture.TouchPoints = 1;

            var doubleTapGesture = new TapGestureRecognizer()
            {
                NumberOfTapsRequired = 2
            };

            doubleTapGesture.Tapped += OnDoubleTapped;

            GestureRecognizers.Add(pinchGesture);
            GestureRecognizers.Add(panGesture);
            GestureRecognizers.Add(doubleTapGesture);
        }

        internal void OrientationChanged()
        {
            // These animations head toward identity, while ResetTransformations then sets the same
            // identity values at once and clears the stored scale and offsets.
            Content.ScaleTo(1);
            Content.TranslateTo(0, 0);

            ResetTransformations();
        }

        private void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            // Pans are ignored entirely while a pinch is active, so the two gestures never write
            // translation at the same time.
            if (!zoomGestureRunning)
            {
                switch (e.StatusType)
                {
                    case GestureStatus.Running:
                        {
                            // TotalX and TotalY are cumulative since the pan began, so adding them
                            // to the committed offset avoids drift from summing increments.
                            Content.TranslationX = this.xOffset + e.TotalX;
                            Content.TranslationY = this.yOffset + e.TotalY;

                            break;
                        }

                    case GestureStatus.Completed:
                        {
                            // Commits the final translation so the next pan continues from where
                            // this one ended.
                            this.xOffset = Content.TranslationX;
                            this.yOffset = Content.TranslationY;

                            // horizontal
                            var visibleWidth = currentScale * Content.Width;
                            // The overflow below is how far the scaled content exceeds its layout
                            // size. For example, at scale 2 and width 300, visibleWidth is 600 and
                            // overflowX is 300, so a leftward drag needs TranslationX of -400 or
                            // less to fire RightCommand. At scale 1 the overflow is 0, so -100 is
                            // enough.
                            var visibleHeight = currentScale * Content.Height;
                            // The snapshot is built before any reset, so commands see the
                            // pre-reset scale and translation.
                            var p = new Core.GesturesParams
                            {
                                Scale = currentScale,
                                TranslationX = Content.TranslationX,
                                TranslationY = Content.TranslationY
                            };

                            if (Content.TranslationX < 0)
                            {
                                var overflowX = visibleWidth - Content.Width;
                                if (Math.Abs(Content.TranslationX) >= overflowX + edgeMargin)
                                {
                                    if (this.RightCommand != null && RightCommand.CanExecute(p))
                                    {
                                        RightCommand.Execute(p);
                                        ResetTransformations();
                                    }
                                }
                            }
                            else
                            {
                                // The positive side compares only against edgeMargin, with no
                                // overflow term. For example, TranslationX of 120 fires
                                // LeftCommand.
                                if (Content.TranslationX >= edgeMargin)
                                {
                                    if (this.LeftCommand != null && LeftCommand.CanExecute(p))
                                    {
                                        LeftCommand.Execute(p);
                                        ResetTransformations();
                                    }
                                }
                            }

                            // If a horizontal command already ran, ResetTransformations has set
                            // TranslationY to 0, so neither vertical branch fires. At most one
                            // command results when a horizontal command ran.
                            if (Content.TranslationY < 0)
                            {
                                var overflowY = visibleHeight - Content.Height;
                                if (Math.Abs(Content.TranslationY) >= overflowY + edgeMargin)
                                {
                                    if (this.DownCommand != null && DownCommand.CanExecute(p))
                                    {
                                        DownCommand.Execute(p);
                                        ResetTransformations();
                                    }
                                }
                            }
                            else
                            {
                                if (Content.TranslationY >= edgeMargin)
                                {
                                    if (this.UpCommand != null && UpCommand.CanExecute(p))
                                    {
                                        UpCommand.Execute(p);
                                        ResetTransformations();
                                    }
                                }
                            }

                            break;
                        }
                }
            }
        }

        private void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            if (e.Status == GestureStatus.Started)
            {
                zoomGestureRunning = true;
                // Anchoring at the top-left makes the translation math below measure from that
                // corner. ResetTransformations restores the centre anchor.
                startScale = Content.Scale;
                Content.AnchorX = 0;
                Content.AnchorY = 0;
            }

            if (e.Status == GestureStatus.Running)
            {
                // Calculate the scale factor to be applied.
                tmpScale = this.currentScale;
                // This works out to currentScale times e.Scale, which is the relative change since
                // the previous update, so updates compound. For example, 1.5 with e.Scale 1.1
                // gives 1.65.
                tmpScale += (e.Scale - 1) * tmpScale;

                // An out-of-range update changes neither scale nor translation, but tmpScale still
                // keeps the rejected value.
                if (tmpScale >= minScale && tmpScale <= MaxZoom)
                {
                    // Store whether or not we are zooming in.
                    zoomingIn = Content.Scale <= tmpScale;

                    // Keep track of the currently applied scale.
                    currentScale = tmpScale;

                    // Calculate the X pixel coordinate of the scale origin.
                    var originX = Content.X + this.xOffset;

                    // Calculate the X ratio of the scale origin in relation to the content width.
                    var relOriginX = originX / this.Width;

                    // Calculate the amount to compensate for due to scale anchoring point at 0.
                    var compX = this.Width / (Content.Width * this.startScale);

                    // Calculate the point that should be the transformation origin, offset by the
                    // amount to compensate for the scale anchor in the app space coordinates.
                    var targetOriginX = (e.ScaleOrigin.X - relOriginX) * compX;

                    // Calculate the Y pixel coordinate of the scale origin.
                    var originY = Content.Y + this.yOffset;

                    // Calculate the Y ratio of the scale origin in relation to the content height.
                    var relOriginY = originY / this.Height;

                    // Calculate the amount to compensate for due to scale anchoring point at 0.
                    var compY = this.Height / (Content.Height * this.startScale);

                    // Calculate the point that should be the transformation origin, offset by the
                    // amount to compensate for the scale anchor in the app space coordinates.
                    var targetOriginY = (e.ScaleOrigin.Y - relOriginY) * compY;

                    // When zooming in, translation is clamped between -Width*(scale-1) and 0, so
                    // the scaled content keeps covering its layout area. For example, width 300 at
                    // scale 2 allows -300 to 0. Zooming out applies the same formula unclamped.
                    if (zoomingIn)
                    {
                        // Calculate an X clamping buffer, equal to the amount of pixels added or subtracted
                        // to the current translation when applying the transformation.
                        double xBuffer = this.xOffset - (targetOriginX * Content.Width) * (currentScale - startScale);

                        // Calculate an Y clamping buffer, equal to the amount of pixels added or subtracted
                        // to the current translation when applying the transformation.
                        double yBuffer = this.yOffset - (targetOriginY * Content.Height) * (currentScale - startScale);

                        Content.TranslationX = Clamp(xBuffer, -Content.Width * (currentScale - 1), 0);
                        Content.TranslationY = Clamp(yBuffer, -Content.Height * (currentScale - 1), 0);
                    }
                    else
                    {
                        // Apply translation based on the change in origin multiplied by the change in scale.
                        Content.TranslationX = this.xOffset - (targetOriginX * Content.Width) * (currentScale - startScale);
                        Content.TranslationY = this.yOffset - (targetOriginY * Content.Height) * (currentScale - startScale);
                    }

                    // Apply scale factor
                    Content.Scale = currentScale;
                }

            }

            if (e.Status == GestureStatus.Completed)
            {
                // Commits the translation of the last accepted update as the offsets before the
                // snapshot is taken.
                if (currentScale >= minScale && currentScale <= MaxZoom)
                {
                    this.xOffset = Content.TranslationX;
                    this.yOffset = Content.TranslationY;

                    if (!zoomingIn)
                    {
                        // A zoom-out that ends with the candidate scale between 1 and 1.15 reports
                        // exactly 1.0 to ZoomOutCommand.
                        if (tmpScale >= 1 && tmpScale <= 1.15)
                        {
                            currentScale = 1.0;
                        }
                    }

                    var p = new Core.GesturesParams
                    {
                        Scale = currentScale,
                        TranslationX = Content.TranslationX,
                        TranslationY = Content.TranslationY
                    };

                    // The command is chosen from the direction of the last accepted update, not by
                    // comparing against the start scale.
                    var command = zoomingIn ? this.ZoomInCommand : this.ZoomOutCommand;
                    if (command != null && command.CanExecute(p))
                    {
                        command.Execute(p);
                    }

                    // The visual zoom is not kept. Content returns to identity whether or not a
                    // command ran, and the flag is cleared so pans and taps work again.
                    ResetTransformations();
                    zoomGestureRunning = false;
                }
            }

            // A canceled pinch only clears the flag. Scale, offsets and Content transforms stay as
            // the last update left them.
            if (e.Status == GestureStatus.Canceled)
                zoomGestureRunning = false;
        }

        /// <summary>
        /// The command is queried and executed with a null parameter. Content is reset only when
        /// the command actually executes, and taps during a pinch are ignored.
        /// </summary>
        private void OnDoubleTapped(object sender, EventArgs e)
        {
            if (!zoomGestureRunning)
            {
                if (this.DoubleTapCommand != null)
                {
                    if (this.DoubleTapCommand.CanExecute(null))
                    {
                        DoubleTapCommand.Execute(null);
                        ResetTransformations();
                    }
                }
            }
        }

        /// <summary>
        /// When min exceeds max, as when zooming in while the scale is below 1, values below min
        /// return min and all others return max.
        /// </summary>
        private double Clamp(double val, double min, double max)
        {
            if (val.CompareTo(min) < 0) return min;
            else if (val.CompareTo(max) > 0) return max;
            else return val;
        }

        /// <summary>
        /// Clears every piece of gesture state along with the Content transform, then puts the
        /// anchor back at the centre after pinches moved it to the corner.
        /// </summary>
        private void ResetTransformations()
        {
            startScale = 1;
            tmpScale = 1;
            currentScale = 1.0;
            xOffset = 0.0;
            yOffset = 0.0;

            Content.Scale = 1.0;
            Content.TranslationX = 0.0;
            Content.TranslationY = 0.0;

            Content.AnchorX = 0.5;
            Content.AnchorY = 0.5;
        }
    }
}
