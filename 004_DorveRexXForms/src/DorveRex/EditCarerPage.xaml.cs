/*
 * Routes the hardware back button to a CancelCommand property found by reflection on the binding
 * context, falling back to default navigation when no such property exists.
 */
using System.Reflection;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DorveRex
{
	public partial class EditCarerPage : ContentPage
	{
		public EditCarerPage()
		{
			InitializeComponent();
		}

		protected override bool OnBackButtonPressed()
		{
			// The nameof yields only the name, so any binding context with a property called
			// CancelCommand matches.
			if (BindingContext != null && BindingContext.GetType().GetRuntimeProperty(nameof(Core.EditViewModel<Core.IDBUserService>.CancelCommand)) != null)
			{
				PropertyInfo property =
					BindingContext.GetType().GetRuntimeProperty(nameof(Core.EditViewModel<Core.IDBUserService>.CancelCommand));
				ICommand cancelCommand = (ICommand)property.GetValue(BindingContext);
					
				if (cancelCommand.CanExecute(null))
				{
					cancelCommand.Execute(null);
				}

				// Returning true consumes the press even when the command cannot execute, so the
				// page stays open.
				return true;
			}

			return base.OnBackButtonPressed();
		}
	}
}
