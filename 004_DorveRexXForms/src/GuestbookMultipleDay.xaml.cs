using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    public partial class GuestbookMultipleDay : AbsoluteLayout
    {
        public GuestbookMultipleDay()
        {
            InitializeComponent();
            VisitList.ItemTapped += OnTapped;

        }

        public void OnTapped(object sender, ItemTappedEventArgs e)
        {
            // Handle navigation events
            var context = BindingContext;
            if (context != null)
            {
                // The command is looked up by name through reflection, so this view works with any
                // binding context that exposes an EntryClickedCommand property; contexts without
                // one make taps do nothing.
                var property = context.GetType().GetRuntimeProperty("EntryClickedCommand");
                if (property != null)
                {
                    var cmd = (ICommand) property.GetValue(context);

                    // Must check if can execute, since a schedule slot has no command, and a tap event should do nothing
                    if (cmd.CanExecute(e.Item))
                        cmd.Execute(e.Item);
                }
            }
            // Selection is cleared even when no command ran, so tapping the same entry again
            // raises ItemTapped again.
            var lst = sender as ListView;
            if (lst != null)
                lst.SelectedItem = null;
        }
    }
}
