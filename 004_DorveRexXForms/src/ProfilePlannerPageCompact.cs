/*
 * Compiled XAML page that uses the app-wide resources on iOS and sends the back button to its
 * binding context's CancelCommand when one exists.
 */
using System.Windows.Input;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using UsingResxLocalization; //allow the use of the "Translate" extension
using System.Diagnostics; //debug datacontext binding
using System.Windows.Input; //ICommand
using System.Reflection;


namespace DorveRex.XForms
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ProfilePlannerPageCompact : NotifyContentPage
	{
		public ProfilePlannerPageCompact()
		{
			InitializeComponent();
            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
            {
                Resources = Xamarin.Forms.Application.Current.Resources;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Looked up by name, so any binding context exposing CancelCommand qualifies; a null
            // context falls to default handling.
            var property = BindingContext?.GetType().GetRuntimeProperty("CancelCommand");
            if (property != null)
            {
                var command = (ICommand)property.GetValue(this.BindingContext);
                if (command != null && command.CanExecute(null))
                {
                    command.Execute(null);
                }
                // The back press is consumed even when the command is null or can't execute.
                return true;
            }
            else
            {
                return base.OnBackButtonPressed();
            }
            
        }

    }
}
