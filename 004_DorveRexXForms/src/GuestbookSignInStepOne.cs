/*
 * Replaces the navigation bar's back button with its own arrow and title in the title view, then
 * stacks a date picker, two time pickers and a Next button, each bound by path to the inherited
 * binding context.
 */
using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// First step of signing the guestbook: the visit's date and times; Next runs
    /// GoStepTwoCommand, the back arrow BackCommand.
    /// </summary>
    public class GuestbookSignInStepOne : ContentPage
    {
        public GuestbookSignInStepOne()
        {
            SetDynamicResource(StyleProperty, "DefaultBackgroundColor");
            // The default back button is hidden; the arrow bound to BackCommand takes its place in
            // the title view.
            NavigationPage.SetHasBackButton(this, false);
            // The embedded down-arrow picture is rotated 90 degrees so it points left.
            var back = new Xamarin.Forms.ImageButton { BackgroundColor = Color.Transparent, Rotation = 90, WidthRequest = 30, Source = ImageSource.FromResource("DorveRex.XForms.Images.IconArrowDown.png", typeof(GuestbookSignInStepOne).Assembly) };
            back.SetBinding(Xamarin.Forms.ImageButton.CommandProperty, "BackCommand");
            NavigationPage.SetTitleView(this, new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { back, new StyledLabel { Text = Translate("SignGuestbook"), FontAttributes = FontAttributes.Bold, TextColor = Color.White, VerticalOptions = LayoutOptions.Center } }
            });

            var date = new StyledDatePicker();
            // There is one date picker, bound to StartDate; StartTime and EndTime are bound as
            // separate time values.
            date.SetBinding(DatePicker.DateProperty, "StartDate");
            var start = new StyledTimePicker();
            start.SetBinding(TimePicker.TimeProperty, "StartTime");
            var end = new StyledTimePicker();
            end.SetBinding(TimePicker.TimeProperty, "EndTime");
            var next = new StyledButton { Text = Translate("Next"), HorizontalOptions = LayoutOptions.Center };
            next.SetBinding(Button.CommandProperty, "GoStepTwoCommand");

            Content = new StackLayout
            {
                WidthRequest = 500,
                HorizontalOptions = LayoutOptions.Center,
                Padding = new Thickness(6, 10),
                Children = { new Label { Text = Translate("Date") }, date, new Label { Text = Translate("StartAt") }, start, new Label { Text = Translate("EndAt") }, end, next }
            };
        }

        /// <summary>
        /// Looks up a key through a new TranslateExtension with no service provider and casts the
        /// result to string; each label calls it once while the page is built.
        /// </summary>
        private static string Translate(string key)
        {
            return (string)new UsingResxLocalization.TranslateExtension { Text = key }.ProvideValue(null);
        }
    }
}
