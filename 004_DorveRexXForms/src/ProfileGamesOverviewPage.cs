/*
 * Lays the games out as wrapping rows of fixed-size thumbnails below a close button and a title,
 * and scrolls when the tiles overflow the page.
 */
using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// The display profile's games (Games of the binding context), each its thumbnail (picture and
    /// name); a tap runs the game's GameTappedCommand. Close runs BackToCalendarCommand.
    /// </summary>
    public class ProfileGamesOverviewPage : NotifyContentPage
    {
        public ProfileGamesOverviewPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            BackgroundColor = FormsParams.ProfileScreenPrimaryBackgroundColor;

            // Wrap moves tiles that do not fit onto a new row, and SpaceEvenly spreads each row's
            // leftover width evenly around its tiles.
            var games = new FlexLayout { Wrap = Xamarin.Forms.FlexWrap.Wrap, JustifyContent = FlexJustify.SpaceEvenly, Padding = 10 };
            games.SetBinding(BindableLayout.ItemsSourceProperty, "Games");
            // Each item of Games gets its own 300 by 200 thumbnail, with that game as its binding
            // context.
            BindableLayout.SetItemTemplate(games, new DataTemplate(() => new ProfileGameThumbnail { Margin = 10, WidthRequest = 300, HeightRequest = 200 }));

            var title = new StyledLabel { Text = ProfileSetupStepTwoSetPhoto.Translate("Games"), FontNormalizedSize = 50, TextColor = FormsParams.ProfileScreenPrimaryTextColor, HorizontalOptions = LayoutOptions.Center };
            var close = ProfileSetupStepTwoSetPhoto.CreateButton("Close", "BackToCalendarCommand");
            close.HorizontalOptions = LayoutOptions.End;
            // FillAndExpand lets the scroll view take the height left under the close button and
            // the title.
            Content = new StackLayout { Children = { close, title, new ScrollView { Content = games, VerticalOptions = LayoutOptions.FillAndExpand } } };
        }
    }
}
