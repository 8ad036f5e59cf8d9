/*
 * Builds the clock-and-date profile screen in code, with a proportional absolute layout. The
 * modules bar takes the left 5 percent at full height. The remaining 95 percent holds the clock
 * over the top 70 percent and the day and date over the bottom 30 percent.
 */
using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// Display profile view with the modules bar on the left and the clock with the day and date
    /// filling the rest.
    /// </summary>
    public class ClockDateProfileView : AbsoluteLayout
    {
        public ClockDateProfileView()
        {
            BackgroundColor = FormsParams.ProfileScreenPrimaryBackgroundColor;

            var modulesBar = new ProfileModulesBar();
            // Bindings resolve against the inherited BindingContext, so that context must expose
            // SelectedModuleBarButton and ClockType.
            modulesBar.SetBinding(ProfileModulesBar.SelectedButtonProperty, "SelectedModuleBarButton");
            SetLayoutBounds(modulesBar, new Rectangle(0, 0, 0.05, 1));
            SetLayoutFlags(modulesBar, AbsoluteLayoutFlags.All);
            Children.Add(modulesBar);

            var clock = new ClockView();
            clock.SetBinding(ClockView.ClockTypeProperty, "ClockType");
            clock.DigitalClockFontSize = 120f;
            // With proportional flags, an x of 1 puts the view's right edge on the layout's right
            // edge, so the 0.95 width starts just where the bar ends.
            SetLayoutBounds(clock, new Rectangle(1, 0, 0.95, 0.7));
            SetLayoutFlags(clock, AbsoluteLayoutFlags.All);
            Children.Add(clock);

            var dayTime = new DayTimeInfo();
            dayTime.SetValue(DayTimeInfo.FontNormalizedSizeProperty, 60f);
            SetLayoutBounds(dayTime, new Rectangle(1, 1, 0.95, 0.3));
            SetLayoutFlags(dayTime, AbsoluteLayoutFlags.All);
            Children.Add(dayTime);
        }
    }
}
