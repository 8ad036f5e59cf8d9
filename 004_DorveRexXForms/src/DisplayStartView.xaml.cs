/*
 * Sets up the start screen after loading its XAML: it hides the test label in live mode, loads
 * embedded logo and background images, and sizes the text, with platform and screen-size
 * adjustments.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DisplayStartView : AbsoluteLayout
    {
        public DisplayStartView()
        {
            // Must run first, because it creates the named controls used below.
            InitializeComponent();
            if (Core.Configuration.Current.Live) TestLabel.IsVisible = false;

            // Only LargeScreen gets the 16-point legal text; every other size gets 14.
            bool Tablet = Core.Configuration.Current.CurrentScreenSize == Core.Configuration.ScreenSize.LargeScreen;

            LogoIcon.Source = ImageSource.FromResource("DorveRex.XForms.Images.CyvimexLogoWithText.png");
            BackgroundImg.Source = ImageSource.FromResource("DorveRex.XForms.Images.CyvimexDisplayLoginBackground.png");
            WelcomeLabel.FontNormalizedSize = 40;
            TermsLabel.FontSize = Tablet ? 16 : 14;
            PrivacyLabel.FontSize = Tablet ? 16 : 14;

            LoginButton.FontNormalizedSize = 35;
            // Only UWP replaces the login button's XAML bounds.
            if ("UWP" == Device.RuntimePlatform)
                AbsoluteLayout.SetLayoutBounds(LoginButton, new Rectangle(0.5, 0.5, 0.6, 0.15));

            RegisterInfoLabel.FontNormalizedSize = 30;
        }
    }
}
