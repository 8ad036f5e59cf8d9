/*
 * A top-level page without a back button: a hardware back press moves the app to the background
 * instead of navigating.
 */
using static DorveRex.Core.Dependentor;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ControlOverviewPageCompact : NotifyContentPage
    {
        public ControlOverviewPageCompact()
        {
            NavigationPage.SetHasBackButton(this, false);

            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            ApplicationState.GlobalInstance.SendAppToBackground();
            // Returning true stops the default back handling.
            return true;
        }
    }
}
