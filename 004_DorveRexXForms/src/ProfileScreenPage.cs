using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// Root page of a display profile: full screen, without navigation bar, showing the profile
    /// view (today, week, month or clock) that the view loader puts in Content.
    /// </summary>
    public class ProfileScreenPage : NotifyContentPage
    {
        public ProfileScreenPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            BackgroundColor = FormsParams.ProfileScreenPrimaryBackgroundColor;
        }
    }
}
