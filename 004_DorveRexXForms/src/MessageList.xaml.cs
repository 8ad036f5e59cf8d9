/*
 * A StackLayout view that passes each tapped list item to a MessageClickedCommand property found
 * by reflection on its binding context, clears the list selection, and switches a FlexLayout named
 * "filters" between row and column layout with the view's shape.
 */
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using DorveRex.Core;

namespace DorveRex.XForms
{
    public partial class MessageList : StackLayout
    {
        public MessageList()
        {
            InitializeComponent();
        }

        public void OnTapped(object sender, ItemTappedEventArgs e)
        {
            var vm = BindingContext;
            if (vm != null)
            {
                // The property is looked up by name at run time, so any binding context type that
                // has it works; without it a tap only clears the selection.
                var prop = vm.GetType().GetRuntimeProperty("MessageClickedCommand");
                if (prop != null)
                {
                    var cmd = (ICommand)prop.GetValue(vm);
                    // The tapped item is both the CanExecute test and the Execute argument.
                    if (cmd.CanExecute(e.Item))
                    {
                        cmd.Execute(e.Item);
                    }
                }
            }

            // The selection is cleared after every tap, with or without a command, so the row does
            // not stay highlighted.
            if (sender is ListView lv) lv.SelectedItem = null;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            FlexLayout fl = this.FindByName<FlexLayout>("filters");
            if (fl != null)
            {
                // Portrait sizes such as 400x800 lay the filters in a row; landscape or square
                // sizes lay them in a column.
                fl.Direction = width < height ? FlexDirection.Row : FlexDirection.Column;
            }
        }
    }
}
