/*
 * A Xamarin.Forms stack layout that shows a list of log entries and hands taps on them to its
 * binding context. Setting LogEntries pushes the new list into EntryList through a
 * property-changed callback. On compact screens the constructor adds a toolbar item bound to
 * MoreToolbarCommand. A tap looks up an EntryClickedCommand property on the binding context by
 * reflection, runs it with the tapped item, and then clears the selection.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using DorveRex.Core;
using UsingResxLocalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static DorveRex.Core.Configuration;

namespace DorveRex.XForms
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CommunicationLog : StackLayout
	{
		public static BindableProperty LogEntriesProperty =
			BindableProperty.Create(nameof(LogEntries), typeof(System.Collections.IList),
				typeof(CommunicationLog), default(System.Collections.IList), BindingMode.OneWay, propertyChanged: (bindable, oldval, newval) => LogEntriesChanged(bindable, (System.Collections.IList)oldval, (System.Collections.IList)newval));
		public static BindableProperty ToolbarItemsProperty =
			BindableProperty.Create(nameof(ToolbarItems),
				typeof(IList<ToolbarItem>), typeof(CommunicationLog), default(System.Collections.Generic.IList<ToolbarItem>));

		public System.Collections.IList LogEntries
		{
			get => (System.Collections.IList)GetValue(LogEntriesProperty);
			set => SetValue(LogEntriesProperty, value);
		}
		public IList<ToolbarItem> ToolbarItems
		{
			get => (IList<ToolbarItem>)GetValue(ToolbarItemsProperty);
			set => SetValue(ToolbarItemsProperty, value);
		}

		public CommunicationLog()
		{
			// The bindable property defaults to null, so a fresh list is set first, giving the
			// compact-screen Add below a list to add to.
			ToolbarItems = new List<ToolbarItem>();
			InitializeComponent();

			if (Configuration.Current.CurrentScreenSize == ScreenSize.CompactScreen)
			{
				var moreToolbarItem = new ToolbarItem() { Text = "", IconImageSource = ImageSource.FromFile("toolbar_more"), Order = ToolbarItemOrder.Primary };
				moreToolbarItem.SetBinding(ToolbarItem.CommandProperty, new Binding("MoreToolbarCommand"));
				ToolbarItems.Add(moreToolbarItem);
			}
			EntryList.ItemTapped += OnTapped;
		}

		static void LogEntriesChanged(BindableObject bindable, System.Collections.IList oldval, System.Collections.IList newval)
		{
			if (bindable is CommunicationLog view)
			{
				// The list is assigned directly rather than bound, so only replacing the whole
				// LogEntries value reaches EntryList; oldval is ignored.
				view.EntryList.ItemsSource = newval;
			}
		}
		public void OnTapped(object sender, ItemTappedEventArgs e)
		{
			// Reflection is used here to execute the command with the parameter because
			// there is no way to add a delegate or command as a parameter in XAML

			var bindingContext = BindingContext;
			if (bindingContext != null)
			{
				var MethodName = "EntryClickedCommand";

				var bcType = bindingContext.GetType();
				// If the binding context has no public property of this name, the tap runs no
				// command.
				var PropertyInfo = bcType.GetRuntimeProperty(MethodName);
				if (PropertyInfo != null)
				{
					var command = (System.Windows.Input.ICommand)PropertyInfo.GetValue(bindingContext);
					if (command.CanExecute(e.Item))
					{
						command.Execute(e.Item);
					}
				}
			}
			// The selection is cleared whether or not a command ran, so the same entry can be
			// tapped again.
			var listview = sender as ListView;
			if (listview != null)
				listview.SelectedItem = null;

		}

	}
}
