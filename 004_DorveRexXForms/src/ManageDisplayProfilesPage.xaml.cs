using DorveRex.Core;
using System.ComponentModel;
using UsingResxLocalization;
using Xamarin.Forms;

namespace DorveRex.XForms
{
    public partial class ManageDisplayProfilesPage : ContentPage
    {
        public ManageDisplayProfilesPage()
        {
            InitializeComponent();
            // Back navigation is taken over by the title view's arrow button bound to BackCommand.
            NavigationPage.SetHasBackButton(this, false);

            //If device is a TV device, set focus to the profile list, when items source becomes available
            if (Configuration.Current.RunsOnTVDevice)
            {
                ProfList.PropertyChanged += ProfList_PropertyChanged;
            }
        }

        /// <summary>
        /// Reacts only once ItemsSource is set to a non-null value; the handler is never removed,
        /// so each later reassignment of the source moves focus back to the list.
        /// </summary>
        private void ProfList_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == ListView.ItemsSourceProperty.PropertyName)
                if (ProfList.ItemsSource != null)
                {
                    ProfList.Focus();
                }
        }
    }
}
