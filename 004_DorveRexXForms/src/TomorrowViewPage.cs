using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// Page with tomorrow's events of the display profile, in the layout of the today view.
    /// </summary>
    public class TomorrowViewPage : NotifyContentPage
    {
        public TomorrowViewPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            BackgroundColor = FormsParams.ProfileScreenPrimaryBackgroundColor;
            Content = new EventListTodayView();
        }
    }
}
