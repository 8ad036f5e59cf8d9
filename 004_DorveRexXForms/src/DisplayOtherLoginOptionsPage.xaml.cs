/*
 * Shows a page of alternative login options that can block backward navigation and hides its test
 * label in live configuration. Each time it appears, it asks its binding context to refresh its
 * model.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorveRex.Core;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DisplayOtherLoginOptionsPage : NotifyContentPage
    {
        private bool disableBackAction = false;

        public DisplayOtherLoginOptionsPage(bool disableBackAction = false)
        {
            InitializeComponent();

            if (Device.RuntimePlatform == Device.iOS)
            {
                // On iOS the page's resource dictionary is replaced by the application's own
                // resources.
                Resources = Application.Current.Resources;
            }

            if (disableBackAction)
            {
                NavigationPage.SetHasBackButton(this, false);
                // Stored only when true, so the field otherwise keeps its false default;
                // OnBackButtonPressed reads it.
                this.disableBackAction = disableBackAction;
            }

            // Don't show the test label on live
            if (Core.Configuration.Current.Live)
            {
                TestLabel.IsVisible = false;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Refresh bindings
            if (BindingContext != null
                && BindingContext is IModelRefresher refresher)
            {
                // Runs on every appearance, including returning from a pushed page, so the bound
                // data is reloaded.
                refresher.RefreshModel();
            }
        }

        protected override bool OnBackButtonPressed()
        {
            if (disableBackAction)
            {
                // Returning true marks the back press as handled, so the page is not popped.
                return true;
            }
            return base.OnBackButtonPressed();
        }
    }
}
