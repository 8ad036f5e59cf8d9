/*
 * Builds a search bar above a list, with a Cancel toolbar item, all bound by path to the inherited
 * binding context.
 */
using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// Search in a list: the search text (SearchText) filters Items; the chosen item becomes
    /// SelectedItem. Cancel runs CancelCommand.
    /// </summary>
    public class ItemListSearchPage : ContentPage
    {
        public ItemListSearchPage()
        {
            SetDynamicResource(StyleProperty, "DefaultBackgroundColor");
            this.SetBinding(TitleProperty, "PageTitle");
            var cancel = new ToolbarItem { Text = ProfileSetupStepTwoSetPhoto.Translate("Cancel"), IconImageSource = "toolbar_cancel", Order = ToolbarItemOrder.Primary };
            cancel.SetBinding(MenuItem.CommandProperty, "CancelCommand");
            ToolbarItems.Add(cancel);

            var search = new StyledSearchBar();
            // The page does no filtering itself; the search bar only writes SearchText, and the
            // list shows whatever Items holds.
            search.SetBinding(SearchBar.TextProperty, "SearchText");
            var list = new StyledListView();
            list.SetBinding(ListView.ItemsSourceProperty, "Items");
            // Two-way, so tapping an item writes it to SelectedItem.
            list.SetBinding(ListView.SelectedItemProperty, "SelectedItem", BindingMode.TwoWay);
            Content = new StackLayout { Children = { search, list } };
        }
    }
}
