/*
 * A view whose two click handlers open the importance and sort-order pickers declared in its XAML:
 * on iOS by focusing the picker, elsewhere by flipping the picker's ToggleFocus flag.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;



namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ToDoTasksFilterView : ContentView
    {
        public ToDoTasksFilterView()
        {
            // Creates the XAML-declared children, including both pickers the handlers reference.
            InitializeComponent();

        }

        public void OnImportanceClicked(object sender, EventArgs e)
        {

            if (DorveRex.Core.Dependentor.Platform.GlobalInstance.IsIOS)
            {
                ImportancePicker.Focus();
            }
            else
            {
                // Flipping the flag changes its value on every click.
                ImportancePicker.ToggleFocus = !ImportancePicker.ToggleFocus;
            }
        }

        public void OnSortOrderTypeClicked(object sender, EventArgs e)
        {

            if (DorveRex.Core.Dependentor.Platform.GlobalInstance.IsIOS)
            {
                SortOrderTypePicker.Focus();
            }
            else
            {
                SortOrderTypePicker.ToggleFocus = !SortOrderTypePicker.ToggleFocus;
            }
        }
    }
}
