/*
 * Full-screen page that stacks a Close button, bound to CloseCmd, above a WeeklyViewScrollable
 * that fills the rest. Both share the page's binding context, so one view model serves the close
 * command and the week data.
 */
using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// Page with the display profile's week, opened from the profile screen; Close runs CloseCmd.
    /// </summary>
    public class WeeklyViewScrollableSimple : NotifyContentPage
    {
        public WeeklyViewScrollableSimple()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            var close = new ProfileScreenButton { Text = (string)new UsingResxLocalization.TranslateExtension { Text = "Close" }.ProvideValue(null), HorizontalOptions = LayoutOptions.End };
            close.SetBinding(Button.CommandProperty, "CloseCmd");
            Content = new StackLayout
            {
                Spacing = 0,
                BackgroundColor = FormsParams.ProfileScreenPrimaryBackgroundColor,
                Children = { close, new WeeklyViewScrollable { VerticalOptions = LayoutOptions.FillAndExpand } }
            };
        }
    }
}
