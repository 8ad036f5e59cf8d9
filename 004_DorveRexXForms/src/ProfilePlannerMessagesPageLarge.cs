using Xamarin.Forms;

namespace DorveRex.XForms
{
    /// <summary>
    /// Messages block of the large planner: the message list, placed in the right column.
    /// </summary>
    public class ProfilePlannerMessagesPageLarge : ContentView
    {
        public ProfilePlannerMessagesPageLarge()
        {
            Content = new MessageList();
        }
    }
}
