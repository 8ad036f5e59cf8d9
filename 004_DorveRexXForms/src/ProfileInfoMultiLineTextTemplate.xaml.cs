/*
 * Code-behind for a DataTemplate whose XAML markup is compiled at build time.
 */
namespace DorveRex.XForms
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileInfoMultiLineTextTemplate : Xamarin.Forms.DataTemplate
    {
        public ProfileInfoMultiLineTextTemplate()
        {
            // Applies the compiled markup; without it the template has no content.
            InitializeComponent();
        }
    }
}
