/*
 * Passes a tapped list item to the bound view model's GameItemTappedCommand, found by reflection,
 * then clears the list's selection.
 */
using System.Reflection;
using System.Windows.Input;
using DorveRex.Core;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
	public partial class ProfileSettingsGames : ContentView
	{
		public ProfileSettingsGames()
		{
			InitializeComponent();
		}

		public void OnTapped(object sender, ItemTappedEventArgs e)
		{
			var viewModel = BindingContext;

			if (viewModel != null)
			{
				// The property is looked up by name, so any binding context type that has it
				// works.
				var property = viewModel.GetType().GetRuntimeProperty("GameItemTappedCommand");
				if (property != null)
				{
					var command = (ICommand)property.GetValue(viewModel);
					if (command.CanExecute(e.Item))
					{
						command.Execute(e.Item);
					}
				}
			}

			if (sender is ListView list)
			{
				// This runs even when no command was found or executed.
				list.SelectedItem = null;
			}
		}
	}
}
