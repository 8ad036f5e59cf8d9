/*
 * Content view built from compiled XAML, whose constructor loads the markup and whose
 * binding-context hook only calls the base class.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ControlOverviewView : ContentView
    {
        public ControlOverviewView ()
        {
            this.InitializeComponent ();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }
    }
}
