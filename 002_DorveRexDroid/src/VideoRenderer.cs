/*
 * Android renderer for VideoWindow. It starts with an empty placeholder View as its native control
 * and gives the element that view's native handle and the display density. When the element raises
 * SubViewSet with another Android view, that view is detached from its old parent and becomes the
 * native control. SubViewUnSet detaches it again and restores the placeholder. On tablets or
 * display-only configurations these swaps also change screen orientation, and the event
 * subscriptions are removed when the renderer is disposed.
 */
using System;
using Android.Util;
using DorveRex.Droid;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Views;
using Android.App;
using DorveRex.XForms;
using static DorveRex.Core.Dependentor;
using DorveRex.Core;
using View = Android.Views.View;

namespace DorveRex.Droid
{
    public class VideoRenderer : ViewRenderer<VideoWindow, View>
    {
        #region Methods

        public VideoRenderer(Android.Content.Context context) : base(context)
        {
        }

        #endregion

        private Android.Views.Window win;

        /// <summary>
        /// Holds the code that removes this renderer's handlers from the element, so Dispose can
        /// unsubscribe the same delegate instances.
        /// </summary>
        private Action unsubscribeElement;

        protected override void OnElementChanged(ElementChangedEventArgs<VideoWindow> e)
        {
            base.OnElementChanged(e);

            // Setup runs only for the first element, so the events are subscribed only once per
            // renderer.
            if (e.OldElement != null || this.Element == null)
            {
                return;
            }

            var vLayout = new Android.Views.View(this.Context);

            this.SetNativeControl(vLayout);

            var metrics = Android.App.Application.Context.Resources.DisplayMetrics;
            e.NewElement.Density = metrics.Density;

            // Handle is the underlying Java object handle of the placeholder view.
            e.NewElement.Handle = Control.Handle;
            View attachedView = null;


            // The local functions capture vLayout and attachedView, so each subscription works
            // with this renderer's placeholder and current sub-view. Passing the current native
            // control does nothing.
            void OnSubViewSet(object view)
            {
                if (Control != view)
                {
                    if (DeviceDisplay.GlobalInstance.isTablet() || Configuration.Current.DisplayOnly)
                        ScreenControl.GlobalInstance.SetDefaultOrientation();

                    attachedView = (View)view;
                    // An Android view can have only one parent, so it is removed from its current
                    // one before it is set as this renderer's control.
                    attachedView.RemoveFromParent();

                    // LocalWindow is passed to SetZOrderMediaOverlay, which decides whether the
                    // surface is layered as a media overlay.
                    if (attachedView is SurfaceView sView)
                        sView.SetZOrderMediaOverlay(this.Element.LocalWindow);

                    this.SetNativeControl(attachedView);
                }
            }
            void OnSubViewUnSet()
            {
                // Does nothing until a sub-view has been set. Otherwise the orientation is
                // switched back, and the placeholder becomes the native control again.
                if (attachedView != null)
                {
                    if (DeviceDisplay.GlobalInstance.isTablet() || Configuration.Current.DisplayOnly)
                        ScreenControl.GlobalInstance.SetLandscapeOrientation();

                    attachedView.RemoveFromParent();

                    this.SetNativeControl(vLayout);
                }
            }

            var element = e.NewElement;
            element.SubViewSet += OnSubViewSet;
            element.SubViewUnSet += OnSubViewUnSet;
            // The closure keeps the exact local-function delegates, so -= matches the handlers
            // that were added.
            this.unsubscribeElement = () =>
            {
                element.SubViewSet -= OnSubViewSet;
                element.SubViewUnSet -= OnSubViewUnSet;
            };
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Cleared after use, so a second Dispose call does not try to unsubscribe again.
                this.unsubscribeElement?.Invoke();
                this.unsubscribeElement = null;
            }

            base.Dispose(disposing);
        }
    }
}
