/*
 * Builds a two-column grid in code: star widths 1 and 2 give the list one third of the width and
 * the card two thirds.
 */
using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// Display profile's info cards page: the list of cards beside the chosen card.
    /// </summary>
    public class ProfileInfoCardPage : NotifyContentPage
    {
        public ProfileInfoCardPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            SetDynamicResource(StyleProperty, "DefaultBackgroundColor");
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            grid.Children.Add(new InfoCardList(), 0, 0);
            var card = new InfoCardView();
            // Binding the card's own BindingContext to SelectedInfoCard of the page context makes
            // the card show whichever card is currently selected.
            card.SetBinding(BindingContextProperty, "SelectedInfoCard");
            grid.Children.Add(card, 1, 0);
            Content = grid;
        }
    }
}
