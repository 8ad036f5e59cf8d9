/*
 * Sends the hardware back button on this Xamarin.Forms page to a CancelCommand property on the
 * bound context, found by reflection, and uses default back navigation when there is no such
 * property.
 */
using System.Reflection;

namespace DorveRex
{
    public partial class UserInvitePage : Xamarin.Forms.ContentPage
    {
        public UserInvitePage() => InitializeComponent();

        protected override bool OnBackButtonPressed()
        {
            if (BindingContext != null && BindingContext.GetType().GetRuntimeProperty("CancelCommand") != null)
            {
                var commandProperty = BindingContext.GetType().GetRuntimeProperty("CancelCommand");
                var command = (System.Windows.Input.ICommand)commandProperty.GetValue(BindingContext);

                if (command.CanExecute(null))
                {
                    command.Execute(null);
                }
               
                // Returning true consumes the back press even when CanExecute was false, so the
                // page stays put and the command decides.
                return true;
            }
            return base.OnBackButtonPressed();
        }
    }
}
