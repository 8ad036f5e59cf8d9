using System.Reflection;
using System.Windows.Input;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using UsingResxLocalization;

namespace DorveRex.XForms
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EventProfiles : ContentView
	{
		public EventProfiles()
		{
			InitializeComponent();
		}

		public void OnTapped(object sender, ItemTappedEventArgs e) //used to interupt command - to call the command to change values in VM, but not visually highlight cell and keep highlighted
		{
			var expander = this.BindingContext;

			if (expander != null)
			{
				// Looked up by name so any binding context can supply it; renaming that property
				// makes taps silently do nothing.
				var commandProperty = expander.GetType().GetRuntimeProperty("ProfileNameSelectedCommand");
				if (commandProperty != null)
				{
					var command = (ICommand)commandProperty.GetValue(expander);
					if (command.CanExecute(e.Item))
					{
						command.Execute(e.Item);
					}
				}
			}

			var list = sender as ListView;
			if (list != null)
            {
 				// Cleared so the tapped row does not stay highlighted.
 				list.SelectedItem = null;
            }
		}
	}
}
