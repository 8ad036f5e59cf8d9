/*
 * A Xamarin.Forms page whose content is declared in XAML.
 */
using Xamarin.Forms;

namespace DorveRex.XForms
{
    public partial class EventImagesPage : ContentPage
    {
        public EventImagesPage()
        {
            // Builds the elements declared in the page's XAML.
            InitializeComponent();
        }
    }
}
