/*
 * Forwards taps on the carer list to the binding context's CarerClickedCommand, found by
 * reflection, then clears the selection.
 */
using System.Reflection;
using Xamarin.Forms;

namespace DorveRex.XForms
{
	public partial class EventAssistancePage : ContentPage
	{
		public EventAssistancePage()
		{
			InitializeComponent();

			CarerList.ItemTapped += OnTapped;
		}

		public void OnTapped(object sender, ItemTappedEventArgs e)
		{
			var bindingContext = BindingContext;
			if (bindingContext != null)
			{
				// Looked up by name, so any binding context with this property works; without it,
				// a tap only clears the selection.
				var command = bindingContext.GetType().GetRuntimeProperty("CarerClickedCommand");
				if (command != null)
				{
					var cmd = (System.Windows.Input.ICommand)command.GetValue(bindingContext);
					if (cmd.CanExecute(e.Item))
						cmd.Execute(e.Item);
				}
			}

			// Clearing the selection keeps the tapped row from staying selected.
			var lv = sender as ListView;
			if (lv != null)
				lv.SelectedItem = null;
		}
	}
}
