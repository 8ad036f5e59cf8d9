/*
 * Content page that hides the navigation bar's back arrow and routes the hardware back button to a
 * BackButtonPressedCommand found by reflection on the BindingContext. On compact screens it forces
 * portrait orientation while visible, and OnDisappearing restores the default orientation.
 */
using System.Reflection;
using DorveRex.Core;
using static DorveRex.Core.Dependentor;
using Xamarin.Forms;

namespace DorveRex.XForms
{
    public partial class WizardSignUpEmailVerPage : NotifyContentPage
    { 
        public WizardSignUpEmailVerPage()
        {
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, null);
            // With no back arrow, the hardware back button handled below is the only way back.
            NavigationPage.SetHasBackButton(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            // BindingContext might not be a ViewModel...
            if (BindingContext != null)
            {
                //... but if it is and it has a BackButtonPressedCommand defined...
                var prop = BindingContext.GetType().GetRuntimeProperty("BackButtonPressedCommand");
                if (prop != null)
                {
                    //... you can execute the command
                    var command = (System.Windows.Input.ICommand)prop.GetValue(BindingContext);
                    if (command != null)
                    {
                        if (command.CanExecute(null))
                        {
                            command.Execute(null);
                        }
                    }
                    // Returning true swallows the back press even when the command is null or
                    // cannot execute, so the page stays shown.
                    return true;
                }
                else
                {
                    // Returning false leaves back navigation to the default handling.
                    return false;
                }
            }
            return false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (Configuration.Current.CurrentScreenSize == Configuration.ScreenSize.CompactScreen)
            {
                ScreenControl.GlobalInstance.SetPotraitOrientation();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (Configuration.Current.CurrentScreenSize == Configuration.ScreenSize.CompactScreen)
            {
                ScreenControl.GlobalInstance.SetDefaultOrientation();
            }
        }
    }
}
