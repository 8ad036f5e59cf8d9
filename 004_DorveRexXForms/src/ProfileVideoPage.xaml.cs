/*
 * Hosts the video call screen and gives the bound view model the local and remote camera windows.
 * The view model is only reached by reflection: its flags decide what the back button does, and
 * its commands are looked up by name and run. On compact screens the page places the
 * incoming-call, answer, reject, hang-up and contact-name elements by orientation, both when it
 * appears and on each orientation change. On iOS it also keeps the end-call button's WillShow in
 * step with its parent's visibility.
 */
using System.Reflection;
using System.Windows.Input;
using DorveRex.Core;
using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// Page for videocall
    /// </summary>
    public partial class ProfileVideoPage : ScreenOrientationPage
    {
        /// <summary>
        /// OneWayToSource pushes the page's value to the bound view model property. Nothing flows
        /// back from the view model.
        /// </summary>
        public static readonly BindableProperty LocalCameraWindowProperty = BindableProperty.Create(nameof(LocalCameraWindow), typeof(IVideoWindow), typeof(VideoPage), null, BindingMode.OneWayToSource);

        public static readonly BindableProperty RemoteCameraWindowProperty = BindableProperty.Create(nameof(RemoteCameraWindow), typeof(IVideoWindow), typeof(VideoPage), null, BindingMode.OneWayToSource);

        /// <summary>
        /// The private setter is used only in OnBindingContextChanged.
        /// </summary>
        public IVideoWindow LocalCameraWindow
        {
            get { return (IVideoWindow)GetValue(LocalCameraWindowProperty); }
            private set { SetValue(LocalCameraWindowProperty, value); }
        }

        public IVideoWindow RemoteCameraWindow
        {
            get { return (IVideoWindow)GetValue(RemoteCameraWindowProperty); }
            private set { SetValue(RemoteCameraWindowProperty, value); }
        }

        public ProfileVideoPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            RejectCallImage.Source = ImageSource.FromResource("DorveRex.XForms.Images.CallReject.png");
            HangUpImage.Source = ImageSource.FromResource("DorveRex.XForms.Images.CallReject.png");
            AnswerCallImage.Source = ImageSource.FromResource("DorveRex.XForms.Images.CallAnswer.png");

            // Only compact screens subscribe to orientation changes. Other sizes keep the layout
            // declared in XAML.
            if (DorveRex.Core.Configuration.Current.CurrentScreenSize == DorveRex.Core.Configuration.ScreenSize.CompactScreen)
            {
                OnOrientationChanged += OrientationChanged;
            }

            if (Device.RuntimePlatform == Device.iOS)
            {
                // Each IsVisible change on the parent is copied into EndCallBtn.WillShow. Changes
                // to other properties, and senders that are not a VisualElement, are ignored.
                EndCallBtn.Parent.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == IsVisibleProperty.PropertyName && sender is VisualElement parent)
                    {
                        EndCallBtn.WillShow = parent.IsVisible;
                    }
                };
            }
        }

        /// <summary>
        /// Landscape uses wider, shorter answer and reject areas, while portrait uses taller,
        /// narrower ones. For example, with All flags the landscape HangUpButton bounds (1, 1,
        /// 0.22, 0.16) give it 22% of the layout's width and 16% of its height. The x and y of 1
        /// pin it to the bottom-right corner.
        /// </summary>
        private void SetLayoutsPosition(PageOrientation orientation)
        {
            if (orientation == PageOrientation.Landscape)
            {
                AbsoluteLayout.SetLayoutBounds(IncimingCallLayout, new Rectangle(0.5, 0.5, 0.88, 0.99));
                AbsoluteLayout.SetLayoutBounds(HangUpButton, new Rectangle(1, 1, 0.22, 0.16));
                AbsoluteLayout.SetLayoutBounds(ContactNameLayout, new Rectangle(0.5, 0.99, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                AbsoluteLayout.SetLayoutBounds(AnswerButtonLayout, new Rectangle(0.98, 0.98, 0.28, 0.21));
                AbsoluteLayout.SetLayoutBounds(RejectButtonLayout, new Rectangle(0.01, 0.98, 0.28, 0.21));
            }
            else
            {
                AbsoluteLayout.SetLayoutBounds(IncimingCallLayout, new Rectangle(0.5, 0.5, 0.99, 0.8));
                AbsoluteLayout.SetLayoutBounds(HangUpButton, new Rectangle(1, 1, 0.42, 0.1));
                AbsoluteLayout.SetLayoutBounds(ContactNameLayout, new Rectangle(0.05, 0.99, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                AbsoluteLayout.SetLayoutBounds(AnswerButtonLayout, new Rectangle(0.99, 0.98, 0.47, 0.13));
                AbsoluteLayout.SetLayoutBounds(RejectButtonLayout, new Rectangle(0.01, 0.98, 0.47, 0.13));
            }

            // With All, position and size are both read as proportions from 0 to 1. With
            // PositionProportional, only the position is; AutoSize sizes ContactNameLayout to its
            // content.
            AbsoluteLayout.SetLayoutFlags(IncimingCallLayout, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutFlags(HangUpButton, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutFlags(ContactNameLayout, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutFlags(AnswerButtonLayout, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutFlags(RejectButtonLayout, AbsoluteLayoutFlags.All);
        }

        private void OrientationChanged(object sender, PageOrientation orientation)
        {
            SetLayoutsPosition(orientation);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // The windows are reassigned on every binding context change so that each new view
            // model receives them through the OneWayToSource bindings.
            LocalCameraWindow = local;
            RemoteCameraWindow = remote;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (DorveRex.Core.Configuration.Current.CurrentScreenSize == DorveRex.Core.Configuration.ScreenSize.CompactScreen)
            {
                // This applies the layout for the current orientation when the page appears, not
                // only after a change event.
                SetLayoutsPosition(CurrentOrientation);
            }
        }

        /// <summary>
        /// This reads a view model property by name through reflection. The default is returned
        /// when the property does not exist or its value is not a T, which includes null.
        /// BindingContext must be non-null; OnBackButtonPressed checks this before calling.
        /// </summary>
        private T GetPropertyValue<T>(string propertyName, T defaultValue)
        {
            PropertyInfo property = BindingContext.GetType().GetRuntimeProperty(propertyName);
            if (property != null)
            {
                object value = property.GetValue(BindingContext);
                if (value is T)
                {
                    return (T)value;
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// A missing command, or one whose CanExecute returns false, is skipped silently. Commands
        /// always receive a null parameter.
        /// </summary>
        private void ExecuteCommand(string commandName)
        {
            ICommand command = GetPropertyValue<ICommand>(commandName, null);
            if (command != null && command.CanExecute(null))
            {
                command.Execute(null);
            }
        }

        /// <summary>
        /// Returning true consumes the back press. An active video screen is checked before an
        /// incoming call, and in every other case the base behaviour runs.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (BindingContext != null)
            {
                if (GetPropertyValue("VideoScreenVisible", false))
                {
                    // The returned task yields true when the HangUp button is tapped. The back
                    // press is consumed at once, before the user answers.
                    DisplayAlert(AppResourcesDisplay.Videocall, AppResourcesDisplay.DoYouWantToStopVideoCall, AppResourcesDisplay.HangUp, AppResourcesDisplay.Continue).ContinueWith(t =>
                    {
                        // Continue keeps the call and the page; only hang up is acted on, on the UI thread.
                        if (t.Result)
                        {
                            Device.BeginInvokeOnMainThread(() => ExecuteCommand("EndCallCommand"));
                        }
                    });
                    return true;
                }
                if (GetPropertyValue("IncomingCall", false))
                {
                    // An incoming call is rejected by back without asking first.
                    ExecuteCommand("RejectCallCommand");
                    return true;
                }
            }
            return base.OnBackButtonPressed();
        }
    }
}
