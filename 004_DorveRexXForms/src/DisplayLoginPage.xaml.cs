/*
 * A Xamarin.Forms login page that adjusts its layout to the platform and configuration, refreshes
 * its bound model each time it appears, and can block back navigation. The constructor flag both
 * hides the navigation bar's back button and makes OnBackButtonPressed swallow hardware back
 * presses.
 */
using DorveRex.Core;
using DorveRex.Core.Interfaces;
using Xamarin.Forms;

namespace DorveRex.XForms
{
    public partial class DisplayLoginPage : NotifyContentPage
    {
        private bool disableBackAction;
        private ILogger logger;

        public DisplayLoginPage(bool disableBackAction = false, ILogger logger = null)
        {
            InitializeComponent();
            this.logger = logger;

            if (Device.RuntimePlatform == Device.iOS)
            {
                // On iOS the page's resource dictionary is replaced by the application-wide one.
                Resources = Application.Current.Resources;
            }

            if (disableBackAction)
            {
                NavigationPage.SetHasBackButton(this, false);
                // Left false otherwise, so OnBackButtonPressed falls through to the base
                // behaviour.
                this.disableBackAction = disableBackAction;
            }

            #region condition visible
            if ((Configuration.Current.Live))
            {
                TestLabel.IsVisible = false;
            }

            if ("UWP" == Device.RuntimePlatform)
            {
                CodeLabel.FontSize = 24;
                EnterCodeLabel.FontSize = 24;
                SetDesktopBtn.HeightRequest = 55;
            }
            #endregion
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            logger?.LogInfo("Display login page appearing");
            // The refresh runs on every appearance, and is skipped when the binding context does
            // not implement IModelRefresher.
            if (BindingContext is IModelRefresher splashScreenPageBase)
            {
                splashScreenPageBase.RefreshModel();
            }


            if ((Configuration.Current.RunsOnTVDevice))
            {
                CodeEntry.Focus();
            }


        }

        protected override bool OnBackButtonPressed()
        {
            if (disableBackAction)
            {
                // Returning true marks the press as handled, so the page is not popped.
                return true;
            }
            else
            {
                return base.OnBackButtonPressed();
            }
        }
    }
}
