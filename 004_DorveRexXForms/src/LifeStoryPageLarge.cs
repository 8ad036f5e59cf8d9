namespace DorveRex.XForms
{
    /// <summary>
    /// The life story page on large screens has the compact page's layout, with the sections in a popup.
    /// </summary>
    public class LifeStoryPageLarge : LifeStoryPageCompact
    {
        public LifeStoryPageLarge()
        {
            // The large screen's controller shows the sections as a popup over the page, as the ADL page has it.
            Content = new Xamarin.Forms.Grid { Children = { Content, new LifeStoryADlSectionsListView { Margin = 40 } } };
        }
    }
}
