/*
 * Forwards a tapped list item to the binding context's UserSelectedCommand, found by reflection,
 * then clears the list's selection.
 */
using System;
using System.Windows.Input;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EventAssistingUsers : ContentView
    {
        public EventAssistingUsers()
        {
            InitializeComponent();
        }

        public void OnTapped(Object sender, ItemTappedEventArgs e)
        {
            var dataContext = BindingContext;
            if (dataContext != null)
            {
                // The property is looked up by name at runtime, so any binding context with a
                // public UserSelectedCommand works without a shared interface; if it is missing,
                // the tap only clears the selection.
                var _UserSelectedCommand = dataContext.GetType().GetRuntimeProperty("UserSelectedCommand");
                if (_UserSelectedCommand != null)
                {
                    var command = (ICommand)_UserSelectedCommand.GetValue(dataContext);
                    if (command.CanExecute(e.Item))
                    {
                        command.Execute(e.Item);
                    }
                }
            }

            var listView = sender as ListView;
            if (listView != null)
            {
                // Clearing the selection removes the row's selected highlight after each tap.
                listView.SelectedItem = null;
            }
        }
    }
}
