/*
 * Sign-up page that can lock the user in and ties screen orientation to its visibility. Passing
 * true to the constructor hides the navigation back button and makes the hardware back press do
 * nothing. On compact screens, appearing asks ScreenControl for portrait and disappearing restores
 * the default orientation. Tapping each consent label flips its checkbox.
 */
using static DorveRex.Core.Dependentor;
using System;
using Xamarin.Forms;

namespace DorveRex
{
    public partial class SignUpPage : ContentPage
    {
        /// <summary>
        /// Stays false unless the constructor receives true; OnBackButtonPressed reads it.
        /// </summary>
        private bool disableBackAction;

        public SignUpPage(bool disableBackAction = false)
        {
            this.InitializeComponent();
            if ( disableBackAction)
            {  
                NavigationPage.SetHasBackButton(this , false);  
                this.disableBackAction = disableBackAction;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (Core.Configuration.Current.CurrentScreenSize == Core.Configuration.ScreenSize.CompactScreen)
            {
                // Paired with SetDefaultOrientation in OnDisappearing, which uses the same
                // compact-screen check so the two calls stay balanced.
                ScreenControl.GlobalInstance.SetPotraitOrientation();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (Core.Configuration.Current.CurrentScreenSize == Core.Configuration.ScreenSize.CompactScreen)
            {
                ScreenControl.GlobalInstance.SetDefaultOrientation();
            }
        }

        protected override bool OnBackButtonPressed()  
        {  
            // Returning true marks the press as handled, so the page stays open.
            if ( this.disableBackAction)
            {
                // stop the back button pressed on android
                return true;
            }
            else 
            {
                // do the default action
                return base.OnBackButtonPressed();
            }                         
        }

        private void chkBoxUserConsentText_Tapped(object sender, EventArgs e)
        {
            // Flipping rather than setting true lets a second tap on the label uncheck the box.
            this.chkBoxUserConsent.Checked = !this.chkBoxUserConsent.Checked;
        }

        private void chkBoxAboveEighteenYears_Tapped(object sender, EventArgs e)
        {
            this.chkBoxAboveEighteenYears.Checked = !this.chkBoxAboveEighteenYears.Checked;
        }
    }
}
