/*
 * Adapts a compact profile-list page to the configured user type. Non-organization users get no
 * back button, and a back press sends the app to the background; organization users keep back
 * navigation but lose the Add toolbar item.
 */
using System.Collections.Generic;
using System.Linq;
using DorveRex.Core;
using Xamarin.Forms;

namespace DorveRex.XForms
{
	public partial class ProfilesListPageCompact : NotifyContentPage
    {
        public ProfilesListPageCompact()
        {
            InitializeComponent();

            // On iOS the page uses the application-wide resource dictionary in place of its own.
            if (Device.RuntimePlatform == Device.iOS)
                Resources = Application.Current.Resources;

            if (!Configuration.Current.OrganizationUser)
            {
                NavigationPage.SetHasBackButton(this, false);
            }
            else
            {
                ToolbarItem toolbarAdd = ToolbarItems.FirstOrDefault(ti => ti.Text == AppResources.Add);

                if (toolbarAdd != null)
                {
                    ToolbarItems.Remove(toolbarAdd);
                }
            }
        }

        protected override bool OnBackButtonPressed()
        {
            if (!Configuration.Current.DesktopView)
            {
                if (Configuration.Current.OrganizationUser)
                {
                    // Returning false lets the default back navigation run.
                    return false;
                }

                Dependentor.ApplicationState.GlobalInstance.SendAppToBackground();
            }

            // True marks the press as handled, so in desktop view it does nothing.
            return true;
        }
	}
}
