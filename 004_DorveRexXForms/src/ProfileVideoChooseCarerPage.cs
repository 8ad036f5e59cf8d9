/*
 * Builds the carer picker in code. A wrapping flex layout fills itself from Carers through a
 * bindable item template, while the page's busy flag, status text and close button bind to the
 * page's context.
 */
using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// Display profile's video call page: the carers that can be called, each with photo and name;
    /// a tap runs the carer's CarerTappedCommand. Status tells what is going on.
    /// </summary>
    public class ProfileVideoChooseCarerPage : NotifyContentPage
    {
        public ProfileVideoChooseCarerPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            BackgroundColor = FormsParams.ProfileScreenPrimaryBackgroundColor;
            // IsBusy follows PageBusy, so the platform's busy indicator shows while PageBusy is
            // true.
            this.SetBinding(IsBusyProperty, "PageBusy");

            var carers = new FlexLayout { Wrap = FlexWrap.Wrap, JustifyContent = FlexJustify.SpaceEvenly, Padding = 10 };
            carers.SetBinding(BindableLayout.ItemsSourceProperty, "Carers");
            // The factory runs once per carer, and each built view takes that carer as its binding
            // context. Photo, Name and CarerTappedCommand are therefore read from the carer item,
            // not from the page.
            BindableLayout.SetItemTemplate(carers, new DataTemplate(() =>
            {
                var photo = new CircleImage { WidthRequest = 160, HeightRequest = 160, EmbeddedSource = "DorveRex.XForms.Images.User.png" };
                photo.SetBinding(CircleImage.ImgSourceProperty, "Photo");
                var name = new StyledLabel { FontNormalizedSize = 34, HorizontalTextAlignment = TextAlignment.Center, TextColor = FormsParams.ProfileScreenPrimaryTextColor };
                name.SetBinding(Label.TextProperty, "Name");
                var carer = new StackLayout { Margin = 10, Children = { photo, name } };
                var tap = new TapGestureRecognizer();
                tap.SetBinding(TapGestureRecognizer.CommandProperty, "CarerTappedCommand");
                carer.GestureRecognizers.Add(tap);
                return carer;
            }));

            var status = new StyledLabel { FontNormalizedSize = 34, HorizontalTextAlignment = TextAlignment.Center, TextColor = FormsParams.ProfileScreenPrimaryTextColor };
            status.SetBinding(Label.TextProperty, "Status");
            var close = ProfileSetupStepTwoSetPhoto.CreateButton("Close", "BackToCalendarCommand");
            close.HorizontalOptions = LayoutOptions.End;
            // The flex layout sits in a ScrollView that takes the remaining height, so a long
            // carer list scrolls below the close button and status.
            Content = new StackLayout { Children = { close, status, new ScrollView { Content = carers, VerticalOptions = LayoutOptions.FillAndExpand } } };
        }
    }
}
