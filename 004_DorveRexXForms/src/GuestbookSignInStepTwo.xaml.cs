/*
 * Routes taps on the guest list to a GuestSelectedCommand property on the binding context, found
 * by reflection and given the tapped item, then clears the list selection.
 */
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace DorveRex.XForms
{
    public partial class GuestbookSignInStepTwo
    {
        public GuestbookSignInStepTwo()
        {
            InitializeComponent();

            GuestList.ItemTapped += OnTapped;
        }

        void OnTapped(object sender, ItemTappedEventArgs e)
        {
            object bindingContext = BindingContext;
            if (bindingContext != null)
            {
                // Looked up by name at runtime, so any binding context type exposing this property
                // works; if it is absent, a tap only clears the selection.
                PropertyInfo pi = bindingContext.GetType().GetRuntimeProperty("GuestSelectedCommand");
                if (pi != null)
                {
                    ICommand command = (ICommand)pi.GetValue(bindingContext);
                    if (command.CanExecute(e.Item))
                    {
                        command.Execute(e.Item);
                    }
                }
            }

            ((ListView)sender).SelectedItem = null;
        }
    }
}
