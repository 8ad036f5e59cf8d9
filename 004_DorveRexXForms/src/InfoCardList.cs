using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// List of info cards (InfoCards of the binding context): each card's picture and Title, with
    /// a warning mark that runs its WarningCommand; the chosen card becomes SelectedInfoCard, and a
    /// tapped card runs the carer's InfoCardSelectedCommand.
    /// </summary>
    public class InfoCardList : ContentView
    {
        public InfoCardList()
        {
            var list = new StyledListView
            {
                HasUnevenRows = true,
                ItemTemplate = new DataTemplate(() =>
                {
                    var image = new Image { WidthRequest = 80, HeightRequest = 60, Aspect = Aspect.AspectFit };
                    image.SetBinding(Image.SourceProperty, "Image");
                    var title = new StyledLabel { VerticalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.FillAndExpand, LineBreakMode = LineBreakMode.TailTruncation };
                    title.SetBinding(Label.TextProperty, "Title");
                    var warning = new Image { WidthRequest = 30, HeightRequest = 30 };
                    warning.SetBinding(Image.SourceProperty, "WarningIconFile");
                    warning.SetBinding(IsVisibleProperty, "WarningIconVisible");
                    var tap = new TapGestureRecognizer();
                    tap.SetBinding(TapGestureRecognizer.CommandProperty, "WarningCommand");
                    warning.GestureRecognizers.Add(tap);
                    return new ViewCell { View = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = 4, Children = { image, title, warning } } };
                })
            };
            list.SetBinding(ListView.ItemsSourceProperty, "InfoCards");
            list.SetBinding(ListView.SelectedItemProperty, "SelectedInfoCard", BindingMode.TwoWay);
            // The carer's list opens the tapped card through its model's command.
            list.ItemTapped += (s, e) => (BindingContext as Cyvimex.InfoCardsVM)?.InfoCardSelectedCommand.Execute(e.Item);
            Content = list;
        }
    }
}
