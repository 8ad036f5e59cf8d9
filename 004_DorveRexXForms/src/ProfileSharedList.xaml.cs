/*
 * Forwards a tapped list item, found by reflection, to a command on the binding context, then
 * clears the list's selection.
 */
using System.Reflection;
using Xamarin.Forms;
namespace DorveRex.XForms
{
    public partial class ProfileSharedList : StackLayout
    {
        public ProfileSharedList()
        {
            InitializeComponent();
        }
        public void OnTapped(object sender, ItemTappedEventArgs e)
        {
            object bc = BindingContext;

            if (bc != null)
            {
                // Looks the property up by name at runtime, so any binding context type exposing
                // it works without a shared interface.
                PropertyInfo pi = bc.GetType().GetRuntimeProperty("SharedProfileClickedCommand");

                if (pi != null)
                {
                    System.Windows.Input.ICommand command = (System.Windows.Input.ICommand)pi.GetValue(bc);

                    // The tapped item is the command parameter.
                    if (command.CanExecute(e.Item))
                        command.Execute(e.Item);
                }
            }

            // Runs even without a command, so the tapped row never stays selected.
            ListView lv = sender as ListView;

            if (lv != null) 
                lv.SelectedItem = null;
        }
    }
}
