/*
 * Code-behind for a compiled XAML page whose list-tap handler finds a command on the tapped item
 * by reflection, runs it with the item, then clears the selection.
 */
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ProfileLinkGroupEditorPage : NotifyContentPage
	{
		public ProfileLinkGroupEditorPage()
		{
			InitializeComponent();
		}

		void OnTapped(object sender, ItemTappedEventArgs e)
		{
			if (e.Item == null)
				return;

			// Items lacking this property are skipped, but the selection is still cleared below so
			// the same row can be tapped again.
			var commandProperty = e.Item.GetType().GetRuntimeProperty("ProfileSelectedCommand");

			if (commandProperty != null)
			{
				var command = (System.Windows.Input.ICommand)commandProperty.GetValue(e.Item);
				if (command.CanExecute(e.Item))
				{
					command.Execute(e.Item);
				}
			}

			((ListView)sender).SelectedItem = null;
		}
	}
}
