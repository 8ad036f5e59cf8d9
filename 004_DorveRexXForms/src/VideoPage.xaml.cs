/*
 * Runs a call screen that hands its local and remote camera views to the binding context and
 * handles the back button by reading the view model through reflection. The constructor sizes the
 * popups and panels by screen size and sets the button images from embedded resources. OnAppearing
 * and OnBindingContextChanged both push the two views into one-way-to-source properties so that a
 * binding can receive them. Back-button handling looks up boolean flags and commands by name, so
 * the view model only needs public properties with matching names and types.
 */
using DorveRex.Core;
using DorveRex.XForms;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class VideoPage : ScreenOrientationPage
	{
        /// <summary>
        /// OneWayToSource makes the page the source: setting this property writes the view into the
        /// bound view-model property instead of reading a value from it.
        /// </summary>
        public static readonly BindableProperty LocalCameraWindowProperty = BindableProperty.Create("LocalCameraWindow",
            typeof(IVideoWindow),
            typeof(VideoPage), null, BindingMode.OneWayToSource);

        public IVideoWindow LocalCameraWindow
        {
            get { return (IVideoWindow)GetValue(LocalCameraWindowProperty); }
            // The setter is private, so only this page assigns the window and the binding can only
            // receive it.
            private set { SetValue(LocalCameraWindowProperty, value); }
        }

        public static readonly BindableProperty RemoteCameraWindowProperty = BindableProperty.Create("RemoteCameraWindow",
            typeof(IVideoWindow),
            typeof(VideoPage), null, BindingMode.OneWayToSource);

        public IVideoWindow RemoteCameraWindow
        {
            get { return (IVideoWindow)GetValue(RemoteCameraWindowProperty); }
            private set { SetValue(RemoteCameraWindowProperty, value); }
        }

        public VideoPage ()
		{
			// InitializeComponent must run first, because the named elements used below are null
			// until it creates them.
			InitializeComponent ();

            NavigationPage.SetHasNavigationBar(this, false);


            SetLayouts();
            AnswerCallImage.Source = ImageSource.FromResource("DorveRex.XForms.Images.CallAnswer.png");
            HangupImage.Source = ImageSource.FromResource("DorveRex.XForms.Images.CallReject.png");
            CallImage.Source = ImageSource.FromResource("DorveRex.XForms.Images.CallAnswer.png");
            CancelImage.Source = ImageSource.FromResource("DorveRex.XForms.Images.CallReject.png");
            DeclineImage.Source = ImageSource.FromResource("DorveRex.XForms.Images.CallReject.png");
            HangupImage2.Source = ImageSource.FromResource("DorveRex.XForms.Images.CallReject.png");
            // Compact screens get a wider, shorter call info popup (0.85 by 0.5 against 0.45 by
            // 0.6), centred at 0.5, 0.5.
            AbsoluteLayout.SetLayoutBounds(callInfoPopup, Configuration.Current.CurrentScreenSize == Configuration.ScreenSize.CompactScreen ? new Rectangle(0.5f, 0.5f, 0.85f, 0.5f) : new Rectangle(0.5f, 0.5f, 0.45f, 0.6f));
            // PositionProportional already includes XProportional, so the position and width
            // follow the layout's size while the height stays AutoSize.
            AbsoluteLayout.SetLayoutFlags(verificationPanelLayout, AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);
            AbsoluteLayout.SetLayoutBounds(verificationPanelLayout, Configuration.Current.CurrentScreenSize == Configuration.ScreenSize.CompactScreen ? new Rectangle(0.5f, 0.87f, 0.97f, AbsoluteLayout.AutoSize) : new Rectangle(0.5f, 0.85f, 0.65f, AbsoluteLayout.AutoSize));
            if (Device.RuntimePlatform == Device.iOS)
            {
                NavigationPage.SetHasBackButton(this, false);
                // On iOS the local view is moved to the top of RootLayout's children so it draws
                // above its siblings.
                RootLayout.RaiseChild(local);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
           
            // This method and OnBindingContextChanged both push the views, so the current binding
            // context receives them whichever of the two happens last.
            LocalCameraWindow = local;
            RemoteCameraWindow = remote;

        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }


        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            LocalCameraWindow = local;
            RemoteCameraWindow = remote;
        }

        void SetLayouts()
        {
            // Phones get an incoming/outgoing popup 85% as wide as the layout and tablets get one
            // 51% as wide, both centred with automatic height.
            if (!Dependentor.DeviceDisplay.Create().isTablet())
            {
                AbsoluteLayout.SetLayoutFlags(InOutPopupCall, AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);
                AbsoluteLayout.SetLayoutBounds(InOutPopupCall, new Rectangle(0.5f, 0.5f, 0.85f, AbsoluteLayout.AutoSize));
            }
            else
            {
                AbsoluteLayout.SetLayoutFlags(InOutPopupCall, AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);
                AbsoluteLayout.SetLayoutBounds(InOutPopupCall, new Rectangle(0.5f, 0.5f, 0.51f, AbsoluteLayout.AutoSize));
            }
        }


        /// <summary>
        /// Returns defaultValue when the named property is missing or its value is not a T, which
        /// includes a null value. BindingContext must not be null, or GetType throws. For example,
        /// "IncomingCall" holding true returns true, and a property holding a string returns the
        /// default.
        /// </summary>
        T GetPropertyValue<T>(string propertyName, T defaultValue)
        {
            var property = BindingContext.GetType().GetRuntimeProperty(propertyName);
            if (property != null)
            {
                var x = property.GetValue(BindingContext);
                if (x is T)
                {
                    return (T)x;
                }
            }

            return defaultValue;
        }

        /// <summary>
        /// A missing command and a command whose CanExecute is false both do nothing, with no
        /// error.
        /// </summary>
        void ExecuteCommand(string commandName)
        {
            var command = GetPropertyValue<System.Windows.Input.ICommand>(commandName, null);
            if (command != null)
            {
                if (command.CanExecute(null))
                {
                    command.Execute(null);
                }
            }
        }

        /// <summary>
        /// Returning true consumes the press and keeps the page. The checks run in order: visible
        /// video asks for confirmation, then an incoming call is rejected, then a visible popup
        /// end-call button ends the call.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if( BindingContext  != null)
            {
                var videoIsVisible = GetPropertyValue<bool>("VideoScreenVisible", false);
                if (videoIsVisible)
                {
                    this.DisplayAlert(AppResourcesDisplay.Videocall, AppResourcesDisplay.DoYouWantToStopVideoCall,
                        AppResourcesDisplay.HangUp, AppResourcesDisplay.Continue).ContinueWith(t =>
                        {
                            // ContinueWith runs on a worker thread once the alert closes; t.Result
                            // is true when the HangUp button was chosen, and Continue keeps the call
                            // and the page.
                            if (t.Result)
                            {
                                // The command is posted back to the main thread so it can touch
                                // bound UI state.
                                Device.BeginInvokeOnMainThread(() => ExecuteCommand("EndCallCommand"));
                            }
                        });

                    // Returns at once, before the user answers the alert, because DisplayAlert
                    // does not block.
                    return true;
                }

                var incomingCall = GetPropertyValue<bool>("IncomingCall", false);
                if (incomingCall)
                {
                    ExecuteCommand("RejectCallCommand");
                    return true;
                }

                var PopupEndCallBtnVisible = GetPropertyValue<bool>("PopupEndCallBtnVisible", false);

                if (PopupEndCallBtnVisible)
                {
                    ExecuteCommand("EndCallCommand");
                    return true;
                }

                // When none of the flags is true, the platform's default back handling runs.
                return base.OnBackButtonPressed();
            }
            else
            {
               // Without a binding context there is nothing to read, and GetPropertyValue would
               // throw, so this null check has to come first.
               return base.OnBackButtonPressed();
            }
          
        }
    }
}
