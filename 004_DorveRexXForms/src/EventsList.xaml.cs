/*
 * Passes a tapped list item to a command that the binding context exposes under a fixed property
 * name, found by reflection, then clears the list's selection.
 */
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EventsList : Grid
    {
        public EventsList()
        {
            InitializeComponent();
        }

        public void OnTapped(object sender, ItemTappedEventArgs e)
        {
            var bindingContext = BindingContext;
            if (bindingContext != null)
            {
                // The property is looked up by name at runtime, so no shared interface is needed;
                // if it is absent, the tap only clears the selection.
                var clickEventPropert = bindingContext.GetType().GetRuntimeProperty("EventClickedCommand");

                if (clickEventPropert != null)
                {
                    var navClickCommand = (System.Windows.Input.ICommand)clickEventPropert.GetValue(bindingContext);
                    if (navClickCommand.CanExecute(e.Item))
                        navClickCommand.Execute(e.Item);
                }
            }

            // This runs even without a binding context or command, so the tapped row never stays
            // selected.
            if (sender is ListView listViewEvents) listViewEvents.SelectedItem = null;
        }
    }
}
