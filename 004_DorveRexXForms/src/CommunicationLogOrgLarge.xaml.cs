using System.Linq;
using System.Reflection;
using DorveRex.Core;
using UsingResxLocalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommunicationLogOrgLarge : ContentPage
    {
        public CommunicationLogOrgLarge()
        {
            InitializeComponent();

            if (Device.RuntimePlatform == "iOS")
            {
                this.Resources = Application.Current.Resources;
            }

            // The separator sits at 0.33 of the width, in the gap between the filter panel (0 to
            // 0.32) and the log list (0.345 to 1). It is 3 units wide, 96% of the height, and
            // centred vertically.
            AbsoluteLayout.SetLayoutBounds(VertialSeparator, new Rectangle(0.33, 0.5, 3, 0.96));
            AbsoluteLayout.SetLayoutFlags(VertialSeparator, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.HeightProportional);
        }

        /// <summary>
        /// When the context has a CancelCommand, back is always consumed, even if the command
        /// cannot execute. Only pages without one pop normally.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (BindingContext != null &&
                BindingContext.GetType().GetRuntimeProperty("CancelCommand") != null)
            {
                // There is a CancelCommand in viewmodel, so we'll call it first

                var cancelCommandProperty =
                        BindingContext.GetType().GetRuntimeProperty("CancelCommand");

                // The property value must be an ICommand, or this cast throws.
                var cancelCommand = (System.Windows.Input.ICommand)cancelCommandProperty.GetValue(BindingContext);

                if (cancelCommand.CanExecute(null))
                {
                    cancelCommand.Execute(null);
                }

                // Disable further processing of this event - because we've called command manually above.
                return true;
            }
            else
            {
                // No cancel command here, so we'll just let the screen go back from the stack

                return base.OnBackButtonPressed();
            }
        }
    }
}
