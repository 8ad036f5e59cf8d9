using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// Page with tomorrow's events of the display profile, in the layout of the today view; Close runs CloseCmd.
    /// </summary>
    public class TomorrowViewPage : NotifyContentPage
    {
        public TomorrowViewPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            BackgroundColor = FormsParams.ProfileScreenPrimaryBackgroundColor;
            var close = new ProfileScreenButton { Text = (string)new UsingResxLocalization.TranslateExtension { Text = "Close" }.ProvideValue(null), HorizontalOptions = LayoutOptions.End };
            close.SetBinding(Button.CommandProperty, "CloseCmd");
            Content = new StackLayout { Spacing = 0, Children = { close, new EventListTodayView() } };
        }
    }
}
