namespace DorveRex.XForms
{
    /// <summary>
    /// Basic info fields of the profile, shown in the right column of the large modules page.
    /// </summary>
    public class BasicInfoViewLarge : LifeStoryView
    {
    }
}
