/*
 * Sign-up page that can block leaving via back navigation, locks compact screens to portrait while
 * visible and restores default orientation on leaving. Tapping the guardian text toggles its
 * checkbox.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex
{
    public partial class SignUpDisplayProfilePage : ContentPage
    {
        bool disableBackAction;

        public SignUpDisplayProfilePage(bool disableBackAction = false)
        {
            InitializeComponent();

            // The toolbar back button is hidden here, and the hardware back button is blocked
            // separately in OnBackButtonPressed.
            if (disableBackAction)
            {
                NavigationPage.SetHasBackButton(this, false);
                this.disableBackAction = disableBackAction;
            }
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();

            if(DorveRex.Core.Configuration.Current.CurrentScreenSize == DorveRex.Core.Configuration.ScreenSize.CompactScreen)
                DorveRex.Core.Dependentor.ScreenControl.GlobalInstance.SetPotraitOrientation();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Uses the same screen-size check as OnAppearing, so orientation is reset only where
            // it was forced.
            if (DorveRex.Core.Configuration.Current.CurrentScreenSize == DorveRex.Core.Configuration.ScreenSize.CompactScreen)
                DorveRex.Core.Dependentor.ScreenControl.GlobalInstance.SetDefaultOrientation();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press as handled, keeping the page open.
            if (disableBackAction)
                return true;

            return base.OnBackButtonPressed();
        }

        private void chkBoxCertifyGuardianText_Tapped(object sender, EventArgs e)
        {
            chkBoxCertifyGuardian.Checked = !chkBoxCertifyGuardian.Checked;
        }

    }
}
