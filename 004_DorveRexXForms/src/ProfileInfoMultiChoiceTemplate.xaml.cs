/*
 * Code-behind for a XAML-defined DataTemplate; XamlCompilation compiles its markup at build time.
 */
namespace DorveRex.XForms
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileInfoMultiChoiceTemplate : Xamarin.Forms.DataTemplate
    {
        public ProfileInfoMultiChoiceTemplate()
        {
            // Loads the compiled markup into the template.
            InitializeComponent();
        }
    }
}
