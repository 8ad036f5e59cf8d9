/*
 * XAML-compiled page deriving from NotifyContentPage; its constructor only builds the layout
 * defined in markup.
 */
using UsingResxLocalization;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveRex.XForms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileSettingsLicencePage : NotifyContentPage
    {
        public ProfileSettingsLicencePage()
        {
            // Named XAML elements stay null until this runs.
            InitializeComponent();
        }
    }
}
