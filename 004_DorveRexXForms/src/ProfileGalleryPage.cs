/*
 * The gallery layout is built in code, and every view binds to paths on the page's binding
 * context. The photo and title come from CurrentImage, the status text and its visibility from
 * ImageStatus and ImgStatusVisibility, and the three buttons from commands.
 */
using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// Display profile's photo gallery page: the slideshow's current photo with its title, the
    /// loading status, previous and next, and Close back to the calendar.
    /// </summary>
    public class ProfileGalleryPage : NotifyContentPage
    {
        public ProfileGalleryPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            SetDynamicResource(StyleProperty, "DefaultBackgroundColor");
            // FillAndExpand gives the photo the vertical room the other rows leave over.
            var photo = new Image { VerticalOptions = LayoutOptions.FillAndExpand };
            photo.SetBinding(Image.SourceProperty, "CurrentImage.Source");
            var title = new StyledLabel { FontNormalizedSize = 34, HorizontalTextAlignment = TextAlignment.Center };
            title.SetBinding(Label.TextProperty, "CurrentImage.Title");
            var status = new StyledLabel { FontNormalizedSize = 34, HorizontalTextAlignment = TextAlignment.Center };
            status.SetBinding(Label.TextProperty, "ImageStatus");
            status.SetBinding(IsVisibleProperty, "ImgStatusVisibility");
            // CreateButton from the set-up wizard supplies the translated text, the style resource
            // and the command binding; End aligns Close to the right.
            var close = ProfileSetupStepTwoSetPhoto.CreateButton("Close", "BackToCalendarCommand");
            close.HorizontalOptions = LayoutOptions.End;
            var buttons = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Center,
                Children = { ProfileSetupStepTwoSetPhoto.CreateButton("Previous", "PreviousCommand"), ProfileSetupStepTwoSetPhoto.CreateButton("Next", "NextCommand") } };
            Content = new StackLayout { Children = { close, title, photo, status, buttons } };
        }
    }
}
