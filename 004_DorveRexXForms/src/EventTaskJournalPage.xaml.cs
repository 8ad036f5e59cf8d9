/*
 * A Xamarin.Forms page whose constructor only builds its XAML-declared content.
 */
using Xamarin.Forms;

namespace DorveRex.XForms
{
    public partial class EventTaskJournalPage : ContentPage
    {
        public EventTaskJournalPage()
        {
            InitializeComponent();
        }
    }
}
