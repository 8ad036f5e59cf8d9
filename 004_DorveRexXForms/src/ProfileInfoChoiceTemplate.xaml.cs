/*
 * Code-behind for a XAML-defined DataTemplate whose markup is compiled at build time.
 */
namespace DorveRex.XForms
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileInfoChoiceTemplate : Xamarin.Forms.DataTemplate
    {
        public ProfileInfoChoiceTemplate()
        {
            // Loads the compiled markup into the template.
            InitializeComponent();
        }
    }
}
