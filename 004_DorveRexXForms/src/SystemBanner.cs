using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// Banner with the system message title (BannerText), shown while ShowBanner is set; a tap
    /// runs SystemMessageBannerCommand. All three come from the binding context.
    /// </summary>
    public class SystemBanner : ContentView
    {
        public SystemBanner()
        {
            var label = new Label
            {
                TextColor = FormsParams.BannerTextColor,
                HorizontalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.WordWrap
            };
            label.SetBinding(Label.TextProperty, "BannerText");
            BackgroundColor = FormsParams.BannerBackgroundColor;
            Content = label;
            this.SetBinding(IsVisibleProperty, "ShowBanner");
            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, "SystemMessageBannerCommand");
            GestureRecognizers.Add(tap);
        }
    }
}
