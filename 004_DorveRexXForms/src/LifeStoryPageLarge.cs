namespace DorveRex.XForms
{
    /// <summary>
    /// The life story page on large screens has the compact page's layout.
    /// </summary>
    public class LifeStoryPageLarge : LifeStoryPageCompact
    {
    }
}
