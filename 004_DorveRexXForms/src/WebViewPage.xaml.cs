/*
 * Routes the hardware back button to a "CloselCommand" ICommand property found by reflection on
 * the page's binding context, falling back to the default back behavior when there is no such
 * property.
 */
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WebViewPage : ContentPage
    {
        
        public WebViewPage()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            if (BindingContext != null && BindingContext.GetType().GetRuntimeProperty("CloselCommand") != null)
            {
                PropertyInfo closeCommand = BindingContext.GetType().GetRuntimeProperty("CloselCommand");
                ICommand closeMethod = (ICommand)closeCommand.GetValue(BindingContext);
                if(closeMethod != null && closeMethod.CanExecute(null))			
                   closeMethod.Execute(null);
                // Returning true consumes the back press even when the command is null or cannot
                // execute, so the default navigation never runs.
                return true;
            }
            else return base.OnBackButtonPressed();
        }
    }
}
