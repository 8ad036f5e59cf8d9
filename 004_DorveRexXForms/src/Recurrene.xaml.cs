/*
 * Code-behind for a XAML scroll view whose markup is compiled at build time.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Recurrene : ScrollView
    {
        public Recurrene()
        {
            // Loads the XAML-declared content; without it the view stays empty.
            InitializeComponent();
        }
    }
}
