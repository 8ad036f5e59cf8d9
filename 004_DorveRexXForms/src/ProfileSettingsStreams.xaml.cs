/*
 * Forwards a tapped list item to the binding context's StreamItemTappedCommand, located by
 * reflection, and then clears the list's selection.
 */
using System;
using System.Reflection;

using System.Windows.Input;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileSettingsStreams : ContentView
    {
        public ProfileSettingsStreams()
        {
            InitializeComponent();
        }

        public void OnTapped(Object sender, ItemTappedEventArgs e)
        {
            var context = this.BindingContext;
            if (context != null)
            {
                // The command is looked up by name at runtime, so any binding context type works;
                // if it has no such property, the tap runs no command.
                var propInfo = context.GetType().GetRuntimeProperty("StreamItemTappedCommand");
                if (propInfo != null)
                {
                    ICommand command = (ICommand)propInfo.GetValue(context);
                    if (command.CanExecute(e.Item))
                    {
                        command.Execute(e.Item);
                    }
                }
            }

            // Clearing the selection lets the same item raise another tap, and it runs whether or
            // not a command ran.
            if (sender is ListView view)
            {
                view.SelectedItem = null;
            }
        }
    }
}
