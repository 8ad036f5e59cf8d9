/*
 * Forwards each tapped row of the visit list to an "EntryClickedCommand" read by reflection from
 * the binding context, then clears the selection.
 */
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace DorveRex.XForms
{
    public partial class GuestbookSingleDay: AbsoluteLayout
    {
        public GuestbookSingleDay()
		{
			InitializeComponent();
			VisitList.ItemTapped += OnTapped;
		}

		public void OnTapped(object sender, ItemTappedEventArgs e)
		{
			if (BindingContext != null)
			{
				// Found by name at runtime, so any binding context type with this property works;
				// without it, a tap only clears the selection.
				var pInfo = BindingContext.GetType().GetRuntimeProperty("EntryClickedCommand");
				if (pInfo != null)
				{
					ICommand command = (ICommand)pInfo.GetValue(BindingContext);
					if (command.CanExecute(e.Item)) command.Execute(e.Item);
				}
			}

			// Runs even when no command exists, so no row stays highlighted.
			if (sender is ListView list) list.SelectedItem = null;
		}
    }
}
