/*
 * Displays a list of log entries in the EntryList list view and forwards item taps to the binding
 * context. Setting LogEntries triggers a static callback that makes the new list the list view's
 * ItemsSource. A tap looks up an EntryClickedCommand property on whatever object is the binding
 * context, runs it with the tapped item if it can execute, then clears the selection.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommunicationLogOrg : ContentView
    {
        public static BindableProperty ToolbarItemsProperty = BindableProperty.Create(
            propertyName: "ToolbarItems",
            returnType: typeof(IList<ToolbarItem>),
            declaringType: typeof(CommunicationLogOrg),
            defaultValue: default(IList<ToolbarItem>),
            defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// The change callback keeps EntryList in step with this property; it is not raised when
        /// the same list instance is assigned again.
        /// </summary>
        public static BindableProperty LogEntriesProperty = BindableProperty.Create(
            propertyName: "LogEntries",
            returnType: typeof(IList),
            declaringType: typeof(CommunicationLogOrg),
            defaultValue: default(IList),
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldval, newval) => LogEntriesChanged(bindable, (IList) oldval, (IList) newval));

        public IList<ToolbarItem> ToolbarItems
        {
            get => (IList<ToolbarItem>) GetValue(ToolbarItemsProperty);
            set => SetValue(ToolbarItemsProperty, value);
        }

        public IList LogEntries
        {
            get => (IList) GetValue(LogEntriesProperty);
            set => SetValue(LogEntriesProperty, value);
        }

        public CommunicationLogOrg()
        {
            // The static default is null, so without this each instance would start with no
            // toolbar list.
            ToolbarItems = new List<ToolbarItem>();

            InitializeComponent();

            // EntryList exists only once InitializeComponent has built the XAML, so the handler is
            // attached afterwards.
            EntryList.ItemTapped += OnTapped;
        }

        private static void LogEntriesChanged(BindableObject bindable, IList oldval, IList newval)
        {
            //Update ListView ItemSource on LogEntries change
            if (bindable is CommunicationLogOrg view)
                view.EntryList.ItemsSource = newval;
        }

        public void OnTapped(object sender, ItemTappedEventArgs e)
        {
            // Inform the view model, unless
            // 1. The BindingContext is null
            // 2. The BindingContext doesn't have the property we want
            // 3. The value of the command is not set
            // 4. The command can't execute
            object context = BindingContext;
            if (context != null)
            {
                // The property is found by name at run time, so any view model type works; a
                // missing property yields null.
                var prop = context.GetType().GetRuntimeProperty("EntryClickedCommand");
                if (prop != null && prop.GetValue(context) is System.Windows.Input.ICommand command &&
                    command.CanExecute(e.Item))
                {
                    command.Execute(e.Item);
                }
            }

            // Clear the selection
            if (sender is ListView listView)
                listView.SelectedItem = null;
        }
    }
}
