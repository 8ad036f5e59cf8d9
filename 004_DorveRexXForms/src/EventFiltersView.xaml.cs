/*
 * Code-behind for a Xamarin.Forms view that loads its compiled XAML and, on a click, opens the
 * assistance-type picker by calling Focus on iOS or flipping its ToggleFocus flag elsewhere.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EventFiltersView : ContentView
    {
        public EventFiltersView()
        {
            InitializeComponent();
        }

        public void OnAssistanceTypeClicked(object sender, EventArgs e)
        {
            if (Core.Dependentor.Platform.GlobalInstance.IsIOS)
            {
                AssistanceTypePicker.Focus();
            }
            else
            {
                // Each click inverts the flag, so consecutive clicks alternate it between true and
                // false.
                AssistanceTypePicker.ToggleFocus = !AssistanceTypePicker.ToggleFocus;
            }
        }
    }
}
