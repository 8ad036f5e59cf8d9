/*
 * Shows a XAML page whose info label has its "&nbsp;" entities swapped for real non-breaking
 * spaces whenever the page appears.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DisplayRegistrationInfoPage : ContentPage
    {
        public DisplayRegistrationInfoPage()
        {
            this.InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // Character 160 is Unicode U+00A0; on later appearances no entities remain, so the
            // replace changes nothing.
            InfoLabel.Text = InfoLabel.Text.Replace("&nbsp;", Convert.ToChar(160).ToString());
        }
    }
}
