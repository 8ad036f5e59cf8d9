using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// Calendar block of the large planner: the events list, placed in the right column.
    /// </summary>
    public class ProfilePlannerCalendarPageLarge : ContentView
    {
        public ProfilePlannerCalendarPageLarge()
        {
            Content = new EventsList();
        }
    }
}
