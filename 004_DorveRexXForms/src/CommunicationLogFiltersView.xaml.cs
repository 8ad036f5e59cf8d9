/*
 * Grid view that passes each FilterList tap to a FilterSelectedCommand found by reflection on the
 * binding context, runs it with the tapped item when CanExecute allows, then clears the list's
 * selection.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Windows;
using Xamarin.Forms.Xaml;
using System.Reflection;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommunicationLogFiltersView : Grid
    {
        public CommunicationLogFiltersView()
        {
            InitializeComponent();

            FilterList.ItemTapped += OnTapped;
        }
        public void OnTapped(object sender, ItemTappedEventArgs e)
        {
           
                // Lookup is by name, so any binding context with that property works; a null
                // context or missing property skips the command but still clears the selection.
                var prop = BindingContext?.GetType().GetRuntimeProperty("FilterSelectedCommand");

                if (prop != null)
                {

                    var command = (System.Windows.Input.ICommand)prop.GetValue(BindingContext);

                    if (command.CanExecute(e.Item))
                        command.Execute(e.Item);
                }

            // clear selection
            if (sender is ListView lv) lv.SelectedItem = null;
        }

    }
    
}
