namespace DorveRex.XForms
{
    /// <summary>
    /// The individual plan on large screens has the compact page's layout, with the sections in a popup.
    /// </summary>
    public class IndividualPlanPageLarge : IndividualPlanPageCompact
    {
        public IndividualPlanPageLarge()
        {
            // The large screen's controller shows the sections as a popup over the page, as the ADL page has it.
            Content = new Xamarin.Forms.Grid { Children = { Content, new LifeStoryADlSectionsListView { Margin = 40 } } };
        }
    }
}
