/*
 * Routes the hardware back button to a CancelCommand property that reflection finds on the binding
 * context, so the view model decides what cancelling means; without such a property, default back
 * navigation runs.
 */
using static DorveRex.Core.Dependentor;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    public partial class CommunicationLogOrgCompact : ContentPage
    {
        public CommunicationLogOrgCompact()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            if (BindingContext != null && BindingContext.GetType().GetRuntimeProperty("CancelCommand") != null)
            {
                PropertyInfo prop = BindingContext.GetType().GetRuntimeProperty("CancelCommand");
                ICommand command = (ICommand)prop.GetValue(BindingContext);
                if (command.CanExecute(null))
                    command.Execute(null);
                // The press counts as handled even when CanExecute is false, so the page stays
                // open.
                return true;
            }
            else
                return base.OnBackButtonPressed();
        }
    }
}
