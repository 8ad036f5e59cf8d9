using Xamarin.Forms;

namespace DorveRex.XForms.PatientViews
{
    /// <summary>
    /// Display profile's weather page: the modules bar, and today's weather above the coming days.
    /// Close runs the modules bar's BackToCalendarCommand.
    /// </summary>
    public class Weather : NotifyContentPage
    {
        public Weather()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            BackgroundColor = FormsParams.ProfileScreenPrimaryBackgroundColor;

            var modulesBar = new ProfileModulesBar();
            modulesBar.SetDynamicResource(StyleProperty, "ProfileScreen_ModuleButton");
            AbsoluteLayout.SetLayoutBounds(modulesBar, new Rectangle(0, 0, 0.05, 1));
            AbsoluteLayout.SetLayoutFlags(modulesBar, AbsoluteLayoutFlags.All);

            var close = ProfileSetupStepTwoSetPhoto.CreateButton("Close", "ModulesBarSettings.BackToCalendarCommand");
            close.HorizontalOptions = LayoutOptions.End;
            // What the page tells in place of a forecast, such as that no city is chosen.
            var status = new StyledLabel { HorizontalTextAlignment = TextAlignment.Center };
            status.SetBinding(Label.TextProperty, "Status");
            var weather = new StackLayout
            {
                Children =
                {
                    close,
                    status,
                    new WeatherTodayView { VerticalOptions = LayoutOptions.FillAndExpand },
                    new WeatherDaysView { VerticalOptions = LayoutOptions.FillAndExpand }
                }
            };
            AbsoluteLayout.SetLayoutBounds(weather, new Rectangle(1, 0, 0.95, 1));
            AbsoluteLayout.SetLayoutFlags(weather, AbsoluteLayoutFlags.All);

            Content = new AbsoluteLayout { Children = { modulesBar, weather } };
        }
    }
}
