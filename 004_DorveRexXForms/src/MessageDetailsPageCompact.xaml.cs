/*
 * Shows message details and adds or removes its delete and save toolbar items as two bindable bool
 * properties change. Each new binding context strips both items, so the properties must be set
 * after the context for the buttons to reappear. On appearing it asks a context that can refresh
 * to reload its model. A back press runs the context's CancelCommand when it has one.
 */
using DorveRex.Core;
using System.Reflection;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace DorveRex.XForms
{
	public partial class MessageDetailsPageCompact : ContentPage
	{
		/// <summary>
		/// The callback fires only when the value actually changes, so setting the default false on
		/// a fresh page does nothing.
		/// </summary>
		public static BindableProperty DeleteButtonVisibleProperty =
			BindableProperty.Create("DeleteButtonVisible", typeof(bool), typeof(MessageDetailsPageCompact), false, BindingMode.OneWay, null,
			(bindable, oldValue, newValue) =>
			{
				OnDeleteButtonVisibleChanged(bindable, (bool)oldValue, (bool)newValue);
			});
		public bool DeleteButtonVisible
		{
			set { SetValue(DeleteButtonVisibleProperty, value); }
			get { return (bool)GetValue(DeleteButtonVisibleProperty); }
		}

		public static BindableProperty SaveButtonVisibleProperty =
			BindableProperty.Create("SaveButtonVisible", typeof(bool), typeof(MessageDetailsPageCompact), false, BindingMode.OneWay, null,
			(bindable, oldValue, newValue) =>
			{
				OnSaveButtonVisibilityChanged(bindable, (bool)oldValue, (bool)newValue);
			});
		public bool SaveButtonVisible
		{
			set { SetValue(SaveButtonVisibleProperty, value); }
			get { return (bool)GetValue(SaveButtonVisibleProperty); }
		}

		public MessageDetailsPageCompact()
		{
			InitializeComponent();

			if (Device.RuntimePlatform == Device.iOS)
			{
				// On iOS the page uses the application's resource dictionary in place of the one
				// set up by InitializeComponent.
				this.Resources = Application.Current.Resources;
			}
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			ToolbarItems.Remove(DeleteBtn);
			ToolbarItems.Remove(SaveBtn);
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			if (BindingContext is IModelRefresher)
			{
				(BindingContext as IModelRefresher).RefreshModel();
			}
		}

		static void OnDeleteButtonVisibleChanged(BindableObject bindable, bool oldvalue, bool newvalue)
		{
			if (bindable is MessageDetailsPageCompact)
			{
				var page = bindable as MessageDetailsPageCompact;
				if (newvalue)
				{
					// The delete item is inserted only when at least two items already exist. For
					// example, [A, B] becomes [A, Delete, B], while with one item it stays hidden.
					if (page.ToolbarItems.Count > 1)
						page.ToolbarItems.Insert(1, page.DeleteBtn);
				}
				else
				{
					page.ToolbarItems.Remove(page.DeleteBtn);
				}
			}
		}

		static void OnSaveButtonVisibilityChanged(BindableObject bindable, bool oldvalue, bool newvalue)
		{
			if (bindable is MessageDetailsPageCompact)
			{
				var page = bindable as MessageDetailsPageCompact;
				if (newvalue)
				{
					// This uses the same two-item guard as delete, but save is appended at the
					// end.
					if (page.ToolbarItems.Count > 1)
						page.ToolbarItems.Add(page.SaveBtn);
				}
				else
				{
					page.ToolbarItems.Remove(page.SaveBtn);
				}
			}
		}

		protected override bool OnBackButtonPressed()
		{
			// if close button exists, back is considered close
			if (BindingContext != null && BindingContext.GetType().GetRuntimeProperty("CancelCommand") != null)
			{
				var cancelCommand = BindingContext.GetType().GetRuntimeProperty("CancelCommand");
				System.Windows.Input.ICommand cmd = (System.Windows.Input.ICommand)cancelCommand.GetValue(BindingContext);
				if (cmd.CanExecute(null))
				{
					cmd.Execute(null);
				}
				// Returns true even when the command can't execute, so the press is consumed and
				// the page stays.
				return true;
			}
			else
			{
				return base.OnBackButtonPressed();
			}
		}
	}
}
