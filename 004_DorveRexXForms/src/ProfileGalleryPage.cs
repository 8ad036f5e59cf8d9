using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// Display profile's photo gallery page: the slideshow of ProfileGalleryModuleVM, the current
    /// photo with its title above or below it; a tap shows the next photo.
    /// </summary>
    public class ProfileGalleryPage : NotifyContentPage
    {
        public ProfileGalleryPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            SetDynamicResource(StyleProperty, "DefaultBackgroundColor");
            var topTitle = new Label { HorizontalTextAlignment = TextAlignment.Center };
            topTitle.SetBinding(Label.TextProperty, "CurrentImage.Title");
            topTitle.SetBinding(IsVisibleProperty, "CurrentImage.TopTittleVisibe");
            var photo = new Image { VerticalOptions = LayoutOptions.FillAndExpand };
            photo.SetBinding(Image.SourceProperty, "CurrentImage.Source");
            var bottomTitle = new Label { HorizontalTextAlignment = TextAlignment.Center };
            bottomTitle.SetBinding(Label.TextProperty, "CurrentImage.Title");
            bottomTitle.SetBinding(IsVisibleProperty, "CurrentImage.BottomTittleVisibe");
            var status = new Label { HorizontalTextAlignment = TextAlignment.Center };
            status.SetBinding(Label.TextProperty, "ImageStatus");
            status.SetBinding(IsVisibleProperty, "ImgStatusVisibility");
            var next = new TapGestureRecognizer();
            next.SetBinding(TapGestureRecognizer.CommandProperty, "NextCommand");
            var slideshow = new StackLayout { Children = { topTitle, photo, bottomTitle, status } };
            slideshow.GestureRecognizers.Add(next);
            Content = slideshow;
        }
    }
}
