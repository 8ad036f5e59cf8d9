/*
 * Code-behind for a XAML-defined DataTemplate, compiled at build time by XamlCompilation.
 */
namespace DorveRex.XForms
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileInfoFlagTemplate : Xamarin.Forms.DataTemplate
    {
        public ProfileInfoFlagTemplate()
        {
            // Loads the compiled markup into this template.
            InitializeComponent();
        }
    }
}
