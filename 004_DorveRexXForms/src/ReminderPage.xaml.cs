/*
 * A Xamarin.Forms page whose layout comes from its paired XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DorveRex.XForms;
using UsingResxLocalization;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReminderPage : ContentPage
    {
        public ReminderPage()
        {
            // Builds the XAML-declared controls; named elements are null until this call runs.
            InitializeComponent();
        }
    }
}
