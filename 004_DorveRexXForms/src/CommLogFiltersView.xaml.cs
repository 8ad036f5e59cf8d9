/*
 * Code-behind for a filter view whose two click handlers bring up the unit and importance pickers,
 * calling Focus on iOS and otherwise inverting the picker's ToggleFocus property.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommLogFiltersView : ContentView
    {
        public CommLogFiltersView ()	
		{
			InitializeComponent ();
		}

		public void OnUnitClicked(object sender,System.EventArgs e)
        {
            if(Core.Dependentor.Platform.GlobalInstance.IsIOS)
            {
                UnitPicker.Focus();
            }
            else
            {
                // Inverting rather than setting true makes every click change the value, even if
                // it was never reset after the previous click.
                UnitPicker.ToggleFocus = !UnitPicker.ToggleFocus;
            }
        }

        public void OnImportanceClicked(object sender,System.EventArgs e)
        {
            if (Core.Dependentor.Platform.GlobalInstance.IsIOS)
            {
                ImportancePicker.Focus();
            }
            else
            {
                ImportancePicker.ToggleFocus = !ImportancePicker.ToggleFocus;
            }
        }
    }
}
