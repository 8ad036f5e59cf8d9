/*
 * Handles a list tap by finding a command named EventSoundClickedCommand on the page's binding
 * context through reflection, running it with the tapped item if it can execute, and then clearing
 * the list's selection.
 */
using System.Reflection;

using Xamarin.Forms;

namespace DorveRex.XForms
{
    public partial class EventSoundPage : ContentPage
    {
        public EventSoundPage()
        {
            InitializeComponent();
        }

        public void OnTapped(object sender, ItemTappedEventArgs e)
        {
            if (BindingContext is object viewModel)
            {
                // When the binding context has no such public property this returns null, and the
                // tap only clears the selection.
                var viewModelProperty = viewModel.GetType().GetRuntimeProperty("EventSoundClickedCommand");
                if (viewModelProperty != null)
                {
                    var itemClickedCommand = (System.Windows.Input.ICommand)viewModelProperty.GetValue(viewModel);
                    if (itemClickedCommand.CanExecute(e.Item))
                        itemClickedCommand.Execute(e.Item);
                }
            }
            if (sender is ListView lv)
            {
                lv.SelectedItem = null; // de-select the row
            }
        }
    }
}
