/*
 * Shows a list of to-do tasks with a popup area, sizes both by screen size and passes each tapped
 * task to a bindable command. ToolbarItems and TaskClickedCommand are bindable so a host page can
 * supply or bind them. The constructor creates the toolbar list, loads the XAML, then overrides
 * the layout bounds of the two named layouts.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using DorveRex.Core;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ToDoTasksView : ContentView
    {
        public static BindableProperty ToolbarItemsProperty = BindableProperty.Create("ToolbarItems", typeof(IList<ToolbarItem>), typeof(ToDoTasksView), null);
        public IList<ToolbarItem> ToolbarItems { get { return (IList<ToolbarItem>)GetValue(ToolbarItemsProperty); } set { SetValue(ToolbarItemsProperty, value); } }

        public static BindableProperty TaskClickedCommandProperty = BindableProperty.Create("TaskClickedCommand", typeof(ICommand), typeof(ToDoTasksView), null);
        public ICommand TaskClickedCommand { get { return (ICommand)GetValue(TaskClickedCommandProperty); } set { SetValue(TaskClickedCommandProperty, value); } }

	    public ToDoTasksView ()
		{
            // Set before InitializeComponent so the property already holds a per-instance list
            // when the XAML loads; the property's default value is null.
            ToolbarItems = new List<ToolbarItem>();
			InitializeComponent();
            // With proportional flags, a Y of 1 pins the list to the bottom, leaving the top 12%
            // of the page for the filter buttons, whose bounds use a height of 0.12; on large
            // screens the list fills the page from the top instead.
            AbsoluteLayout.SetLayoutBounds(ToDoTasksLayout, new Rectangle(0, Configuration.Current.CurrentScreenSize != Configuration.ScreenSize.LargeScreen ? 1 : 0, 1, Configuration.Current.CurrentScreenSize != Configuration.ScreenSize.LargeScreen ? 0.88 : 1));
            AbsoluteLayout.SetLayoutFlags(ToDoTasksLayout, AbsoluteLayoutFlags.All);
            // The popup is centred horizontally at a proportional Y of 0.15, taking 98% by 57% of
            // the view on smaller screens and 70% by 60% on large ones.
            AbsoluteLayout.SetLayoutBounds(TaskPopupLayout, new Rectangle(0.5, 0.15, Configuration.Current.CurrentScreenSize != Configuration.ScreenSize.LargeScreen ? 0.98 : 0.7, Configuration.Current.CurrentScreenSize != Configuration.ScreenSize.LargeScreen ? 0.57 : 0.6));
            AbsoluteLayout.SetLayoutFlags(TaskPopupLayout, AbsoluteLayoutFlags.All);
        }

		public void OnItemTapped(object sender, ItemTappedEventArgs e)
        {            
            // The command is optional, and it may decline the tapped item through CanExecute.
            if (TaskClickedCommand != null && TaskClickedCommand.CanExecute(e.Item))
            {
                TaskClickedCommand.Execute(e.Item);
			}
            // Clears the selection highlight after every tap, even when no command ran.
            if (sender is ListView lv) lv.SelectedItem = null;
        }
	}
}
