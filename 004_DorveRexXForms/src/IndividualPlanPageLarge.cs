namespace DorveRex.XForms
{
    /// <summary>
    /// The individual plan on large screens has the compact page's layout.
    /// </summary>
    public class IndividualPlanPageLarge : IndividualPlanPageCompact
    {
    }
}
