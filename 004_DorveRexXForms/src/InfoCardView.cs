/*
 * Lays out a three-row grid: an optional title, a middle row where the picture, web view, status
 * text and busy spinner overlap, and a pager row. Each element binds by path to the inherited
 * binding context, and visibility flags from that context decide which of the overlapping views
 * can be seen.
 */
using Cyvimex.Common.VideoRendererCustom;
using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// One info card: its Title above the card's picture (Source) or web content (HtmlSource),
    /// its loading or not-found status (ImageStatus) while no picture shows, with previous/next page
    /// buttons and the page counter when the card has pages.
    /// </summary>
    public class InfoCardView : Grid
    {
        public InfoCardView()
        {
            // The middle row is Star, so the content takes the height left by the title and pager
            // rows.
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var title = new StyledLabel { FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center };
            title.SetBinding(Label.TextProperty, "Title");
            title.SetBinding(IsVisibleProperty, "TopTittleVisibe");
            Children.Add(title, 0, 0);

            // The image, web view, status label and spinner share row 1; later children are drawn
            // on top, so the spinner sits above the rest.
            var image = new Image { Aspect = Aspect.AspectFit };
            image.SetBinding(Image.SourceProperty, "Source");
            Children.Add(image, 0, 1);

            var web = new NativeWebView();
            web.SetBinding(NativeWebView.HtmlSourceProperty, "HtmlSource");
            // The web view's visibility derives from HtmlSource through
            // StringNullOrEmptyBoolConverter, rather than from a separate flag.
            web.SetBinding(IsVisibleProperty, new Binding("HtmlSource", converter: new StringNullOrEmptyBoolConverter()));
            Children.Add(web, 0, 1);

            var status = new StyledLabel { HorizontalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.Center };
            status.SetBinding(Label.TextProperty, "ImageStatus");
            status.SetBinding(IsVisibleProperty, "ImgStatusVisibility");
            Children.Add(status, 0, 1);

            var busy = new ActivityIndicator { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            busy.SetBinding(ActivityIndicator.IsRunningProperty, "PageBusy");
            Children.Add(busy, 0, 1);

            var previous = new StyledButton { Text = "<" };
            previous.SetBinding(Button.CommandProperty, "PreviousPageCommand");
            var pages = new StyledLabel { VerticalTextAlignment = TextAlignment.Center };
            pages.SetBinding(Label.TextProperty, "Pages");
            var next = new StyledButton { Text = ">" };
            next.SetBinding(Button.CommandProperty, "NextPageCommand");
            var pager = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Center, Children = { previous, pages, next } };
            // The previous and next buttons and the page counter show and hide together through
            // PagesLabelVisible.
            pager.SetBinding(IsVisibleProperty, "PagesLabelVisible");
            Children.Add(pager, 0, 2);
        }
    }
}
