/*
 * Handles taps in a list of tags by looking up a TagClickedCommand property on the view's binding
 * context, running that command with the tapped item when it allows, and then clearing the list's
 * selection so no row stays selected.
 */
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TagsView : ContentView
    {
        public TagsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Tag tapped
        /// </summary>
        public void OnTapped(object sender, ItemTappedEventArgs e)
        {
            if (BindingContext != null)
            {
                // Because the lookup is by name at runtime, any binding context type that exposes
                // this property works.
                var command = BindingContext.GetType().GetRuntimeProperty("TagClickedCommand");
                if (command != null)
                {
                    var ICommand = (ICommand)command.GetValue(BindingContext);
                    if (ICommand.CanExecute(e.Item))
                    {
                        ICommand.Execute(e.Item);
                    }
                }
            }

            ListView lv = sender as ListView;
            if (lv != null)
            {
                lv.SelectedItem = null;
            }
        }
    }
}
