/*
 * Hosts a stream in a full-screen web view and switches between a video look and an audio look
 * through a bindable flag. Setting IsAudio runs the change callback, which shows an embedded
 * listening image over a white web view background, or clears the image and restores black. On TV
 * devices the close button takes focus when the page appears. Leaving the page clears both web
 * view sources.
 */
using DorveRex.Core;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileAVStreamPage : NotifyContentPage
    {
        /// <summary>
        /// The default is false, and the callback runs only when the value actually changes, so the
        /// constructor sets the black background itself.
        /// </summary>
        public static BindableProperty IsAudioProperty = BindableProperty.Create(nameof(IsAudio),
                                                                                 typeof(bool),
                                                                                 typeof(ProfileAVStreamPage),
                                                                                 false,
                                                                                 BindingMode.OneWay,
                                                                                 null,
                                                                                 (BindableObject bindable, object oldValue, object newValue) => { OnIsAudioChanged(bindable, (bool)oldValue, (bool)newValue); });

        public bool IsAudio
        {
            get { return (bool)GetValue(IsAudioProperty); }
            set { SetValue(IsAudioProperty, value); }
        }

        public ProfileAVStreamPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            webview.BackgroundColor = Color.Black;
        }

        private static void OnIsAudioChanged(BindableObject bindable, bool oldvalue, bool newvalue)
        {
            // The callback is static and receives the owning object, so the pattern check recovers
            // the page instance.
            if (bindable is ProfileAVStreamPage control)
            {
                control.BackgroundImg.Source =  newvalue ? ImageSource.FromResource("DorveRex.XForms.Images.DisplayListeningMusic.png") : null;
                control.webview.BackgroundColor = newvalue ? Color.White : Color.Black;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (Configuration.Current.RunsOnTVDevice)
            {
                // Focus is set so directional input on a TV starts on the close button.
                CloseButton.Focus();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Clears both the HTML and URL sources so the web view no longer holds the loaded
            // stream after the page leaves.
            webview.HtmlSource = null;
            webview.Source = null;
        }
    }
}
