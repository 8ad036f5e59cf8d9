/*
 * Forwards list taps to a command looked up by name on the binding context, then clears the list's
 * selection; on large screens the root layout is also widened.
 */
using System.Windows.Input;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorveRex.Core;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EventLocationsView : ContentView
    {
        public EventLocationsView()
        {
            InitializeComponent();

            // Other screen sizes keep the width set in XAML.
            if (Configuration.Current.CurrentScreenSize == Configuration.ScreenSize.LargeScreen)
            {
                RootLayout.WidthRequest = 600;
            }
        }

        public void OnTapped(object sender, ItemTappedEventArgs e)
        {
            if (this.BindingContext != null)
            {
                // Looking the command up by name lets any binding context type that exposes it
                // handle taps; otherwise no command runs.
                PropertyInfo property = this.BindingContext.GetType().GetRuntimeProperty("LocationSelectedCommand");
                if (property != null)
                {
                    var command = (ICommand)property.GetValue(this.BindingContext);
                    // The tapped item is passed both to the check and as the command parameter.
                    if (command.CanExecute(e.Item))
                    {
                        command.Execute(e.Item);
                    }
                }
            }

            if (sender is ListView lv)
            {
                // Runs after every tap, whether or not a command executed.
                lv.SelectedItem = null;
            }
        }
    }
}
