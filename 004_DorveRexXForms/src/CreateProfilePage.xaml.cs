/*
 * Builds the create-profile page: it loads an embedded wizard image and places the profile image
 * in an absolute layout, with a square fixed size on iOS and proportional bounds elsewhere.
 */
using DorveRex.Core;
using static DorveRex.Core.Dependentor;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateProfilePage : NotifyContentPage
    {
        public CreateProfilePage()
        {
            // Must run first, because it creates the XAML elements DisplayImg and ProfileImg that
            // the lines below use.
            InitializeComponent();

            DisplayImg.Source = ImageSource.FromResource("DorveRex.XForms.Images.WizardDisplayScreenCut.png");

            // Image Size
            if (Device.RuntimePlatform == Device.iOS)
            {
                // If isTablet() is true, the side is 24% of GetPixelHeight(); otherwise it is 39%
                // of GetPixelWidth(). For example, a width of 1000 gives 390.
                double width = DeviceDisplay.GlobalInstance.isTablet() ?
                DeviceDisplay.GlobalInstance.GetPixelHeight() * 0.24 : DeviceDisplay.GlobalInstance.GetPixelWidth() * 0.39;
                ProfileImg.WidthRequest = (int)width;
                ProfileImg.HeightRequest = (int)width;
                AbsoluteLayout.SetLayoutFlags(ProfileImg, AbsoluteLayoutFlags.PositionProportional);
                // PositionProportional makes only the position (0.5, 0.6) proportional, so the
                // size stays the absolute square side.
                AbsoluteLayout.SetLayoutBounds(ProfileImg, new Rectangle(.50, 0.6, (int)width, (int)width));
            }
            else
            {
                // With All flags the size is proportional as well: 90% of the layout's width and
                // 65% of its height.
                AbsoluteLayout.SetLayoutFlags(ProfileImg, AbsoluteLayoutFlags.All);
                AbsoluteLayout.SetLayoutBounds(ProfileImg, new Rectangle(.50, 0.6, 0.90, 0.65));
            }
        }
    }
}
